/*
 * Sets up and drives the chart control's option menus, tab switching, chart clicks and file
 * saving. InitializeChart builds a nested menu under CommandSrtcRun. The menu's check states are
 * read from, and written back to, registry values under GraphSection and ScatterPlotName, so
 * choices survive restarts. When the selected function tab changes, the chart is rebuilt if its
 * subset or point counts no longer match, and then the tab's own view is refreshed. A click on a
 * graph data point is traced back to its function type and location, which is selected in the file
 * tree and data grid. Saving a file either copies it or writes it in a chosen format, and keeps
 * the file node's expanded children open across the save.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using Nevron.GraphicsCore;
using Nevron.UI;
using Gigasoft.ProEssentials.Enums;
using Gigasoft.ProEssentials.EventArg;
using PCSWMM;
using PCSWMM.Properties;

public partial class GigaChart : UserControl, ITabHost, IListHost, IFavoriteStore
{
    #region Methods
    /// <summary>
    /// Walks only the top-level nodes of fileTree and skips nodes without a Tag. Each Tag is cast
    /// to FileType, so any other Tag type throws. A file counts as changed when either HasChanged
    /// or its AuditFile.isDirty is set. Both image keys are always set together so that selecting a
    /// node never swaps its icon.
    /// </summary>
    internal void UpdateNodeImages()
    {
        foreach (TreeNode treeNode in fileTree.Nodes)
        {
            if (treeNode.Tag != null)
            {
                var fileType = (FileType)treeNode.Tag;
                if (!fileType.HasChanged && !fileType.AuditFile.isDirty)
                {
                    treeNode.SelectedImageKey = FileImage;
                    treeNode.ImageKey = FileImage;
                }
                else
                {
                    treeNode.ImageKey = ChangedFileImage;
                    treeNode.SelectedImageKey = ChangedFileImage;
                }
            }
        }
    }

    /// <summary>
    /// Builds the scatter-plot option menus and restores their state from the registry. Every
    /// command must exist before the registry reads near the end set Checked on it, and before
    /// SetViewMode touches Ungroup, Reset and Apply. Any exception is shown in a dialog and the
    /// rest of the setup is skipped. The finally block always leaves IsSelectionSuppressed false.
    /// </summary>
    private void InitializeChart()
    {
        try
        {
            fileTree.MouseUp += fileTree_MouseUp;

            ClearChartData();

            gclass69_0 = new GraphStyleSet();

            CommandFavoriteNew = new NCommand();
            ApplyImageAndDataSettings(Graph);

            // The primary and secondary envelope lists start empty, with both envelope indices at
            // zero.
            envelopeList = new List<EnvelopePoint>();
            envelopeStart = 0;
            envelopeListSecondary = new List<EnvelopePoint>();
            envelopeEnd = 0;
            IsSelectionSuppressed = false;

            // The hide button is moved into functionsPanel and raised above the panel's other
            // controls so it is not covered.
            functionsPanel.Controls.Add(btnHideFn);
            btnHideFn.BringToFront();

            ExtraSeries = new List<TimeSeriesType>();

            // With no text, the button shows only the arrow image chosen by UpdateHideButtonImage.
            btnHideFn.Text = null;
            btnHideFn.ButtonProperties.BorderOffset = 0;
            btnHideFn.ButtonProperties.ShowFocusRect = false;

            UpdateHideButtonImage();
            BackColor = NUIManager.Palette.Control;

            patternCreator.ResetGrid();

            graphScatter.Visible = false;
            Graph.Visible = false;

            dgvEvents.SelectionChanged += dgvEvents_SelectionChanged;

            graphScatter.PeDataHotSpot += graphScatter_PeDataHotSpot;
            graphScatter.MouseUp += graphScatter_MouseUp_1;

            // Cells in dgvEvents that hold null display the localized label instead of being
            // blank, and clicking a cell selects its whole row.
            var dataGridViewCellStyle1 = dgvEvents.DefaultCellStyle;
            dataGridViewCellStyle1.NullValue = FormMain.localizedLabel6;
            dgvEvents.DefaultCellStyle = dataGridViewCellStyle1;
            dgvEvents.SelectionMode = DataGridViewSelectionMode.FullRowSelect;

            CommandSrtcRun.Properties.MenuOptions.Shadow = false;

            CommandFavoriteNew.Properties.BeginGroup = true;
            CommandFavoriteNew.Click += ncommand_52_Click;

            CommandFavoriteOpen = new DefaultSizeCommand();
            CommandFavoriteOpen.Properties.MenuOptions.Shadow = false;

            CommandFavoriteSave = new NCommand();
            CommandFavoriteSave.Click += ncommand_58_Click;

            // Save, Delete, Rename, Copy and Move are all attached to the same handler,
            // ncommand_58_Click, so inside it only the sender distinguishes them.
            CommandFavoriteDelete = new NCommand();
            CommandFavoriteDelete.Click += ncommand_58_Click;

            CommandFavoriteRename = new NCommand();
            CommandFavoriteRename.Click += ncommand_58_Click;

            CommandFavoriteCopy = new NCommand();
            CommandFavoriteCopy.Click += ncommand_58_Click;

            CommandFavoriteMove = new NCommand();
            // Save, Delete, Rename, Copy and Move become a submenu of Open. Together with the call
            // that adds Open under CommandSrtcRun, this gives three menu levels.
            ListBoxExtensions.AddCommands(CommandFavoriteOpen.Commands, new NCommand[] { CommandFavoriteSave, CommandFavoriteDelete, CommandFavoriteRename, CommandFavoriteCopy, CommandFavoriteMove });
            CommandFavoriteMove.Click += ncommand_58_Click;

            CommandSrtcRun.Popup += CommandSrtcRun_Popup;

            CommandFavoriteExport = new DefaultSizeCommand();
            CommandFavoriteExport.Properties.MenuOptions.Shadow = false;

            CommandFavoriteImport = new NCommand();
            CommandFavoriteImport.Click += CommandFavoriteImport_Click;

            CommandFavoriteShare = new NCommand();
            CommandFavoriteShare.Click += CommandFavoriteShare_Click;

            CommandFavoriteLock = new NCommand();
            CommandFavoriteLock.Click += CommandFavoriteLock_Click;

            CommandFavoriteUnlock = new NCommand();
            CommandFavoriteUnlock.Click += CommandFavoriteUnlock_Click;

            CommandFavoriteSort = new NCommand();
            CommandFavoriteSort.Click += CommandFavoriteSort_Click;

            CommandFavoriteFilter = new NCommand();
            CommandFavoriteFilter.Click += CommandFavoriteFilter_Click;

            // Import, Share, Lock, Unlock, Sort and Filter become a submenu of Export and act as
            // one radio group of trend-line modes.
            ListBoxExtensions.AddCommands(CommandFavoriteExport.Commands, new NCommand[] { CommandFavoriteImport, CommandFavoriteShare, CommandFavoriteLock, CommandFavoriteUnlock, CommandFavoriteSort, CommandFavoriteFilter });

            CommandFavoriteGroup = new DefaultSizeCommand();
            CommandFavoriteGroup.Properties.MenuOptions.Shadow = false;

            CommandFavoriteUngroup = new NCommand();
            CommandFavoriteUngroup.Click += CommandFavoriteUngroup_Click;

            CommandFavoriteReset = new NCommand();
            CommandFavoriteReset.Click += CommandFavoriteReset_Click;

            CommandFavoriteApply = new NCommand();
            CommandFavoriteApply.Click += CommandFavoriteApply_Click;

            CommandFavoriteCancel = new NCommand();
            CommandFavoriteCancel.Properties.BeginGroup = true;
            CommandFavoriteCancel.Click += CommandFavoriteCancel_Click;

            CommandFavoriteDefault = new NCommand();
            CommandFavoriteDefault.Click += CommandFavoriteDefault_Click;

            // Ungroup, Reset and Apply form the view-mode group, and Cancel and Default form the
            // highlight-colour pair. BeginGroup on Cancel separates the two groups.
            ListBoxExtensions.AddCommands(CommandFavoriteGroup.Commands, new NCommand[] { CommandFavoriteUngroup, CommandFavoriteReset, CommandFavoriteApply, CommandFavoriteCancel, CommandFavoriteDefault });

            CommandFavoriteHelp = new NCommand();
            CommandFavoriteHelp.Properties.BeginGroup = true;
            CommandFavoriteHelp.Click += CommandFavoriteHelp_Click;

            // This is the top level of CommandSrtcRun: New, Open, Export, Group and Help. Their
            // Enabled states are adjusted each time the menu pops up.
            ListBoxExtensions.AddCommands(CommandSrtcRun.Commands, new NCommand[] { CommandFavoriteNew, CommandFavoriteOpen, CommandFavoriteExport, CommandFavoriteGroup, CommandFavoriteHelp });

            ObjFunction.ConfigureOptionsCommand(CommandSrtcRun);

            // The five envelope toggles default to unchecked when no registry value exists. Help's
            // IgnoreZeroKey option is the only one that defaults to checked.
            CommandFavoriteSave.Checked = AppHelpers.ReadRegistryBool(GraphSection, ScatterPlotName, Show5EnvelopeSetting, false);
            CommandFavoriteDelete.Checked = AppHelpers.ReadRegistryBool(GraphSection, ScatterPlotName, ShowEnvelopeSetting, false);
            CommandFavoriteRename.Checked = AppHelpers.ReadRegistryBool(GraphSection, ScatterPlotName, Show15EnvelopeSetting, false);
            CommandFavoriteCopy.Checked = AppHelpers.ReadRegistryBool(GraphSection, ScatterPlotName, Show20EnvelopeSetting, false);
            CommandFavoriteMove.Checked = AppHelpers.ReadRegistryBool(GraphSection, ScatterPlotName, Show30EnvelopeSetting, false);
            CommandFavoriteHelp.Checked = AppHelpers.ReadRegistryBool(GraphSection, ScatterPlotName, IgnoreZeroKey, true);

            // Stored TrendLineSetting codes map as follows: 1 Share, 2 Unlock, 3 Sort, 4 Filter
            // and 5 Lock. Any other value, including 0, checks Import. For example, a stored 7
            // shows Import as checked, but the registry keeps 7 until a trend-line command is
            // clicked.
            int setting = AppHelpers.ReadRegistryInt(GraphSection, ScatterPlotName, TrendLineSetting, 0);
            if (setting == 1)
            {
                CommandFavoriteShare.Checked = true;
            }
            else if (setting == 2)
            {
                CommandFavoriteUnlock.Checked = true;
            }
            else if (setting == 3)
            {
                CommandFavoriteSort.Checked = true;
            }
            else if (setting == 4)
            {
                CommandFavoriteFilter.Checked = true;
            }
            else if (setting == 5)
            {
                CommandFavoriteLock.Checked = true;
            }
            else
            {
                CommandFavoriteImport.Checked = true;
            }


            // The view mode defaults to 1 (Reset). SetViewMode writes the value straight back to
            // the registry, so a value outside 0 to 2 leaves all three commands unchecked and is
            // kept as it is.
            setting = AppHelpers.ReadRegistryInt(GraphSection, ScatterPlotName, HighlightTypeSetting, 1);
            SetViewMode(setting);

            // Highlight colour 0 checks Cancel, and any nonzero value checks Default, which makes
            // GetSeriesColor return red.
            setting = AppHelpers.ReadRegistryInt(GraphSection, ScatterPlotName, HighlightColorSetting, 0);
            CommandFavoriteCancel.Checked = setting == 0;
            CommandFavoriteDefault.Checked = setting != 0;

        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            IsSelectionSuppressed = false;
        }
    }

    /// <summary>
    /// Ungroup, Reset and Apply behave as radio items for view modes 0, 1 and 2. The chart is
    /// redrawn straight away only when the scatter tab is showing.
    /// </summary>
    private void CommandFavoriteUngroup_Click(object sender, CommandEventArgs e)
    {
        SetViewMode(0);
        RefreshChartIfActive();
    }

    private void CommandFavoriteReset_Click(object sender, CommandEventArgs e)
    {
        SetViewMode(1);
        RefreshChartIfActive();
    }

    private void CommandFavoriteApply_Click(object sender, CommandEventArgs e)
    {
        SetViewMode(2);
        RefreshChartIfActive();
    }

    /// <summary>
    /// Checks exactly one of the three view commands when mode is between 0 and 2, then persists
    /// the mode under HighlightTypeSetting.
    /// </summary>
    private void SetViewMode(int mode)
    {
        CommandFavoriteUngroup.Checked = mode == 0;
        CommandFavoriteReset.Checked = mode == 1;
        CommandFavoriteApply.Checked = mode == 2;
        AppHelpers.WriteRegistryInt(GraphSection, ScatterPlotName, HighlightTypeSetting, mode);
    }

    /// <summary>
    /// Redraws only when a Renderer exists and the scatter tab is selected. Otherwise the new
    /// setting is saved and simply applies at the next draw.
    /// </summary>
    private void RefreshChartIfActive()
    {
        if (Renderer != null && IsScatterTabSelected())
        {
            Renderer.DrawChart(false, false);
        }
    }

    /// <summary>
    /// Cancel and Default are a two-way radio pair, stored as 0 and 1 under HighlightColorSetting.
    /// </summary>
    private void CommandFavoriteCancel_Click(object sender, CommandEventArgs e)
    {
        CommandFavoriteCancel.Checked = true;
        CommandFavoriteDefault.Checked = false;
        AppHelpers.WriteRegistryInt(GraphSection, ScatterPlotName, HighlightColorSetting, 0);
        RefreshChartIfActive();
    }

    private void CommandFavoriteDefault_Click(object sender, CommandEventArgs e)
    {
        CommandFavoriteCancel.Checked = false;
        CommandFavoriteDefault.Checked = true;
        AppHelpers.WriteRegistryInt(GraphSection, ScatterPlotName, HighlightColorSetting, 1);
        RefreshChartIfActive();
    }

    /// <summary>
    /// Returns red when Default is checked, and otherwise the colour from GetPrimaryColor.
    /// </summary>
    internal Color GetSeriesColor()
    {
        if (CommandFavoriteDefault.Checked)
        {
            return Color.Red;
        }
        else
        {
            return GetPrimaryColor();
        }
    }

    /// <summary>
    /// Runs just before the menu opens, so the enabled states always reflect the current Renderer.
    /// Apply and Reset need an event-aggregate renderer, and New and Open need observed data. With
    /// no renderer, all four are disabled. Ungroup is never disabled here.
    /// </summary>
    private void CommandSrtcRun_Popup(object sender, CommandEventArgs e)
    {
        if (Renderer != null)
        {
            CommandFavoriteApply.Enabled = Renderer.IsEventAggregate();
            CommandFavoriteReset.Enabled = Renderer.IsEventAggregate();
            CommandFavoriteNew.Enabled = Renderer.IsObserved();
            CommandFavoriteOpen.Enabled = Renderer.IsObserved();
        }
        else
        {
            CommandFavoriteApply.Enabled = false;
            CommandFavoriteReset.Enabled = false;
            CommandFavoriteNew.Enabled = false;
            CommandFavoriteOpen.Enabled = false;
        }
    }

    /// <summary>
    /// Each trend-line handler first checks its own command and persists its code. It then redraws
    /// and refreshes the scatter selection only when a Renderer exists. Unlike
    /// RefreshChartIfActive, it does not require the scatter tab to be selected.
    /// </summary>
    private void CommandFavoriteFilter_Click(object sender, CommandEventArgs e)
    {
        SelectDisplayMode4();
        if (Renderer != null)
        {
            Renderer.DrawChart(false, false);
            RefreshScatterSelection();
        }
    }

    /// <summary>
    /// Code 4 matches the mapping InitializeChart uses to restore Filter.
    /// </summary>
    private void SelectDisplayMode4()
    {
        CommandFavoriteImport.Checked = false;
        CommandFavoriteShare.Checked = false;
        CommandFavoriteLock.Checked = false;
        CommandFavoriteUnlock.Checked = false;
        CommandFavoriteSort.Checked = false;
        CommandFavoriteFilter.Checked = true;
        AppHelpers.WriteRegistryInt(GraphSection, ScatterPlotName, TrendLineSetting, 4);
    }

    private void CommandFavoriteSort_Click(object sender, CommandEventArgs e)
    {
        SelectDisplayMode3();
        if (Renderer != null)
        {
            Renderer.DrawChart(false, false);
            RefreshScatterSelection();
        }
    }

    /// <summary>
    /// Code 3 matches the mapping InitializeChart uses to restore Sort.
    /// </summary>
    private void SelectDisplayMode3()
    {
        CommandFavoriteImport.Checked = false;
        CommandFavoriteShare.Checked = false;
        CommandFavoriteLock.Checked = false;
        CommandFavoriteUnlock.Checked = false;
        CommandFavoriteSort.Checked = true;
        CommandFavoriteFilter.Checked = false;
        AppHelpers.WriteRegistryInt(GraphSection, ScatterPlotName, TrendLineSetting, 3);
    }

    private void CommandFavoriteUnlock_Click(object sender, CommandEventArgs e)
    {
        SelectDisplayMode2();
        if (Renderer != null)
        {
            Renderer.DrawChart(false, false);
            RefreshScatterSelection();
        }
    }

    /// <summary>
    /// Code 2 matches the mapping InitializeChart uses to restore Unlock.
    /// </summary>
    private void SelectDisplayMode2()
    {
        CommandFavoriteImport.Checked = false;
        CommandFavoriteShare.Checked = false;
        CommandFavoriteLock.Checked = false;
        CommandFavoriteUnlock.Checked = true;
        CommandFavoriteSort.Checked = false;
        CommandFavoriteFilter.Checked = false;
        AppHelpers.WriteRegistryInt(GraphSection, ScatterPlotName, TrendLineSetting, 2);
    }

    private void CommandFavoriteLock_Click(object sender, CommandEventArgs e)
    {
        SelectDisplayModeToggle(true);
        if (Renderer != null)
        {
            Renderer.DrawChart(false, false);
            RefreshScatterSelection();
        }
    }

    private void CommandFavoriteShare_Click(object sender, CommandEventArgs e)
    {
        SelectDisplayModeToggle(false);
        if (Renderer != null)
        {
            Renderer.DrawChart(false, false);
            RefreshScatterSelection();
        }
    }

    /// <summary>
    /// Share and Lock share this helper. When alternate is true, Lock is checked and code 5 is
    /// stored. When it is false, Share is checked and code 1 is stored.
    /// </summary>
    private void SelectDisplayModeToggle(bool alternate)
    {
        CommandFavoriteImport.Checked = false;
        CommandFavoriteShare.Checked = !alternate;
        CommandFavoriteLock.Checked = alternate;
        CommandFavoriteUnlock.Checked = false;
        CommandFavoriteSort.Checked = false;
        CommandFavoriteFilter.Checked = false;
        if (alternate)
        {
            AppHelpers.WriteRegistryInt(GraphSection, ScatterPlotName, TrendLineSetting, 5);
        }
        else
        {
            AppHelpers.WriteRegistryInt(GraphSection, ScatterPlotName, TrendLineSetting, 1);
        }
    }

    private void CommandFavoriteImport_Click(object sender, CommandEventArgs e)
    {
        SelectDisplayMode0();
        if (Renderer != null)
        {
            Renderer.DrawChart(false, false);
            RefreshScatterSelection();
        }
    }

    /// <summary>
    /// Code 0 is also what InitializeChart falls back to for any unrecognised stored value.
    /// </summary>
    private void SelectDisplayMode0()
    {
        CommandFavoriteImport.Checked = true;
        CommandFavoriteShare.Checked = false;
        CommandFavoriteLock.Checked = false;
        CommandFavoriteUnlock.Checked = false;
        CommandFavoriteSort.Checked = false;
        CommandFavoriteFilter.Checked = false;
        AppHelpers.WriteRegistryInt(GraphSection, ScatterPlotName, TrendLineSetting, 0);
    }

    /// <summary>
    /// Creates a fresh arrow icon each call and replaces both image fields. The hidden-state image
    /// is a clone turned by Rotate180FlipX, which equals a plain vertical flip, so the arrow points
    /// the other way. The button size follows the shown icon, and both images share its dimensions.
    /// </summary>
    private void UpdateHideButtonImage()
    {
        NSize iconSize;
        hideFnImageShown = ProjectControl.CreateArrowIcon(true, out iconSize);
        hideFnImageHidden = ((Image)hideFnImageShown.Clone());
        hideFnImageHidden.RotateFlip(RotateFlipType.Rotate180FlipX);

        if (GetHideFunctionPanel())
        {
            btnHideFn.Image = hideFnImageShown;
        }
        else
        {
            btnHideFn.Image = hideFnImageHidden;
        }

        btnHideFn.ButtonProperties.ImageSize = new Size(hideFnImageShown.Width, hideFnImageShown.Height);
    }

    /// <summary>
    /// If no type name is set yet, the first function type is taken as the default, which changes
    /// gclass69_0 as a side effect. The data is valid only if the project model exists with a
    /// nonempty list_0 and a function type matches by name and units. That matching type must also
    /// have at most 654 locations, so for example 655 locations returns false.
    /// </summary>
    private bool IsGraphDataValid()
    {
        if (functionTypes.Count > 0 && string.IsNullOrEmpty(gclass69_0.Properties.TypeName))
        {
            gclass69_0.Properties.TypeName = functionTypes[0].Type;
            gclass69_0.Properties.Units = functionTypes[0].DataUnits;
        }


        if (GetProjectModel() != null && GetProjectModel().list_0.Count != 0 && !string.IsNullOrEmpty(gclass69_0.Properties.TypeName))
        {
            int index = 0;

            if (functionTypes.Count == 0)
            {
                return false;
            }
            else if (string.IsNullOrEmpty(gclass69_0.Properties.TypeName))
            {
                return false;
            }

            for (index = 0; index < functionTypes.Count; index++)
            {
                string type = functionTypes[index].Type;

                // Since && binds tighter than ||, the names must match case-insensitively in every
                // case. The units then match when both are empty or when UnitsAre accepts the
                // chosen units.
                if (!string.IsNullOrEmpty(gclass69_0.Properties.TypeName) &&
                    gclass69_0.Properties.TypeName.Equals(type, StringComparison.InvariantCultureIgnoreCase) &&
                   (string.IsNullOrEmpty(gclass69_0.Properties.Units) && string.IsNullOrEmpty(functionTypes[index].DataUnits) || functionTypes[index].UnitsAre(gclass69_0.Properties.Units)))
                {
                    break;
                }
            }

            // When no function type matched, the loop runs to the end and index equals Count.
            if (index >= functionTypes.Count)
            {
                return false;
            }

            if (functionTypes[index].Locations.Count > 654)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        
        return false;
    }

    /// <summary>
    /// Nothing below runs while IsSelectionSuppressed is set, while there is no mainForm, or once
    /// control4_0 is disposed, although lblError is still cleared. Otherwise the steps run in a
    /// fixed order: mark the graph image dirty, set visibility, resync the chart's size, add
    /// annotations, refresh the tab's own view, update the main form and commands, and redraw last.
    /// </summary>
    private void functionTabs_SelectedTabChanged(object sender, EventArgs e)
    {
        lblError.Text = null;
        if (!IsSelectionSuppressed && mainForm != null && !control4_0.IsDisposed)
        {
            try
            {
                Graph.ImageDirty = true;
                activeTab = control4_0.SelectedTab;
                // The function panel is shown automatically only for a real tab event (e not
                // null), when isAntiAliased is false and the panel is currently hidden. Calls made
                // with a null e leave the panel as it is.
                if (!isAntiAliased && e != null && !GetHideFunctionPanel())
                {
                    SetHideFunctionPanel(true);
                }
                graphScatter.Visible = false;

                // The line graph shows for every tab except scatter and duration, and only when at
                // least one function type exists. SecondaryChart shows only on the duration tab.
                Graph.Visible = functionTypes.Count > 0 && !IsScatterTabSelected() && !IsDurationTabSelected();
                SecondaryChart.Visible = functionTypes.Count > 0 && IsDurationTabSelected();

                #region Change number of series per graph line series

                if (Graph.Visible)
                {
                    // The chart is rebuilt when the subset count differs from the number of time
                    // series. Reaching the else branch means the two counts are equal, so Subsets
                    // == 1 guarantees timeSeriesTypes[0] exists. Graph.Visible guarantees
                    // functionTypes[0] exists.
                    if (Graph.PeData.Subsets != timeSeriesTypes.Count)
                    {
                        UpdateChart();
                    }
                    else if (Graph.PeData.Subsets == 1)
                    {
                        int pointCount;
                        if (timeSeriesTypes[0].Time == null)
                        {
                            pointCount = 0;
                        }
                        else if (functionTypes[0].IsRainfall)
                        {
                            pointCount = timeSeriesTypes[0].Time.Length * 2;
                        }
                        else
                        {
                            pointCount = timeSeriesTypes[0].Time.Length;
                        }

                        if (Graph.PeData.Points != pointCount && pointCount > 0)
                        {
                            UpdateChart();
                        }
                    }
                } 
                #endregion

                #region Manage graph annotations
                bool redraw = false;
                // Annotation index -1 replaces the annotations with a single entry; it is only set when
                // the plot data is valid and the tab is not storage, scatter or duration.
                if (control4_0.SelectedTab != ntpStorage && !IsScatterTabSelected() && !IsDurationTabSelected())
                {
                    // IsGraphDataValid may also set a default function type. The storage,
                    // data-treatment and IDF tabs later force redraw back to false.
                    redraw = IsGraphDataValid();
                    if (redraw)
                    {
                        Graph.PeAnnotation.Graph.X[-1] = 0.0;
                        Graph.PeAnnotation.Graph.Y[-1] = 0.0;
                        Graph.PeAnnotation.Graph.Type[-1] = 0;
                        Graph.PeAnnotation.Graph.Text[-1] = "0";
                        Graph.PeAnnotation.Graph.Color[-1] = Color.White;
                    }
                }
                #endregion

                #region Individiual routines per tab

                // Only the first matching tab is refreshed.
                if (control4_0.SelectedTab == ntpError) //Error
                {
                    RefreshErrorFunction();
                }
                else if (control4_0.SelectedTab == ntpObjective) //Obj. Fn.
                {
                    RefreshObjectiveFunction();
                }
                else if (control4_0.SelectedTab == ntpStorage) //Storage
                {
                    RefreshStorageFunction();
                    redraw = false;
                }
                else if (control4_0.SelectedTab == ntpEvents)  //Events
                {
                    EventsManager.RefreshEventGrid();
                }
                else if (control4_0.SelectedTab == dataTab) //DataTreatment
                {
                    treatmentPanel.ReloadSelectedSeries();
                    redraw = false;
                }
                else if (IsScatterTabSelected())
                {
                    // The events tab is brought up to date before the scatter plot is refreshed.
                    RefreshEventsTabIfNeeded();
                    RefreshScatterPlot(true);
                }
                else if (IsDurationTabSelected())
                {
                    Graph.Visible = false;
                    // The exceedance plot's event list is refreshed before the plot is rendered.
                    exceedancePlot.RefreshEventList();
                    exceedancePlot.RenderPlot();
                }
                else if (IsIdfTabSelected())
                {
                    idfTab.RateEvents();
                    idfTab.PlotCurve();
                    redraw = false;
                } 
                #endregion

                if (mainForm != null)
                {
                    mainForm.RefreshCurrentView();
                }
                UpdateCommandStates();
                RefreshScatterSelection();

                // The annotation redraw comes last, after the command states and scatter selection
                // have been updated.
                if (redraw)
                {
                    Redraw(false);
                }
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }
    }

    /// <summary>
    /// This runs only when gclass199_0 is on index 1, the scatter type is nonzero and dgvEvents has
    /// fewer rows than there are events. It switches to index 0, refreshes the plot, then returns
    /// to index 1 so the grid is refilled. IsSelectionSuppressed is set during the switch, so
    /// functionTabs_SelectedTabChanged returns early. Afterwards the flag is set to false rather
    /// than restored to its earlier value.
    /// </summary>
    private void RefreshEventsTabIfNeeded()
    {
        if (gclass199_0.SelectedIndex == 1 && GetScatterType() != 0 && dgvEvents.Rows.Count < EventsManager.EventCount())
        {
            try
            {
                IsSelectionSuppressed = true;

                gclass199_0.SelectedIndex = 0;
                RefreshScatterPlot(true);

                gclass199_0.SelectedIndex = 1;
            }
            finally
            {
                IsSelectionSuppressed = false;
            }
        }
    }

    private void btnHideFn_Click(object sender, EventArgs e)
    {
        try
        {
            SetHideFunctionPanel(!GetHideFunctionPanel());
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }


    /// <summary>
    /// Flips HasEvents, keeps the events manager's chart command check in sync with it, and redraws
    /// the graph.
    /// </summary>
    internal void ToggleEventsFilter()
    {
        try
        {
            HasEvents = !HasEvents;
            EventsManager.ShowChartCommand.Checked = HasEvents;
            Redraw(false);

        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// On the IDF tab, the click is passed to the curve handler. If the cursor shows the SizeWE
    /// resize shape, the click is replayed as a left MouseDown at the current mouse position in
    /// graph coordinates, and nothing else happens. Otherwise the point's series is located and
    /// selected, or, failing that, described in a message box.
    /// </summary>
    private void Graph_PeDataHotSpot(object sender, DataHotSpotEventArgs e)
    {
        try
        {
            if (IsIdfTabSelected())
            {
                idfTab.OnCurveClicked(e);
            }
            else
            {
                if (Graph.Cursor == Cursors.SizeWE)
                {
                    Point mousePoint = Control.MousePosition;
                    mousePoint = Graph.PointToClient(mousePoint);
                    Graph_MouseDown(sender, new MouseEventArgs(MouseButtons.Left, 0, mousePoint.X, mousePoint.Y, 0));
                    return;
                }

                string message = string.Format(Localizer2.GetLocalizedString("5209"), Graph.PeString.SubsetLabels[e.SubsetIndex]);
                DateTime dateTime = DateTime.FromOADate(Graph.PeData.Xii[e.SubsetIndex, e.PointIndex]);
                float value = Graph.PeData.Y[e.SubsetIndex, e.PointIndex];
                string type = string.Empty;
                string units = string.Empty;
                bool isRainfall = false;
                int subsetCounter = -1;

                // Subsets are numbered consecutively, one per location, across the function types
                // in order. For example, type A has 3 locations and type B has 2. Subset 4 is then
                // reached at B with k = 1, because A uses counter values 0 to 2 and B uses 3 to 4.
                for (int j = 0; j < functionTypes.Count; j++)
                {
                    int k = 0;
                    bool found = false;
                    for (; k < functionTypes[j].Locations.Count; k++)
                    {
                        subsetCounter++;
                        if (subsetCounter == e.SubsetIndex)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (found)
                    {
                        isRainfall = functionTypes[j].IsRainfall;
                        type = functionTypes[j].Type;
                        units = functionTypes[j].DataUnits;
                        TreeNode treeNode;

                        // When the tree node is found and the data grid accepts the series, the
                        // grid scrolls to the point, the selection annotation is updated and the
                        // method returns without a message.
                        if (TrySelectTimeSeriesNode(fileTree, functionTypes[j].Locations[k], true, out treeNode))
                        {
                            SelectNode(treeNode, true);
                            LoadSelectedShape(false);

                            if (data.SelectSeries(functionTypes[j].Locations[k]))
                            {
                                // Rainfall points are doubled on the graph, so odd indices are
                                // rounded up before halving. For example, point 5 becomes 6 and
                                // then row 3, while point 4 becomes row 2.
                                int pointIndex = e.PointIndex;
                                if (functionTypes[j].IsRainfall)
                                {
                                    if (pointIndex % 2 == 1)
                                    {
                                        pointIndex++;
                                    }
                                    pointIndex /= 2;
                                }

                                data.ScrollToRow(pointIndex);

                                UpdateSelectionAnnotation(data.GetGrid(), true);

                                ScrollFlag = true;

                                return;
                            }
                        }
                    }

                    // The search stops once the clicked subset has been reached, even if selection
                    // failed. The type and units found are kept for the message.
                    if (subsetCounter == e.SubsetIndex)
                    {
                        break;
                    }
                }

                // When InvertRainfall is 0, a negative rainfall value is reported by its
                // magnitude.
                if (isRainfall && gclass69_0.Properties.InvertRainfall == 0 && value < 0f)
                {
                    value = -value;
                }

                message += string.Format(Localizer2.GetLocalizedString("909") + ": {0}\r\n\r\n", dateTime);
                message = message + type + ": " + value.ToString() + " " + units;

                FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Asterisk);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }


    /// <summary>
    /// Only stores the flag in isPlaying.
    /// </summary>
    public void SetSuppressUpdates(bool suppress)
    {
        isPlaying = suppress;
    }

    /// <summary>
    /// Calls MoveSelectedFile with true and shows any failure in an error dialog.
    /// </summary>
    private void CommandUngroup_Click(object sender, CommandEventArgs e)
    {
        try
        {
            MoveSelectedFile(true);
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Calls MoveSelectedFile with false and shows any failure in an error dialog.
    /// </summary>
    private void CommandLock_Click(object sender, CommandEventArgs e)
    {
        try
        {
            MoveSelectedFile(false);
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Refreshes the file icons after the background save, so a saved file's changed icon can be
    /// cleared.
    /// </summary>
    private void OnExportWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        try
        {
            UpdateNodeImages();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// e.Argument must be a FileType. Errors are caught and shown inside this handler, so the
    /// worker's completion event never receives them as an Error.
    /// </summary>
    private void OnExportWorkerDoWork(object sender, DoWorkEventArgs e)
    {
        try
        {
            FileSaver saver = new FileSaver((FileType)e.Argument, this);
            saver.SaveFile();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    //Save button.
    private void CommandAddFunction_Click(object sender, CommandEventArgs e)
    {
        // Triggered by the save command and leads to the save choices.
        ShowExportOptions();
    }

    /// <summary>
    /// If the realtime run manager's method_0 returns true, only help is shown. With no selected
    /// file, an error message is shown. A temporary file is saved directly. Otherwise a task dialog
    /// offers result 1, which saves with the tree state kept, and result 0, which opens FormExport.
    /// Any other result does nothing.
    /// </summary>
    private void ShowExportOptions()
    {
        if (mainForm.GetRealtimeRunManager().method_0())
        {
            mainForm.GetRealtimeRunManager().ShowHelp();
            return;
        }
        else
        {
            FileType fileType = GetSelectedFile();
            if (fileType == null)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5211"), MessageBoxIcon.Hand);
                return;
            }
            else
            {
                if (IsTemporaryFile(fileType))
                {
                    ExportFileWithTreeState(fileType);
                }
                else
                {
                    TaskDialog dialog = new TaskDialog(mainForm);

                    string heading = Localizer2.GetLocalizedString("10425");
                    string message = Localizer2.GetLocalizedString("10426");

                    dialog.AddButtonWithDetail(1, Resources.graph48, heading, string.Format(message, fileType.Name));

                    heading = Localizer2.GetLocalizedString("10414");
                    message = Localizer2.GetLocalizedString("10427");

                    dialog.AddButtonWithDetail(0, Resources.graph48, heading, string.Format(message, fileType.Name));

                    dialog.ConfigureDialogWithDetails(UnitsHeader(), fileType.Name, fileType.FilePath, (TaskDialogButtons)2, 2);
                    int result = dialog.ShowDialog();

                    if (result == 1)
                    {
                        ExportFileWithTreeState(fileType);
                    }
                    else if (result == 0)
                    {
                        OpenExportForm(fileType);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shows the export form modally and disposes it after it closes. Errors are shown in a dialog.
    /// </summary>
    private void OpenExportForm(FileType fileType)
    {
        try
        {
            //Save As...                        
            FormExport exportForm = new FormExport(fileType);
            exportForm.ShowDialog();
            exportForm.Dispose();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Remembers, by node text, which children of the file node are expanded and which of their
    /// children are expanded. It then asks for a target path and either copies the file or rewrites
    /// it, restoring the expansion afterwards. Child texts go into one shared set, so a child
    /// expanded under one parent is re-expanded under every restored parent that has a child with
    /// that text.
    /// </summary>
    private void ExportFileWithTreeState(FileType fileType)
    {
        try
        {
            string path;
            Dictionary<string, int> expandedChildNodes = new Dictionary<string, int>();
            Dictionary<string, int> expandedNodes = new Dictionary<string, int>();
            TreeNode fileNode = FindOrAddTreeNode(fileTree, fileType, false);
            if (fileNode != null)
            {
                foreach (TreeNode treeNode in fileNode.Nodes)
                {
                    if (treeNode.IsExpanded)
                    {
                        expandedNodes.Add(treeNode.Text, 1);
                        foreach (TreeNode treeNode2 in treeNode.Nodes)
                        {
                            if (treeNode2.IsExpanded && !expandedChildNodes.ContainsKey(treeNode2.Text))
                            {
                                expandedChildNodes.Add(treeNode2.Text, 0);
                            }
                        }
                    }
                }
            }
            bool copyOnly;
            int format;
            if (fileType.ShowSaveDialog(true, out path, out copyOnly, out format))
            {
                // The chosen folder is stored as location path 25 in mainForm.
                mainForm.locationPaths.SetPath(25, Path.GetDirectoryName(path));
                // Saving under a different path than the current file calls LayoutCommands on
                // gclass1_0.
                if (!AppHelpers.EqualsIgnoreCaseTrimmed(path, fileType.FilePath) && mainForm.gclass1_0 != null)
                {
                    mainForm.gclass1_0.method_115();
                }

                if (copyOnly)
                {
                    // The extension check ignores case and surrounding spaces. For example,
                    // "run.dat" becomes "run.dat.out", while "run.OUT" is kept as it is.
                    if (!AppHelpers.EqualsIgnoreCaseTrimmed(Path.GetExtension(path), ".out"))
                    {
                        path += ".out";
                    }
                    // No copy is made when the target is the current file. An existing target is
                    // overwritten.
                    if (!AppHelpers.EqualsIgnoreCaseTrimmed(fileType.FilePath, path))
                    {
                        File.Copy(fileType.FilePath, path, true);
                    }
                }
                else
                {
                    try
                    {
                        // The wait cursor is reset in finally. Errors from the save or the tree
                        // restore are reported as a message combining the path and the exception
                        // text.
                        AppHelpers.ShowWaitCursor();

                        ProcessFileOnUiThread(fileType, path, format);
                        RestoreExpandedNodes(fileType, expandedNodes, expandedChildNodes);
                    }
                    catch (Exception ex)
                    {
                        FormMessage.ShowText(string.Format(Localizer2.GetLocalizedString("5213"), path) + ex.Message);
                    }
                    finally
                    {
                        AppHelpers.ResetCursor();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Returns the 1-based position of the first filter entry that ends with the path's extension,
    /// ignoring case, or -1 when none match. For example, with entries "*.out" and "*.csv", "a.csv"
    /// stops the loop at 1 and returns 2. A path without an extension has an empty extension, which
    /// every entry ends with, so it returns 1 whenever any entry exists.
    /// </summary>
    internal int GetFileTypeIndex(string path)
    {
        string extension = Path.GetExtension(path);

        int index = 0;
        for (index = 0; index < FilterExtensions.Length; index++)
        {
            if (FilterExtensions[index].EndsWith(extension, StringComparison.OrdinalIgnoreCase))
            {
                break;
            }
        }

        if (index >= FilterExtensions.Length)
        {
            index = -1;
        }
        else
        {
            index += 1;
        }
        return index;
    }

    /// <summary>
    /// Looks the file node up again, because the save has just re-added it to the tree. Nothing
    /// happens when no first-level node was expanded.
    /// </summary>
    private void RestoreExpandedNodes(FileType fileType, Dictionary<string, int> expandedNodes, Dictionary<string, int> expandedChildNodes)
    {
        //restore expanded state of nodes.
        TreeNode fileNode = FindOrAddTreeNode(fileTree, fileType, false);
        if (expandedNodes.Count > 0 && fileNode != null)
        {
            foreach (TreeNode treeNode in fileNode.Nodes)
            {
                if (expandedNodes.ContainsKey(treeNode.Text))
                {
                    treeNode.Expand();

                    foreach (TreeNode treeNode2 in treeNode.Nodes)
                    {
                        if (expandedChildNodes.ContainsKey(treeNode2.Text))
                        {
                            // Children that hold no nodes have their function nodes loaded first,
                            // so Expand has something to show.
                            if (treeNode2.Nodes.Count == 0)
                            {
                                LoadFunctionNodes(treeNode2, false);
                            }
                            treeNode2.Expand();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Invoke runs ProcessFile synchronously on the control's thread. Exceptions it throws reach
    /// this caller, so the callers' catch blocks still apply.
    /// </summary>
    internal void ProcessFileOnUiThread(FileType fileType, string path, int format)
    {
        if (InvokeRequired)
        {
            Action<FileType, string, int> userCode = ProcessFile;
            Invoke(userCode, fileType, path, format);
        }
        else
        {
            ProcessFile(fileType, path, format);
        }
    }

    private void ProcessFile(FileType fileType, string path, int format)
    {
        // All series are loaded before the format-specific save so the whole file is in memory.
        // The tree node is refreshed last, after the file has been written.
        IsFileReady(fileType);
        fileType.LoadAllSeries();
        SaveFileByFormat(fileType, path, format);
        AddFileNode(fileTree, fileType, true);
    }

    private void CommandShowAll_Click(object sender, CommandEventArgs e)
    {
        // Delegates to ExportImage.
        ExportImage();
    }
    #endregion
}
