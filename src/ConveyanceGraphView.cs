/*
 * Shows a conveyance-versus-depth chart below an existing graph, with accept and reject buttons
 * and a toolbar menu underneath it. The constructor creates the chart, buttons and toolbar, places
 * them in the source graph's parent and wires their events. Bind must then be called with a
 * ConduitProfile before any button or menu command is used, because their handlers go through that
 * profile. Bind computes one list of depth breakpoints from the current transect and its branches,
 * and each series and annotation is sampled at those depths. Button and menu actions write YES or
 * NO flags or a distance filter through the profile, then save through the main form.
 */
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PCSWMM;

internal class ConveyanceGraphView
{
    /// <summary>
    /// Ascending depths shared by all series. Built in Bind and read by LoadData, BuildSeries and
    /// AddAnnotations.
    /// </summary>
    private List<float> depthSteps;
    private Pesgo conveyanceGraph;
    /// <summary>
    /// Flattened chart values holding one block of depthSteps.Count entries per subset: the current
    /// transect first, then each branch in order. BuildSeries rebuilds this list and depthValues
    /// together.
    /// </summary>
    private List<float> conveyanceValues;
    private List<float> depthValues;
    private ConduitProfile profile;
    private HighlightableButton acceptButton;
    private HighlightableButton rejectButton;
    private StyledToolbar toolbar;
    /// <summary>
    /// Root of the toolbar drop-down; CreateToolbar hangs the other commands beneath it.
    /// </summary>
    private DefaultSizeCommand menuCommand;
    private DefaultSizeCommand filterCommand;
    private DefaultSizeCommand filterHalfCommand;
    private DefaultSizeCommand filterOneCommand;
    private DefaultSizeCommand filterTwoCommand;
    private DefaultSizeCommand filterOneHalfCommand;
    private DefaultSizeCommand acceptAllCommand;
    private DefaultSizeCommand rejectAllCommand;
    private DefaultSizeCommand viewCommand;
    private DefaultSizeCommand absoluteViewCommand;
    private DefaultSizeCommand relativeViewCommand;

    /// <summary>
    /// Height a caller should keep free below the graph: the layout gap plus the taller of the
    /// toolbar and the reject button, or only the gap before those controls exist.
    /// </summary>
    internal int ReservedHeight()
    {
        int result = LayoutHelpers.ControlGap;
        if (toolbar != null && rejectButton != null)
        {
            result += Math.Max(toolbar.Height, rejectButton.Height);
        }
        return result;
    }

    internal bool IsRelativeViewChecked()
    {
        // False if the command has not been created yet.
        return relativeViewCommand != null && relativeViewCommand.Checked;
    }

    internal ConveyanceGraphView(Pesgo sourceGraph)
    {
        CreateControls(sourceGraph);
    }

    internal void Bind(Pesgo sourceGraph, ConduitProfile conduitProfile)
    {
        profile = conduitProfile;
        MatchGraph(sourceGraph);
        profile.IsActive = true;
        // Breakpoints must exist before ConfigureGraph runs, because LoadData sizes the chart's
        // point count and builds every series from them.
        depthSteps = ComputeBreakpoints(profile.CurrentTransect, profile.branches);
        ConfigureGraph();
        UpdateButtonStates();
        // The buttons share a parent with the chart, so this matches that container's background
        // to the source graph.
        acceptButton.Parent.BackColor = sourceGraph.BackColor;
    }

    /// <summary>
    /// Builds ascending depths in two bands: finer steps from zero up to a low-percentile depth,
    /// then coarser steps up to the deepest section. For positive depths 2, 4, 6, 8 and 30,
    /// minDepth is 4 and maxDepth is 30. RoundStep(4) gives 0.4, so steps run 0.4, 0.8 and on up to
    /// about 4. RoundStep(26) then gives 2, so they continue by 2 up to about 30.
    /// </summary>
    internal static List<float> ComputeBreakpoints(ChannelSection current, List<ChannelSection> branches)
    {
        List<float> breakpoints = new List<float>();
        GetDepthRange(current, branches, out var minDepth, out var maxDepth);
        float firstStep = RoundStep(minDepth);
        AppendSteps(breakpoints, firstStep, minDepth);
        float secondStep = RoundStep(maxDepth - minDepth);
        // The second band never uses a finer step than the first. With only one positive depth,
        // maxDepth is 0, so the difference rounds to the 0.01 floor. This check lifts it to
        // firstStep, and AppendSteps then adds nothing.
        if (secondStep < firstStep)
        {
            secondStep = firstStep;
        }
        AppendSteps(breakpoints, secondStep, maxDepth);
        return breakpoints;
    }

