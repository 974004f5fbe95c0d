/*
 * Keeps a profile view in step with the map, the model data and the animation timeline. Map
 * selection runs from a profile segment or link name to a shape in a vector layer, then refreshes
 * the table, attribute panel and view. Rename and update methods search every entry of gclass96_1
 * by trimmed, case-insensitive caption, copy new values in, and redraw only when something
 * matched. Timeline methods turn DateTimes into indices in gclass93_0.Timestamps through a
 * nearest-match search. Wheel zoom and the back/forward history both change the current profile's
 * startIndex/endIndex pair, then call ResetLayout and RefreshProfilePanel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using TatukGIS.NDK;

using Nevron.GraphicsCore;
using Nevron.UI.WinForm.Controls;
using Nevron.UI.WinForm.Docking;
using PCSWMM;
using PCSWMM.Profile;
using PCSWMM.User_Controls;

public partial class ProfileView : System.Windows.Forms.UserControl, ITabHost, IListHost, IFavoriteStore, INamedLayer
{

    /// <summary>
    /// Selects on the map the shape of the link drawn at a profile segment. It does nothing when
    /// the segment has no link or the link's label is hidden. The layer is looked up by the link's
    /// FontName and the shape by its ShapeId. Any exception in the lookup or refresh steps is shown
    /// in an error dialog rather than thrown.
    /// </summary>
    private void SelectShapeAt(int segmentIndex)
    {
        ConduitLink item2;
        TGIS_Shape shape;

        shape = null;
        item2 = GetCurrentProfile().GetLinkOfSegment(segmentIndex);
        if (item2 != null && !item2.IsLabelHidden())
        {
            TGIS_LayerVector item;

            try
            {
                item = (TGIS_LayerVector)mainForm.GisViewer.Get(item2.FontName);
                if (item != null)
                {
                    shape = item.GetShape(item2.ShapeId);
                }

                if (shape != null)
                {
                    // The viewer is reset before selecting, so earlier selections are cleared
                    // before this shape is marked.
                    mainForm.ResetViewer();
                    ShapeExtensions.Select(shape);
                    if (mainForm.IsNavigatorChecked())
                    {
                        mainForm.RefreshMapState();
                    }

                    // When the shape's layer differs from the current layer, that layer becomes
                    // current and the table is reloaded. If the layer is already current, the
                    // table is refreshed only when it shows selected rows or a filter, because
                    // only those views depend on the new selection.
                    if (mainForm.GetCurrentLayer().Name != item.Name)
                    {
                        mainForm.SetCurrentLayer(item);
                        mainForm.RefreshStableView();
                    }
                    else if (mainForm.GIStable.IsShowingSelected() || mainForm.GIStable.IsFilteredView())
                    {
                        mainForm.RefreshStableView();
                    }

                    // The attribute panel is filled and shown only after the selection and the
                    // layer switch, so it reflects the final state.
                    mainForm.attrCtrl.ShowShape(shape);
                    mainForm.ShowAttributePanel();
                    mainForm.RefreshCurrentView();
                }
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
            return;
        }
        return;
    }

    /// <summary>
    /// Selects a link on the map by its name. The link is found in the active project, and its
    /// layer is looked up by the link's type name. The shape is then found by a Name attribute
    /// query over the whole layer extent. Compared with SelectShapeAt, this does not refresh the
    /// navigator map, open the attribute panel or redraw the view. It returns quietly when the
    /// project has no link of that name.
    /// </summary>
    private void SelectShapeByName(string name)
    {
        TLink item;
        TGIS_LayerVector item2;
        TGIS_Shape shape;

        shape = null;
        try
        {
            item = mainForm.GetActiveProject().FindLink(name);
            if (item == null)
            {
                return;
            }

            item2 = (TGIS_LayerVector)mainForm.GisViewer.Get(item.GetTypeName());
            if (item2 != null)
            {
                // The filter is built as Name='value'. For example, a name of C12 gives the query
                // Name='C12', and only the first matching shape is used.
                shape = item2.FindFirst(TGIS_Utils.GisWholeWorld(), string.Format("{0}='{1}'", "Name", name));
            }

            if (shape != null)
            {
                mainForm.ResetViewer();
                ShapeExtensions.Select(shape);

                if (mainForm.GetCurrentLayer().Name != item2.Name)
                {
                    mainForm.SetCurrentLayer(item2);
                    mainForm.RefreshStableView();
                }

                mainForm.attrCtrl.ShowShape(shape);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Applies the shared UI palette when the control loads, so the background matches other themed
    /// controls, and removes the border.
    /// </summary>
    private void ProfileView_Load(System.Object sender, System.EventArgs e)
    {
        NUIManager.ApplyPalette(this);
        this.BackColor = NUIManager.Palette.Control;
        this.BorderStyle = System.Windows.Forms.BorderStyle.None;
    }

    /// <summary>
    /// Renames a node in every profile entry and in the conduits that refer to it. LastNodeId is
    /// updated first when it held the old name. For each entry, the first visible node whose
    /// caption matches is renamed. When row 0 of the node rows is visible, its displayed text is
    /// rebuilt. Inlet and outlet names of visible conduits are then rewritten. The panel is
    /// refreshed once at the end, and only if some node was renamed.
    /// </summary>
    internal void RenameNodeOrProfile(string oldName, string newName)
    {
        bool test = false;
        int i;
        int n = 0;
        if (AppHelpers.EqualsIgnoreCaseTrimmed(LastNodeId, oldName))
        {
            LastNodeId = newName;
        }
        for (int j = 0; j < gclass96_1.Length; j++)
        {
            // A null entry, or one with no node or conduit list, ends the whole scan with no
            // refresh, including for entries after it.
            if (gclass96_1[j] == null || gclass96_1[j].Nodes == null || gclass96_1[j].Conduits == null)
            {
                return;
            }
            for (i = 0; i < gclass96_1[j].Nodes.Count; i++)
            {
                if (!gclass96_1[j].Nodes[i].IsLabelHidden() && AppHelpers.EqualsIgnoreCaseTrimmed(gclass96_1[j].Nodes[i].Caption, oldName))
                {
                    break;
                }
            }
            // When the loop ran to the end without a break, i equals Nodes.Count and no node in
            // this entry matched.
            if (i < gclass96_1[j].Nodes.Count)
            {
                gclass96_1[j].Nodes[i].Caption = newName;
                if (gclass96_1[j].GetProfile().NodeRowsVisible[n])
                {
                    string text;
                    // Without a secondary label the text is the bare name. Otherwise a display
                    // label picked by the node's Priority is put in front, separated by a space.
                    if (string.IsNullOrEmpty(gclass96_1[j].GetSecondaryLabel()))
                    {
                        text = newName;
                    }
                    else
                    {
                        text = (AppConstants.DisplayLabels())[gclass96_1[j].Nodes[i].Priority] + " " + newName;
                    }
                    gclass96_1[j].Nodes[i].Parts[n] = text;
                }
                test = true;
            }
            for (i = 0; i < gclass96_1[j].Conduits.Count; i++)
            {
                if (!gclass96_1[j].Conduits[i].IsLabelHidden())
                {
                    // A conduit whose inlet matches is not checked for its outlet, because of the
                    // else. Only one end is renamed per conduit.
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(gclass96_1[j].Conduits[i].InletNode, oldName))
                    {
                        gclass96_1[j].Conduits[i].InletNode = newName;
                    }
                    else
                    {
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(gclass96_1[j].Conduits[i].OutletNode, oldName))
                        {
                            gclass96_1[j].Conduits[i].OutletNode = newName;
                        }
                    }
                }
            }
        }
        if (test)
        {
            RefreshProfilePanel();
        }
    }

    /// <summary>
    /// Renames the first visible conduit with a matching caption in each profile entry, and
    /// refreshes its row-0 text when that row is visible. Unlike the node rename, entries that are
    /// null or have no conduits are skipped and the scan goes on. The prefix for the text comes
    /// from GetPrimaryLabel. The panel refreshes once, and only if some entry changed.
    /// </summary>
    internal void RenameConduitOrProfile(string oldName, string newName)
    {
        bool test;
        int i;

        test = false;

        for (int j = 0; j < gclass96_1.Length; j++)
        {
            int n;
            string texttemp;

            n = 0;

            if (gclass96_1[j] == null || gclass96_1[j].Conduits == null)
            {
                continue;
            }

            // This check sits inside the loop, so it runs for each entry. After the first rename
            // it only matches again if the new name equals the old one.
            if (AppHelpers.EqualsIgnoreCaseTrimmed(LastElementId, oldName))
            {
                LastElementId = newName;
            }

            for (i = 0; i < gclass96_1[j].Conduits.Count; i++)
            {
                if (!gclass96_1[j].Conduits[i].IsLabelHidden() && AppHelpers.EqualsIgnoreCaseTrimmed(gclass96_1[j].Conduits[i].Caption, oldName))
                {
                    break;
                }
            }
            // No visible conduit in this entry has the old caption, so move on to the next entry.
            if (i >= gclass96_1[j].Conduits.Count)
            {
                continue;
            }

            gclass96_1[j].Conduits[i].Caption = newName;
            if (gclass96_1[j].GetProfile().ConduitRowsVisible[n])
            {
                if (string.IsNullOrEmpty(gclass96_1[j].GetPrimaryLabel()))
                {
                    texttemp = newName;
                }
                else
                {
                    texttemp = (AppConstants.DisplayLabels())[gclass96_1[j].Conduits[i].Priority] + " " + newName;
                }
                gclass96_1[j].Conduits[i].Parts[n] = texttemp;
            }
            test = true;
        }
        if (test)
        {
            RefreshProfilePanel();
        }
    }

    /// <summary>
    /// Rereads a node shape and redraws any profile that shows it.
    /// </summary>
    internal void RefreshShapeAttributes(TGIS_Shape shape)
    {
        UpdateNodeShape(shape, true);
    }

    /// <summary>
    /// Reads node data from a map shape into a fresh NodeElevationData and copies it into the first
    /// visible node with the same caption in each profile entry. Nothing happens when the read
    /// fails. Link shapes are rebuilt only when the invert elevation changed. When redraw is true,
    /// each matching entry redraws its chart and the panel is refreshed, so several matches give
    /// several redraws.
    /// </summary>
    internal void UpdateNodeShape(TGIS_Shape shape, bool redraw)
    {
        int i;
        NodeElevationData item2;

        item2 = new NodeElevationData();
        if (!mainForm.ShapeReader.ReadNode(shape, item2, true))
        {
            return;
        }

        for (int j = 0; j < gclass96_1.Length; j++)
        {
            // As in RenameNodeOrProfile, a null entry or one with no node list stops the whole
            // method, leaving later entries unchanged.
            if (gclass96_1[j] == null || gclass96_1[j].Nodes == null)
            {
                return;
            }

            for (i = 0; i < gclass96_1[j].Nodes.Count; i++)
            {
                if (gclass96_1[j].Nodes[i] != null && !gclass96_1[j].Nodes[i].IsLabelHidden() && AppHelpers.EqualsIgnoreCaseTrimmed(gclass96_1[j].Nodes[i].Caption, item2.Caption))
                {
                    break;
                }
            }
            if (i >= gclass96_1[j].Nodes.Count)
            {
                continue;
            }
            // The invert elevation is compared before CopyFrom overwrites it. Both branches copy
            // the data, but only a changed invert triggers RefreshLinkShapes.
            if (item2.InvertElevation != gclass96_1[j].Nodes[i].InvertElevation)
            {
                gclass96_1[j].Nodes[i].CopyFrom(item2);
                gclass96_1[j].RefreshLinkShapes();
            }
            else
            {
                gclass96_1[j].Nodes[i].CopyFrom(item2);
            }

            if (redraw)
            {
                gclass96_1[j].DrawChart(null);
                RefreshProfilePanel();
            }
        }
    }

    /// <summary>
    /// Reports whether any profile entry has a visible node with this caption, comparing trimmed
    /// text without regard to case. It returns false at the first null entry or entry with no node
    /// list, even if later entries would match.
    /// </summary>
    internal bool ContainsProfileName(string name)
    {
        int i;

        for (int j = 0; j < gclass96_1.Length; j++)
        {
            if (gclass96_1[j] == null || gclass96_1[j].Nodes == null)
            {
                return false;
            }

            for (i = 0; i < gclass96_1[j].Nodes.Count; i++)
            {
                if (gclass96_1[j].Nodes[i] != null && !gclass96_1[j].Nodes[i].IsLabelHidden() && AppHelpers.EqualsIgnoreCaseTrimmed(gclass96_1[j].Nodes[i].Caption, name))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Rereads a link shape and redraws any profile that shows it.
    /// </summary>
    internal void RefreshLinkShape(TGIS_Shape shape)
    {
        UpdateLinkShape(shape, true);
    }

    /// <summary>
    /// Reads link data from a shape and copies it into matching profile items. In each entry, the
    /// first visible conduit with the same caption is updated. Only if no conduit matches are the
    /// link lists of the visible nodes searched. There, every node holding a link with that caption
    /// gets its first such link updated. With redraw set, each update redraws the chart and
    /// refreshes the panel.
    /// </summary>
    internal void UpdateLinkShape(TGIS_Shape shape, bool redraw)
    {
        int i;

        ConduitLink item2 = new ConduitLink();
        if (!mainForm.ShapeReader.ReadLink(shape, item2))
        {
            return;
        }

        for (int j = 0; j < gclass96_1.Length; j++)
        {
            if (gclass96_1[j] != null && gclass96_1[j].Conduits != null)
            {
                for (i = 0; i < gclass96_1[j].Conduits.Count; i++)
                {
                    if (!gclass96_1[j].Conduits[i].IsLabelHidden() && AppHelpers.EqualsIgnoreCaseTrimmed(gclass96_1[j].Conduits[i].Caption, item2.Caption))
                    {
                        gclass96_1[j].Conduits[i].CopyFrom(item2);
                        if (redraw)
                        {
                            gclass96_1[j].DrawChart(null);
                            RefreshProfilePanel();
                        }
                        break;
                    }
                }

                // i reaches Conduits.Count only when the conduit loop ended without a match,
                // because a match breaks out early.
                if (i >= gclass96_1[j].Conduits.Count)
                {
                    for (i = 0; i < gclass96_1[j].Nodes.Count; i++)
                    {
                        NodeElevationData node = gclass96_1[j].Nodes[i];
                        if (node != null && node.Links != null && !node.IsLabelHidden())
                        {
                            int k;

                            for (k = 0; k < gclass96_1[j].Nodes[i].Links.Count; k++)
                            {
                                if (AppHelpers.EqualsIgnoreCaseTrimmed(gclass96_1[j].Nodes[i].Links[k].Caption, item2.Caption))
                                {
                                    break;
                                }
                            }

                            if (k >= gclass96_1[j].Nodes[i].Links.Count)
                            {
                                continue;
                            }

                            gclass96_1[j].Nodes[i].Links[k].CopyFrom(item2);
                            if (redraw)
                            {
                                gclass96_1[j].DrawChart(null);
                                RefreshProfilePanel();
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds link shapes in every profile entry, then repaints and updates the animation
    /// buttons. Every entry is assumed non-null here, since there is no null check.
    /// </summary>
    internal void RefreshAllGroups()
    {
        for (int i = 0; i < gclass96_1.Length; i++)
        {
            gclass96_1[i].RefreshLinkShapes();
        }
        pnlProfile.Refresh();
        UpdateAnimationCommands();
    }

    /// <summary>
    /// Same as RefreshAllGroups but rebuilds node shapes instead of link shapes.
    /// </summary>
    internal void ResetAllGroups()
    {
        for (int i = 0; i < gclass96_1.Length; i++)
        {
            gclass96_1[i].RefreshNodeShapes();
        }
        pnlProfile.Refresh();
        UpdateAnimationCommands();
    }

    /// <summary>
    /// Returns the time of the current animation frame as an OLE Automation date, counted in days
    /// from 30 December 1899. It returns 0.0 when there are no output results, the series lookup
    /// fails, the index is outside FrameTimes, or an exception is thrown.
    /// </summary>
    internal double GetCurrentTimeOADate()
    {
        int index = 0;
        DateTime item;
        double result;
        try
        {
            if (mainForm.OutputResults != null && TryGetSeriesValue(mainForm.OutputResults.TimeSeriesKey, ref index))
            {
                if (FrameTimes != null && index >= 0 && index < FrameTimes.Length)
                {
                    item = FrameTimes[index];
                    result = item.ToOADate();
                    return result;
                }
            }
            else
            {
                result = 0.0;
            }
        }
        catch
        {
        }
        return 0.0;
    }

    /// <summary>
    /// Limits the animation control to a date range. A start or end whose Year is 1, which is the
    /// value of default(DateTime), means "from the first" or "to the last" timestamp. Other dates
    /// are matched to the nearest timestamp with FindTimeIndex. The range is applied only when both
    /// indices were found and the end is not before the start.
    /// </summary>
    internal void SetTimelineRange(DateTime startTime, DateTime endTime)
    {
        int startIndex;
        int endIndex;
        if (FrameTimes != null)
        {
            if (this.gclass93_0.Timestamps != null)
            {
                if (startTime.Year == 1)
                {
                    startIndex = 0;
                }
                else
                {
                    startIndex = this.FindTimeIndex(startTime, 0, this.gclass93_0.Timestamps.Length - 1);
                }
                if (endTime.Year == 1)
                {
                    endIndex = this.gclass93_0.Timestamps.Length - 1;
                }
                else
                {
                    endIndex = this.FindTimeIndex(endTime, 0, this.gclass93_0.Timestamps.Length - 1);
                }

                if (startIndex >= 0 && endIndex >= 0 && endIndex >= startIndex)
                {
                    // The end index is lowered by one before it is passed to the control.
                    // SetTimelinePosition shifts its index the same way.
                    endIndex--;
                    this.AnimateControl.SetRange(startIndex, endIndex);
                }
            }
        }
    }

    /// <summary>
    /// Moves the animation to the timestamp nearest to the given time. Nothing happens if no index
    /// is found, or if the control's current value already equals the found index. The comparison
    /// is made before the index is lowered by one.
    /// </summary>
    internal void SetTimelinePosition(DateTime time)
    {
        int num;
        if (this.FrameTimes != null && this.gclass93_0.Timestamps != null)
        {
            num = this.FindTimeIndex(time, 0, this.gclass93_0.Timestamps.Length - 1);
            if (num < 0)
            {
                return;
            }

            if (this.AnimateControl.GetCurrentValue() == num)
            {
                return;
            }
            --num;
            this.AnimateControl.SetValueClamped(num);
        }
    }

    /// <summary>
    /// Recursive search for the timestamp index nearest to time, within the range low..high, which
    /// must be sorted ascending. Index 0 is never returned, because a low of 0 is raised to 1.
    /// Times before or after the range clamp to low or high. An exact hit returns the midpoint. A
    /// time between two neighbours returns whichever is closer in seconds, and a tie picks the
    /// later one. For example, with stamps at minutes 0, 10, 20, 30 and 40 and a time of 23: low=1,
    /// high=4, num=2. Since 20&lt;23&lt;30 and 3s&lt;7s, the result is 2.
    /// </summary>
    private int FindTimeIndex(DateTime time, int low, int high)
    {
        DateTime t;
        DateTime dateTime;
        int num;
        try
        {
            if (low == 0)
            {
                low = 1;
            }
            t = this.gclass93_0.Timestamps[low];
            if (time <= t)
            {
                return low;
            }
            t = this.gclass93_0.Timestamps[high];
            if (time >= t)
            {
                return high;
            }
            // The midpoint is computed as (high-low)/2+low, so the sum high+low is never formed.
            // For low=1 and high=4 this gives 2.
            num = (high - low) / 2 + low;
            t = this.gclass93_0.Timestamps[num];
            if (t == time)
            {
                return num;
            }
            // When the range has shrunk so the midpoint equals low, it cannot be split further,
            // and -1 reports no match.
            if (num == low)
            {
                return -1;
            }
            if (num < this.gclass93_0.Timestamps.Length - 1)
            {
                dateTime = this.gclass93_0.Timestamps[num + 1];
                if (t < time && time < dateTime)
                {
                    if ((time - t).TotalSeconds < (dateTime - time).TotalSeconds)
                    {
                        return num;
                    }
                    return num + 1;
                }
            }
            if (num > 0)
            {
                dateTime = this.gclass93_0.Timestamps[num - 1];
                if (dateTime < time && time < t)
                {
                    if ((time - dateTime).TotalSeconds < (t - time).TotalSeconds)
                    {
                        return num - 1;
                    }
                    return num;
                }
            }
            // Neither neighbour brackets the time, so the search goes on in the half holding it.
            // The midpoint is kept as a bound of that half.
            if (time < t)
            {
                return this.FindTimeIndex(time, low, num);
            }
            return this.FindTimeIndex(time, num, high);
        }
        catch
        {
        }
        return -1;
    }

    /// <summary>
    /// Resets the animation control so its maximum and its range span all timestamps, from 0 to
    /// Length-1. Errors are ignored, and nothing happens when there are no timestamps.
    /// </summary>
    internal void ResetTimeline()
    {
        try
        {
            if (this.gclass93_0.Timestamps == null)
            {
                return;
            }
            this.AnimateControl.SetMaximumAndClamp(this.gclass93_0.Timestamps.Length - 1);
            this.AnimateControl.SetRange(0, this.gclass93_0.Timestamps.Length - 1);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Picks the units label for results. It falls back to the project's flow units, or "No Result"
    /// when there is no project. When an output file is loaded, a function found in it replaces the
    /// label with its DataUnits. Which function is looked up depends on the engine type. If the
    /// lookup fails, the fallback is kept.
    /// </summary>
    public string GetResultUnits()
    {
        string result;
        if (mainForm.GetActiveProject() == null)
        {
            result = "No Result";
        }
        else
        {
            result = mainForm.GetActiveProject().GetFlowUnits();
        }
        FileType fileType = mainForm.GetContext().GetOutputFile();
        FunctionType functionType;
        if (fileType != null)
        {
            if (mainForm.IsEpanetEngine())
            {
                if (fileType.TryFindFunction(AppConstants.SaveMenuLabel, ModelConstants.LegacyProjectKey(), out functionType))
                {
                    result = functionType.DataUnits;
                }
            }
            else if (fileType.TryFindFunction(AppConstants.PrintMenuTitle, AppConstants.AddLabel, out functionType))
            {
                result = functionType.DataUnits;
            }
        }
        return result;
    }

    private void PropertiesCommand_Click(System.Object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        // Opens the properties popup for the current profile's settings, with no apply callback
        // and in single mode. The ?. operator passes null when there is no current profile.
        this.ShowPropertiesPopup(this.GetCurrentProfile()?.GetProfile(), this.barOptions, this.CommandSaveAs, null, false);
    }

    /// <summary>
    /// Edits the properties of one or more saved profile favorites in one popup. It does nothing
    /// for a null or empty list. The first favorite must be a TProfileFavorite, since its
    /// properties seed the popup. Overwrite is true when more than one favorite is given, and the
    /// popup runs in multiple mode then. After the popup call returns, the first favorite's
    /// properties are copied into every other TProfileFavorite in the list and applied through the
    /// applier.
    /// </summary>
    internal void ShowFavoriteProperties(List<BaseFavorite> favorites, StyledToolbar toolbar, NCommand command)
    {

        ProfileView.FavoriteMatchContext context = new ProfileView.FavoriteMatchContext();
        context.Owner = this;
        context.Favorites = favorites;
        if (context.Favorites == null || context.Favorites.Count == 0)
        {
            return;
        }
        context.Overwrite = (context.Favorites.Count > 1);
        TProfileFavorite profileFavorite;
        if ((profileFavorite = (context.Favorites[0] as TProfileFavorite)) != null)
        {
            ProfileView.FavoriteApplier applier = new ProfileView.FavoriteApplier();
            applier.FavoriteContext = context;
            // The matching indices are worked out before the popup opens, so ApplyProperties can
            // use them both from the popup and in the final call below.
            applier.MatchIndices = applier.FavoriteContext.FindFavoriteIndices();
            this.ShowPropertiesPopup(profileFavorite.Properties, toolbar, command, new Action<ProfileProperties>(applier.ApplyProperties), applier.FavoriteContext.Overwrite);
            for (int i = 1; i < applier.FavoriteContext.Favorites.Count; i++)
            {
                TProfileFavorite profileFavorite2;
                if ((profileFavorite2 = (applier.FavoriteContext.Favorites[i] as TProfileFavorite)) != null)
                {
                    // The third argument is the inverse of Overwrite. It is true only for a single
                    // favorite, in which case this loop does not run.
                    profileFavorite2.Properties.CopyFrom(profileFavorite.Properties, false, !applier.FavoriteContext.Overwrite);
                }
            }
            applier.ApplyProperties(profileFavorite.Properties);
        }
    }

    /// <summary>
    /// Shows DHGLProperties in a popup placed under the given toolbar command. It does nothing
    /// without output results or a current profile, or when MyPopup.CanActivate refuses. The click
    /// time is recorded in MyPopup.lastClickTime after Display returns. The hosted control and
    /// popup are then disposed in this method.
    /// </summary>
    private void ShowPropertiesPopup(ProfileProperties properties,
                            StyledToolbar toolbar,
                            NCommand command,
                            Action<ProfileProperties> onApply,
                            bool multiple)
    {
        NPopup nPopup;
        try
        {
            DHGLProperties control;
            if (mainForm.OutputResults != null && GetCurrentProfile() != null)
            {
                if (!MyPopup.CanActivate())
                {
                    return;
                }
                control = new DHGLProperties(properties, onApply, multiple);
                nPopup = mainForm.CreatePopup(this);
                nPopup.PlacementTarget = toolbar;
                control.popup = nPopup;
                // The horizontal offset is the command's left edge, so the popup lines up with the
                // button that opened it. The -2 pulls it up slightly.
                nPopup.PlacementInfo.Offset = new NPoint(command.VisualState.Bounds.Left, -2);
                nPopup.HostedControl = control;
                nPopup.Size = new NSize(control.Size);
                nPopup.Displayed += new EventHandler(OnPopupDisplayed);
                nPopup.Display();
                MyPopup.lastClickTime = System.DateTime.Now;
                control.Dispose();
                control = null;
                nPopup.Dispose();
                nPopup = null;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Once the popup is on screen, the hosted properties control is allowed to take focus with the
    /// Tab key.
    /// </summary>
    private void OnPopupDisplayed(object sender, EventArgs e)
    {
        DHGLProperties properties = (DHGLProperties)((NPopup)sender).HostedControl;
        properties.TabStop = true;
    }

    /// <summary>
    /// Toggles change-step mode. A running animation is stopped first by sending the play command's
    /// click. The graph receives the inverse of the new checked state. The profile index is then
    /// resynced and the panel repainted.
    /// </summary>
    private void ChangeStepToggle_Click(object sender, CommandEventArgs e)
    {
        try
        {
            if (IsPlaying)
            {
                this.AnimatePlayCommand_Click(sender, e);
            }
            this.ChangeStepToggle.Checked = !this.ChangeStepToggle.Checked;
            this.mainForm.Graph.SetChangeStepMode(!this.ChangeStepToggle.Checked);
            this.SyncProfileIndex();
            RefreshProfilePanel();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void ChooseProfileCommand_Click(System.Object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        ShowChooseProfileDialog();
    }

    /// <summary>
    /// Opens the profile chooser as a modal dialog and disposes it after it closes. Without an
    /// active project and output results, a message with a stop icon is shown instead.
    /// </summary>
    internal void ShowChooseProfileDialog()
    {
        FormChooseProfile ft;
        try
        {
            if (mainForm.GetActiveProject() != null && mainForm.OutputResults != null)
            {
                ft = new FormChooseProfile(this, mainForm);
                ft.ShowDialog();
                ft.Dispose();
            }
            else
            {
                FormMessage.ShowTextWithIcon(KeyStore.FirstKey, MessageBoxIcon.Hand);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Finds the saved profile that matches what is shown and selects it in gcontrol7_0. If none
    /// matches, the selection is cleared. Favorites with no link list match on ProfileLineName
    /// equal to the current ExportName plus equal properties. Others match when their
    /// '\r'-separated link list has the same captions, in the same order, as the visible conduits,
    /// and the properties are equal. The first match wins. Nothing is cleared when there is no
    /// current profile or project.
    /// </summary>
    internal void SelectMatchingProfile()
    {
        int j, i;
        List<string> list;
        char[] separator = new char[]
        {
            '\r'
        };
        if (GetCurrentProfile() != null && mainForm.GetActiveProject() != null)
        {
            if (mainForm.GetActiveProject().Profiles.Count > 0)
            {
                list = new List<string>();
                // Only conduits with visible labels are listed, so hidden ones are left out of the
                // comparison.
                for (j = 0; j < GetCurrentProfile().Conduits.Count; j++)
                {
                    if (!GetCurrentProfile().Conduits[j].IsLabelHidden())
                    {
                        list.Add(GetCurrentProfile().Conduits[j].Caption);
                    }
                }

                using (Dictionary<string, PCSWMM.User_Controls.TProfileFavorite>.ValueCollection.Enumerator enumerator = mainForm.GetActiveProject().Profiles.Values.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        PCSWMM.User_Controls.TProfileFavorite current = enumerator.Current;
                        if (current.ProfileLinks == null)
                        {
                            if (current.ProfileLineName == GetCurrentProfile().ExportName && GetCurrentProfile().GetProfile().Equals(current.Properties))
                            {
                                // isLoadingProfile is true only while SelectByName runs. It is
                                // reset before returning.
                                this.isLoadingProfile = true;
                                this.gcontrol7_0.SelectByName(current.Name);
                                this.isLoadingProfile = false;
                                return;
                            }
                        }
                        else
                        {
                            string[] array = current.ProfileLinks.Split(separator);
                            // A list of a different length cannot match, so the element-by-element
                            // comparison is skipped.
                            if (array.Length == list.Count)
                            {
                                bool flag = true;
                                for (i = 0; i < list.Count; i++)
                                {
                                    if (!AppHelpers.EqualsIgnoreCaseTrimmed(array[i], list[i]))
                                    {
                                        flag = false;
                                        break;
                                    }
                                }
                                if (flag && !GetCurrentProfile().GetProfile().Equals(current.Properties))
                                {
                                    flag = false;
                                }
                                if (flag)
                                {
                                    this.isLoadingProfile = true;
                                    this.gcontrol7_0.SelectByName(current.Name);
                                    this.isLoadingProfile = false;
                                    return;
                                }
                            }
                        }
                    }
                }
            }
            ClearProfileSelection();
        }
    }

    /// <summary>
    /// Clears the selector and resets LastSelectedIndex together, so both hold -1.
    /// </summary>
    internal void ClearProfileSelection()
    {
        this.gcontrol7_0.SetSelectedIndex(-1);
        this.LastSelectedIndex = -1;
    }

    /// <summary>
    /// Shows the copy popup only when output results exist and at least one profile entry has
    /// indices. Errors go to an error dialog.
    /// </summary>
    internal void RefreshIfHasData()
    {
        try
        {
            if (mainForm.OutputResults == null)
            {
                return;
            }
            if (HasAnyProfileLinks())
            {
                ShowCopyPopup();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// True when gclass96_1 exists and any non-null entry has at least one index. It returns false
    /// for a null array.
    /// </summary>
    internal bool HasAnyProfileLinks()
    {
        bool result = false;

        if (gclass96_1 == null)
        {
            return false;
        }

        for (int i = 0; i < gclass96_1.Length; i++)
        {
            if (gclass96_1[i] != null && gclass96_1[i].Indices.Count > 0)
            {
                result = true;
                break;
            }
        }
        return result;
    }

    private void RefreshCommand_Click(System.Object sender, CommandEventArgs e)
    {
        try
        {
            RefreshAfterLoad();
        }
        catch (System.Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void RedrawCommand_Click(System.Object sender, CommandEventArgs e)
    {
        RedrawProfiles();
    }

    /// <summary>
    /// Redraws by seeking to the next change, and shows any exception in a dialog.
    /// </summary>
    internal void RedrawProfiles()
    {
        try
        {
            SeekToNextChange();
        }
        catch (System.Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Resyncs the profile index with the results and repaints.
    /// </summary>
    private void SyncCommand_Click(System.Object sender, CommandEventArgs e)
    {
        try
        {
            SyncProfileIndex();
            RefreshProfilePanel();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void ResetViewCommand_Click(System.Object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        try
        {
            ResetAndRefresh();
        }
        catch (System.Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Returns the favorite for the current profile. It returns null when there is no project, the
    /// current profile has no indices, TryGetFavorite fails, or an exception is shown.
    /// </summary>
    private BaseFavorite GetSelectedFavorite2()
    {
        BaseFavorite result;
        try
        {
            if (mainForm.GetActiveProject() == null)
            {
                result = null;
            }
            else
            {
                TProfileFavorite tProfileFavorite;
                if (GetCurrentProfile() != null && GetCurrentProfile().Indices != null && GetCurrentProfile().Indices.Count > 0 && TryGetFavorite(out tProfileFavorite))
                {
                    result = tProfileFavorite;
                }
                else
                {
                    result = null;
                }
            }
        }
        catch (System.Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            result = null;
        }
        return result;
    }

    /// <summary>
    /// A single command that cancels profile editing while an edit is in progress, and deletes the
    /// current profile otherwise.
    /// </summary>
    private void OnToggleClick(object sender, CommandEventArgs e)
    {
        try
        {
            if (mainForm.GetProfileEditor().IsEditing())
            {
                mainForm.GetProfileEditor().CancelEditing();
            }
            else
            {
                DeleteCurrentProfile();
            }
        }
        catch (System.Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Back is allowed when history exists, the cursor SnapshotCount is past the first entry, and
    /// the profile dock is visible.
    /// </summary>
    public bool CanGoBack()
    {
        return this.DragSnapshots != null && this.DragSnapshots.Count > 0 && this.SnapshotCount > 0 && this.mainForm.ProfileDock.Visible;
    }

    /// <summary>
    /// Forward is allowed when the cursor is before the last history entry and the dock is visible.
    /// </summary>
    public bool CanGoForward()
    {
        return this.DragSnapshots != null && this.DragSnapshots.Count > 0 && this.SnapshotCount < this.DragSnapshots.Count - 1 && this.mainForm.ProfileDock.Visible;
    }


    /// <summary>
    /// Records the current view range in the zoom history, much like browser history. SnapshotCount
    /// is the cursor. Entries after the cursor are dropped before the new range is appended, and
    /// the cursor then moves to the end. A cursor of 0 clears the history. The first entry is then
    /// the full range 0..Count-1, unless the current range already is the full range. For example,
    /// [full, A, B] with cursor 1 becomes [full, A, C] with cursor 2.
    /// </summary>
    private void PushHistoryState()
    {
        DragSnapshot item;
        DragSnapshot fullRange;
        fullRange = new DragSnapshot(0, GetCurrentProfile().Indices.Count - 1);
        item = new DragSnapshot(GetCurrentProfile().startIndex, GetCurrentProfile().endIndex);
        if (this.SnapshotCount == 0)
        {
            this.DragSnapshots.Clear();
        }
        if (this.DragSnapshots.Count == 0)
        {
            if (item.Second != fullRange.Second || item.First != fullRange.First)
            {
                this.DragSnapshots.Add(fullRange);
            }
            this.DragSnapshots.Add(item);
        }
        else
        {
            for (int i = this.DragSnapshots.Count - 1; i > this.SnapshotCount; i--)
            {
                this.DragSnapshots.RemoveAt(i);
            }
            this.DragSnapshots.Add(item);
        }
        this.SnapshotCount = this.DragSnapshots.Count - 1;
        this.mainForm.RefreshCurrentView();
    }

    /// <summary>
    /// Steps the cursor back by one. ApplyHistoryState clamps it and applies the range.
    /// </summary>
    public void GoBack()
    {
        this.SnapshotCount--;
        this.ApplyHistoryState();
    }

    public void GoForward()
    {
        this.SnapshotCount++;
        this.ApplyHistoryState();
    }

    /// <summary>
    /// Applies the history entry at the cursor. The cursor is clamped to 0..Count-1, then the start
    /// is clamped to at least 0 and the end to the last index. The range is applied and redrawn
    /// only if end is greater than start. Otherwise the view stays as it was.
    /// </summary>
    private void ApplyHistoryState()
    {
        int startIndex,
        endIndex;
        try
        {
            if (this.SnapshotCount >= this.DragSnapshots.Count)
            {
                this.SnapshotCount = this.DragSnapshots.Count - 1;
            }
            if (this.SnapshotCount < 0)
            {
                this.SnapshotCount = 0;
            }
            if (this.SnapshotCount >= 0 && this.SnapshotCount < this.DragSnapshots.Count)
            {
                startIndex = this.DragSnapshots[this.SnapshotCount].First;
                endIndex = this.DragSnapshots[this.SnapshotCount].Second;
                if (startIndex < 0)
                {
                    startIndex = 0;
                }

                if (endIndex >= this.GetCurrentProfile().Indices.Count)
                {
                    endIndex = this.GetCurrentProfile().Indices.Count - 1;
                }
                if (endIndex > startIndex)
                {
                    this.GetCurrentProfile().startIndex = startIndex;
                    this.GetCurrentProfile().endIndex = endIndex;
                    this.ResetLayout();
                    RefreshProfilePanel();
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Handles the mouse wheel over the profile panel. With only Shift or only Control held, the
    /// view pans by 10% of the span, at least 2 steps, and the span is kept when the range hits an
    /// end. Without a modifier, it zooms about the node under the cursor: each side moves by 20% of
    /// its distance from that node. Both ends are then rounded up to even numbers and clamped to
    /// the profile, and the view is reset only when the range changed.
    /// </summary>
    internal void OnMouseWheelZoom(MouseEventArgs e)
    {
        int newStart,
        direction,
        index,
        startStep,
        count;
        bool shift;
        bool control;
        double shiftFactor,
        zoomFactor;
        int y,
        span,
        newEnd,
        step,
        x;
        if (GetCurrentProfile() != null && GetCurrentProfile().Indices != null && GetCurrentProfile().Indices.Count != 0 && GetCurrentProfile().Sections != null && GetCurrentProfile().Sections.Length != 0)
        {
            // Equality with ModifierKeys means the key must be held alone. Shift together with
            // Control matches neither case, so it zooms.
            shift = (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Shift);
            control = (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control);
            count = GetCurrentProfile().Indices.Count;
            try
            {
                x = e.X - this.spltMain.Location.X;
                y = e.Y - this.spltMain.Location.Y;
                if (x >= 0 && x <= this.pnlProfile.Width)
                {
                    if (y >= 0 && y <= this.pnlProfile.Height)
                    {
                        span = GetCurrentProfile().endIndex - GetCurrentProfile().startIndex;
                        if (e.Delta == 0)
                        {
                            direction = 0;
                        }
                        else
                        {
                            // Dividing Delta by its absolute value gives +1 or -1 for the wheel
                            // direction.
                            direction = e.Delta / System.Math.Abs(e.Delta);
                        }
                        if (shift || control)
                        {
                            shiftFactor = 0.1;
                            step = (int)((double)span * shiftFactor);
                            if (step < 2)
                            {
                                step = 2;
                            }
                            step *= direction;
                            // Example: 101 indices, range 20..60, span 40, scrolling up with
                            // Shift. The step is 4, giving 24..64. Near the end, the range is
                            // pinned to 60..100.
                            if (step > 0)
                            {
                                newEnd = GetCurrentProfile().endIndex + step;
                                if (newEnd < count)
                                {
                                    newStart = GetCurrentProfile().startIndex + step;
                                }
                                else
                                {
                                    newEnd = count - 1;
                                    newStart = newEnd - span;
                                }
                            }
                            else
                            {
                                newStart = GetCurrentProfile().startIndex + step;
                                if (newStart > 0)
                                {
                                    newEnd = GetCurrentProfile().endIndex + step;
                                }
                                else
                                {
                                    newStart = 0;
                                    newEnd = span;
                                }
                            }
                        }
                        else
                        {
                            zoomFactor = 0.2;
                            // Example: range 20..60, node 40 under the cursor, wheel up. Each side
                            // moves 4 (20*0.2), giving 24..56 as a zoom in. Wheel down gives
                            // 16..64.
                            index = GetCurrentProfile().FindNodeIndexAt(e.X);
                            startStep = System.Math.Abs(index - GetCurrentProfile().startIndex);
                            startStep = (int)((double)startStep * zoomFactor);
                            // For small distances the step is forced to 2. Zooming in does this
                            // only while the span is still over 2, so the range cannot collapse.
                            // Zooming out always uses at least 2.
                            if (startStep < 2)
                            {
                                if (GetCurrentProfile().endIndex - GetCurrentProfile().startIndex > 2 && direction > 0)
                                {
                                    startStep = 2;
                                }
                                else if (direction < 0)
                                {
                                    startStep = 2;
                                }
                            }
                            startStep *= direction;
                            step = System.Math.Abs(GetCurrentProfile().endIndex - index);
                            step = (int)((double)step * zoomFactor);
                            if (step < 2)
                            {
                                if (GetCurrentProfile().endIndex - GetCurrentProfile().startIndex > 2 && direction > 0)
                                {
                                    step = 2;
                                }
                                else if (direction < 0)
                                {
                                    step = 2;
                                }
                            }
                            step *= direction;
                            newStart = GetCurrentProfile().startIndex + startStep;
                            newEnd = GetCurrentProfile().endIndex - step;
                        }
                        // Integer division rounds odd values up to the next even number, for
                        // example 23 to 24. Negative odd values round toward zero, for example -3
                        // to -2, and the clamp below then sets them to 0.
                        newStart = (newStart + 1) / 2 * 2;
                        newEnd = (newEnd + 1) / 2 * 2;
                        // The end is kept at least 2 above the start, so the range never becomes
                        // empty before clamping.
                        if (newStart >= newEnd)
                        {
                            newEnd = newStart + 2;
                        }

                        if (newStart < 0)
                        {
                            newStart = 0;
                        }
                        if (newEnd > count - 1)
                        {
                            newEnd = count - 1;
                        }
                        if (newEnd > newStart)
                        {
                            if (!(newStart == GetCurrentProfile().startIndex) || !(newEnd == GetCurrentProfile().endIndex))
                            {
                                GetCurrentProfile().startIndex = newStart;
                                GetCurrentProfile().endIndex = newEnd;
                                ResetLayout();
                                RefreshProfilePanel();
                            }
                        }
                        // Command states are updated even when the range did not change.
                        UpdateCommandStates();
                    }
                }
            }
            catch (System.Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }
    }

    /// <summary>
    /// A middle-button double click resets the view, unless the share command is checked.
    /// </summary>
    private void pnlProfile_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
    {
        if (this.CommandShare.Checked)
        {
            return;
        }
        if (e.Button == MouseButtons.Middle)
        {
            ResetAndRefresh();
        }
    }

    /// <summary>
    /// Refills the profile selector with every saved profile of the active project, in the
    /// dictionary's enumeration order. It is left empty when there is no form or project.
    /// </summary>
    internal void ReloadProfileList()
    {
        gcontrol7_0.ItemList.Clear();
        if (mainForm != null && mainForm.GetActiveProject() != null)
        {
            List<BaseFavorite> l;

            l = new List<BaseFavorite>();
            foreach (var prof in mainForm.GetActiveProject().Profiles.Values)
            {
                l.Add(prof);
            }
            gcontrol7_0.SetFavorites(l);
        }
    }

    /// <summary>
    /// Can be called from any thread. Off the UI thread, the refresh is queued with BeginInvoke and
    /// runs later, without waiting for it.
    /// </summary>
    internal void RefreshProfileView()
    {
        if (this.InvokeRequired)
        {
            base.BeginInvoke(new Action(this.RefreshProfileViewCore));
            return;
        }
        this.RefreshProfileViewCore();
    }

    /// <summary>
    /// Revalidates the links of every profile entry. If none has indices left, playback is disabled
    /// and the selector is cleared, along with LastSelectedIndex. The panel is repainted in every
    /// case where the array exists.
    /// </summary>
    private void RefreshProfileViewCore()
    {
        if (this.gclass96_1 == null)
        {
            return;
        }
        for (int i = 0; i < this.gclass96_1.Length; i++)
        {
            this.gclass96_1[i].ValidateProfileLinks();
        }
        if (!this.HasAnyProfileLinks())
        {
            if (this.AnimatePlayCommand.Enabled)
            {
                this.AnimatePlayCommand.Enabled = false;
                this.UpdateAnimationCommands();
            }
            if (gcontrol7_0.GetSelectedIndex() >= 0)
            {
                ProfileSelector selector = gcontrol7_0;
                this.LastSelectedIndex = -1;
                selector.SetSelectedIndex(-1);
            }
        }
        this.pnlProfile.Refresh();
    }

}
