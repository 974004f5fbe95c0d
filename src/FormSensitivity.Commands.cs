/*
 * Handles the sensitivity form's commands. Clicking a chart point selects a matching row in the
 * events table. Toolbar toggles redraw the views, and a drop-down menu copies chart data text,
 * bitmap or metafile images of the selected chart, or tab text to the clipboard. Each export calls
 * GetExportSize, then PrepareChartForExport, then renders, then calls RestoreChartAfterExport;
 * Prepare stores the chart's on-screen size in progressValue and progressMax so Restore can put it
 * back. Track-bar moves are kept on undoStack and redoStack, with rapid moves merged. Saved
 * entries restore track-bar values and can swap the loaded file type.
 */
using Gigasoft.ProEssentials.EventArg;
using Nevron.UI;
using Nevron.UI.WinForm.Docking;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using Gigasoft.ProEssentials.Enums;
using Nevron.GraphicsCore;
using Gigasoft.ProEssentials;

public partial class FormSensitivity : Form
{

    /// <summary>
    /// Raised when a point is clicked in a plot.
    /// </summary>
    private void OnDataHotSpot(object sender, DataHotSpotEventArgs e)
    {
        // Any exception is written to the console and swallowed, so a failed click never reaches
        // the user.
        try
        {
            Pesgo pePlot = (Pesgo)sender;
            Control parent = pePlot.Parent;
            if (parent == null) return;
            // The parent's Tag must hold a boxed int; a null or non-int Tag throws and lands in
            // the catch. An index outside plotInfo leaves info null, so the click does nothing.
            int index = (int)parent.Tag;
            SensitivityChartPanel info = null;
            if (index >= 0 && index < plotInfo.Length) info = plotInfo[index];
            if (SelectedColumnKinds != null && SelectedColumnKinds.Count > 0 && info != null)
            {
                // Only panels in the Value2 view mode react. The clicked panel is activated first
                // when it is not already the selected one.
                if (info.GetViewMode() == ScaleUnit.Value2)
                {
                    if (info != GetSelectedPanel()) info.Activate();
                    // The clicked point's x and y become the two values that are looked up in the
                    // events table.
                    float x = pePlot.PeData.X[e.SubsetIndex, e.PointIndex];
                    float y = pePlot.PeData.Y[e.SubsetIndex, e.PointIndex];
                    string subsetLabel = pePlot.PeString.SubsetLabels[e.SubsetIndex];
                    int attKind;
                    // The subset label is compared with three strings in turn, giving kind 2, 0 or
                    // 1, and 3 when none match. This kind is then searched for in
                    // SelectedColumnKinds.
                    if (subsetLabel == GetExtension()) attKind = 2;
                    else if (subsetLabel == GetSrtcPath()) attKind = 0;
                    else if (subsetLabel == GetDataFolder()) attKind = 1;
                    else attKind = 3;
                    // Rows start at 4, and each plot type after the first is shifted by one block
                    // of SelectedColumnKinds.Count rows. With 3 selected kinds, Min starts at 7,
                    // Mean at 10, Total at 13, and any other type stays at 4.
                    int startRow = 4;
                    if (info.SelectedPlotType == PlotType.Min) startRow += SelectedColumnKinds.Count;
                    if (info.SelectedPlotType == PlotType.Mean) startRow += (SelectedColumnKinds.Count * 2);
                    if (info.SelectedPlotType == PlotType.Total) startRow += (SelectedColumnKinds.Count * 3);
                    int rowRunoff = -1;
                    int rowAttribute = -1;
                    // Kind 1 always sets the runoff row; any other kind equal to attKind sets the
                    // attribute row. A later match overwrites an earlier one. When attKind is 1,
                    // the first branch takes every match, so rowAttribute stays -1.
                    for (int i = 0; i < SelectedColumnKinds.Count; i++)
                    {
                        if (SelectedColumnKinds[i] == 1) rowRunoff = i + startRow;
                        else if (SelectedColumnKinds[i] == attKind) rowAttribute = i + startRow;
                    }
                    // Both rows must be found. x is matched in the runoff row and y in the
                    // attribute row.
                    if (rowRunoff >= 0 && rowAttribute >= 0)
                    {
                        eventsManager.SelectRowByValues(x, rowRunoff, y, rowAttribute);
                    }
                    return;
                }
            }
        }
        catch (Exception e1)
        {
            Console.Write(e1.ToString());
        }
    }