    /// <summary>
    /// Picks a step of about a tenth of the depth, cut to its leading whole, tenth or hundredth
    /// digit and capped at 5. For example, 120 gives 5, 37 gives 3, 4 gives 0.4 and 0.35 gives
    /// 0.03. Any depth whose tenth is under 0.01, including zero or negative input, gives 0.01.
    /// </summary>
    internal static float RoundStep(float depth)
    {
        float step = depth / 10f;
        if (step > 5f)
        {
            return 5f;
        }
        int wholeStep = (int)step;
        if (wholeStep > 0)
        {
            return wholeStep;
        }
        wholeStep = (int)(step * 10f);
        if (wholeStep > 0)
        {
            return (float)wholeStep / 10f;
        }
        wholeStep = (int)(step * 100f);
        if (wholeStep > 0)
        {
            return (float)wholeStep / 100f;
        }
        return 0.01f;
    }

    /// <summary>
    /// Appends multiples of step, continuing from the last depth already in the list (or from 0),
    /// and stops before the first value above limit. A non-positive step adds nothing, which also
    /// keeps the loop from never ending.
    /// </summary>
    private static void AppendSteps(List<float> steps, float step, float limit)
    {
        if (step > 0f)
        {
            float depth = ((steps.Count > 0) ? steps[steps.Count - 1] : 0f);
            while (true)
            {
                depth += step;
                if (depth > limit)
                {
                    break;
                }
                steps.Add(depth);
            }
        }
    }

    /// <summary>
    /// Collects the positive plot depths of the current section and each branch and sorts them. The
    /// value at the 20 percent index becomes minDepth and the largest becomes maxDepth. With five
    /// depths the index is 5 * 20 / 100 = 1, the second smallest. An empty list leaves both at 0.
    /// With a single depth, minDepth is that depth but maxDepth is 0, because the last-index test
    /// needs at least two entries.
    /// </summary>
    private static void GetDepthRange(ChannelSection current, List<ChannelSection> branches, out float minDepth, out float maxDepth)
    {
        List<double> depths = new List<double>();
        if (current != null)
        {
            double depth = current.MaxDepthForConveyancePlot;
            if (depth > 0.0)
            {
                depths.Add(depth);
            }
        }
        foreach (ChannelSection item in branches)
        {
            double branchDepth = item.MaxDepthForConveyancePlot;
            if (branchDepth > 0.0)
            {
                depths.Add(branchDepth);
            }
        }
        depths.Sort();
        int percentileIndex = depths.Count * 20 / 100;
        if (percentileIndex >= 0 && percentileIndex < depths.Count)
        {
            minDepth = (float)depths[percentileIndex];
        }
        else
        {
            minDepth = 0f;
        }
        percentileIndex = depths.Count - 1;
        if (percentileIndex > 0)
        {
            maxDepth = (float)depths[percentileIndex];
        }
        else
        {
            maxDepth = 0f;
        }
    }

    private void CreateControls(Pesgo sourceGraph)
    {
        conveyanceGraph = new Pesgo();
        conveyanceGraph.Name = "graphConveyance";
        // The chart must be in the parent's controls before CreateToolbar, CreateButtons and
        // AttachEvents run, since each of them reaches the parent through conveyanceGraph.Parent.
        sourceGraph.Parent.Controls.Add(conveyanceGraph);
        conveyanceGraph.Size = sourceGraph.Size;
        // Placed directly under the source graph; Bind later realigns it through MatchGraph.
        conveyanceGraph.Location = new Point(0, sourceGraph.Bottom);
        CreateToolbar();
        CreateButtons();
        AttachEvents();
        ApplyLocalizedText();
    }

