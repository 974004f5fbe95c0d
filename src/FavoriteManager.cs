/*
 * Shows the favorites held by a profile selector in a popup, with a two-column grid for the name
 * and a shared flag, a toolbar of commands, and View and Close buttons. The constructor builds the
 * controls. SetupCommands then creates the mode-dependent commands and their captions. Close()
 * rebuilds the grid from the selector's items, and the sort, filter, shared-state and load
 * handlers here call it again. Each row carries its favorite in Tag, which every selection handler
 * reads back, and selection changes decide which commands are enabled. The chosen sort order is
 * kept in the registry under General and reapplied on each rebuild, while add, edit and filter
 * open nested popups on the host control for the current mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using System.Data;
using Nevron.GraphicsCore;
using PCSWMM;
using PCSWMM.Properties;
using PCSWMM.Scripts;

/// <summary>
/// The accessors below expose row count, row height, mode, store and selector; the editor and
/// filter popups opened here receive this control.
/// </summary>
public class FavoriteManager : MyPopup, IViewHost
{
    /// <summary>
    /// Registry value name, under the General section, holding the favorite sort order; the sort
    /// handlers and LoadSortOrder spell out the same text.
    /// </summary>
    private const string SortOrderKey = "Favorite Sort Order";

    /// <summary>
    /// Sort values as stored: 0 none, 1 by name (fitCommand), 2 by group then name
    /// (clearSelectionCommand), 3 by creation time (selectAllCommand), 4 by last viewed
    /// (panLeftCommand).
    /// </summary>
    private const int SortNone = 0;

    private const int SortByName = 1;

    private const int SortByGroup = 2;

    private const int SortByCreated = 3;

    private const int SortByLastViewed = 4;

    public bool HasPendingChanges;

    /// <summary>
    /// Height in pixels of one grid row, scaled from 28 in the constructor; Resize and Close use it
    /// to estimate content height and whether a vertical scrollbar is needed.
    /// </summary>
    private int rowHeight;

    /// <summary>
    /// View mode set by SetupCommands; it decides which optional commands exist, the help index and
    /// the host control for nested popups.
    /// </summary>
    private ButtonStyle mode;

    /// <summary>
    /// Supplies the selected favorite, list loading and reset; assigned in SetupCommands.
    /// </summary>
    private IFavoriteStore store;

    private NCommand pageCommandTwo;

    private NCommand pageCommandThree;

    private NCommand editShapeCommand;

    private NCommand flagCommand;

    private NCommand zoomInCommand;

    private NCommand zoomOutCommand;

    /// <summary>
    /// fitCommand, clearSelectionCommand, selectAllCommand and panLeftCommand form one exclusive
    /// set of sort choices; at most one is checked at a time.
    /// </summary>
    private NCommand fitCommand;

    private NCommand clearSelectionCommand;

    private NCommand selectAllCommand;

    private NCommand panLeftCommand;

    private NCommand panRightCommand;

    /// <summary>
    /// panUpCommand, panDownCommand and gridCommand form an exclusive set of shared-state choices;
    /// grid_CellMouseDown reads the last two to drop rows whose state no longer matches.
    /// </summary>
    private NCommand panUpCommand;

    private NCommand panDownCommand;

    private NCommand gridCommand;

    private NCommand onePanelCommand;

    private NCommand twoPanelCommand;

    internal ProfileSelector profileSelector;

    private StyledGrid grid;

    /// <summary>
    /// Distinct group names found in the last rebuild, sorted; handed to the filter popup.
    /// </summary>
    private List<string> groupNames;

    private FormMain formMain;

    /// <summary>
    /// When false, the shared column is hidden and the name column takes its width.
    /// </summary>
    private bool showSharedColumn;

    /// <summary>
    /// Whether group filtering applies; when false every favorite is listed once per name and the
    /// group commands are removed.
    /// </summary>
    private bool useGroups;

    private IContainer components;

    private StyledToolbar barCommands;

    private NCommand horizontalPanelsCommand;

    private NButton btnView;

    private NButton btnClose;

    private NUIPanel pnlFavorite;

    public int GetRowCount()
    {
        return grid.Rows.Count;
    }

    public int GetRowHeight()
    {
        return rowHeight;
    }

    public void SetRowHeight(int value)
    {
        rowHeight = value;
    }

    public ButtonStyle GetMode()
    {
        return mode;
    }

    public IFavoriteStore GetStore()
    {
        return store;
    }

    public PopupListControl GetPanel()
    {
        return profileSelector;
    }

    public FavoriteManager(ProfileSelector selector)
    {
        formMain = AppContext.MainForm;
        base.SetStyle(ControlStyles.UserPaint, true);
        base.SetStyle(ControlStyles.ResizeRedraw, true);
        base.UpdateStyles();
        profileSelector = selector;
        // Every control used below is created here, so this must run first.
        InitializeComponent_1();
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese && formMain != null)
        {
            base.Font = formMain.Font;
        }
        btnView.Renderer = new ButtonThemeRenderer(btnView);
        btnClose.Renderer = new ButtonThemeRenderer(btnClose);
        // CreateGrid adds the grid to pnlFavorite, so it must follow InitializeComponent_1 and
        // precede the grid event wiring.
        CreateGrid();
        base.Resize += FavoriteManager_Resize;
        btnView.Click += btnView_Click;
        btnClose.Click += btnClose_Click;
        // Selection is per cell, so the handlers count selected cells rather than rows.
        grid.SelectionMode = DataGridViewSelectionMode.CellSelect;
        grid.CellDoubleClick += grid_CellDoubleClick;
        grid.SelectionChanged += grid_SelectionChanged;
        // Mouse-down on the shared column toggles sharing.
        grid.AddCellMouseDown(grid_CellMouseDown);
        rowHeight = AppHelpers.ScaleVertical(28);
        pnlFavorite.TabStop = false;
        // Places the list panel 2 pixels below the toolbar.
        pnlFavorite.Location = new Point(pnlFavorite.Location.X, barCommands.Bounds.Bottom + 2);
        groupNames = new List<string>();
        // Sets Title to null; captions are untouched because no caption is passed and the commands
        // do not exist yet.
        LoadFavorites(null, null);
    }

    /// <summary>
    /// Builds the toolbar and its drop-down menus for the given mode, then hides the shared column
    /// and removes group commands according to what the store reports; expected once after
    /// construction.
    /// </summary>
    internal void SetupCommands(string caption, ButtonStyle viewMode, IFavoriteStore favoriteStore)
    {
        mode = viewMode;
        store = favoriteStore;
        horizontalPanelsCommand.Properties.ImageInfo.Image = Resources._16_addShape;
        horizontalPanelsCommand.Properties.TooltipHeading = false;
        horizontalPanelsCommand.Click += horizontalPanelsCommand_Click;
        pageCommandTwo = new NCommand();
        pageCommandTwo.Properties.ImageInfo.Image = Resources._16_deleteShape;
        pageCommandTwo.Click += pageCommandTwo_Click;
        barCommands.Commands.Add(pageCommandTwo);
        pageCommandThree = new NCommand();
        pageCommandThree.Properties.ImageInfo.Image = Resources.edit16;
        pageCommandThree.Click += pageCommandThree_Click;
        barCommands.Commands.Add(pageCommandThree);
        editShapeCommand = new NCommand();
        editShapeCommand.Properties.ImageInfo.Image = Resources._16_filter;
        editShapeCommand.Click += editShapeCommand_Click;
        barCommands.Commands.Add(editShapeCommand);
        // The flag command exists only in const_0 mode; later code checks it for null.
        if (viewMode == ButtonStyle.const_0)
        {
            flagCommand = new NCommand();
            flagCommand.Properties.ImageInfo.Image = Resources._16_LayerProperties;
            flagCommand.Properties.TooltipHeading = false;
            flagCommand.Click += flagCommand_Click;
            barCommands.Commands.Add(flagCommand);
        }
        // zoomInCommand is a text drop-down whose menu holds the sort submenu (zoomOutCommand),
        // onePanelCommand and, in const_0 mode, twoPanelCommand.
        zoomInCommand = new NCommand();
        zoomInCommand.Properties.TooltipHeading = false;
        zoomInCommand.Properties.Style = CommandStyle.Text;
        zoomInCommand.Properties.ShowArrowStyle = ShowArrowStyle.Never;
        zoomInCommand.Properties.DropDownBehavior = DropDownBehavior.CloseMenu;
        barCommands.Commands.Add(zoomInCommand);
        zoomOutCommand = new DefaultSizeCommand();
        zoomOutCommand.Properties.BeginGroup = true;
        zoomInCommand.Commands.Add(zoomOutCommand);
        // Created here so the shared-state choices below can be added to it.
        panRightCommand = new NCommand();
        onePanelCommand = new NCommand();
        onePanelCommand.Properties.BeginGroup = true;
        onePanelCommand.Properties.ImageInfo.Image = Resources._16_import;
        onePanelCommand.Click += onePanelCommand_Click;
        zoomInCommand.Commands.Add(onePanelCommand);
        if (viewMode == ButtonStyle.const_0)
        {
            twoPanelCommand = new NCommand();
            twoPanelCommand.Click += twoPanelCommand_Click;
            twoPanelCommand.Properties.ImageInfo.Image = Resources._16_add;
            zoomInCommand.Commands.Add(twoPanelCommand);
        }
        // Needs mode, which was assigned above.
        ApplyHelpIndex();
        // The four sort choices go into the zoomOutCommand submenu.
        fitCommand = new NCommand();
        zoomOutCommand.Commands.Add(fitCommand);
        fitCommand.Click += fitCommand_Click;
        clearSelectionCommand = new NCommand();
        zoomOutCommand.Commands.Add(clearSelectionCommand);
        clearSelectionCommand.Click += clearSelectionCommand_Click;
        selectAllCommand = new NCommand();
        selectAllCommand.Click += selectAllCommand_Click;
        zoomOutCommand.Commands.Add(selectAllCommand);
        panLeftCommand = new NCommand();
        panLeftCommand.Click += panLeftCommand_Click;
        zoomOutCommand.Commands.Add(panLeftCommand);
        panUpCommand = new NCommand();
        // The first shared-state choice starts checked.
        panUpCommand.Checked = true;
        panUpCommand.Click += panUpCommand_Click;
        panRightCommand.Commands.Add(panUpCommand);
        panDownCommand = new NCommand();
        panDownCommand.Properties.ImageInfo.Image = Resources.noshare16;
        panDownCommand.Click += panDownCommand_Click;
        panRightCommand.Commands.Add(panDownCommand);
        gridCommand = new NCommand();
        gridCommand.Properties.ImageInfo.Image = Resources.share16;
        gridCommand.Click += gridCommand_Click;
        panRightCommand.Commands.Add(gridCommand);
        // The columns merge only when the store reports not empty and the grid still has both
        // columns.
        showSharedColumn = favoriteStore.IsEmpty();
        if (!showSharedColumn && grid.Columns.Count == 2)
        {
            grid.Columns[0].Width += grid.Columns[1].Width;
            grid.Columns[1].Visible = false;
        }
        // Without groups the filter command and the group sort are removed and the group sort
        // unchecked.
        useGroups = favoriteStore.IsValid();
        if (!useGroups)
        {
            barCommands.Commands.Remove(editShapeCommand);
            zoomOutCommand.Commands.Remove(clearSelectionCommand);
            clearSelectionCommand.Checked = false;
        }
        // Runs last because UpdateCaptions returns early until pageCommandTwo exists.
        UpdateCaptions(caption);
    }

    /// <summary>
    /// Opens properties for the selected favorites, only when at least one is selected and the
    /// store is a ProfileView; errors are shown in a dialog.
    /// </summary>
    private void flagCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            List<BaseFavorite> list = GetSelectedFavorites();
            if (list.Count == 0)
            {
                return;
            }
            ProfileView profileView = GetStore() as ProfileView;
            if (profileView != null)
            {
                profileView.ShowFavoriteProperties(list, barCommands, flagCommand);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Picks a fixed help index per mode; const_6 and const_7 share one, and any other mode leaves
    /// HelpIndex unchanged.
    /// </summary>
    private void ApplyHelpIndex()
    {
        switch (mode)
        {
            case ButtonStyle.const_0:
                HelpIndex = 201;
                break;
            case ButtonStyle.const_1:
                HelpIndex = 200;
                break;
            case ButtonStyle.const_2:
                HelpIndex = 199;
                break;
            case ButtonStyle.const_3:
                HelpIndex = 198;
                break;
            case ButtonStyle.const_4:
                HelpIndex = 114;
                break;
            case ButtonStyle.const_5:
                HelpIndex = 106;
                break;
            case ButtonStyle.const_6:
            case ButtonStyle.const_7:
                HelpIndex = 241;
                break;
        }
    }

    /// <summary>
    /// Sets the title used in the zoomIn tooltip and, when a caption is given, refreshes all
    /// captions; a null caption leaves them as they were.
    /// </summary>
    internal void LoadFavorites(string title, string caption)
    {
        Title = title;
        if (caption != null)
        {
            UpdateCaptions(caption);
        }
    }

    /// <summary>
    /// Right-aligned layout: the panel stretches to the right margin, Close sits at its right edge
    /// above the bottom margin, View goes to Close's left, and the toolbar is right-aligned over
    /// the panel.
    /// </summary>
    private void FavoriteManager_Resize(object sender, EventArgs e)
    {
        pnlFavorite.Width = base.Width - pnlFavorite.Location.X - LayoutHelpers.ButtonMargin;
        int num = pnlFavorite.Bounds.Right - btnClose.Width;
        int num2 = base.Height - LayoutHelpers.ButtonMargin - btnClose.Height;
        btnClose.Location = new Point(num, num2);
        num = num - LayoutHelpers.ControlGap - btnView.Width;
        btnView.Location = new Point(num, num2);
        num = pnlFavorite.Bounds.Right - barCommands.Width;
        barCommands.Location = new Point(num + 2, barCommands.Location.Y);
        pnlFavorite.Height = num2 - LayoutHelpers.ControlGap - pnlFavorite.Location.Y;
        // Estimated content height; when rows overflow the panel, the name column leaves room for
        // the vertical scrollbar plus 4 pixels.
        num2 = grid.Rows.Count * rowHeight;
        if (num2 > pnlFavorite.Height)
        {
            num = pnlFavorite.Width - SystemInformation.VerticalScrollBarWidth - 4;
        }
        else
        {
            num = pnlFavorite.Width;
        }
        // One pixel per column is subtracted, then the shared column gets 30. Example: panel 454
        // wide, no overflow: 454 - 2 = 452, so the name column is 422 with the shared column
        // shown, or 452 without it.
        num -= grid.Columns.Count;
        grid.Columns[1].Width = 30;
        if (showSharedColumn)
        {
            grid.Columns[0].Width = num - 30;
        }
        else
        {
            grid.Columns[0].Width = num;
        }
        grid.ScrollBars = ScrollBars.Vertical;
    }

    protected override bool ProcessKeyPreview(ref Message msg)
    {
        // On key-down (message 256, WM_KEYDOWN) of key code 65, the A key, with only Ctrl held,
        // selects the name cell of every row; the message still goes to the base for normal
        // handling.
        if ((int)msg.WParam == 65 && msg.Msg == 256 && Control.ModifierKeys == Keys.Control)
        {
            for (int i = 0; i < grid.Rows.Count; i++)
            {
                grid.Rows[i].Cells[0].Selected = true;
            }
        }
        return base.ProcessKeyPreview(ref msg);
    }

    internal bool IsCloseButtonActive()
    {
        return ActiveControl == btnClose;
    }

    /// <summary>
    /// Double-clicking a name cell acts like View; other columns are ignored.
    /// </summary>
    private void grid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
    {
        if (e.ColumnIndex == 0)
        {
            btnView_Click(null, null);
        }
    }

    /// <summary>
    /// A left click on a column flagged IsMultiline toggles sharing for that row's favorite.
    /// CreateGrid sets that flag only on the shared column.
    /// </summary>
    private void grid_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
    {
        SerializableTextColumn column = (SerializableTextColumn)grid.Columns[e.ColumnIndex];
        if (e.Button == MouseButtons.Left && column.IsMultiline)
        {
            BaseFavorite baseFavorite = (BaseFavorite)grid.Rows[e.RowIndex].Tag;
            // Only a toggle that reports a change refreshes the other views; in const_0 mode the
            // details panel is also marked for refresh.
            if (SharedFavoriteManager.Instance().ToggleShared(baseFavorite))
            {
                if (AppContext.MainForm.gclass1_0 != null)
                {
                    AppContext.MainForm.gclass1_0.method_115();
                    if (mode == ButtonStyle.const_0)
                    {
                        AppContext.MainForm.DetailsPanel.SetPendingRefresh(true);
                    }
                }
                else
                {
                    AppContext.MainForm.radarDataManager.RequestProjectRefresh();
                }
            }
            // The cell is rewritten from the favorite either way, so it shows the current state.
            grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = baseFavorite.IsShared;
            // Drops the row when its new state conflicts with the checked choice: a now-shared row
            // under panDownCommand, or a now-unshared row under gridCommand.
            if (baseFavorite.IsShared)
            {
                if (panDownCommand.Checked)
                {
                    grid.Rows.RemoveAt(e.RowIndex);
                }
            }
            else if (gridCommand.Checked)
            {
                grid.Rows.RemoveAt(e.RowIndex);
            }
            // Repaints and re-evaluates commands, since sharing affects which are enabled.
            grid.Invalidate();
            UpdateCommandStates();
        }
    }

    private void grid_SelectionChanged(object sender, EventArgs e)
    {
        UpdateCommandStates();
    }

    /// <summary>
    /// pageCommandTwo and pageCommandThree are disabled when any selected row is shared, and
    /// otherwise enabled when any cell is selected. View needs exactly one selected cell. Example:
    /// Ctrl+A on three rows selects three cells, so View is disabled.
    /// </summary>
    private void UpdateCommandStates()
    {
        DataGridViewSelectedCellCollection dataGridViewSelectedCellCollection = grid.SelectedCells;
        bool flag = false;
        if (dataGridViewSelectedCellCollection != null)
        {
            for (int i = 0; i < dataGridViewSelectedCellCollection.Count; i++)
            {
                if (!(grid.Rows[dataGridViewSelectedCellCollection[i].RowIndex].Tag is BaseFavorite baseFavorite) || !baseFavorite.IsShared)
                {
                    continue;
                }
                flag = true;
                break;
            }
        }
        if (flag)
        {
            pageCommandThree.Enabled = (pageCommandTwo.Enabled = false);
        }
        else
        {
            pageCommandThree.Enabled = (pageCommandTwo.Enabled = dataGridViewSelectedCellCollection != null && dataGridViewSelectedCellCollection.Count > 0);
        }
        btnView.Enabled = dataGridViewSelectedCellCollection != null && dataGridViewSelectedCellCollection.Count == 1;
    }

    /// <summary>
    /// Returns at once until SetupCommands has created the commands. Tooltips join a bold heading
    /// with a localized body formatted with the caption; the zoomIn tooltip uses Title instead.
    /// </summary>
    internal void UpdateCaptions(string caption)
    {
        if (pageCommandTwo == null)
        {
            return;
        }
        horizontalPanelsCommand.Properties.Text = Localizer2.GetLocalizedString("37");
        btnView.Text = Localizer2.GetLocalizedString("2144");
        btnClose.Text = Localizer2.GetLocalizedString("168");
        horizontalPanelsCommand.Properties.TooltipText = $"<b>{horizontalPanelsCommand.Properties.Text}</b><br/><br/>" + string.Format(Localizer2.GetLocalizedString("7806"), caption);
        pageCommandTwo.Properties.TooltipText = $"<b>{Localizer2.GetLocalizedString("35")}</b><br/><br/>" + string.Format(Localizer2.GetLocalizedString("7807"), caption);
        pageCommandThree.Properties.TooltipText = $"<b>{Localizer2.GetLocalizedString("599")}</b><br/><br/>" + string.Format(Localizer2.GetLocalizedString("7808"), caption);
        editShapeCommand.Properties.TooltipText = $"<b>{Localizer2.GetLocalizedString("3787")}</b><br/><br/>" + Localizer2.GetLocalizedString("7809");
        zoomInCommand.Properties.Text = Localizer2.GetLocalizedString("215");
        zoomInCommand.Properties.TooltipText = $"<b>{zoomInCommand.Properties.Text}</b><br/><br/>" + string.Format(Localizer2.GetLocalizedString("7810"), Title);
        zoomOutCommand.Properties.Text = Localizer2.GetLocalizedString("7811");
        panRightCommand.Properties.Text = Localizer2.GetLocalizedString("3787");
        onePanelCommand.Properties.Text = Localizer2.GetLocalizedString("442") + "...";
        // This command and the flag command exist only in const_0 mode.
        if (twoPanelCommand != null)
        {
            twoPanelCommand.Properties.Text = Localizer2.GetLocalizedString("7812");
        }
        fitCommand.Properties.Text = Localizer2.GetLocalizedString("119");
        clearSelectionCommand.Properties.Text = Localizer2.GetLocalizedString("904");
        selectAllCommand.Properties.Text = Localizer2.GetLocalizedString("7813");
        panLeftCommand.Properties.Text = Localizer2.GetLocalizedString("7814");
        panUpCommand.Properties.Text = Localizer2.GetLocalizedString("2048");
        panDownCommand.Properties.Text = Localizer2.GetLocalizedString("7815");
        gridCommand.Properties.Text = Localizer2.GetLocalizedString("7816");
        if (flagCommand != null)
        {
            flagCommand.Properties.Text = Localizer2.GetLocalizedString("2716");
            flagCommand.Properties.TooltipText = $"<b>{flagCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("5859");
        }
    }

    /// <summary>
    /// The three shared-state handlers check their own choice, clear the other two and rebuild the
    /// list.
    /// </summary>
    private void gridCommand_Click(object sender, CommandEventArgs e)
    {
        panUpCommand.Checked = false;
        panDownCommand.Checked = false;
        gridCommand.Checked = true;
        Close();
    }

    private void panDownCommand_Click(object sender, CommandEventArgs e)
    {
        panUpCommand.Checked = false;
        panDownCommand.Checked = true;
        gridCommand.Checked = false;
        Close();
    }

    private void panUpCommand_Click(object sender, CommandEventArgs e)
    {
        panUpCommand.Checked = true;
        panDownCommand.Checked = false;
        gridCommand.Checked = false;
        Close();
    }

    /// <summary>
    /// Each sort handler toggles its own choice, clears the other three, stores its value (here 4,
    /// or 0 when toggled off) and rebuilds the list. Clicking the checked choice again therefore
    /// returns to no sort.
    /// </summary>
    private void panLeftCommand_Click(object sender, CommandEventArgs e)
    {
        panLeftCommand.Checked = !panLeftCommand.Checked;
        selectAllCommand.Checked = false;
        fitCommand.Checked = false;
        clearSelectionCommand.Checked = false;
        int xValue = (panLeftCommand.Checked ? 4 : 0);
        AppHelpers.WriteRegistryInt(null, "General", "Favorite Sort Order", xValue);
        Close();
    }

    /// <summary>
    /// Stores 3, or 0 when unchecked.
    /// </summary>
    private void selectAllCommand_Click(object sender, CommandEventArgs e)
    {
        panLeftCommand.Checked = false;
        selectAllCommand.Checked = !selectAllCommand.Checked;
        fitCommand.Checked = false;
        clearSelectionCommand.Checked = false;
        int xValue = (selectAllCommand.Checked ? 3 : 0);
        AppHelpers.WriteRegistryInt(null, "General", "Favorite Sort Order", xValue);
        Close();
    }

    /// <summary>
    /// Stores 1, or 0 when unchecked.
    /// </summary>
    private void fitCommand_Click(object sender, CommandEventArgs e)
    {
        panLeftCommand.Checked = false;
        selectAllCommand.Checked = false;
        fitCommand.Checked = !fitCommand.Checked;
        clearSelectionCommand.Checked = false;
        int xValue = (fitCommand.Checked ? 1 : 0);
        AppHelpers.WriteRegistryInt(null, "General", "Favorite Sort Order", xValue);
        Close();
    }

    /// <summary>
    /// Stores 2, or 0 when unchecked.
    /// </summary>
    private void clearSelectionCommand_Click(object sender, CommandEventArgs e)
    {
        panLeftCommand.Checked = false;
        selectAllCommand.Checked = false;
        fitCommand.Checked = false;
        clearSelectionCommand.Checked = !clearSelectionCommand.Checked;
        int xValue = (clearSelectionCommand.Checked ? 2 : 0);
        AppHelpers.WriteRegistryInt(null, "General", "Favorite Sort Order", xValue);
        Close();
    }

    /// <summary>
    /// Closes the host popup, then builds a script form with two radio options (the first
    /// preselected) and a checkbox; only Button1 sets Confirmed.
    /// </summary>
    private void twoPanelCommand_Click(object sender, CommandEventArgs e)
    {
        ScriptDialogState dialogState = new ScriptDialogState();
        string text = Localizer2.GetLocalizedString("7817");
        profileSelector.CloseHostedPopup(false);
        dialogState.Form = new PyForm(text, null, FormBorderStyle.Fixed3D, MessageButtons.const_1);
        dialogState.Form.VerticalSpace = LayoutHelpers.ButtonMargin;
        dialogState.Form.add_title(text, Localizer2.GetLocalizedString("7818"));
        dialogState.Form.CurrentY += LayoutHelpers.ControlGap;
        dialogState.Form.add_label(Localizer2.GetLocalizedString("7428"));
        int currentX = dialogState.Form.CurrentX;
        dialogState.Form.CurrentX += LayoutHelpers.FormMargin;
        NRadioButton nRadioButton = dialogState.Form.add_radiobutton(Localizer2.GetLocalizedString("10225"), true);
        dialogState.Form.add_radiobutton(Localizer2.GetLocalizedString("10226"), false);
        dialogState.Form.CurrentX = currentX;
        dialogState.Form.CurrentY += LayoutHelpers.ControlGap;
        NCheckBox nCheckBox = dialogState.Form.add_checkbox(Localizer2.GetLocalizedString("10227"), false);
        dialogState.Confirmed = false;
        dialogState.Form.Button1.Click += dialogState.OnButton1Click;
        dialogState.Form.Show(formMain);
        // Confirmed is read right after Show returns; profiles reload only when Button1 set it,
        // passing the first radio's state and the checkbox.
        if (dialogState.Confirmed)
        {
            AppContext.MainForm.HydraulicPanel.ReloadProfiles(nRadioButton.Checked, nCheckBox.Checked);
        }
    }

    /// <summary>
    /// When the realtime run manager's method_0 returns true, its help is shown instead. Otherwise
    /// the store's selected favorite, if any, opens in the add editor.
    /// </summary>
    private void horizontalPanelsCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            if (formMain.GetRealtimeRunManager().method_0())
            {
                formMain.GetRealtimeRunManager().ShowHelp();
                return;
            }
            BaseFavorite baseFavorite = GetStore().GetSelected();
            if (baseFavorite != null)
            {
                AddFavorite(baseFavorite);
            }
            grid.Focus();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Opens a FavoriteEditor on the mode's host control, anchored to the add command, with zero or
    /// one favorite. It saves only when the popup closed with Ok and always releases the popup
    /// afterward.
    /// </summary>
    private void AddFavorite(BaseFavorite favorite)
    {
        try
        {
            List<BaseFavorite> list = new List<BaseFavorite>();
            if (favorite != null)
            {
                list.Add(favorite);
            }
            FavoriteEditor favoriteEditor = new FavoriteEditor(this, list, true, true);
            Control host = GetHostControl();
            NPopup nPopup = formMain.CreatePopupForCommand(host, favoriteEditor, horizontalPanelsCommand);
            nPopup.Display();
            MyPopup.lastClickTime = DateTime.Now;
            if (nPopup.CloseResult == PopupCloseResult.Ok)
            {
                favoriteEditor.SaveFavorite();
            }
            favoriteEditor.ReleasePopup();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// When the grid is hidden the command disables itself. Otherwise the filter popup gets
    /// groupNames and the mode's filter dictionary and opens under the toolbar, aligned with this
    /// command's left edge.
    /// </summary>
    private void editShapeCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            if (!(grid.Visible))
            {
                editShapeCommand.Enabled = false;
                return;
            }
            if (!MyPopup.CanActivate())
            {
                return;
            }
            Dictionary<string, bool> filters = formMain.GetFilterDictionary(mode);
            FavoriteFilter favoriteFilter = new FavoriteFilter(groupNames, filters, this);
            Control host = GetHostControl();
            NPopup nPopup = formMain.CreatePopup(host);
            nPopup.PlacementTarget = barCommands;
            favoriteFilter.popup = nPopup;
            nPopup.PlacementInfo.Offset = new NPoint(editShapeCommand.VisualState.Bounds.Left, -2f);
            nPopup.HostedControl = favoriteFilter;
            nPopup.Size = new NSize(favoriteFilter.Size);
            nPopup.Display();
            MyPopup.lastClickTime = DateTime.Now;
            // The filter control and popup are disposed once Display returns.
            favoriteFilter.Dispose();
            favoriteFilter = null;
            nPopup.Dispose();
            nPopup = null;
            grid.Focus();
        }
        catch (Exception ex)
        {
            // Errors here go only to the console, unlike the other handlers.
            Console.Write(ex.Message);
        }
    }

    /// <summary>
    /// Maps mode to the control hosting nested popups: const_1 Graph, const_0 HydraulicPanel,
    /// const_2 GIStable, const_3 MapPanel; other modes get null.
    /// </summary>
    private Control GetHostControl()
    {
        Control result;
        if (mode == ButtonStyle.const_1)
        {
            result = formMain.Graph;
        }
        else if (mode == ButtonStyle.const_0)
        {
            result = formMain.HydraulicPanel;
        }
        else if (mode == ButtonStyle.const_2)
        {
            result = formMain.GIStable;
        }
        else if (mode == ButtonStyle.const_3)
        {
            result = formMain.MapPanel;
        }
        else
        {
            result = null;
        }
        return result;
    }

    /// <summary>
    /// Edits all selected favorites in one FavoriteEditor and saves only on Ok.
    /// </summary>
    private void pageCommandThree_Click(object sender, CommandEventArgs e)
    {
        try
        {
            if (!MyPopup.CanActivate())
            {
                return;
            }
            FavoriteEditor favoriteEditor = new FavoriteEditor(this, GetSelectedFavorites(), false, true);
            Control host = GetHostControl();
            NPopup nPopup = AppContext.MainForm.CreatePopupForCommand(host, favoriteEditor, pageCommandThree);
            nPopup.Display();
            MyPopup.lastClickTime = DateTime.Now;
            if (nPopup.CloseResult == PopupCloseResult.Ok)
            {
                favoriteEditor.SaveFavorite();
            }
            favoriteEditor.ReleasePopup();
            grid.Focus();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Hands the selected favorites to the store and rebuilds the list only when LoadList returns
    /// true; with no selection nothing happens.
    /// </summary>
    private void pageCommandTwo_Click(object sender, CommandEventArgs e)
    {
        try
        {
            List<BaseFavorite> list = GetSelectedFavorites();
            if (list.Count != 0 && GetStore().LoadList(list))
            {
                Close();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Collects the favorite behind each selected name-column cell in SelectedCells order; a row
    /// selected in both columns therefore appears once.
    /// </summary>
    private List<BaseFavorite> GetSelectedFavorites()
    {
        DataGridViewSelectedCellCollection selectedCells = grid.SelectedCells;
        List<BaseFavorite> list = new List<BaseFavorite>();
        for (int i = 0; i < selectedCells.Count; i++)
        {
            if (selectedCells[i].ColumnIndex == 0)
            {
                BaseFavorite item = (BaseFavorite)grid.Rows[selectedCells[i].RowIndex].Tag;
                list.Add(item);
            }
        }
        return list;
    }

    /// <summary>
    /// Closes the host popup with false and resets the store.
    /// </summary>
    private void onePanelCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            profileSelector.CloseHostedPopup(false);
            store.Reset();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void btnView_Click(object sender, EventArgs e)
    {
        ViewSelectedFavorite();
    }

    /// <summary>
    /// Needs exactly one selected cell; otherwise View is disabled. It stamps LastViewed, which the
    /// last-viewed sort uses, closes the host popup with true and shows the name in the selector.
    /// </summary>
    internal void ViewSelectedFavorite()
    {
        try
        {
            DataGridViewSelectedCellCollection selectedCells;
            if ((selectedCells = grid.SelectedCells) != null && selectedCells.Count == 1)
            {
                BaseFavorite baseFavorite = (BaseFavorite)grid.Rows[selectedCells[0].RowIndex].Tag;
                baseFavorite.LastViewed = DateTime.Now;
                profileSelector.CloseHostedPopup(true);
                // In const_3 mode, when the selector already shows this name with an index
                // selected, the index is cleared first so the name is assigned from no selection.
                if (profileSelector.DisplayText() == baseFavorite.Name && GetMode() == ButtonStyle.const_3 && profileSelector.SelectedIndex() >= 0)
                {
                    profileSelector.SelectedIndex(-1);
                }
                profileSelector.DisplayText(baseFavorite.Name);
            }
            else
            {
                btnView.Enabled = false;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Passes false to the selector, where View passes true.
    /// </summary>
    private void btnClose_Click(object sender, EventArgs e)
    {
        profileSelector.CloseHostedPopup(false);
    }

    /// <summary>
    /// Rebuilds the grid. It syncs width with the selector and gathers favorites from the
    /// selector's items through the group filter. It then sorts them by the stored order, fills
    /// rows, sizes the popup and reselects the row matching the selector's text.
    /// </summary>
    public void Close()
    {
        BackColor = NUIManager.Palette.Control;
        List<BaseFavorite> list = new List<BaseFavorite>();
        Dictionary<string, int> addedNames = new Dictionary<string, int>();
        try
        {
            int num;
            int num3;
            // When the assigned width is not kept, the selector's popup is resized to the
            // preferred width.
            Width = (num = profileSelector.PreferredWidth);
            if (Width != num)
            {
                profileSelector.PopupWidth(num);
            }
            if (mode == ButtonStyle.const_0)
            {
                // In const_0 mode adding is enabled only when the hydraulic panel has profile
                // links.
                horizontalPanelsCommand.Enabled = AppContext.MainForm.HydraulicPanel.HasAnyProfileLinks();
            }
            grid.Rows.Clear();
            groupNames.Clear();
            // Group names compare ignoring case, so groups differing only in case are listed once;
            // the value is the index of the first favorite carrying the group.
            Dictionary<string, int> groupIndex = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            Dictionary<string, bool> groupFilter = formMain.GetFilterDictionary(mode);
            for (int i = 0; i < profileSelector.items.method_2(); i++)
            {
                BaseFavorite baseFavorite = (BaseFavorite)profileSelector.items.method_10(i).object_0;
                List<string> groups = baseFavorite.Group.Groups;
                if (useGroups)
                {
                    // Ungrouped favorites are listed only when the filter has the
                    // FormMain.HelpCaption() key, and are not checked for duplicate names.
                    if (groups == null || groups.Count == 0)
                    {
                        if (groupFilter.ContainsKey(FormMain.HelpCaption()))
                        {
                            list.Add(baseFavorite);
                        }
                        continue;
                    }
                    // Every group is recorded for the filter list even when filtered out. The
                    // favorite is added once, the first time one of its groups is in the filter,
                    // unless its name, matched case-sensitively, was already added.
                    for (int j = 0; j < groups.Count; j++)
                    {
                        if (!groupIndex.ContainsKey(groups[j]))
                        {
                            groupIndex.Add(groups[j], i);
                        }
                        if (groupFilter.ContainsKey(groups[j]) && !addedNames.ContainsKey(baseFavorite.Name))
                        {
                            addedNames.Add(baseFavorite.Name, i);
                            list.Add(baseFavorite);
                        }
                    }
                }
                else if (!addedNames.ContainsKey(baseFavorite.Name))
                {
                    addedNames.Add(baseFavorite.Name, i);
                    list.Add(baseFavorite);
                }
            }
            foreach (string key in groupIndex.Keys)
            {
                groupNames.Add(key);
            }
            groupNames.Sort();
            groupIndex.Clear();
            groupIndex = null;
            addedNames.Clear();
            addedNames = null;
            // The filter command shows checked when at least one known group is missing from the
            // filter dictionary.
            editShapeCommand.Checked = false;
            for (int i = 0; i < groupNames.Count; i++)
            {
                if (groupFilter.ContainsKey(groupNames[i]))
                {
                    continue;
                }
                editShapeCommand.Checked = true;
                break;
            }
            // Re-reads the stored sort so the checks match the registry before sorting.
            LoadSortOrder();
            if (list.Count > 1)
            {
                // Exchange sort in place by name ascending, using culture-sensitive
                // string.Compare.
                if (fitCommand.Checked)
                {
                    for (int i = 0; i < list.Count - 1; i++)
                    {
                        for (int j = i + 1; j < list.Count; j++)
                        {
                            if (string.Compare(list[i].Name, list[j].Name) > 0)
                            {
                                BaseFavorite value = list[i];
                                list[i] = list[j];
                                list[j] = value;
                            }
                        }
                    }
                }
                else if (clearSelectionCommand.Checked)
                {
                    // Group sort goes through a DataTable. Each row keeps the favorite's list
                    // position, the default view orders by Group then Name ascending, and the
                    // stored position maps each sorted row back to its favorite.
                    DataTable dataTable = new DataTable();
                    dataTable.Columns.Add("Name", typeof(string));
                    dataTable.Columns.Add("Group", typeof(string));
                    dataTable.Columns.Add("index", typeof(int));
                    object[] values = new object[3];
                    for (int i = 0; i < list.Count; i++)
                    {
                        values[0] = list[i].Name;
                        values[1] = list[i].Group;
                        values[2] = i;
                        dataTable.Rows.Add(values);
                    }
                    dataTable.DefaultView.Sort = "Group ASC, Name ASC";
                    DataTable sortedTable = dataTable.DefaultView.ToTable();
                    List<BaseFavorite> sortedFavorites = new List<BaseFavorite>();
                    for (int i = 0; i < sortedTable.Rows.Count; i++)
                    {
                        int itemIndex = (int)sortedTable.Rows[i].ItemArray[2];
                        sortedFavorites.Add(list[itemIndex]);
                    }
                    list.Clear();
                    list = null;
                    sortedTable.Dispose();
                    sortedTable = null;
                    dataTable.Dispose();
                    dataTable = null;
                    list = sortedFavorites;
                    sortedFavorites = null;
                }
                else if (selectAllCommand.Checked)
                {
                    for (int i = 0; i < list.Count - 1; i++)
                    {
                        for (int j = i + 1; j < list.Count; j++)
                        {
                            if (list[i].Created < list[j].Created)
                            {
                                BaseFavorite value = list[i];
                                list[i] = list[j];
                                list[j] = value;
                            }
                        }
                    }
                }
                else if (panLeftCommand.Checked)
                {
                    for (int i = 0; i < list.Count - 1; i++)
                    {
                        for (int j = i + 1; j < list.Count; j++)
                        {
                            if (list[i].LastViewed < list[j].LastViewed)
                            {
                                BaseFavorite value = list[i];
                                list[i] = list[j];
                                list[j] = value;
                            }
                        }
                    }
                }
            }
            // Index of the row whose name equals the selector's text, -1 if none; with duplicate
            // names the last match wins.
            int num5 = -1;
            if (list.Count > 0)
            {
                string toolTipText = Localizer2.GetLocalizedString("7825") + "\r\n" + Localizer2.GetLocalizedString("7826");
                // Rows are added in one call, then filled in place by FillRow.
                grid.Rows.Add(list.Count);
                grid.RowTemplate.Height = GetRowHeight();
                for (int i = 0; i < list.Count; i++)
                {
                    FillRow(list[i], i, toolTipText);
                    if (list[i].Name == profileSelector.Text)
                    {
                        num5 = i;
                    }
                }
            }
            Rectangle workingArea = Screen.GetWorkingArea(profileSelector);
            Point point = new Point(0, profileSelector.Height);
            point = profileSelector.PointToScreen(point);
            // Two-thirds of the screen space below the selector, capped at the content height and
            // raised to at least 188. Example with row height 28, panel top 54 and a 23-pixel
            // button: 10 rows give (10+1)*28 + 54 + 23 + 18 = 403, below 493 from 740 free pixels,
            // so 403. With no rows, 123 is raised to 188.
            int popupHeight = (workingArea.Height - point.Y) * 2 / 3;
            num = (grid.Rows.Count + 1) * GetRowHeight() + pnlFavorite.Location.Y + btnClose.Height + 18;
            if (popupHeight > num)
            {
                popupHeight = num;
            }
            if (popupHeight < 188)
            {
                popupHeight = 188;
            }
            // While the popup is shown its height goes through the selector; otherwise this
            // control is sized directly.
            if (profileSelector.IsPopupDisplayed)
            {
                profileSelector.SetPopupHeight(popupHeight);
            }
            else
            {
                Height = popupHeight;
            }
            grid.ClearSelection();
            if (num5 >= 0 && num5 < grid.Rows.Count)
            {
                grid.Rows[num5].Cells[0].Selected = true;
                grid.CurrentCell = grid.Rows[num5].Cells[0];
            }
            // A matched row beyond the first screenful is scrolled to about mid-view: with 8
            // visible rows and row 20 matched, the first displayed row becomes 16.
            num3 = grid.Height / GetRowHeight();
            if (num5 > num3)
            {
                num5 -= num3 / 2;
                grid.FirstDisplayedScrollingRowIndex = num5;
            }
            UpdateCommandStates();
            ActiveControl = grid;
            // When rows overflow and the columns would run under the scrollbar, the name column is
            // narrowed with the same arithmetic as Resize.
            popupHeight = grid.Rows.Count * GetRowHeight();
            if (popupHeight >= grid.Height)
            {
                num5 = 0;
                for (num3 = 0; num3 < grid.Columns.Count; num3++)
                {
                    num5 += grid.Columns[num3].Width;
                }
                if (num5 >= grid.Width - SystemInformation.VerticalScrollBarWidth - 1)
                {
                    num3 = pnlFavorite.Width - SystemInformation.VerticalScrollBarWidth - 4;
                    num3 -= grid.Columns.Count;
                    grid.Columns[0].Width = num3 - 30;
                }
            }
            // With the shared column hidden, the name column fills the grid.
            if (!showSharedColumn)
            {
                grid.Columns[0].Width = grid.Width;
            }
            grid.UpdateVerticalScrollRange();
            pnlFavorite.Refresh();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Reads the stored sort value, using 0 on any read error, and checks the matching choice;
    /// values other than 1 to 4 clear all four.
    /// </summary>
    private void LoadSortOrder()
    {
        int num = 0;
        try
        {
            num = AppHelpers.ReadRegistryInt(null, "General", "Favorite Sort Order", num);
        }
        catch
        {
            num = 0;
        }
        if (num == 1)
        {
            panLeftCommand.Checked = false;
            selectAllCommand.Checked = false;
            fitCommand.Checked = true;
            clearSelectionCommand.Checked = false;
        }
        else if (num == 2)
        {
            panLeftCommand.Checked = false;
            selectAllCommand.Checked = false;
            fitCommand.Checked = false;
            clearSelectionCommand.Checked = true;
        }
        else if (num == 3)
        {
            panLeftCommand.Checked = false;
            selectAllCommand.Checked = true;
            fitCommand.Checked = false;
            clearSelectionCommand.Checked = false;
        }
        else if (num == 4)
        {
            panLeftCommand.Checked = true;
            selectAllCommand.Checked = false;
            fitCommand.Checked = false;
            clearSelectionCommand.Checked = false;
        }
        else
        {
            panLeftCommand.Checked = false;
            selectAllCommand.Checked = false;
            fitCommand.Checked = false;
            clearSelectionCommand.Checked = false;
        }
    }

    /// <summary>
    /// Stores the favorite as both the name cell's value and the row Tag, which the handlers read
    /// back; the creator tooltip appears only when CreateBy is set.
    /// </summary>
    private void FillRow(BaseFavorite favorite, int rowIndex, string sharedToolTip)
    {
        DataGridViewRow dataGridViewRow = grid.Rows[rowIndex];
        dataGridViewRow.Cells[0].Value = favorite;
        dataGridViewRow.Tag = favorite;
        if (!string.IsNullOrEmpty(favorite.CreateBy))
        {
            dataGridViewRow.Cells[0].ToolTipText = favorite.GetCreatedByLabel();
        }
        dataGridViewRow.Cells[1].Value = favorite.IsShared;
        dataGridViewRow.Cells[1].ToolTipText = sharedToolTip;
    }

    /// <summary>
    /// Builds the read-only two-column grid inside pnlFavorite. The second column is marked
    /// IsMultiline, which grid_CellMouseDown uses to recognise the shared column, and is kept out
    /// of filters.
    /// </summary>
    private void CreateGrid()
    {
        grid = new StyledGrid();
        AppHelpers.StyleGridWithHeader(grid, 32);
        grid.ScrollBars = ScrollBars.Both;
        pnlFavorite.Controls.Add(grid);
        grid.Dock = DockStyle.Fill;
        grid.BackgroundColor = Color.White;
        grid.BorderStyle = BorderStyle.None;
        grid.GridColor = Color.White;
        grid.AllowUserToAddRows = false;
        grid.AllowUserToDeleteRows = false;
        grid.AllowUserToOrderColumns = false;
        grid.AllowUserToResizeRows = false;
        grid.AllowUserToResizeColumns = false;
        grid.ReadOnly = true;
        grid.Columns.Clear();
        SerializableTextColumn column = new SerializableTextColumn("Name", "Name");
        grid.Columns.Add(column);
        column = new SerializableTextColumn("col2", "shared")
        {
            IsVisibleInFilter = false,
            IsMultiline = true
        };
        grid.Columns.Add(column);
        grid.ColumnHeadersVisible = false;
        grid.RowHeadersVisible = false;
        grid.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
    }

    /// <summary>
    /// Releases the components container before the base disposal.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Creates the toolbar, add command, buttons and list panel at fixed positions that Resize
    /// later recomputes; the SetChildIndex calls set their stacking order.
    /// </summary>
    private void InitializeComponent_1()
    {
        barCommands = new StyledToolbar();
        horizontalPanelsCommand = new NCommand();
        btnView = new NButton();
        btnClose = new NButton();
        pnlFavorite = new NUIPanel();
        SuspendLayout();
        barCommands.BackgroundType = BackgroundType.Solid;
        barCommands.Commands.AddRange(new NCommand[1]
        {
            horizontalPanelsCommand
        });
        barCommands.HasGripper = false;
        barCommands.Location = new System.Drawing.Point(3, 26);
        barCommands.Name = "barCommands";
        barCommands.Size = new System.Drawing.Size(26, 26);
        barCommands.Text = "nToolbar1";
        horizontalPanelsCommand.Properties.ImageInfo.Image = Resources._32_newProject;
        horizontalPanelsCommand.Properties.Style = CommandStyle.Image;
        horizontalPanelsCommand.Properties.Text = "Add";
        btnView.Location = new System.Drawing.Point(200, 338);
        btnView.Name = "btnView";
        btnView.Size = new System.Drawing.Size(75, 23);
        btnView.TabIndex = 36;
        btnView.Text = "View";
        btnClose.DialogResult = DialogResult.Cancel;
        btnClose.Location = new System.Drawing.Point(281, 338);
        btnClose.Name = "btnClose";
        btnClose.Size = new System.Drawing.Size(75, 23);
        btnClose.TabIndex = 38;
        btnClose.Text = "&Close";
        btnClose.UseVisualStyleBackColor = false;
        pnlFavorite.FillInfo.Draw = false;
        pnlFavorite.Location = new System.Drawing.Point(9, 57);
        pnlFavorite.Name = "pnlFavorite";
        pnlFavorite.Size = new System.Drawing.Size(454, 256);
        pnlFavorite.TabIndex = 39;
        pnlFavorite.UseCustomScrollBars = true;
        AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(pnlFavorite);
        Controls.Add(barCommands);
        Controls.Add(btnView);
        Controls.Add(btnClose);
        Name = "FavoriteManager";
        Size = new System.Drawing.Size(518, 418);
        Controls.SetChildIndex(btnClose, 0);
        Controls.SetChildIndex(btnView, 0);
        Controls.SetChildIndex(barCommands, 0);
        Controls.SetChildIndex(pnlFavorite, 0);
        ResumeLayout(performLayout: false);
        PerformLayout();
    }

    /// <summary>
    /// Carries the script form, and whether its first button was clicked, between
    /// twoPanelCommand_Click and the button handler.
    /// </summary>
    private sealed class ScriptDialogState
    {
        public bool Confirmed;

        public PyForm Form;

        /// <summary>
        /// Sets Confirmed before closing, so the caller sees it once the form is gone.
        /// </summary>
        internal void OnButton1Click(object sender, EventArgs e)
        {
            Confirmed = true;
            Form.close();
        }
    }
}
