/*
 * Loads simulation result series into the nodes and links of the profile, keeping each array's
 * peak in slot 0 ahead of the values. It attaches matching observed series to nodes, lays out and
 * paints one, two or four profile panels, and exports the profile as a point layer. The loaders
 * share the isDirty flag and a caller-owned progress counter. A failed series load sets isDirty
 * and stops the loops at their next matched item, and the flag is not cleared here. LayoutProfile
 * creates the renderer array and sets each panel's bounds before painting or export draws into it.
 * Animation state (AnimateControl position, animationData timestamps and index groups) picks the
 * time and node group shown.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Enums;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.Windows.Forms;
using TatukGIS.NDK;

public partial class ProfileView : UserControl, ITabHost, IListHost, IFavoriteStore, INamedLayer
{
    /// <summary>
    /// With a null list, only the current profile is recomputed and the whole UI is refreshed. If
    /// there is no current profile, nothing happens. With a list, each entry that has a profile
    /// source recomputes its velocity heads and refreshes only its own preview. Null entries, and
    /// entries without a source, are skipped.
    /// </summary>
    private void ResetProfileElements(List<ProfileObject> profileObjects)
    {
        if (profileObjects == null)
        {
            if (this.GetCurrentProfile() != null)
            {
                this.GetCurrentProfile().ComputeVelocityHeads();
                this.RefreshUiState();
            }
        }
        else
        {
            for (int i = 0; i < profileObjects.Count; i++)
            {
                if (profileObjects[i] != null && profileObjects[i].GetProfileSource() != null)
                {
                    profileObjects[i].GetProfileSource().ComputeVelocityHeads();
                    profileObjects[i].RefreshPreview();
                }
            }
        }
    }

    /// <summary>
    /// Returns true only when every node has results and every non-virtual link has head results.
    /// Flow results are not checked. Empty lists pass. At the first gap it clears isInitialized,
    /// asks the main form to report missing results, and returns false, so callers should stop
    /// drawing when it fails.
    /// </summary>
    private bool CheckSeriesReady(List<ConduitLink> links, List<NodeElevationData> nodes)
    {
        bool flag = false;
        for (int i = 0; i < nodes.Count; i++)
        {
            if (!nodes[i].HasResults)
            {
                flag = true;
                break;
            }
        }
        if (!flag)
        {
            for (int i = 0; i < links.Count; i++)
            {
                ConduitLink link = links[i];
                if (!link.HasHeadResults && !link.IsVirtual())
                {
                    flag = true;
                    break;
                }
            }
        }
        bool result;
        if (flag)
        {
            isInitialized = false;
            this.mainForm.ShowMissingResults();
            result = false;
        }
        else
        {
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Returns at once while the main form is busy. Only nodes that are not yet time-based, have a
    /// visible label and whose caption names a location in the function are handled. Progress
    /// advances only for those nodes, and the counter is passed by ref so it carries on across the
    /// other loaders.
    /// </summary>
    private void LoadOutputSeries(FunctionType function, List<NodeElevationData> nodes, string progressText, int progressMax, ref int progress)
    {
        if (this.mainForm.IsBusy)
        {
            return;
        }
        for (int i = 0; i < nodes.Count; i++)
        {
            NodeElevationData node = nodes[i];
            TimeSeriesType timeSeriesType;
            if (!node.IsTimeBased && !node.IsLabelHidden() && function.TryGetLocation(node.Caption, out timeSeriesType))
            {
                if (!timeSeriesType.IsLoaded)
                {
                    timeSeriesType.EnsureLoaded();
                    if (!timeSeriesType.IsLoaded)
                    {
                        this.isDirty = true;
                    }
                }
                // The check follows the load attempt. A failure here, or isDirty left set by an
                // earlier loader, ends the loop at the first matched node.
                if (this.isDirty)
                {
                    break;
                }
                int peakIndex;
                // The series is written into SurfaceAreas in the peak-first layout of
                // FindPeakValue, and success marks the node as time-based.
                if (this.FindPeakValue(node.SurfaceAreas, timeSeriesType.Value, out peakIndex))
                {
                    node.IsTimeBased = true;
                }
                this.mainForm.SetProgressBar(progressText, progressMax);
                progress++;
                this.mainForm.SetProgressValue(progress);
            }
        }
    }

    /// <summary>
    /// The first pass fills water levels and peak times for nodes still lacking results. The second
    /// pass attaches observed series to every node, using the first series that loaded as the time
    /// reference. If a load fails, the method returns before the second pass runs.
    /// </summary>
    private void LoadOutputSeriesTimes(FunctionType function, List<NodeElevationData> nodes, string progressText, int progressMax, ref int progress)
    {
        TimeSeriesType timeSeriesType = null;
        for (int i = 0; i < nodes.Count; i++)
        {
            NodeElevationData node = nodes[i];
            if (!node.HasResults)
            {
                // Hidden-label nodes have no location lookup. They count as having results as soon
                // as their WaterLevels array holds any data.
                if (node.IsLabelHidden())
                {
                    if (node.WaterLevels != null && node.WaterLevels.Length > 0)
                    {
                        node.HasResults = true;
                    }
                }
                else
                {
                    TimeSeriesType timeSeriesType2;
                    if (function.TryGetLocation(node.Caption, out timeSeriesType2))
                    {
                        if (!timeSeriesType2.IsLoaded)
                        {
                            timeSeriesType2.EnsureLoaded();
                            if (!timeSeriesType2.IsLoaded)
                            {
                                this.isDirty = true;
                            }
                        }
                        if (this.isDirty)
                        {
                            return;
                        }
                        if (timeSeriesType2.IsLoaded)
                        {
                            // Only the first loaded series is kept as the reference. If none
                            // loads, it stays null and ApplySeriesToOutput does nothing for any
                            // node.
                            if (timeSeriesType == null)
                            {
                                timeSeriesType = timeSeriesType2;
                            }
                            int peakIndex;
                            // peakIndex indexes the source values, which line up with Time.
                            // Example: values {2, 5, 3} give WaterLevels {5, 2, 5, 3} and
                            // peakIndex 1, so ResultTimestamp is Time[1].
                            if (this.FindPeakValue(node.WaterLevels, timeSeriesType2.Value, out peakIndex))
                            {
                                node.ResultTimestamp = timeSeriesType2.Time[peakIndex];
                                node.HasResults = true;
                            }
                        }
                        this.mainForm.SetProgressBar(progressText, progressMax);
                        progress++;
                        this.mainForm.SetProgressValue(progress);
                    }
                }
            }
        }
        for (int i = 0; i < nodes.Count; i++)
        {
            this.ApplySeriesToOutput(nodes[i], timeSeriesType);
        }
    }

    /// <summary>
    /// Works like the node loader but keys on the link name and writes into Flows. Virtual links
    /// and links that already have flow results are skipped. Unlike the node loader, it does not
    /// try EnsureLoaded once isDirty is set. It breaks instead.
    /// </summary>
    private void LoadSeriesFlowValues(FunctionType function, List<ConduitLink> links, string progressText, int progressMax, ref int progress)
    {
        for (int i = 0; i < links.Count; i++)
        {
            ConduitLink link = links[i];
            TimeSeriesType timeSeriesType;
            if (!link.HasFlowResults && !link.IsVirtual() && function.TryGetLocation(link.Name, out timeSeriesType))
            {
                if (!timeSeriesType.IsLoaded && !this.isDirty)
                {
                    timeSeriesType.EnsureLoaded();
                    if (!timeSeriesType.IsLoaded)
                    {
                        this.isDirty = true;
                    }
                }
                if (this.isDirty)
                {
                    break;
                }
                int peakIndex;
                if (this.FindPeakValue(link.Flows, timeSeriesType.Value, out peakIndex))
                {
                    link.HasFlowResults = true;
                }
                this.mainForm.SetProgressBar(progressText, progressMax);
                progress++;
                this.mainForm.SetProgressValue(progress);
            }
        }
    }

    /// <summary>
    /// Same as the flow loader, but writes into Heads and sets HasHeadResults, which is the flag
    /// CheckSeriesReady tests.
    /// </summary>
    private void LoadSeriesHeadValues(FunctionType function, List<ConduitLink> links, string progressText, int progressMax, ref int progress)
    {
        for (int i = 0; i < links.Count; i++)
        {
            ConduitLink link = links[i];
            TimeSeriesType timeSeriesType;
            if (!link.HasHeadResults && !link.IsVirtual() && function.TryGetLocation(link.Name, out timeSeriesType))
            {
                if (!timeSeriesType.IsLoaded && !this.isDirty)
                {
                    timeSeriesType.EnsureLoaded();
                    if (!timeSeriesType.IsLoaded)
                    {
                        this.isDirty = true;
                    }
                }
                if (this.isDirty)
                {
                    break;
                }
                int peakIndex;
                if (this.FindPeakValue(link.Heads, timeSeriesType.Value, out peakIndex))
                {
                    link.HasHeadResults = true;
                }
                this.mainForm.SetProgressBar(progressText, progressMax);
                progress++;
                this.mainForm.SetProgressValue(progress);
            }
        }
    }

    /// <summary>
    /// Rewrites target as the peak followed by a copy of values, so target needs at least
    /// values.Length + 1 slots and values must not be empty. Returns false, leaving target
    /// untouched, only when values is null. Because the comparison is strict, ties keep the
    /// earliest index. Example: values {4, 7, 7} give target {7, 4, 7, 7} and peakIndex 1. If
    /// values[0] is the largest, peakIndex stays 0.
    /// </summary>
    private bool FindPeakValue(float[] target, float[] values, out int peakIndex)
    {
        peakIndex = 0;
        bool result;
        if (values == null)
        {
            result = false;
        }
        else
        {
            target[0] = values[0];
            for (int i = 0; i < values.Length; i++)
            {
                target[i + 1] = values[i];
                if (target[i + 1] > target[0])
                {
                    target[0] = target[i + 1];
                    peakIndex = i;
                }
            }
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Looks for an observed counterpart of the node's caption among the loaded files and copies it
    /// into node.Inflows in the same peak-first layout. The reference must have at least three
    /// times. Any exception is written to the console and the node is left as it was.
    /// </summary>
    internal void ApplySeriesToOutput(NodeElevationData node, TimeSeriesType reference)
    {
        float factor = 1f;
        try
        {
            if (node != null && reference != null && reference.Time != null && reference.Time.Length >= 3 && !node.IsLabelHidden())
            {
                string text = this.DescriptionText;
                // The view's description text decides whether the target units are imperial.
                // Conversion happens only from imperial data into a non-imperial view.
                bool flag = AppHelpers.IsImperialUnit(this.DescriptionText.Trim());
                string name = node.Caption;
                name = name.Trim();
                string obj = "(obs)";
                float invert = node.InvertElevation;
                TimeSeriesType observed = null;
                FunctionType observedFunction = null;
                string dataUnits = null;
                bool dataImperial = false;
                bool addInvert = false;
                // The outer loops stop through their conditions once a match is found, and the
                // break below ends the location loop.
                for (int i = 0; i < this.mainForm.GetFileCollection().Files.Count && observed == null; i++)
                {
                    FileType fileType = this.mainForm.GetFileCollection().Files[i];
                    if (this.mainForm.Graph.IsFileReady(fileType))
                    {
                        for (int j = 0; j < fileType.Fns.Count && observed == null; j++)
                        {
                            FunctionType functionType = fileType.Fns[j];
                            bool isLevel;
                            // The non-short-circuit | runs both TypeIs calls, so isLevel is set
                            // for every function type. It is true only for the second type, and
                            // that later decides whether the node invert is added.
                            if (functionType.TypeIs(AppConstants.MessageTitleText) | (isLevel = functionType.TypeIs(AppConstants.ConnectionLabel)))
                            {
                                string units = functionType.DataUnits;
                                bool unitsImperial = AppHelpers.IsImperialUnit(units.Trim());
                                for (int k = 0; k < functionType.Locations.Count; k++)
                                {
                                    TimeSeriesType location = functionType.Locations[k];
                                    if (location.ID != null)
                                    {
                                        string text2 = location.ID.Trim();
                                        // The length check keeps Substring in range and requires
                                        // text after the caption. Example: caption "J1" and ID "J1
                                        // (obs)" leave "(obs)" and match. An ID of exactly "J1" is
                                        // skipped.
                                        if (text2.Length > name.Length)
                                        {
                                            string a = text2.Substring(name.Length).Trim();
                                            if (text2.StartsWith(name, StringComparison.InvariantCultureIgnoreCase) && a == obj && location.Time != null && location.Time.Length >= 2)
                                            {
                                                observed = location;
                                                observedFunction = functionType;
                                                dataUnits = units;
                                                dataImperial = unitsImperial;
                                                addInvert = isLevel;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                if (observed == null)
                {
                    return;
                }
                // The clone is what gets realigned when its times differ from the reference, so
                // the stored observed series is not modified.
                TimeSeriesType copy = observed.Clone();
                if (!copy.HasSameTimes(reference))
                {
                    GigaChart.AccumulateRainfallSeries(copy, 0, reference, observedFunction, false);
                }
                // Slot 0 is reserved for the peak, so the values are copied into slots 1 to n.
                node.Inflows = new float[copy.Value.Length + 1];
                Array.Copy(copy.Value, 0, node.Inflows, 1, copy.Value.Length);
                // factor stays 1 unless this branch runs. ConvertUnit supplies the factor and may
                // rewrite the local copy of the description text.
                if (dataImperial && !flag)
                {
                    AppHelpers.ConvertUnit(dataUnits, ref text, ref factor);
                    for (int l = 0; l < node.Inflows.Length; l++)
                    {
                        node.Inflows[l] *= factor;
                    }
                }
                // Slot 0 is seeded from the first stored value (scaled, plus the invert for level
                // data), then raised to the peak of the stored values. The invert is added to a
                // value only when the matched function type is the level type.
                node.Inflows[0] = copy.Value[0] * factor + (addInvert ? invert : 0f);
                // Example: with invert 100 and scaled values {0.5, 1.2}, slot 0 starts at 100.5,
                // the values become 100.5 and 101.2, and slot 0 ends at 101.2.
                for (int m = 1; m < node.Inflows.Length; m++)
                {
                    if (addInvert)
                    {
                        node.Inflows[m] += invert;
                    }
                    if (node.Inflows[m] > node.Inflows[0])
                    {
                        node.Inflows[0] = node.Inflows[m];
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.Message);
        }
    }

    /// <summary>
    /// Safe to call from worker threads. Off the UI thread, the refresh is queued with BeginInvoke
    /// and the call returns before it runs. On the UI thread, it runs immediately.
    /// </summary>
    public void RefreshUiState()
    {
        if (base.InvokeRequired)
        {
            BoolCallback method = new BoolCallback(this.RefreshControls);
            base.BeginInvoke(method, new object[]
            {
                true
            });
        }
        else
        {
            this.RefreshControls(false);
        }
    }

    /// <summary>
    /// Re-enables animation, reloads animation data, then rebuilds fonts and panel bounds before
    /// syncing the node group and time range and repainting. ResetLayout already syncs once through
    /// LayoutProfile.
    /// </summary>
    private void RefreshControls(bool fromOtherThread)
    {
        this.AnimatePlayCommand.Enabled = true;
        this.AnimateControl.Enabled = true;
        this.RefreshAnimationData();
        this.ResetLayout();
        this.SyncProfileIndex();
        this.UpdateTimeRange();
        this.RefreshProfilePanel();
    }

    /// <summary>
    /// Pushes the node group index for the current animation position of the active output file to
    /// every renderer. If the lookup fails, the renderers keep their previous group.
    /// </summary>
    private void SyncProfileIndex()
    {
        int num = 0;
        if (this.mainForm.CurrentOutput != null && this.profileRenderers != null)
        {
            string filePath = this.mainForm.CurrentOutput.FilePath;
            if (this.TryGetSeriesValue(filePath, ref num))
            {
                for (int i = 0; i < this.profileRenderers.Length; i++)
                {
                    if (this.profileRenderers[i] != null)
                    {
                        this.profileRenderers[i].SetNodeGroup(num);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Turns the play command and the animation control back on without touching layout or data.
    /// </summary>
    internal void EnableCommands()
    {
        this.AnimatePlayCommand.Enabled = true;
        this.AnimateControl.Enabled = true;
    }

    /// <summary>
    /// Returns the view to an empty state: no frames, playback off, slider at 0, summary cleared,
    /// charts reset, selection cleared and the GIS view closed. With keepOverview, the overview
    /// toggle is left as it is. Errors are shown in a dialog and logged.
    /// </summary>
    public void ResetSession(bool keepOverview)
    {
        try
        {
            this.FrameTimes = null;
            this.IsPlaybackEnabled = false;
            this.animationData.Timestamps = null;
            this.LastSelectedIndex = -1;
            this.AnimatePlayCommand.Enabled = false;
            this.AnimateControl.SetPosition(0);
            this.AnimateControl.Enabled = false;
            if (!keepOverview)
            {
                this.IsOverviewVisible = false;
                this.CommandOverview.Checked = false;
            }
            this.summaryControl.Items.Clear();
            this.summaryControl.Text = string.Empty;
            this.summaryControl.Refresh();
            // A worker still running is aborted before the renderers are reset and the GIS view is
            // closed.
            if (this.workerThread != null && this.workerThread.IsAlive)
            {
                this.workerThread.Abort();
            }
            if (this.profileRenderers != null)
            {
                // Elements are not null-checked. LayoutProfile fills every slot when it creates
                // the array.
                for (int i = 0; i < this.profileRenderers.Length; i++)
                {
                    this.profileRenderers[i].ResetChart();
                }
            }
            this.ClearCommand_Click(null, null);
            this.GIS.Close();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Finds the active output file by trimmed, case-insensitive path. It then reads
    /// IndexGroups[fileIndex][sliderPosition] into value. Example: the file at index 1 with
    /// position 3 and IndexGroups[1] = {0, 0, 1, 2} yields 2. Any miss or out-of-range index
    /// returns false and leaves value unchanged. CurrentOutput must be non-null, because it is
    /// dereferenced without a check.
    /// </summary>
    public bool TryGetSeriesValue(string filePath, ref int value)
    {
        if (this.animationData.IndexGroups == null)
        {
            return false;
        }
        int position = this.AnimateControl.GetPosition();
        int index = -1;
        for (int i = 0; i < this.mainForm.CurrentOutput.Files.Count; i++)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(filePath, this.mainForm.CurrentOutput.Files[i].GetFilePath()))
            {
                index = i;
                break;
            }
        }
        if (index < 0)
        {
            return false;
        }
        try
        {
            if (index < this.animationData.IndexGroups.Count && this.animationData.IndexGroups[index] != null)
            {
                if (position >= 0 && position < this.animationData.IndexGroups[index].Length)
                {
                    value = this.animationData.IndexGroups[index][position];
                    return true;
                }
            }
            return false;
        }
        catch (Exception ex)
        {
            // Unexpected errors pause an attached debugger, are logged, and fall through to return
            // false.
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
            Console.Write(ex.ToString());
        }
        return false;
    }

    private void ExportCommand_Click(object sender, CommandEventArgs e)
    {
        this.ExportSelectedLayer();
    }

    /// <summary>
    /// Does nothing without profile links. It rebuilds the label layer, which closes the GIS view
    /// first. It exports only when that view then holds exactly one layer and that layer is a DXF
    /// layer.
    /// </summary>
    internal void ExportSelectedLayer()
    {
        if (!this.HasAnyProfileLinks())
        {
            return;
        }
        this.CreateLabelLayer();
        if (this.GIS.IsEmpty)
        {
            return;
        }
        if (this.GIS.Items.Count == 1)
        {
            TGIS_LayerDXF dxfLayer = this.GIS.Items.get_Items(0) as TGIS_LayerDXF;
            if (dxfLayer != null)
            {
                this.SaveLayerAs(dxfLayer);
            }
        }
    }

    /// <summary>
    /// Asks for a target file, opening in the folder stored in settings slot 8 and saving the
    /// chosen folder back there. It creates a layer from the chosen name and imports the source
    /// shapes within the source extent as points. The dialog does not confirm overwrites. Errors
    /// show a localized message with the file name and exception text. The cursor is reset and the
    /// dialog disposed in every case, including cancel.
    /// </summary>
    private void SaveLayerAs(TGIS_LayerVector sourceLayer)
    {
        TGIS_LayerVector layer = null;
        string fileName = string.Empty;
        SaveFileDialog saveFileDialog = new SaveFileDialog();
        try
        {
            saveFileDialog.FileName = string.Empty;
            saveFileDialog.OverwritePrompt = false;
            saveFileDialog.Filter = AppHelpers.GetShapefileFilter(true);
            saveFileDialog.FilterIndex = 2;
            saveFileDialog.InitialDirectory = this.mainForm.GetSettings().GetFolder(8);
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                fileName = saveFileDialog.FileName;
                this.mainForm.GetSettings().SetFolder(8, Path.GetDirectoryName(fileName));
                layer = (TGIS_LayerVector)TGIS_Utils.GisCreateLayer(sourceLayer.Name, fileName);
                string scope = string.Empty;
                TGIS_Extent extent = sourceLayer.Extent;
                AppHelpers.ShowWaitCursor();
                layer.Path = fileName;
                layer.ImportLayer(sourceLayer, extent, TGIS_ShapeType.Point, scope, false);
                layer = null;
            }
        }
        catch (Exception ex)
        {
            FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("171"), Path.GetFileName(fileName)) + ex.ToString(), MessageButtons.OK, MessageBoxIcon.Hand);
        }
        finally
        {
            AppHelpers.ResetCursor();
            saveFileDialog.Dispose();
        }
    }

    /// <summary>
    /// Returns an empty list when no profile is selected. Otherwise the current profile adds its
    /// handles for the given layer index.
    /// </summary>
    internal List<long> GetLayerIds(int layerIndex)
    {
        List<long> list = new List<long>();
        if (this.GetCurrentProfile() != null)
        {
            this.GetCurrentProfile().CollectHandlesByLayer(list, layerIndex);
        }
        return list;
    }

    /// <summary>
    /// Replaces the GIS view content with a fresh in-memory DXF point layer. The layer has
    /// description, angle, color, height, label and type fields, with white left-justified labels
    /// and no outline or fill. Each renderer draws its profile into it, then the selected node, or
    /// the selected link if no node is selected, is drawn on top. Extents are recalculated last, so
    /// the view zooms to everything drawn.
    /// </summary>
    public void CreateLabelLayer()
    {
        this.GIS.Close();
        TGIS_LayerDXF dxfLayer = new TGIS_LayerDXF();
        dxfLayer.Name = "test";
        dxfLayer.DefaultShapeType = TGIS_ShapeType.Point;
        dxfLayer.IgnoreShapeParams = false;
        dxfLayer.AddField("Descript", TGIS_FieldType.String, 255, 0);
        dxfLayer.AddField(DxfLabelAngleKey, TGIS_FieldType.Number, 64, 5);
        dxfLayer.AddField(DxfColorKey, TGIS_FieldType.Number, 64, 5);
        dxfLayer.AddField(DxfLabelHeightKey, TGIS_FieldType.Number, 64, 5);
        dxfLayer.AddField(DxfLabelKey, TGIS_FieldType.String, 255, 0);
        dxfLayer.AddField(DxfTypeKey, TGIS_FieldType.String, 255, 0);
        dxfLayer.Params.Labels.Value = ":<:NAME>";
        dxfLayer.Params.Labels.OutlineWidth = 0;
        dxfLayer.Params.Labels.Pattern = TGIS_BrushStyle.Clear;
        dxfLayer.Params.Labels.OutlineStyle = TGIS_PenStyle.Clear;
        dxfLayer.Params.Labels.Color = TGIS_Color.White;
        dxfLayer.Params.Labels.Alignment = TGIS_LabelAlignment.LeftJustify;
        dxfLayer.Params.Labels.Position = TGIS_LabelPosition.DownLeft;
        dxfLayer.Params.Labels.Font.Name = "Small Fonts";
        dxfLayer.Params.Labels.Font.Size = 8;
        dxfLayer.Params.Labels.Allocator = false;
        // Any existing layer with the same name is removed first, so repeated calls do not leave
        // duplicates.
        if (this.GIS.Get(dxfLayer.Name) != null)
        {
            this.GIS.Delete(dxfLayer.Name);
        }
        this.mainForm.AddLayer(this.GIS, dxfLayer, false);
        if (this.profileRenderers != null)
        {
            for (int i = 0; i < this.profileRenderers.Length; i++)
            {
                this.profileRenderers[i].DrawProfile(dxfLayer);
            }
        }
        if (this.GetCurrentProfile() != null)
        {
            if (!string.IsNullOrEmpty(this.LastNodeId))
            {
                this.GetCurrentProfile().DrawHotNode(dxfLayer, this.LastNodeId);
            }
            else if (!string.IsNullOrEmpty(this.LastElementId))
            {
                this.GetCurrentProfile().DrawHotLink(dxfLayer, this.LastElementId);
            }
        }
        dxfLayer.RecalcExtent();
        this.GIS.RecalcExtent();
        this.GIS.FullExtent();
    }

    public void RefreshProfilePanel()
    {
        this.pnlProfile.Refresh();
    }

    /// <summary>
    /// Paints one frame. It reports the current animation time to the main form, then draws either
    /// the empty backgrounds or the full profile with selection and hover highlights. It records
    /// the frame when a recorder is active. With forExport, the time and file overlay is left off.
    /// Exceptions are drawn as red text instead of propagating.
    /// </summary>
    internal void PaintProfile(Graphics graphics, RectangleF bounds, bool forExport)
    {
        if (graphics != null && !bounds.IsEmpty)
        {
            try
            {
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                graphics.TextContrast = 12;
                // Errors while reporting the time are ignored so that painting continues.
                if (this.animationData.Timestamps != null && this.AnimateControl.GetPosition() < this.animationData.Timestamps.Length)
                {
                    try
                    {
                        DateTime dateTime = this.animationData.Timestamps[this.AnimateControl.GetPosition()];
                        this.mainForm.SetCurrentTime(dateTime.ToOADate());
                    }
                    catch
                    {
                    }
                }
                if (!this.HasAnyProfileLinks())
                {
                    // Without links, only the backgrounds are drawn. The array is used without a
                    // null check, so LayoutProfile must have run first.
                    for (int i = 0; i < this.profileRenderers.Length; i++)
                    {
                        this.profileRenderers[i].DrawBackground(graphics);
                    }
                }
                else
                {
                    this.IsDirty = true;
                    if (this.Visible || !this.IsPlaying)
                    {
                        if (!forExport)
                        {
                            this.DrawOverlay(graphics, bounds);
                        }
                        if (this.profileRenderers != null)
                        {
                            for (int j = 0; j < this.profileRenderers.Length; j++)
                            {
                                this.profileRenderers[j].RenderProfile(graphics);
                            }
                        }
                        if (this.GetCurrentProfile() != null)
                        {
                            // A selected node takes precedence over a selected link, and both use
                            // the selected style (true).
                            if (!string.IsNullOrEmpty(this.LastNodeId))
                            {
                                this.GetCurrentProfile().DrawHotNode(graphics, this.LastNodeId, true);
                            }
                            else if (!string.IsNullOrEmpty(this.LastElementId))
                            {
                                this.GetCurrentProfile().DrawHotLink(graphics, this.LastElementId, true);
                            }
                            // The hover highlight (false) is drawn only when it is not already the
                            // selected item. HoverState decides whether the hovered name is
                            // treated as a link.
                            if (!string.IsNullOrEmpty(this.HoverItemName))
                            {
                                if (this.HoverState && this.HoverItemName != this.LastElementId)
                                {
                                    this.GetCurrentProfile().DrawHotLink(graphics, this.HoverItemName, false);
                                }
                                else if (this.HoverItemName != this.LastNodeId)
                                {
                                    this.GetCurrentProfile().DrawHotNode(graphics, this.HoverItemName, false);
                                }
                            }
                            // The overlay chart is painted only when all four conditions hold:
                            // reset option checked, a pending layout, the profile fitting its
                            // parent view, and a custom range.
                            if (this.CommandReset.Checked && this.GetCurrentProfile().Overlay.HasPendingLayout && this.GetCurrentProfile().FitsParentView() && this.GetCurrentProfile().HasCustomRange())
                            {
                                this.GetCurrentProfile().Overlay.RenderProfile(graphics);
                            }
                        }
                        // The recorder captures the frame after everything else has been drawn, so
                        // recorded frames match the screen.
                        if (this.Recorder != null && this.Recorder.IsRecording)
                        {
                            this.Recorder.RecordFrame(graphics);
                        }
                        this.UpdateAnimationCommands();
                    }
                }
            }
            catch (Exception ex)
            {
                this.DrawErrorMessage(graphics, AppHelpers.GetExceptionDetails(ex), "RefreshProfile");
            }
        }
    }

    /// <summary>
    /// Moves the slider only when frame is below FrameCount and reports whether it did.
    /// </summary>
    internal bool TrySetAnimateFrame(int frame)
    {
        bool result;
        if (this.AnimateControl != null && frame < this.AnimateControl.FrameCount)
        {
            this.AnimateControl.SetPosition(frame);
            result = true;
        }
        else
        {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// When Rendering is set, the time and file name are drawn into the graphics. Otherwise the
    /// time goes to the lblTime label. The brush is disposed only on the normal path.
    /// </summary>
    private void DrawOverlay(Graphics graphics, RectangleF bounds)
    {
        try
        {
            SolidBrush solidBrush = new SolidBrush(NUIManager.Palette.WindowText);
            if (this.Rendering)
            {
                this.DrawTimeLabel(graphics, bounds, solidBrush);
                this.DrawFileInfo(graphics, bounds, solidBrush);
            }
            else
            {
                this.UpdateTimeLabel();
            }
            solidBrush.Dispose();
        }
        catch (Exception ex)
        {
            this.DrawErrorMessage(graphics, ex.Message, "drawClipboard");
        }
    }

    /// <summary>
    /// Shows CaptionHelp in no-time mode, or else a localized prefix and the timestamp at the
    /// slider position. The text is right-aligned inside the top margin. Example: bounds.Right 800,
    /// margin 6 and text width 120 give x = 674.
    /// </summary>
    private void DrawTimeLabel(Graphics graphics, RectangleF bounds, SolidBrush brush)
    {
        string text = null;
        if (this.IsNoTimeMode())
        {
            text = CaptionHelp;
        }
        else if (this.animationData.Timestamps != null && this.AnimateControl.GetPosition() < this.animationData.Timestamps.Length)
        {
            text = this.animationData.Timestamps[this.AnimateControl.GetPosition()].ToString();
            text = Localizer2.GetLocalizedString("910") + AppConstants.ColonSeparator() + text;
        }
        if (text != null)
        {
            SizeF sizeF = graphics.MeasureString(text, this.NoteFont);
            float x = bounds.Right - this.PanelMargin - sizeF.Width;
            graphics.DrawString(text, this.NoteFont, brush, x, bounds.Y + this.PanelMargin);
        }
    }

    private void DrawFileInfo(Graphics graphics, RectangleF bounds, SolidBrush brush)
    {
        if (this.mainForm.CurrentOutput != null)
        {
            // gridLeft is the line height of the note font measured in LayoutProfile, so this puts
            // one text line just above the bottom margin. The file name goes on the left and the
            // date on the right.
            float num = bounds.Bottom - this.PanelMargin - this.gridLeft;
            if (this.IncludeFileName)
            {
                float x = bounds.Left + this.PanelMargin;
                string s = Path.GetFileName(this.mainForm.CurrentOutput.FilePath);
                graphics.DrawString(s, this.NoteFont, brush, x, num);
            }
            if (this.IncludeFileDate)
            {
                // The file's last write time is read from disk on each paint.
                FileInfo fileInfo = new FileInfo(this.mainForm.CurrentOutput.FilePath);
                DateTime lastWriteTime = fileInfo.LastWriteTime;
                string text = Localizer2.GetLocalizedString("5173") + lastWriteTime.ToString();
                SizeF sizeF = graphics.MeasureString(text, this.NoteFont);
                float x2 = bounds.Right - this.PanelMargin - sizeF.Width;
                graphics.DrawString(text, this.NoteFont, brush, x2, num);
            }
        }
    }

    /// <summary>
    /// Shows the formatted time at the slider position. If the label then extends past the
    /// control's width, the resize handler runs to lay the panel out again. The text is cleared
    /// when there is no valid timestamp.
    /// </summary>
    private void UpdateTimeLabel()
    {
        if (this.IsNoTimeMode())
        {
            this.lblTime.Text = CaptionHelp;
        }
        else if (this.animationData.Timestamps != null && this.AnimateControl.GetPosition() < this.animationData.Timestamps.Length)
        {
            this.lblTime.Text = AppHelpers.FormatDateTime(this.animationData.Timestamps[this.AnimateControl.GetPosition()]);
            if (this.lblTime.Bounds.Right > base.Width)
            {
                this.pnlMain_Resize(null, null);
            }
        }
        else
        {
            this.lblTime.Text = null;
        }
    }

    /// <summary>
    /// Draws "source: message" in small red text at the top-left corner. A null graphics is
    /// ignored.
    /// </summary>
    internal void DrawErrorMessage(Graphics graphics, string message, string source)
    {
        if (graphics == null)
        {
            return;
        }
        Font font = new Font("Small Fonts", 7f);
        SolidBrush solidBrush = new SolidBrush(Color.Red);
        string s = string.Format("{0}: {1}", source, message);
        graphics.DrawString(s, font, solidBrush, 5f, 5f);
    }

    /// <summary>
    /// These three members expose toggle states that layout and painting read: the reset option,
    /// no-time mode and the legend.
    /// </summary>
    public bool IsPanelOptionOn()
    {
        return this.CommandReset.Checked;
    }

    public bool IsNoTimeMode()
    {
        return this.ChangeStepToggle.Checked;
    }

    public bool IsLegendShown()
    {
        return this.CommandPreview.Checked;
    }

    /// <summary>
    /// Returns the widest measured text. Null or empty entries are skipped, and a null array or one
    /// with no text gives 0.
    /// </summary>
    internal float MeasureMaxTextWidth(Graphics graphics, Font font, string[] texts)
    {
        float num = 0f;
        if (texts == null)
        {
            return num;
        }
        for (int i = 0; i < texts.Length; i++)
        {
            if (!string.IsNullOrEmpty(texts[i]))
            {
                float width = graphics.MeasureString(texts[i], font).Width;
                if (width > num)
                {
                    num = width;
                }
            }
        }
        return num;
    }

    /// <summary>
    /// Returns 1 unless exporting with a print profile. Then the large, medium and small font
    /// settings map to fixed page factors, and any other setting scales from a 7 pt base. Example:
    /// a 10.5 pt print font gives 1.5.
    /// </summary>
    internal float GetFontScale()
    {
        float num = 1f;
        if (this.IsExporting && this.printProfile != null)
        {
            if (this.printProfile.FontStyle.GetFontSize() == TFontSize.Large)
            {
                num = PrintPage.GetUnitScaleTwo();
            }
            else if (this.printProfile.FontStyle.GetFontSize() == TFontSize.Medium)
            {
                num = PrintPage.GetInchPerMmFactor();
            }
            else if (this.printProfile.FontStyle.GetFontSize() == TFontSize.Small)
            {
                num = PrintPage.GetUnitScaleOne();
            }
            else
            {
                num = this.printProfile.Font.SizeInPoints / 7f;
            }
        }
        return num;
    }

    /// <summary>
    /// Clears the isExporting field and lays out against the panel's full client area, using
    /// graphics obtained from the window handle.
    /// </summary>
    public void ResetLayout()
    {
        this.isExporting = false;
        RectangleF region = new RectangleF(0f, 0f, (float)this.pnlProfile.Width, (float)this.pnlProfile.Height);
        this.LayoutProfile(null, region, false);
    }

    /// <summary>
    /// speedFactor is the final scale LayoutProfile used. It is stored before the renderers draw,
    /// so they see the new value.
    /// </summary>
    internal float GetLayoutScale()
    {
        return this.speedFactor;
    }

    /// <summary>
    /// The font level is kept in frameIndex. LayoutProfile sets it to 7 or 9 and uses it as the
    /// note font size in points before scaling.
    /// </summary>
    internal int GetFontLevel()
    {
        return this.frameIndex;
    }

    private void SetFontLevel(int level)
    {
        this.frameIndex = level;
    }

    /// <summary>
    /// Returns a new Graphics for this control's window. The caller owns it.
    /// </summary>
    internal Graphics GetHandleGraphics()
    {
        return Graphics.FromHwnd(base.Handle);
    }

    /// <summary>
    /// Rebuilds all fonts and pixel metrics from the screen or print DPI times a scale, and creates
    /// renderers if needed. It then divides the area into panel rectangles and has each renderer
    /// draw its chart. Errors are only logged.
    /// </summary>
    public void LayoutProfile(Graphics graphics, RectangleF bounds, bool forExport)
    {
        float num = 1f;
        try
        {
            if (graphics == null)
            {
                graphics = this.GetHandleGraphics();
            }
            string text;
            if (this.IsExporting && this.printProfile != null)
            {
                num = this.GetFontScale();
                text = this.printProfile.Font.FontFamily.Name;
                // Very small print scales are clamped so that fonts and metrics stay legible.
                if (num < 0.35f)
                {
                    num = 0.35f;
                }
                this.TitleFont = new Font(text, 12f * num);
                this.LabelFont = new Font(text, 8f * num);
                this.SetFontLevel(7);
                this.FooterFont = new Font(text, 8f * num, FontStyle.Bold);
                this.markerSize = 0.0034722222f * graphics.DpiX * num;
                this.markerOffset = 0.0069444445f * graphics.DpiX * num;
                this.gridColor = Color.Black;
            }
            else
            {
                // The isExporting field is separate from the IsExporting check above. When it is
                // set without a print profile, everything is drawn five times larger.
                if (this.isExporting)
                {
                    num = 5f;
                }
                if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese && this.mainForm != null)
                {
                    string chineseFontName = this.mainForm.GetChineseFontName();
                    this.TitleFont = new Font(chineseFontName, 14f * num);
                    this.LabelFont = new Font(chineseFontName, 10f * num);
                    this.SetFontLevel(9);
                    text = chineseFontName;
                    this.FooterFont = new Font(chineseFontName, 10f * num, FontStyle.Bold);
                }
                else
                {
                    this.TitleFont = new Font("Arial", 12f * num);
                    this.LabelFont = new Font("Microsoft Sans Serif", 8f * num);
                    this.SetFontLevel(7);
                    text = "Microsoft Sans Serif";
                    this.FooterFont = new Font("Microsoft Sans Serif", 8f * num, FontStyle.Bold);
                }
                this.markerSize = 0.0069444445f * graphics.DpiX * num;
                this.markerOffset = 0.013888889f * graphics.DpiX * num;
                this.gridColor = Color.Gray;
                // Example at 96 dpi and scale 1: markerSize is about 0.67 px, and markerOffset is
                // about 1.33 px, which is raised to 2.
                if (this.markerOffset < 2f)
                {
                    this.markerOffset = 2f;
                }
            }
            this.NoteFont = new Font(text, (float)this.GetFontLevel() * num);
            // Every metric is an inch fraction times DpiX times the scale. At 96 dpi and scale 1:
            // PanelMargin 6, cellHeight 48, gridRight 12, PixelsPerMeter 30, axisStep 15,
            // axisScale 5 and axisOffset 1.
            this.PanelMargin = 0.0625f * graphics.DpiX * num;
            this.cellHeight = 0.5f * graphics.DpiX * num;
            this.gridRight = 0.125f * graphics.DpiX * num;
            // The title font name serves only as sample text. gridLeft and gridTop become the line
            // heights of the note and footer fonts.
            text = this.TitleFont.Name;
            SizeF sizeF = graphics.MeasureString(text, this.NoteFont);
            this.gridLeft = sizeF.Height;
            sizeF = graphics.MeasureString(text, this.FooterFont);
            this.gridTop = sizeF.Height;
            this.PixelsPerMeter = 0.3125f * graphics.DpiX * num;
            this.axisMax = 0.072916664f * graphics.DpiX * num;
            this.axisStep = 0.15625f * graphics.DpiX * num;
            this.axisScale = 0.052083332f * graphics.DpiX * num;
            this.axisOffset = this.axisScale / 5f;
            // num2 is the space reserved at the bottom and num3 the top edge of the panels. When
            // drawing on screen with Rendering set, the time line adds one text line at the top,
            // and the file name or date adds one at the bottom.
            float num2 = this.PanelMargin;
            float num3 = bounds.Y + this.PanelMargin;
            float width = bounds.Width - this.PanelMargin * 2f;
            if (this.Rendering && !forExport)
            {
                if (this.IncludeFileName || this.IncludeFileDate)
                {
                    num2 += this.gridLeft + this.PanelMargin;
                }
                num3 = num3 + this.gridLeft + this.PanelMargin / 2f;
            }
            // The renderer array is created only once, with the panel count raised to at least 1.
            // Existing arrays are reused, and any empty slot gets a new renderer.
            if (this.profileRenderers == null)
            {
                int num4 = this.GetPanelCount();
                if (num4 <= 0)
                {
                    num4 = 1;
                }
                this.profileRenderers = new ProfileRenderer[num4];
            }
            int num5 = this.profileRenderers.Length;
            for (int i = 0; i < this.profileRenderers.Length; i++)
            {
                if (this.profileRenderers[i] == null)
                {
                    this.profileRenderers[i] = new ProfileRenderer(this, false);
                }
            }
            float num9 = bounds.X + this.PanelMargin;
            // Example: bounds 0,0,800,600 at 96 dpi with no extra lines gives top 6, height 600 -
            // 6 - 6 = 588 and width 788.
            float num10 = bounds.Bottom - num3 - num2;
            if (num5 == 1)
            {
                this.profileRenderers[0].SetClipBounds(num9, num3, width, num10);
            }
            else if (num5 == 2)
            {
                // Two panels sit side by side when panelOrder is Value1, and are stacked
                // otherwise. Side by side with width 788, each panel is (788 - 6) / 2 = 391 wide,
                // and the second starts at x = 6 + 391 + 6 = 403.
                if (this.panelOrder == SortOrder2.Value1)
                {
                    width = (width - this.PanelMargin) / 2f;
                    this.profileRenderers[0].SetClipBounds(num9, num3, width, num10);
                    this.profileRenderers[1].SetClipBounds(num9 + width + this.PanelMargin, num3, width, num10);
                }
                else
                {
                    num10 = (num10 - this.PanelMargin) / 2f;
                    this.profileRenderers[0].SetClipBounds(num9, num3, width, num10);
                    this.profileRenderers[1].SetClipBounds(num9, num3 + num10 + this.PanelMargin, width, num10);
                }
            }
            else if (num5 == 4)
            {
                // Four panels form a 2 by 2 grid with one margin between rows and columns. Other
                // counts, such as 3, get no bounds set here.
                width = (width - this.PanelMargin) / 2f;
                num10 = (num10 - this.PanelMargin) / 2f;
                this.profileRenderers[0].SetClipBounds(num9, num3, width, num10);
                this.profileRenderers[1].SetClipBounds(num9 + width + this.PanelMargin, num3, width, num10);
                this.profileRenderers[2].SetClipBounds(num9, num3 + num10 + this.PanelMargin, width, num10);
                this.profileRenderers[3].SetClipBounds(num9 + width + this.PanelMargin, num3 + num10 + this.PanelMargin, width, num10);
            }
            this.speedFactor = num;
            for (int j = 0; j < this.profileRenderers.Length; j++)
            {
                this.profileRenderers[j].DrawChart(graphics);
            }
            this.SyncProfileIndex();
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Resets the current profile to its full index range, redraws its chart, repaints and records
    /// a history state. A profile must be selected. With no indices, endIndex becomes -1.
    /// </summary>
    public void ResetAndRefresh()
    {
        this.CommandImport.Enabled = false;
        this.GetCurrentProfile().startIndex = 0;
        this.GetCurrentProfile().endIndex = this.GetCurrentProfile().Indices.Count - 1;
        this.GetCurrentProfile().DrawChart(null);
        this.RefreshProfilePanel();
        this.PushHistoryState();
    }

    /// <summary>
    /// Runs only when an output and a profile exist. It reverses the link order, refreshes the
    /// attribute table if it is flagged, then re-lays out, syncs the node group and repaints.
    /// </summary>
    private void RefreshAfterLoad()
    {
        if (this.mainForm.CurrentOutput != null)
        {
            if (this.GetCurrentProfile() != null)
            {
                this.GetCurrentProfile().ReverseLinkOrder();
                if (this.mainForm.GIStable.NeedsRefresh)
                {
                    this.mainForm.RefreshAttributeTable();
                }
                this.ResetLayout();
                this.SyncProfileIndex();
                this.RefreshProfilePanel();
            }
        }
    }
}