    /// <summary>
    /// Builds the drop-down tree. The menu holds a filter submenu (0.5, 1, 1.5 and 2), accept all,
    /// reject all, and a view submenu with absolute (checked at start) and relative modes.
    /// </summary>
    private void CreateToolbar()
    {
        toolbar = new StyledToolbar();
        toolbar.DefaultCommandStyle = CommandStyle.ToolBarCheckButton;
        menuCommand = new DefaultSizeCommand();
        menuCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.menu16;
        menuCommand.Properties.ShowArrowStyle = ShowArrowStyle.WhenActive;
        toolbar.Commands.Add(menuCommand);
        filterCommand = new DefaultSizeCommand();
        menuCommand.Commands.Add(filterCommand);
        filterHalfCommand = new DefaultSizeCommand();
        filterCommand.Commands.Add(filterHalfCommand);
        filterOneCommand = new DefaultSizeCommand();
        filterCommand.Commands.Add(filterOneCommand);
        filterOneHalfCommand = new DefaultSizeCommand();
        filterCommand.Commands.Add(filterOneHalfCommand);
        filterTwoCommand = new DefaultSizeCommand();
        filterCommand.Commands.Add(filterTwoCommand);
        acceptAllCommand = new DefaultSizeCommand();
        menuCommand.Commands.Add(acceptAllCommand);
        rejectAllCommand = new DefaultSizeCommand();
        menuCommand.Commands.Add(rejectAllCommand);
        viewCommand = new DefaultSizeCommand();
        // Starts a new group so the view submenu stands apart from the flag commands.
        viewCommand.Properties.BeginGroup = true;
        menuCommand.Commands.Add(viewCommand);
        absoluteViewCommand = new DefaultSizeCommand();
        absoluteViewCommand.Checked = true;
        viewCommand.Commands.Add(absoluteViewCommand);
        relativeViewCommand = new DefaultSizeCommand();
        viewCommand.Commands.Add(relativeViewCommand);
        ((Control)conveyanceGraph).Parent.Controls.Add(toolbar);
    }

    private void CreateButtons()
    {
        acceptButton = new HighlightableButton();
        ((ButtonBase)acceptButton).Image = PCSWMM.Properties.Resources._16_commit;
        ((ButtonBase)acceptButton).TextImageRelation = TextImageRelation.ImageBeforeText;
        ((Control)conveyanceGraph).Parent.Controls.Add(acceptButton);
        rejectButton = new HighlightableButton();
        ((ButtonBase)rejectButton).Image = PCSWMM.Properties.Resources._16_remove;
        ((ButtonBase)rejectButton).TextImageRelation = TextImageRelation.ImageBeforeText;
        ((Control)conveyanceGraph).Parent.Controls.Add(rejectButton);
    }

    /// <summary>
    /// Marks arrow keys as input keys so the control receives them instead of WinForms using them
    /// to move focus, then forwards them to the transect manager's layer settings. The chart and
    /// both buttons share this handler.
    /// </summary>
    private void Graph_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
    {
        if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
        {
            e.IsInputKey = true;
            AppContext.MainForm.GetTransectManager().layerSettings.ProcessKey(e.KeyCode);
        }
    }

    internal void ApplyLocalizedText()
    {
        filterCommand.Properties.Text = Localizer2.GetLocalizedString("10005");
        filterOneCommand.Properties.Text = Localizer2.GetLocalizedString("10006");
        filterTwoCommand.Properties.Text = Localizer2.GetLocalizedString("10007");
        filterOneHalfCommand.Properties.Text = Localizer2.GetLocalizedString("10008");
        // The half-distance label comes from the one-distance label with its 1 replaced by 0.5,
        // not from a resource of its own.
        filterHalfCommand.Properties.Text = filterOneCommand.Properties.Text.Replace("1", "0.5");
        acceptAllCommand.Properties.Text = Localizer2.GetLocalizedString("10009");
        rejectAllCommand.Properties.Text = Localizer2.GetLocalizedString("10010");
        viewCommand.Properties.Text = Localizer2.GetLocalizedString("10011");
        absoluteViewCommand.Properties.Text = Localizer2.GetLocalizedString("10012");
        relativeViewCommand.Properties.Text = Localizer2.GetLocalizedString("10013");
        ((Control)acceptButton).Text = Localizer2.GetLocalizedString("1040");
        acceptButton.ButtonProperties.TooltipInfo.ContentText = Localizer2.GetLocalizedString("10014");
        ((Control)rejectButton).Text = Localizer2.GetLocalizedString("4177");
        rejectButton.ButtonProperties.TooltipInfo.ContentText = Localizer2.GetLocalizedString("10015");
    }