    /// <summary>
    /// After the busy check, this handler only reloads files, filters the tree and recomputes
    /// command states. MoveDownCommand_Click below does the same.
    /// </summary>
    private void MoveUpCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        if (WarnIfBusy()) return;
        UpdateCommandStates();
    }

    /// <summary>
    /// Shows a hand-icon message and returns true while ChartOptions.isDirty is set; callers return
    /// at once on true.
    /// </summary>
    bool WarnIfBusy()
    {
        if (ChartOptions.isDirty)
        {
            FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("6302") + "\r\n\r\n" + Localizer2.GetLocalizedString("6303"), Localizer2.GetLocalizedString("6249"), MessageBoxIcon.Hand);
            return true;
        }
        return false;
    }

    private void MoveDownCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        if (WarnIfBusy()) return;
        UpdateCommandStates();
    }

    /// <summary>
    /// Reopens the graph files, refilters the options tree, then enables the three commands
    /// together only when ChartOptions has selected names. Any exception goes to the error dialog.
    /// </summary>
    void UpdateCommandStates()
    {
        try
        {
            MainForm.Graph.OpenFiles(false);
            ChartOptions.FilterTree();
            FilterTreeCommand.Enabled = BackStepCommand.Enabled = ApplyCommand3.Enabled = ChartOptions.HasSelectedNames;
        }
        catch (Exception e) { AppHelpers.ShowErrorDialog(e, null); }
    }

    /// <summary>
    /// Counts checked items in a three-level tree. An unchecked top or middle node skips its whole
    /// subtree. A checked middle node with no children counts as one; otherwise each checked child
    /// counts as one.
    /// </summary>
    void UpdateSummary()
    {
        int count = 0;
        try
        {
            for (int i = 0; i < lstAttributes.Nodes.Count; i++)
            {
                TreeNode tnExpanded = lstAttributes.Nodes[i];
                if (tnExpanded.Checked == false) continue;
                for (int j = 0; j < tnExpanded.Nodes.Count; j++)
                {
                    TreeNode tnAttribute = tnExpanded.Nodes[j];
                    if (tnAttribute.Checked == false) continue;
                    if (tnAttribute.Nodes.Count == 0) count += 1;
                    else
                    {
                        foreach (TreeNode tnLocation in tnAttribute.Nodes)
                        {
                            if (!tnLocation.Checked) continue;
                            count += 1;
                        }
                    }
                }
            }

            lblSummary.Text = Localizer2.GetLocalizedString("321") + AppConstants.ColonSeparator() + "\r\n\r\n";
            // Example: 5 items with factor 4 give 20 runs, or 21 when method_19 returns false.
            int sims = count * GetRealizationFactor();
            if (!MainForm.gclass1_0.method_19()) sims++;
            // A count of zero shows a different message, and no numbers are formatted into it.
            if (count > 0) lblSummary.Text += string.Format(Localizer2.GetLocalizedString("6305"), count, sims);
            else lblSummary.Text += Localizer2.GetLocalizedString("6306");
        }
        catch (Exception ex) { AppHelpers.ShowErrorDialog(ex, null); }
    }
    

    


    /// <summary>
    /// Combo index 1 gives 4 and index 2 gives 8. Any other index, including 0 or -1 for no
    /// selection, gives 2.
    /// </summary>
    int GetRealizationFactor()
    {
        if (cmbRealization.SelectedIndex() == 1) return 4;
        if (cmbRealization.SelectedIndex() == 2) return 8;
        return 2;
    }

    private void chkObservedOnly_CheckedChanged(object sender, EventArgs e)
    {
        // Setting Checked back to false raises this handler again. The condition is then false, so
        // the warning shows only once.
        if (chkObservedOnly.Checked && SwmmVersions.GetNumber(MainForm.gclass1_0.tswmm_0) < 50014)
        {
            chkObservedOnly.Checked = false;
            FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("6307"), SwmmVersions.GetName(MainForm.gclass1_0.tswmm_0)), MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Each of the four toolbar toggles flips its own checked state and redraws every view.
    /// </summary>
    private void SaveCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        SaveCommand.Checked = !SaveCommand.Checked;
        RefreshAllViews(true);
    }

    private void EditCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        EditCommand.Checked = !EditCommand.Checked;
        RefreshAllViews(true);
    }

    private void RemoveCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        RemoveCommand.Checked = !RemoveCommand.Checked;
        RefreshAllViews(true);
    }

    private void AddCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        AddCommand.Checked = !AddCommand.Checked;
        RefreshAllViews(true);
    }

    /// <summary>
    /// Shared by several menu items: flips whichever command was clicked. Only Value2 panels are
    /// redrawn, and a null plotInfo leaves just the toggle.
    /// </summary>
    private void ToggleOptionCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        NCommand ncMenu = (NCommand)sender;
        ncMenu.Checked = !ncMenu.Checked;
        if (plotInfo == null) return;
        for (int i = 0; i < plotInfo.Length; i++)
        {
            if (plotInfo[i].GetViewMode() == ScaleUnit.Value2)
            {
                RefreshChart(plotInfo[i], false);
            }
        }
    }

    #region Main menu

    /// <summary>
    /// Creates the commands under the CopyCommand2 drop-down and a RefreshCommand submenu under
    /// MenuCommand. Handlers such as CopyCommand2_Popup and ClearCommand_Click read these fields,
    /// so this must run before those events can fire.
    /// </summary>
    void BuildMenu()
    {
        CopyCommand2.Properties.MenuOptions.Shadow = false;
        UndoCommand = new NCommand();
        UndoCommand.Properties.Text = Localizer2.GetLocalizedString("5168");
        UndoCommand.Click += UndoCommand_Click;
        CopyCommand2.Commands.Add(UndoCommand);

        RedoCommand = new NCommand();
        RedoCommand.Properties.Text = Localizer2.GetLocalizedString("5169");
        RedoCommand.Click += RedoCommand_Click;
        CopyCommand2.Commands.Add(RedoCommand);

        CopyCommand = new NCommand();
        CopyCommand.Properties.Text = Localizer2.GetLocalizedString("5170");
        CopyCommand.Click += CopyCommand_Click;
        CopyCommand2.Commands.Add(CopyCommand);

        PasteCommand = new NCommand();
        PasteCommand.Click += PasteCommand_Click;
        CopyCommand2.Commands.Add(PasteCommand);
        PasteCommand.Properties.Text = Localizer2.GetLocalizedString("9182");

        ZoomInCommand = new NCommand();
        ZoomInCommand.Properties.Text = Localizer2.GetLocalizedString("5091");
        ZoomInCommand.Click += ZoomInCommand_Click;
        CopyCommand2.Commands.Add(ZoomInCommand);

        ZoomOutCommand = new NCommand();
        ZoomOutCommand.Properties.Text = Localizer2.GetLocalizedString("5092");
        ZoomOutCommand.Click += ZoomOutCommand_Click;
        CopyCommand2.Commands.Add(ZoomOutCommand);

        PrintCommand = new NCommand();
        PrintCommand.Properties.Text = Localizer2.GetLocalizedString("4978");
        PrintCommand.Click += PrintCommand_Click;
        CopyCommand2.Commands.Add(PrintCommand);

        HelpCommand = new NCommand();
        HelpCommand.Properties.Text = Localizer2.GetLocalizedString("5171");
        HelpCommand.Properties.BeginGroup = true;
        HelpCommand.Click += HelpCommand_Click;
        // The initial checks mirror MainForm.Graph.IsRefreshing and IsPaused, and the click
        // handlers keep them in step.
        HelpCommand.Checked = MainForm.Graph.IsRefreshing;
        CopyCommand2.Commands.Add(HelpCommand);

        OptionsCommand = new NCommand();
        OptionsCommand.Properties.Text = Localizer2.GetLocalizedString("5172");
        OptionsCommand.Click += OptionsCommand_Click;
        OptionsCommand.Checked = MainForm.Graph.IsPaused;
        CopyCommand2.Commands.Add(OptionsCommand);

        RefreshCommand = new NCommand();
        RefreshCommand.Properties.MenuOptions.Shadow = false;
        RefreshCommand.Properties.BeginGroup = true;
        RefreshCommand.Properties.Text = Localizer2.GetLocalizedString("6308");
        MenuCommand.Commands.Add(RefreshCommand);

        // SelectAllCommand and ClearCommand act as a radio pair: each click handler checks one and
        // unchecks the other. ClearCommand starts checked.
        SelectAllCommand = new NCommand();
        SelectAllCommand.Properties.Text = GetTitleText();
        SelectAllCommand.Checked = false;
        SelectAllCommand.Click += SelectAllCommand_Click;
        RefreshCommand.Commands.Add(SelectAllCommand);

        ClearCommand = new NCommand();
        ClearCommand.Properties.Text = "NSE";
        ClearCommand.Checked = true;
        ClearCommand.Click += ClearCommand_Click;
        RefreshCommand.Commands.Add(ClearCommand);

        CopyCommand2.Properties.ShowArrowStyle = ShowArrowStyle.WhenDisplayed;
        CopyCommand2.Properties.DropDownBehavior = DropDownBehavior.DownToRight;

        // Enabled states are recomputed every time the drop-down opens, not when the selection
        // changes.
        CopyCommand2.Popup += CopyCommand2_Popup;
    }

    private void ClearCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        ClearCommand.Checked = true;
        SelectAllCommand.Checked = false;
    }

    private void SelectAllCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        SelectAllCommand.Checked = true;
        ClearCommand.Checked = false;
    }

    /// <summary>
    /// Flips IsRefreshing, mirrors it on the check mark and stores it under "Show File Name".
    /// ApplyFileInfoTitle reads this flag to decide whether the file name goes into the export
    /// title.
    /// </summary>
    private void HelpCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        MainForm.Graph.IsRefreshing = !MainForm.Graph.IsRefreshing;
        HelpCommand.Checked = MainForm.Graph.IsRefreshing;
        AppHelpers.WriteRegistryObject("Graph", "General", "Show File Name", (object)MainForm.Graph.IsRefreshing);
    }

    /// <summary>
    /// Same pattern for IsPaused, stored under "Show File Date". It controls the last-write-time
    /// part of the export title.
    /// </summary>
    private void OptionsCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        MainForm.Graph.IsPaused = !MainForm.Graph.IsPaused;
        OptionsCommand.Checked = MainForm.Graph.IsPaused;
        AppHelpers.WriteRegistryObject("Graph", "General", "Show File Date", (object)MainForm.Graph.IsPaused);
    }

    /// <summary>
    /// The clipboard is cleared before any check, so an early return leaves it empty. With no
    /// realization command checked, a large-range confirmation may cancel. Otherwise the function
    /// chart is rendered into a new file type, exported as text and copied if non-empty. With
    /// either realization command checked, ApplyGradientSettings runs instead.
    /// </summary>
    private void UndoCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        Clipboard.Clear();
        if (ApplyCommand3.Checked) return;

        if (!CancelRealizationCommand.Checked && !ConfirmRealizationCommand.Checked)
        {
            // FunctionTypes must hold at least one entry; the column count comes from its
            // locations.
            int nColumns = FunctionTypes[0].Locations.Count;
            bool warningsCountFilter;
            if (!GigaChart.ConfirmLargeRange(timeRange, nColumns, out warningsCountFilter)) return;
            PCSWMM.FileType ft = PCSWMM.FileType.FromPath(null);
            PCSWMM.FunctionType function;
            this.RenderFunctionChart(out function, 0, true, true, warningsCountFilter);
            ft.AddFunction(function);
            string text = this.ExportGraphAsText(ft);
            if (!string.IsNullOrEmpty(text))
            {
                Clipboard.SetText(text);
            }
        }
        else
        {
            ApplyGradientSettings();
        }
    }

    /// <summary>
    /// Copies the active chart as a bitmap at export size with font scale 4. The chart is then
    /// restored to its on-screen size and look.
    /// </summary>
    private void RedoCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        SensitivityChartPanel info = GetSelectedPanel();
        if (info != null && info.GetActiveChart() != null)
        {
            int width;
            int height;
            GetExportSize(info.GetActiveChart(), out width, out height);
            PrepareChartForExport(width, height, 4f);
            info.GetActiveChart().PeFunction.Image.BitmapToClipboard(width, height);
            RestoreChartAfterExport();
        }
    }

    /// <summary>
    /// The chart is resized to the computed export size, but the metafile is written with the fixed
    /// 22960 by 16510 arguments, not the computed width and height.
    /// </summary>
    private void CopyCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        SensitivityChartPanel info = GetSelectedPanel();
        if (info != null && info.GetActiveChart() != null)
        {
            int width;
            int height;
            GetExportSize(info.GetActiveChart(), out width, out height);
            PrepareChartForExport(width, height, 4f);
            info.GetActiveChart().PeFunction.Image.EmfToClipboard(22960, 16510, EmfType.GdiPlus, EmfDC.Screen, false);
            RestoreChartAfterExport();
        }
    }

    private void PasteCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        ExportPlainChart();        
    }

    /// <summary>
    /// Uses font scale 5 and swaps the grid lines to light gray only for RenderStyledBitmap. The
    /// saved grid color is put back before the general restore. If rendering throws, both restores
    /// are skipped and the error dialog shows.
    /// </summary>
    void ExportPlainChart()
    {
        try
        {
            SensitivityChartPanel info = GetSelectedPanel();
            if (info != null && info.GetActiveChart() != null)
            {
                int width;
                int height;
                GetExportSize(info.GetActiveChart(), out width, out height);
                PrepareChartForExport(width, height, 5f);
                Color gridLineColor = info.GetActiveChart().PeColor.GridLineColor;
                info.GetActiveChart().PeColor.GridLineColor = Color.LightGray;
                GigaChart.RenderStyledBitmap(info.GetActiveChart(), width, height);
                info.GetActiveChart().PeColor.GridLineColor = gridLineColor;
                RestoreChartAfterExport();
            }
        }
        catch (Exception e) { AppHelpers.ShowErrorDialog(e, null); }
    }

    /// <summary>
    /// Targets 9 by 6.5 inches at the chart's DPI, using ExportImageDpi when a DPI reads 0. The
    /// result is at least 1024 by 768. At 96 dpi, 864 by 624 becomes 1024 by 768; at 300 dpi it is
    /// 2700 by 1950. A null chart gives 0 DPI, so the minimum applies.
    /// </summary>
    private void GetExportSize(Pesgo chart, out int width, out int height)
    {
        int dpiX;
        int dpiY;
        if (chart != null)
        {
            dpiX = chart.PeFunction.Image.DpiX;
            if (dpiX == 0) dpiX = chart.PeFunction.Image.ExportImageDpi;
            dpiY = chart.PeFunction.Image.DpiY;
            if (dpiY == 0) dpiY = chart.PeFunction.Image.ExportImageDpi;
        }
        else
        {
            dpiX = (dpiY = 0);
        }
        width = 9 * dpiX;
        height = (int)(6.5 * dpiY);
        if (width < 0x400) width = 0x400;
        if (height < 0x300) height = 0x300;
    }

    /// <summary>
    /// scaleFactor holds fontScale until RestoreChartAfterExport resets it to 1. Calling Restore
    /// without this method first would resize the chart from whatever progressValue and progressMax
    /// last held.
    /// </summary>
    private void PrepareChartForExport(int width, int height, float fontScale)
    {
        this.scaleFactor = fontScale;
        SensitivityChartPanel panel = this.GetSelectedPanel();
        if (panel != null)
        {
            Pesgo chart = panel.GetActiveChart();
            if (chart != null)
            {
                this.progressValue = chart.Width;
                this.progressMax = chart.Height;
                chart.Size = new Size(width, height);
                // When BackStepCommand is checked, the view is refreshed after the resize so it is
                // laid out at export size.
                if (this.BackStepCommand.Checked)
                {
                    RefreshView(panel, true);
                }
                chart.PeColor.Desk = Color.White;
                chart.PeFont.SizeGlobalCntl = fontScale;
                chart.PePlot.PointSize = Gigasoft.ProEssentials.Enums.PointSize.Small;
                chart.Refresh();
                // The file-info title is applied after Refresh; RestoreChartAfterExport clears it
                // again.
                ApplyFileInfoTitle(chart);
            }
        }
    }

    /// <summary>
    /// Puts back the stored size but sets fixed appearance values rather than earlier ones:
    /// ControlDark desk, single-line border, gray foreground, no bottom titles, default fonts and
    /// medium points. The resize and Refresh happen before RefreshView(panel, false).
    /// </summary>
    internal void RestoreChartAfterExport()
    {
        this.scaleFactor = 1f;
        SensitivityChartPanel panel = this.GetSelectedPanel();
        if (panel != null)
        {
            Pesgo chart = panel.GetActiveChart();
            if (chart != null)
            {
                chart.Size = new Size(this.progressValue, this.progressMax);
                chart.PeColor.Desk = Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlDark;
                chart.PeConfigure.BorderTypes = TABorder.SingleLine;
                chart.PeColor.GraphForeground = Color.Gray;
                chart.PeString.MultiBottomTitles.Clear();
                GigaChart.ApplyFontDefaults(chart);
                chart.PePlot.PointSize = Gigasoft.ProEssentials.Enums.PointSize.Medium;
                chart.Refresh();
                if (this.BackStepCommand.Checked)
                {
                    RefreshView(panel, false);
                }
            }
        }
    }

    /// <summary>
    /// Always hides the zoom window. A bottom title is added only when string_110 names an existing
    /// file and at least one of IsRefreshing or IsPaused is set.
    /// </summary>
    private void ApplyFileInfoTitle(Pesgo chart)
    {
        if (chart != null)
        {
            chart.PePlot.ZoomWindow.Show = false;
            string text = MainForm.gclass1_0.string_110;
            if (!string.IsNullOrEmpty(text) && File.Exists(text))
            {
                if (MainForm.Graph.IsPaused || MainForm.Graph.IsRefreshing)
                {
                    chart.PeString.MultiBottomTitles.Clear();
                    FileInfo fileInfo = new FileInfo(text);
                    string bottomTitle1 = Localizer2.GetLocalizedString("5173") + fileInfo.LastWriteTime.ToString();
                    text = Path.GetFileName(text);
                    string text3;
                    // The name and date parts are joined with "||", and the side not shown is left
                    // empty. With only IsRefreshing set, a file "a.inp" gives "a.inp||".
                    if (MainForm.Graph.IsRefreshing && MainForm.Graph.IsPaused)
                    {
                        text3 = string.Format("{0}||{1}", text, bottomTitle1);
                    }
                    else if (MainForm.Graph.IsRefreshing)
                    {
                        text3 = string.Format("{0}||", text);
                    }
                    else
                    {
                        text3 = string.Format("||{0}", bottomTitle1);
                    }
                    chart.PeString.MultiBottomTitles[0] = text3;
                }
            }
        }
    }

    /// <summary>
    /// Copies the objective text. Like the error and events handlers below, it clears the clipboard
    /// first, so an empty text leaves nothing stale behind.
    /// </summary>
    private void ZoomInCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        Clipboard.Clear();
        if (!string.IsNullOrEmpty(GetObjectiveText()))
        {
            Clipboard.SetText(GetObjectiveText());
        }
    }

    private void ZoomOutCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        Clipboard.Clear();
        if (!string.IsNullOrEmpty(GetErrorText()))
        {
            Clipboard.SetText(GetErrorText());
        }
    }

    private void PrintCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        Clipboard.Clear();
        if (!string.IsNullOrEmpty(GetEventsSummary()))
        {
            Clipboard.SetText(GetEventsSummary());
        }
    }

    /// <summary>
    /// The three text items start disabled, and at most one is re-enabled, checked in order:
    /// objective tab, error tab, events tab. A null SelectedColumnKinds keeps flag false.
    /// </summary>
    private void CopyCommand2_Popup(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        this.ZoomInCommand.Enabled = false;
        this.ZoomOutCommand.Enabled = false;
        this.PrintCommand.Enabled = false;
        bool flag = false;
        if (this.SelectedColumnKinds != null)
        {
            // With ApplyCommand3 checked, flag needs more than one selected kind. With
            // GraphCommand or HelpLinkCommand checked, it needs at least one. Otherwise it needs a
            // realization command checked and a selected node.
            if (this.ApplyCommand3.Checked)
            {
                flag = this.SelectedColumnKinds.Count > 1;
            }
            else if (!this.GraphCommand.Checked && !this.HelpLinkCommand.Checked)
            {
                if (!this.ConfirmRealizationCommand.Checked && !this.CancelRealizationCommand.Checked)
                {
                    flag = false;
                }
                else
                {
                    flag = this.SelectedNode != null;
                }
            }
            else
            {
                flag = this.SelectedColumnKinds.Count > 0;
            }
        }
        if (this.IsObjFnTabSelected() && !string.IsNullOrEmpty(this.GetObjectiveText()))
        {
            this.ZoomInCommand.Enabled = true;
        }
        else if (this.IsErrFnTabSelected() && !string.IsNullOrEmpty(this.GetErrorText()))
        {
            this.ZoomOutCommand.Enabled = true;
        }
        else if (this.IsEventsTabSelected() && !string.IsNullOrEmpty(this.GetEventsSummary()))
        {
            this.PrintCommand.Enabled = true;
        }
        // Undo also needs GraphCommand or a realization command checked; Redo and Copy need only
        // flag. PasteCommand is not touched here.
        this.UndoCommand.Enabled = flag && (this.GraphCommand.Checked || this.ConfirmRealizationCommand.Checked || this.CancelRealizationCommand.Checked);
        this.RedoCommand.Enabled = flag;
        this.CopyCommand.Enabled = flag;
    }

    #endregion

    #region icon

    /// <summary>
    /// In color mode, RetryCommand picks the alternate or default icon set; otherwise a fixed
    /// monochrome set is used. barOptions is refreshed so the new images show.
    /// </summary>
    void SetToolbarImages(bool useColorIcons)
    {
        if (useColorIcons)
        {              
            if (RetryCommand.Checked) ApplyAlternateIcons();
            else ApplyDefaultIcons();
        }
        else
        {
            AddCommand.Properties.ImageInfo.Image = IconRefresh;
            RemoveCommand.Properties.ImageInfo.Image = IconClose;
            EditCommand.Properties.ImageInfo.Image = IconAdd;
            SaveCommand.Properties.ImageInfo.Image = IconRemove;
        }
        barOptions.Refresh();
    }

    void ApplyAlternateIcons()
    {
        AddCommand.Properties.ImageInfo.Image = IconExport;
        RemoveCommand.Properties.ImageInfo.Image = IconImport;
        EditCommand.Properties.ImageInfo.Image = IconHelp;
        SaveCommand.Properties.ImageInfo.Image = IconOptions;
    }

    void ApplyDefaultIcons()
    {
        AddCommand.Properties.ImageInfo.Image = IconOpen;
        RemoveCommand.Properties.ImageInfo.Image = IconSave;
        EditCommand.Properties.ImageInfo.Image = IconRun;
        SaveCommand.Properties.ImageInfo.Image = IconStop;
    }

    /// <summary>
    /// Draws a 24-pixel transparent icon with a diagonal line from (8,16) to (16,8). filterIdx 2, 0
    /// and 1 pick green, blue and brown; any other value keeps FourthSeriesColor. Drawing errors
    /// are swallowed and the bitmap is returned as drawn so far.
    /// </summary>
    Image CreateLineIcon(int filterIdx, int thickness)
    {
        Image image = new Bitmap(24, 24);
        try
        {
            Graphics g = Graphics.FromImage(image);
            SolidBrush eraser = new SolidBrush(Color.Transparent);
            g.FillRectangle(eraser, 0, 0, 24, 24);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            Pen pen = new Pen(FourthSeriesColor, (float)thickness);

            if (filterIdx == 2) pen.Color = GreenAccent;
            else if (filterIdx == 0) pen.Color = AccentBlue;
            else if (filterIdx == 1) pen.Color = BrownAccent;

            g.DrawLine(pen, new Point(8, 16), new Point(16, 8));
        }
        catch { }
        return image;
    }

    /// <summary>
    /// filterIdx 0 draws a filled 8-pixel circle, 2 a filled triangle, and 3 an outlined square in
    /// FourthSeriesColor. Any other value returns a blank transparent bitmap.
    /// </summary>
    Image CreateShapeIcon(int filterIdx)
    {
        Image image = new Bitmap(24, 24);
        try
        {
            Graphics g = Graphics.FromImage(image);
            SolidBrush eraser = new SolidBrush(Color.Transparent);
            g.FillRectangle(eraser, 0, 0, 24, 24);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            if (filterIdx == 0)
            {
                eraser = new SolidBrush(AccentBlue);
                g.FillEllipse(eraser, 8, 7, 8, 8);
            }
            else if (filterIdx == 2)
            {
                eraser = new SolidBrush(GreenAccent);
                Point[] points = new Point[4];
                points[0] = new Point(7, 15);
                points[1] = new Point(12, 6);
                points[2] = new Point(17, 15);
                points[3] = new Point(7, 15);
                g.FillPolygon(eraser, points);
            }
            else if (filterIdx == 3)
            {
                Pen pen = new Pen(FourthSeriesColor, 1);
                Point[] points = new Point[5];
                points[0] = new Point(7, 15);
                points[1] = new Point(7, 7);
                points[2] = new Point(15, 7);
                points[3] = new Point(15, 15);
                points[4] = new Point(7, 15);
                g.DrawPolygon(pen, points);               
            }
        }
        catch { }
        return image;
    }

    /// <summary>
    /// Redo step: pops redoStack, sets that track bar to the action's high value and pushes the
    /// action onto undoStack. isDirtyFlag is true only while this runs, and the finally resets it
    /// even after an exception.
    /// </summary>
    private void CloseCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        try
        {
            isDirtyFlag = true;
            if (redoStack.Count > 0)
            {
                IndexHolder action = redoStack.Pop();
                trackBars[action.index].TrackBarElement.Value = action.high;
                undoStack.Push(action);
            }
            UpdateNavigationState();
        }
        catch { }
        finally
        {
            isDirtyFlag = false;
        }
    }

    /// <summary>
    /// Undo step, mirroring CloseCommand_Click: sets the track bar to the action's low value and
    /// moves the action to redoStack.
    /// </summary>
    private void ApplyCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        try
        {
            isDirtyFlag = true;
            if (undoStack.Count > 0)
            {
                IndexHolder action = undoStack.Pop();
                trackBars[action.index].TrackBarElement.Value = action.low;
                redoStack.Push(action);
            }
            UpdateNavigationState();
            barOptions.Refresh();
        }
        catch { }
        finally
        {
            isDirtyFlag = false;
        }
    }

    /// <summary>
    /// Each command is enabled only when its stack is non-empty. The tooltip shows the track bar's
    /// label and the value it would restore: high for redo, low for undo. labelCells must share
    /// indices with trackBars.
    /// </summary>
    void UpdateNavigationState()
    {
        ApplyCommand.Enabled = undoStack.Count > 0;
        CloseCommand.Enabled = redoStack.Count > 0;
        if (redoStack.Count > 0)
        {
            IndexHolder action = redoStack.Peek();
            CloseCommand.Properties.TooltipText = string.Format("{0} {1}: {2}", CloseCommand.Properties.Text, labelCells[action.index].Text, action.high);
        }
        else
        {
            CloseCommand.Properties.TooltipText = Localizer2.GetLocalizedString("6309");
        }
        if (undoStack.Count > 0)
        {
            IndexHolder action = undoStack.Peek();
            ApplyCommand.Properties.TooltipText = string.Format("{0} {1}: {2}", ApplyCommand.Properties.Text, labelCells[action.index].Text, action.low);
        }
        else
        {
            ApplyCommand.Properties.TooltipText = Localizer2.GetLocalizedString("6310");
        }
        barOptions.Refresh();
    }

    /// <summary>
    /// Ignores null actions and moves that leave the value unchanged. Every recorded move clears
    /// redoStack.
    /// </summary>
    void RecordLocation(IndexHolder tbhaAction)
    {
        if (tbhaAction == null || tbhaAction.low == tbhaAction.high) return;
        DateTime now = DateTime.Now;
        TimeSpan ts = now - LastRunTime;
        LastRunTime = now;

        // A move within a second of the previous record on the same track bar replaces the top
        // entry but keeps its low value, so one undo returns to where the burst started. Example:
        // bar 2 moves 10→12, then 12→15 inside a second, leaving one entry from 10 to 15.
        // LastRunTime updates each time, so a steady drag keeps merging.
        if (ts.TotalSeconds <= 1 && undoStack.Count > 0)
        {
            IndexHolder tbhaTop = undoStack.Peek();
            if (tbhaTop.index != tbhaAction.index)
            {
                undoStack.Push(tbhaAction);
                redoStack.Clear();
            }
            else
            {
                undoStack.Pop();
                tbhaAction.low = tbhaTop.low;
                undoStack.Push(tbhaAction);
                redoStack.Clear();
            }

        }
        else
        {
            undoStack.Push(tbhaAction);
            redoStack.Clear();
        }

        UpdateNavigationState();
    }

    #endregion

    #region saved profiles of values

    /// <summary>
    /// isSaving guards against re-entry, since loading sets values that can raise events. The first
    /// entry whose name equals the combo text is used. Its Indices must not outnumber trackBars or
    /// textBoxes.
    /// </summary>
    private void cmbSavedLocations_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            if (cmbSavedLocations.SelectedIndex < 0 || isSaving) return;
            isInitialized = true;
            string text = cmbSavedLocations.Text;
            Verification savedState = null;
            for (int i = 0; i < savedEntries.Count; i++)
            {
                if (text == savedEntries[i].Name)
                {
                    savedState = savedEntries[i];
                    break;
                }
            }
            if (savedState == null) return;
            try
            {
                isSaving = true;
                for (int i = 0; i < savedState.Indices.Length; i++)
                {
                    // Each track bar and its text box take the saved high value.
                    trackBars[i].TrackBarElement.Value = savedState.Indices[i].high;
                    textBoxes[i].Text = string.Format("{0}", (object)savedState.Indices[i].high);
                    textBoxes[i].Refresh();
                }
                PositionMarkers();
                this.Refresh();
                // A saved file type replaces currentFileType. Value3 panels get the report path
                // and reload before every view is redrawn. isInitialized is cleared only on this
                // path.
                if (savedState.LoadedFileType != null)
                {
                    isInitialized = false;
                    currentFileType = savedState.LoadedFileType;
                    for (int i = 0; i < plotInfo.Length; i++)
                    {
                        if (plotInfo[i].GetViewMode() == ScaleUnit.Value3)
                        {
                            plotInfo[i].StatusPanel.string_11 = GetReportPath();
                            plotInfo[i].StatusPanel.ReloadViews();
                        }
                    }
                    RefreshAllViews(true);
                }
            }
            finally
            {
                isSaving = false;
            }
            return;
        }
        catch (Exception ex) { AppHelpers.ShowErrorDialog(ex, null); }
    }

    /// <summary>
    /// Saving requires a loaded file type and every track bar sitting at its value in
    /// tabOrderIndices; either failure shows a warning and returns.
    /// </summary>
    private void AddCommand2_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        try
        {
            if (currentFileType == null) { FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("6311"), Localizer2.GetLocalizedString("6261"), MessageBoxIcon.Hand); return; }
            
            for (int i = 0; i < trackBars.Length; i++)
            {
                if (trackBars[i].TrackBarElement.Value != tabOrderIndices[i])
                {
                    FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("6312"), Localizer2.GetLocalizedString("6261"), MessageBoxIcon.Hand);
                    return;
                }
            }

            List<string> otherNames = new List<string>();
            for (int i = 0; i < savedEntries.Count; i++) otherNames.Add(savedEntries[i].Name);
            saveRadioTuning tempControl = new saveRadioTuning(this);
            tempControl.existingNames = otherNames;
            tempControl.savedName = cmbSavedLocations.Text;
            NPopup popup1 = new NPopup();
            popup1.PlacementTarget = barCommands;
            tempControl.popup = popup1;
            // Right-aligns the popup under barCommands: a 400-pixel bar and a 150-pixel control
            // give an offset of 248.
            int int_pad = barCommands.Width - tempControl.Width - 2;
            popup1.PlacementInfo.Offset = new NPoint(int_pad, -2);
            popup1.HostedControl = tempControl;
            popup1.Size = new NSize(tempControl.Size);
            popup1.Display();

            // CloseResult is read right after Display returns. Only Apply saves under the entered
            // name, and both the control and the popup are disposed either way.
            if (popup1.CloseResult == PopupCloseResult.Apply)
            {
                SaveTestLocation(tempControl.GetEnteredName());
            }
            tempControl.Dispose();
            tempControl = null;
            popup1.Dispose();
            popup1 = null; 
        }
        catch (Exception ex) { AppHelpers.ShowErrorDialog(ex, null); }
    }
    #endregion
}