    /// <summary>
    /// Also hooks the parent's SizeChanged event, so the buttons and toolbar are laid out again
    /// whenever the container resizes.
    /// </summary>
    private void AttachEvents()
    {
        ((Control)acceptButton).Click += acceptButton_Click;
        ((Control)rejectButton).Click += rejectButton_Click;
        filterHalfCommand.Click += filterHalfCommand_Click;
        filterOneCommand.Click += filterOneCommand_Click;
        filterTwoCommand.Click += filterTwoCommand_Click;
        filterOneHalfCommand.Click += filterOneHalfCommand_Click;
        acceptAllCommand.Click += acceptAllCommand_Click;
        rejectAllCommand.Click += rejectAllCommand_Click;
        absoluteViewCommand.Click += absoluteViewCommand_Click;
        relativeViewCommand.Click += relativeViewCommand_Click;
        ((Control)conveyanceGraph).Parent.SizeChanged += Parent_SizeChanged;
        ((Control)rejectButton).PreviewKeyDown += Graph_PreviewKeyDown;
        ((Control)acceptButton).PreviewKeyDown += Graph_PreviewKeyDown;
        ((Control)conveyanceGraph).PreviewKeyDown += Graph_PreviewKeyDown;
    }

    private void Parent_SizeChanged(object sender, EventArgs e)
    {
        LayoutControls();
    }

    private void filterHalfCommand_Click(object sender, CommandEventArgs e)
    {
        ApplyFilter(0.5);
    }

    private void filterOneCommand_Click(object sender, CommandEventArgs e)
    {
        ApplyFilter(1.0);
    }

    private void filterTwoCommand_Click(object sender, CommandEventArgs e)
    {
        ApplyFilter(2.0);
    }

    private void filterOneHalfCommand_Click(object sender, CommandEventArgs e)
    {
        ApplyFilter(1.5);
    }

    /// <summary>
    /// Filters the profile by the given distance and then saves. Any exception from either step
    /// appears in an error dialog, and SaveAll is skipped if the filter throws.
    /// </summary>
    private void ApplyFilter(double distance)
    {
        try
        {
            profile.ApplyDistanceFilter(distance);
            EnsureFocus();
            AppContext.MainForm.SaveAll();
        }
        catch (Exception e)
        {
            AppHelpers.ShowErrorDialog(e, null);
        }
    }

    private void acceptAllCommand_Click(object sender, CommandEventArgs e)
    {
        SetFlagForAll("YES");
    }

    private void rejectAllCommand_Click(object sender, CommandEventArgs e)
    {
        SetFlagForAll("NO");
    }

    /// <summary>
    /// Applies the value to each uid that GetAllUids returns. Unlike SetFlagForCurrent, it also
    /// resets focus before saving.
    /// </summary>
    private void SetFlagForAll(string value)
    {
        try
        {
            List<long> uids = profile.GetAllUids();
            profile.SetFieldValue(uids, value);
            EnsureFocus();
            AppContext.MainForm.SaveAll();
        }
        catch (Exception e)
        {
            AppHelpers.ShowErrorDialog(e, null);
        }
    }

    /// <summary>
    /// Leaves focus alone when either button or the chart already has it. Otherwise it moves focus
    /// to the accept button, one of the three controls whose PreviewKeyDown handles arrow keys.
    /// </summary>
    private void EnsureFocus()
    {
        if (!((Control)acceptButton).Focused && !((Control)rejectButton).Focused)
        {
            if (((Control)conveyanceGraph).Focused)
            {
                return;
            }
            ((Control)acceptButton).Focus();
        }
    }

    /// <summary>
    /// The two view commands are toggled by hand so that exactly one is checked; the profile then
    /// redraws its chart.
    /// </summary>
    private void absoluteViewCommand_Click(object sender, CommandEventArgs e)
    {
        absoluteViewCommand.Checked = true;
        relativeViewCommand.Checked = false;
        profile.RenderChart();
    }

    private void relativeViewCommand_Click(object sender, CommandEventArgs e)
    {
        absoluteViewCommand.Checked = false;
        relativeViewCommand.Checked = true;
        profile.RenderChart();
    }

    private void rejectButton_Click(object sender, EventArgs e)
    {
        SetFlagForCurrent("NO");
    }

    private void acceptButton_Click(object sender, EventArgs e)
    {
        SetFlagForCurrent("YES");
    }

    /// <summary>
    /// Flags only the profile's current uids with YES or NO and saves. Errors appear in an error
    /// dialog.
    /// </summary>
    private void SetFlagForCurrent(string value)
    {
        try
        {
            List<long> uids = profile.GetCurrentUids();
            profile.SetFieldValue(uids, value);
            AppContext.MainForm.SaveAll();
        }
        catch (Exception e)
        {
            AppHelpers.ShowErrorDialog(e, null);
        }
    }

    /// <summary>
    /// Copies the back color and size, places the chart directly under the source graph at its left
    /// edge, and lays the buttons and toolbar out again.
    /// </summary>
    private void MatchGraph(Pesgo sourceGraph)
    {
        ((PEBase)conveyanceGraph).BackColor = ((PEBase)sourceGraph).BackColor;
        ((Control)conveyanceGraph).Size = ((Control)sourceGraph).Size;
        ((Control)conveyanceGraph).Location = new Point(((Control)sourceGraph).Location.X, ((Control)sourceGraph).Bounds.Bottom);
        LayoutControls();
    }

    /// <summary>
    /// The buttons sit at the left and the toolbar at the chart's right edge, each centered
    /// vertically in the strip between the chart's bottom and the parent's bottom. With a parent
    /// 500 high, the chart's bottom at 440 and a toolbar 24 high, the toolbar's top is (500 - 440 -
    /// 24) / 2 + 440 = 458.
    /// </summary>
    private void LayoutControls()
    {
        int location_Y = ButtonTop();
        ((Control)acceptButton).Location = new Point(LayoutHelpers.ControlGap, location_Y);
        ((Control)rejectButton).Location = new Point(((Control)acceptButton).Bounds.Right + LayoutHelpers.ControlGap, location_Y);
        location_Y = (((Control)conveyanceGraph).Parent.Height - ((Control)conveyanceGraph).Bounds.Bottom - toolbar.Height) / 2 + ((Control)conveyanceGraph).Bounds.Bottom;
        ((Control)toolbar).Location = new Point(((Control)conveyanceGraph).Bounds.Right - toolbar.Width, location_Y);
    }

    /// <summary>
    /// Uses the same centering as the toolbar but with the accept button's height; both buttons
    /// share this top.
    /// </summary>
    private int ButtonTop()
    {
        return (((Control)conveyanceGraph).Parent.Height - ((Control)conveyanceGraph).Bounds.Bottom - ((Control)acceptButton).Height) / 2 + ((Control)conveyanceGraph).Bounds.Bottom;
    }

    /// <summary>
    /// Labels and data are set before the chart is shown, and the zoom is undone and the control
    /// refreshed last, so the new data is drawn at full extent.
    /// </summary>
    private void ConfigureGraph()
    {
        AttributesControl.SetCrossSectionTitles(conveyanceGraph, string.Empty, string.Empty);
        FormTransect.ApplyChartSettings(conveyanceGraph);
        SetLabels();
        LoadData();
        conveyanceGraph.PeLegend.Show = false;
        conveyanceGraph.PeGrid.Configure.ManualScaleControlX = ManualScaleControl.None;
        conveyanceGraph.PeGrid.Configure.ManualScaleControlY = ManualScaleControl.None;
        conveyanceGraph.PePlot.Method = SGraphPlottingMethod.Line;
        conveyanceGraph.PePlot.MarkDataPoints = false;
        GigaChart.ApplyStandardRendering(conveyanceGraph);
        ((Control)conveyanceGraph).Visible = true;
        ((FunctionItems)conveyanceGraph.PeFunction).ReinitializeResetImage();
        ((GraphFunctionItems)conveyanceGraph.PeFunction).UndoZoom();
        ((Control)conveyanceGraph).Refresh();
    }

    private void SetLabels()
    {
        string units = AppContext.MainForm.GetUnitsText();
        ((TextItems)conveyanceGraph.PeString).SubTitle = string.Empty;
        ((BaseGraphTextItems)conveyanceGraph.PeString).YAxisLabel = AppConstants.ConnectionLabel + " (" + units + ")";
        ((BaseGraphTextItems)conveyanceGraph.PeString).XAxisLabel = Localizer2.GetLocalizedString("10016");
    }

    /// <summary>
    /// Subsets is one for the current transect plus one per branch, and Points is the breakpoint
    /// count. The flat arrays from BuildSeries therefore hold Subsets * Points values in subset
    /// order. For example, two branches and 12 breakpoints give 3 subsets and 36 values in each
    /// array.
    /// </summary>
    private void LoadData()
    {
        BuildSeries();
        ((DataItems)conveyanceGraph.PeData).Subsets = profile.branches.Count + 1;
        ((DataItems)conveyanceGraph.PeData).Points = depthSteps.Count;
        // Each flat array goes to the chart in a single call through its native handle.
        Api.PEvsetW(((SpecialItems)conveyanceGraph.PeSpecial).HObject, 2135, conveyanceValues.ToArray(), conveyanceValues.Count);
        Api.PEvsetW(((SpecialItems)conveyanceGraph.PeSpecial).HObject, 2140, depthValues.ToArray(), depthValues.Count);
        SetSubsetStyles();
        AddAnnotations();
    }

    /// <summary>
    /// Subset 0 is the current transect, drawn in a fixed blue. Subset i is branch i - 1, drawn in
    /// grey when that branch HasFlag and in ConduitProfile.DefaultColor otherwise. Every subset
    /// uses a thin solid line.
    /// </summary>
    private void SetSubsetStyles()
    {
        Color color = Color.FromArgb(51, 102, 204);
        conveyanceGraph.PeGrid.WorkingAxis = 0;
        for (int i = 0; i < profile.branches.Count + 1; i++)
        {
            if (i > 0)
            {
                if (profile.branches[i - 1].HasFlag)
                {
                    ((ColorItems)conveyanceGraph.PeColor).SubsetColors[i] = Color.Gray;
                }
                else
                {
                    ((ColorItems)conveyanceGraph.PeColor).SubsetColors[i] = ConduitProfile.DefaultColor;
                }
            }
            else
            {
                ((ColorItems)conveyanceGraph.PeColor).SubsetColors[i] = color;
            }
            ((PlotItems)conveyanceGraph.PePlot).SubsetLineTypes[i] = LineType.ThinSolid;
        }
    }

    /// <summary>
    /// Places one marker on the current transect's curve at each breakpoint up to its plot depth.
    /// Because the list is ascending, the loop stops at the first breakpoint above that depth. The
    /// first marker uses a different type from the rest, and no marker carries text.
    /// </summary>
    private void AddAnnotations()
    {
        int annotationIndex = 0;
        int num2 = 87;
        Color color = Color.FromArgb(51, 102, 204);
        for (int i = 0; i < depthSteps.Count && !(depthSteps[i] > profile.CurrentTransect.MaxDepthForConveyancePlot); i++)
        {
            conveyanceGraph.PeAnnotation.Graph.X[annotationIndex] = profile.CurrentTransect.ComputeConveyance(depthSteps[i]);
            conveyanceGraph.PeAnnotation.Graph.Y[annotationIndex] = depthSteps[i];
            if (i == 0)
            {
                conveyanceGraph.PeAnnotation.Graph.Type[annotationIndex] = num2;
            }
            else
            {
                conveyanceGraph.PeAnnotation.Graph.Type[annotationIndex] = 45;
            }
            conveyanceGraph.PeAnnotation.Graph.Color[annotationIndex] = color;
            conveyanceGraph.PeAnnotation.Graph.Text[annotationIndex] = "";
            annotationIndex++;
        }
    }

    /// <summary>
    /// Rebuilds both arrays from scratch: the current transect first, then each branch in list
    /// order. This matches the subset order that SetSubsetStyles colors.
    /// </summary>
    private void BuildSeries()
    {
        conveyanceValues = new List<float>();
        depthValues = new List<float>();
        AddSeries(profile.CurrentTransect);
        foreach (ChannelSection item in profile.branches)
        {
            AddSeries(item);
        }
    }

    /// <summary>
    /// Adds exactly depthSteps.Count entries per section so each subset lines up with Points.
    /// Depths beyond the section's plot depth are filled with -99999 in both arrays rather than
    /// skipped.
    /// </summary>
    private void AddSeries(ChannelSection section)
    {
        for (int i = 0; i < depthSteps.Count; i++)
        {
            if (depthSteps[i] <= section.MaxDepthForConveyancePlot)
            {
                depthValues.Add(depthSteps[i]);
                conveyanceValues.Add(section.ComputeConveyance(depthSteps[i]));
            }
            else
            {
                depthValues.Add(-99999.0f);
                conveyanceValues.Add(-99999.0f);
            }
        }
    }

    /// <summary>
    /// Highlights accept when the profile is flagged and reject otherwise, so exactly one button
    /// shows as highlighted.
    /// </summary>
    private void UpdateButtonStates()
    {
        if (profile.IsFlagged)
        {
            acceptButton.SetHighlighted(true);
            rejectButton.SetHighlighted(false);
        }
        else
        {
            acceptButton.SetHighlighted(false);
            rejectButton.SetHighlighted(true);
        }
        acceptButton.Refresh();
        rejectButton.Refresh();
    }

    internal void SetVisible(bool visible)
    {
        // One chained assignment shows or hides both buttons and the toolbar together with the
        // chart.
        rejectButton.Visible = toolbar.Visible = (acceptButton.Visible = visible);
        conveyanceGraph.Visible = visible;
    }
}
