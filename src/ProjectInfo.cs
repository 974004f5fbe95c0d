/*
 * Shows a summary panel for whatever is selected in a project list: either a packaged project or
 * the path of a .inp input file. The constructor stacks several borderless two-column tree lists,
 * filled by AddRow. ShowItem sends packages to UpdateProjectInfoForIL and input files to
 * Update_UI. Update_UI takes its ProjectFile and project model from the main form when the file is
 * the active one, and otherwise reads them from disk; it then writes values into the fixed row
 * indices with AddKey. Two cached paths skip redundant redraws: currentReportFile for ShowItem and
 * currentFile for Update_UI. SetGD clears currentFile and puts the panel into a message-only
 * state. The scenario-name row can be edited in place through an overlay text box, and the toolbar
 * commands do nothing until SetController has supplied a controller.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;
using System;
using System.IO;
using System.Windows.Forms;

using System.Collections.Generic;
using PCSWMM;
using System.Drawing;

/// <summary>
/// A user control that stacks label/value lists, a package panel, a path row and a notes gallery
/// under one header, with a small command toolbar at the header's right edge.
/// </summary>
public class ProjectInfo : UserControl
{ 
    #region Internal Constants


    /// <summary>
    /// Section name in the project's INI file that WriteStatistics and ReadStatistics use for the
    /// run statistics.
    /// </summary>
    internal const string SummarySectionName = "Project Summary";    
    /// <summary>
    /// INI key for the compute time. It is written on every WriteStatistics call, unlike the two
    /// error keys.
    /// </summary>
    internal const string ComputeTimeKey = "Compute Time";
    #endregion

    #region Private Constants
    
    /// <summary>
    /// INI key for the runoff continuity error. It is written only when WriteStatistics gets
    /// saveWait true.
    /// </summary>
    private const string RUNOFF_ERROR = "Runoff Error";
    /// <summary>
    /// INI key for the routing continuity error, stored in the same section as the compute time.
    /// </summary>
    private const string ROUTING_ERROR = "Routing Error";

    /// <summary>
    /// Static, so every instance shares it. SetDueToEra sets it from the current language, and it
    /// is also the initial title of MinMax row 0.
    /// </summary>
    private static string GetDueToFlooding;
    /// <summary>
    /// Alternative title for MinMax row 0, derived from GetDueToFlooding by
    /// ModelConstants.ToLegacyTitle. SetupDueToEra picks between the two titles.
    /// </summary>
    private static string GetDueToFloodingSec;
    #endregion

    #region Private Structures
    /// <summary>
    /// Static flag that Update_UI recomputes for each file it renders. It selects the second title
    /// variant and hides the continuity-error list.
    /// </summary>
    private static bool DueToEraShouldBeDisplayed;
    /// <summary>
    /// Set while a left click on the editable cell is in progress. Until dataTree_MouseUp clears
    /// it, MouseDown and Leave do not commit the edit box.
    /// </summary>
    private bool mouseTextBoxDown;
    /// <summary>
    /// Row 0 holds the last author and row 1 the scenario name, which is the only editable cell.
    /// Tag holds the ProjectFile that editBoxComplete renames scenarios in.
    /// </summary>
    private HoverRowTreeList dataTree;
    /// <summary>
    /// Row 0 holds the simulation start date and row 1 the duration text.
    /// </summary>
    private Nevron.UI.WinForm.Controls.NTreeList DiTree;
    /// <summary>
    /// Row 0 holds the output timestamp under a title that switches between the two static
    /// variants; row 1 holds the compute time.
    /// </summary>
    private Nevron.UI.WinForm.Controls.NTreeList MinMax;
    /// <summary>
    /// Row 0 holds the runoff error and row 1 the routing error. The list is hidden when
    /// DueToEraShouldBeDisplayed is true.
    /// </summary>
    private Nevron.UI.WinForm.Controls.NTreeList DateTimeNode;
    /// <summary>
    /// The file Update_UI last rendered. It is set to null or empty to force the next Update_UI
    /// call to redraw.
    /// </summary>
    private string currentFile;
    /// <summary>
    /// The path or package file last passed through ShowItem. The right-click menu also uses it to
    /// decide whether to open and which folder to open.
    /// </summary>
    private string currentReportFile;
    /// <summary>
    /// Passed to the controller's rename, move and delete calls.
    /// </summary>
    private Backstage backStage;
    #endregion

    private NCommand NCTitle;
    private NCommand NCCopy;
    private NCommand NCRemove;
    private NCommand NCDelete;
    internal Projects projectCollection;
    /// <summary>
    /// Overlay text box that dataTree_MouseDown places over the scenario-name value cell.
    /// </summary>
    private NTextBox editBox;     
   
    /// <summary>
    /// Single-row list inside pnlPackage whose value column shows the package author.
    /// </summary>
    private Nevron.UI.WinForm.Controls.NTreeList PackageVersions;
    private NoteGalleryPanel galleryPanelEx;

    /// <summary>
    /// Single-column list with one row showing the full path. SetFullTitle resizes it to fit the
    /// measured text.
    /// </summary>
    private Nevron.UI.WinForm.Controls.NTreeList iList4;
    /// <summary>
    /// Context menu whose only command opens the current report file's location in Explorer.
    /// </summary>
    private TimedContextMenu srcMenu;
    private NCommand openFolderCommand;

    #region Public Methods 
    /// <summary>
    /// Builds the layout top to bottom. Each list is placed below the previous one plus the
    /// padding, and its height becomes its row count times rowHeight. InitializeComponent must run
    /// first because hdrSummary, lblNotes and the other labels are created there.
    /// </summary>
    public ProjectInfo()
    {


        // Both values are scaled for the display. Every list height is its node count times
        // rowHeight, so two rows give 2 × rowHeight.
        int padding = AppHelpers.ScaleVertical(9);
        int rowHeight = AppHelpers.ScaleVertical(22);
        this.InitializeComponent();


        #region Summary Label

        this.lblNotes.StrokeInfo.Draw = false;
        this.lblNotes.FillInfo.Draw = false;
        this.lblNotes.ShadowInfo.Draw = false;
        this.lblNotes.Width = hdrSummary.Width;
        this.lblNotes.Text = null;
        #endregion

        #region Summary Table

        // Built inline with the same settings CreateTreeList applies, then registered for its own
        // mouse events.
        dataTree = new HoverRowTreeList();
        AppHelpers.ScaleTreeListHeaders(dataTree, dataTree.ColumnHeaderHeight);
        dataTree.ShowRowHeader = false;
        dataTree.DefaultColumnHeaderContextMenu = false;
        this.dataTree.SortedColumnFillInfo.Draw = false;
        this.dataTree.BoxVisibility = TreeViewAdornerVisibility.Never;
        this.dataTree.SelectionMode = ItemSelectionMode.NoSelection;
        this.dataTree.FillInfo.Draw = false;
        this.dataTree.StrokeInfo.Draw = false; 
            
        this.dataTree.ShowColumnHeader = false;
        NTreeListGridInfo gridInfo = dataTree.GridInfo;
        gridInfo.HLineStyle = TreeListGridLineHStyle.None;
        gridInfo.VLineStyle = TreeListGridLineVStyle.None;
        dataTree.GridInfo = gridInfo;

        dataTree.Columns.Add(new NTreeListColumn());
        dataTree.Columns.Add(new NTreeListColumn()); 
        dataTree.OddRowFillInfo.Draw = false;
        dataTree.EvenRowFillInfo.Draw = false;
        dataTree.AutoSizeColumns = false;
        dataTree.VScrollVisibility = Nevron.UI.ScrollVisibility.Never;
        dataTree.HScrollVisibility = Nevron.UI.ScrollVisibility.Never;
        dataTree.ShowFocusedItemCues = false;
        Controls.Add(dataTree);

        // The height of 331 is only provisional; it is replaced by the row-based height once the
        // rows exist.
        dataTree.Size = new System.Drawing.Size(hdrSummary.Width, 331);
        dataTree.Location = new System.Drawing.Point(hdrSummary.Location.X, lblNotes.Location.Y + lblNotes.Height + padding - 3); 
 

        // The order of rows fixes the indices that AddKey, editBoxComplete, dataTree_MouseDown and
        // ApplyTexts rely on: 0 for author, 1 for scenario name.
        AddRow(dataTree, Localizer2.GetLocalizedString("2503"), string.Empty, 0); // #0
        AddRow(dataTree, Localizer2.GetLocalizedString("8477"), string.Empty, 0); // #1
         
        // With two rows and a scaled rowHeight of 22 this gives 44, so the list shows no empty
        // space and has no scrollbar.
        dataTree.Height = dataTree.Nodes.Count * (int)rowHeight;
        dataTree.MouseDown += new MouseEventHandler(dataTree_MouseDown);


        // Row 1 is the row the edit box overlays when its value cell is clicked.
        dataTree.SetHighlightedRow(1);

        #endregion

        #region Simulation Period

        DiTree = ProjectInfo.CreateTreeList();
        Controls.Add(DiTree);

        DiTree.Size = new System.Drawing.Size(hdrSummary.Width, 331);
        DiTree.Location = new System.Drawing.Point(hdrSummary.Location.X, dataTree.Location.Y + dataTree.Height + padding - 3);

        AddRow(DiTree, Localizer2.GetLocalizedString("2501"), string.Empty, 0);
        AddRow(DiTree, Localizer2.GetLocalizedString("2502"), string.Empty, 0);

        DiTree.Height = DiTree.Nodes.Count * (int)rowHeight;

        #endregion

        #region Run Information

        
        MinMax = ProjectInfo.CreateTreeList();
        Controls.Add(MinMax);

        MinMax.Size = new System.Drawing.Size(hdrSummary.Width, 331);
        MinMax.Location = new System.Drawing.Point(hdrSummary.Location.X, DiTree.Location.Y + DiTree.Height + padding - 2);

        // Must run before the row below is added, because the static title it sets is used as that
        // row's label.
        SetDueToEra();

        AddRow(MinMax, GetDueToFlooding, string.Empty, 0);
        AddRow(MinMax, Localizer2.GetLocalizedString("2504"), string.Empty, 0);

        MinMax.Height = MinMax.Nodes.Count * (int)rowHeight;

        #endregion

        #region Continuity Errors
        DateTimeNode = ProjectInfo.CreateTreeList();
        Controls.Add(DateTimeNode);

        DateTimeNode.Size = new System.Drawing.Size(hdrSummary.Width, 331);
        DateTimeNode.Location = new System.Drawing.Point(hdrSummary.Location.X, MinMax.Location.Y + MinMax.Height + padding);

        AddRow(DateTimeNode, Localizer2.GetLocalizedString("2506"), string.Empty, 0);
        AddRow(DateTimeNode, Localizer2.GetLocalizedString("2507"), string.Empty, 0);

        DateTimeNode.Height = DateTimeNode.Nodes.Count * (int)rowHeight;
        #endregion

        #region Other 
        // All four summary lists share one 8-point font; ApplyTexts later replaces it with the
        // main form's font when one exists.
        DiTree.Font = new System.Drawing.Font(DiTree.Font.FontFamily, 8); // smaller font size
        MinMax.Font = DiTree.Font;
        DateTimeNode.Font = DiTree.Font;
        dataTree.Font = DiTree.Font;

        // The resize handler sets the widths, column splits, toolbar position and gallery size
        // that are not fixed here.
        this.Resize += new EventHandler(ProjectInfo_Resize);
        #endregion

        #region Info Commands

        // Position is set only in ProjectInfo_Resize, which places the toolbar against the
        // header's right edge.
        commandContainer1 = new StyledToolbar();
        Controls.Add(commandContainer1);

        NCTitle = new NCommand();
        NCTitle.Properties.TooltipHeading = false;
        NCTitle.Properties.ImageInfo.Image = Resources.renameProject16;
        NCTitle.Click += new CommandEventHandler(NCTitle_Click);

        NCDelete = new NCommand();
        NCDelete.Properties.TooltipHeading = false;
        // NCDelete's click handler moves the project (controller.MoveProject), which matches this
        // image.
        NCDelete.Properties.ImageInfo.Image = Resources.moveProject16;
        NCDelete.Click += new CommandEventHandler(NCDelete_Click);

        NCRemove = new NCommand();
        NCRemove.Properties.TooltipHeading = false;
        NCRemove.Properties.ImageInfo.Image = Resources._16_remove;
        NCRemove.Click += new CommandEventHandler(NCRemove_Click);

        NCCopy = new NCommand();
        NCCopy.Properties.TooltipHeading = false;
        NCCopy.Properties.ImageInfo.Image = Resources._16_deleteShape;
        // NCCopy's click handler deletes the project through DeleteProject.
        NCCopy.Click += new CommandEventHandler(NCCopy_Click);


        // The order here is the toolbar's left-to-right order; NRemove_EnableIf sets each
        // command's enabled state separately.
        this.commandContainer1.Commands.AddRange(new NCommand[] { 
 
        NCTitle, 
        NCDelete,
        NCRemove,
        NCCopy });

        commandContainer1.BringToFront();

        // Hooks only the children present at this point, so a click on any of them, including
        // dataTree, commits a pending edit. On dataTree, dataTree_MouseDown was subscribed earlier
        // and runs first, so the opening click sets mouseTextBoxDown before this handler sees it.
        // editBox, iList4 and the gallery are added afterwards and are not hooked.
        foreach (Control c in Controls)
        {
            c.MouseDown += ProjectInfo_MouseDown;
        }
        this.MouseDown += ProjectInfo_MouseDown;


        // Hidden until dataTree_MouseDown positions and shows it. Leave and KeyDown decide whether
        // the text is committed or discarded.
        this.editBox = new NTextBox();
        Controls.Add(this.editBox);
        this.editBox.BringToFront();
        this.editBox.Visible = false;
        this.editBox.Leave += new EventHandler(editBox_Leave);
        this.editBox.KeyDown += new System.Windows.Forms.KeyEventHandler(editBox_KeyDown);

        // On the mouse-up that follows the opening click, focus moves into the edit box and the
        // flag is released.
        this.dataTree.MouseUp += new MouseEventHandler(dataTree_MouseUp);

        #endregion

        #region Package
        // Placed over the same area as the notes label and summary lists, so it stands in for them
        // when a package is shown; the -3 offsets match the panel's inner layout.
        pnlPackage.Location = new System.Drawing.Point(hdrSummary.Location.X - 3, lblNotes.Location.Y - 3);

        PackageVersions = ProjectInfo.CreateTreeList();
        pnlPackage.Controls.Add(PackageVersions);

        PackageVersions.Size = new System.Drawing.Size(hdrSummary.Width, 331);
        // Placed 6 pixels below the package time label inside the panel.
        PackageVersions.Location = new System.Drawing.Point(3, lblPackageTime.Bounds.Bottom + 6);

        AddRow(PackageVersions, Localizer2.GetLocalizedString("2503"), string.Empty, 0);

        PackageVersions.Height = PackageVersions.Nodes.Count * (int)rowHeight;

        this.lblPackage.Text = Localizer2.GetLocalizedString("8529");

        this.lblPackageTime.StrokeInfo.Draw = false;
        this.lblPackageTime.FillInfo.Draw = false;
        this.lblPackageTime.ShadowInfo.Draw = false;
        this.lblPackageTime.Width = hdrSummary.Width;
        this.lblPackageTime.Text = null;

        this.lblReason.StrokeInfo.Draw = false;
        this.lblReason.FillInfo.Draw = false;
        this.lblReason.ShadowInfo.Draw = false;
        this.lblReason.Width = hdrSummary.Width;
        this.lblReason.Text = null;

        this.lblReason.Item.TextAlign = ContentAlignment.TopLeft;
        this.lblReason.Item.ContentAlign = ContentAlignment.TopLeft;

        this.picLock.BackgroundImage = Resources._32_lock;
        this.picPackage.BackgroundImage = Resources._32_package;
        #endregion
         
        #region Paths

        lblPath.ForeColor = Color.Gray;
        // The path label sits below the last summary list, with 5 pixels more than the usual
        // padding.
        lblPath.Location = new System.Drawing.Point(lblPath.Location.X, DateTimeNode.Location.Y + DateTimeNode.Height + padding + 5);

        iList4 = ProjectInfo.CreateTreeList();
        // With column 0 removed only one column remains, so AddRow adds just the title sub-item.
        // The path is therefore stored in SubItems[0], not in the value column.
        iList4.Columns.RemoveAt(0);
        Controls.Add(iList4);
        this.iList4.Location = new System.Drawing.Point(this.dataTree.Location.X, this.lblPath.Bounds.Bottom + 10);
        this.iList4.Width = this.dataTree.Width;
        this.iList4.Height = MinMax.Height;
        ProjectInfo.AddRow(iList4, null, null, 0);

        NTreeListNode nTreeListNode = (NTreeListNode)this.iList4.Nodes[0];
        NTreeListNodeStringSubItem nListNodeStringSubItem = (NTreeListNodeStringSubItem)nTreeListNode.SubItems[0];

        // Clears every text format flag on the path cell; SetFullTitle measures the same text with
        // a width limit to size the row.
        nListNodeStringSubItem.TextFillInfo.Color = FormMain.PathTextColor;        
        nTreeListNode.PreferredHeight = this.iList4.Height;
        Nevron.UI.NGdiPlusTextFormat textFormat = nListNodeStringSubItem.TextFormat;
        textFormat.FormatFlags = 0;
        nListNodeStringSubItem.TextFormat = textFormat;

        // Shown by nTreeList1_MouseUp on a right click over the path list.
        srcMenu = new TimedContextMenu();
        this.openFolderCommand = new NCommand();
        this.openFolderCommand.Click += new CommandEventHandler(this.openFolderCommand_Click);        
        this.srcMenu.Commands.Add(this.openFolderCommand);

        this.iList4.MouseUp += new MouseEventHandler(nTreeList1_MouseUp);
        #endregion

        // Brought to front so the path row draws above any overlapping sibling.
        this.iList4.BringToFront();

        // lblTitle goes 10 pixels below the path list and the gallery 15 pixels below lblTitle;
        // SetFullTitle repeats this when the path list's height changes.
        this.lblTitle.Location = new System.Drawing.Point(this.lblTitle.Location.X, this.iList4.Bounds.Bottom + 10);
        this.lblTitle.ForeColor = Color.Gray;
        galleryPanelEx = new NoteGalleryPanel();
        galleryPanelEx.SelectionMode = GalleryPanelSelectionMode.NoSelection;
        galleryPanelEx.StrokeInfo.Draw = false;
        this.Controls.Add(galleryPanelEx);
        galleryPanelEx.Location = new System.Drawing.Point(this.DiTree.Location.X, this.lblTitle.Location.Y + this.lblTitle.Height + 15);
        galleryPanelEx.BringToFront();

        // Starts in message state with an empty message, which hides all summary lists; the
        // package-specific controls are then hidden as well.
        SetGD(string.Empty);
        this.picLock.Visible = false;
        this.lblReason.Visible = false;
        this.pnlPackage.Visible = false;

        // Passing false sets the label and command texts without rewriting row titles or
        // re-rendering a file.
        ApplyTexts(false);
    }

    /// <summary>
    /// Re-reads both title variants from the current language. It must run before SetupDueToEra
    /// whenever the language changes.
    /// </summary>
    private void SetDueToEra()
    {
        ProjectInfo.GetDueToFlooding = Localizer2.GetLocalizedString("8491");
        ProjectInfo.GetDueToFloodingSec = ModelConstants.ToLegacyTitle(ProjectInfo.GetDueToFlooding, true);
    }



    /// <summary>
    /// Writes the variant chosen by DueToEraShouldBeDisplayed into the title column of MinMax row
    /// 0. Update_UI sets the flag before calling this.
    /// </summary>
    private void SetupDueToEra()
    {
        NTreeListNode nTreeListNode = (NTreeListNode)this.MinMax.Nodes[0];
        NTreeListNodeStringSubItem list1NodeStringSubItem = (NTreeListNodeStringSubItem)nTreeListNode.SubItems[0];


        if (!DueToEraShouldBeDisplayed)
        {
            list1NodeStringSubItem.Text = GetDueToFlooding;
        }
        else
        {
            list1NodeStringSubItem.Text = GetDueToFloodingSec;
        }
    }


    /// <summary>
    /// The menu appears only for a right click when the last selected path exists on disk; a
    /// missing or empty path shows nothing.
    /// </summary>
    private void nTreeList1_MouseUp(object sender, MouseEventArgs e)
    {
        if (e.Button == System.Windows.Forms.MouseButtons.Right && !string.IsNullOrEmpty(currentReportFile) && File.Exists(currentReportFile))
        {
            this.srcMenu.Show(Control.MousePosition);
        }
    }

    private void openFolderCommand_Click(object sender, CommandEventArgs e)
    {
        AppHelpers.OpenInExplorer(currentReportFile);
    }

    /// <summary>
    /// Gives the notes gallery the same fill colour as this control.
    /// </summary>
    internal void UpdateNotesBackColor()
    {
       ((NDecorator)this.galleryPanelEx).FillInfo.Color = this.BackColor;
    }

    /// <summary>
    /// Until a controller is set, every command handler and NRemove_EnableIf returns without doing
    /// anything. The toolbar is brought to front again after the caller's changes.
    /// </summary>
    internal void SetController(ProjectListController listController)
    {
        this.controller = listController;
        this.commandContainer1.BringToFront();
    }

    /// <summary>
    /// Any click elsewhere commits a visible edit box. The click that opened the box is skipped
    /// because mouseTextBoxDown is already true.
    /// </summary>
    private void ProjectInfo_MouseDown(object sender, MouseEventArgs e)
    {
        if (this.mouseTextBoxDown)
        {
            return;
        }

        editBoxComplete();
    }

    /// <summary>
    /// Completes the opening click: selects all text in the box, puts the caret at the start and
    /// focuses it, then re-arms the commit on Leave and MouseDown.
    /// </summary>
    private void dataTree_MouseUp(object sender, MouseEventArgs e)
    {
        if (this.editBox.Visible)
        {
            this.editBox.SelectAll();
            this.editBox.SelectionStart = 0;
            this.ActiveControl = this.editBox;
        }
        this.mouseTextBoxDown = false;
    }

    private void editBox_KeyDown(object sender, KeyEventArgs e)
    {
        // Enter commits through the same path as losing focus.
        if (e.KeyCode == Keys.Return)
        {
            editBoxComplete();
            return;
        }
        // Escape hides the box without writing, so the row keeps its previous text.
        if (e.KeyCode == Keys.Escape)
        {
            this.editBox.Visible = false;
            this.ActiveControl = this.dataTree;
        }
    }

    private void editBox_Leave(object sender, EventArgs e)
    {
        // Focus leaving during the opening click is ignored, so the box does not close the moment
        // it appears.
        if ((!this.mouseTextBoxDown))
        {
            editBoxComplete();
        }
    }

    /// <summary>
    /// Does nothing while the box is hidden. Unchanged text just closes the box. Text that is empty
    /// after trimming, for example "   ", is discarded and the row keeps its value. Otherwise the
    /// trimmed text is written to row 1 and becomes the new scenario name.
    /// </summary>
    private void editBoxComplete()
    {
        if (this.editBox.Visible)
        {
            NTreeListNode nTreeListNode = (Nevron.UI.WinForm.Controls.NTreeListNode)this.dataTree.Nodes[1];
            NTreeListNodeStringSubItem outString = (Nevron.UI.WinForm.Controls.NTreeListNodeStringSubItem)nTreeListNode.SubItems[1];

            // Compares the untrimmed box text with the cell, so " Base " against "Base" counts as
            // a change and is stored as "Base".
            if (outString.Text != this.editBox.Text)
            {
                string str = this.editBox.Text;
                if (str != null)
                {
                    str = str.Trim();
                }
                if (string.IsNullOrEmpty(str))
                {
                    this.editBox.Visible = false;
                    this.ActiveControl = this.dataTree;
                    return;
                }

                outString.Text = str;
                if (this.dataTree.Tag is ProjectFile)
                {
                    ProjectFile helper = (ProjectFile)this.dataTree.Tag;
                    ProjectScenario helper2;
                    // The scenario is looked up by the input file path. If none matches, only the
                    // displayed cell changes.
                    if (helper.TryGetScenarioByPath(helper.InputFilePath, out helper2))
                    {
                        FormMain formMain = AppContext.MainForm;
                        // Must run before SetName because it is given the old name read from the
                        // scenario.
                        formMain.RenameScenarioItem(helper.InputFilePath, helper2.GetName(), outString.Text);
                        helper2.SetName(outString.Text);
                        helper.RefreshLinkedScenarios();
                        // When the active engine is SWMM and the main form's current project has a
                        // scenario at the same input path, that instance is renamed too. helper2
                        // is reassigned by this lookup.
                        if (formMain.IsSwmmEngine() && formMain.CurrentProjectFile != null && formMain.CurrentProjectFile.TryGetScenarioByPath(helper.InputFilePath, out helper2))
                        {
                            helper2.SetName(outString.Text);
                        }
                    }
                }
            }
            this.editBox.Visible = false;
            this.ActiveControl = this.dataTree;
        }
    }

    private void dataTree_MouseDown(object sender, MouseEventArgs e)
    {
        // Only a left click can open the editor.
        if (e.Button != MouseButtons.Left) return;

        // Hit test against the value cell of row 1 in dataTree's own coordinates.
        NTreeListNodeStringSubItem outString = (NTreeListNodeStringSubItem)((NTreeListNode)dataTree.Nodes[1]).SubItems[1]; // editable row

        if (outString.ViewBounds.Contains(e.X, e.Y))
        {
            this.mouseTextBoxDown = true;
            // Cell bounds are converted to this control's coordinates by adding the list's
            // location, then inset by 3 and 1 pixels, with 7 pixels trimmed from the width, to fit
            // inside the cell.
            int x = dataTree.Location.X + outString.ViewBounds.X + 3;
            int y = dataTree.Location.Y + outString.ViewBounds.Y + 1;
            this.editBox.Location = new System.Drawing.Point(x, y);
            this.editBox.Size = new System.Drawing.Size(outString.ViewBounds.Width - 7, outString.ViewBounds.Height);
            this.editBox.Text = outString.Text;
            this.editBox.Visible = true;
        }
    }

    /// <summary>
    /// Sets header, command, label and menu texts for the current language. Each tooltip is the
    /// command text in bold followed by two breaks and a description. With updateText true it also
    /// rewrites every row title by index and redraws the shown file.
    /// </summary>
    internal void ApplyTexts(bool updateText)
    {
        hdrSummary.Text = Localizer2.GetLocalizedString("1618"); 
        this.NCTitle.Properties.Text = Localizer2.GetLocalizedString("111");
        this.NCTitle.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.NCTitle.Properties.Text) + Localizer2.GetLocalizedString("2508");
        this.NCDelete.Properties.Text = Localizer2.GetLocalizedString("649");
        this.NCDelete.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.NCDelete.Properties.Text) + Localizer2.GetLocalizedString("2509");
        NCRemove.Properties.Text = Localizer2.GetLocalizedString("244");
        NCRemove.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", NCRemove.Properties.Text) + Localizer2.GetLocalizedString("2510");
        this.NCCopy.Properties.Text = Localizer2.GetLocalizedString("35");
        this.NCCopy.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.NCCopy.Properties.Text) + Localizer2.GetLocalizedString("2511");

        lblTitle.Text = Localizer2.GetLocalizedString("8984") + AppConstants.ColonSeparator();
        // Capitalization of the first letter applies only when the language is English.
        if (Localizer2.GetLanguage() == Localizer2.Languages.English)
        {
            lblTitle.Text = AppHelpers.CapitalizeFirstLetter(lblTitle.Text);
        }
        lblPath.Text = Localizer2.GetLocalizedString("5799") + AppConstants.ColonSeparator();

        this.openFolderCommand.Properties.Text = Localizer2.GetLocalizedString("2483");

        FormMain formMain = AppContext.MainForm;
        // The main form's font replaces the constructor's 8-point font on this control and the
        // four summary lists, but not on PackageVersions or iList4.
        if (formMain != null)
        {
            this.Font = formMain.Font;
            this.dataTree.Font = formMain.Font;
            this.DiTree.Font = formMain.Font;
            this.MinMax.Font = formMain.Font;
            this.DateTimeNode.Font = formMain.Font;
        }

        if (updateText)
        {
            SetDueToEra();

            ((NTreeListNodeStringSubItem)((NTreeListNode)((NTreeViewEx)DiTree).Nodes[0]).SubItems[0]).Text = Localizer2.GetLocalizedString("2501");
            ((NTreeListNodeStringSubItem)((NTreeListNode)(object)((NTreeViewEx)DiTree).Nodes[1]).SubItems[0]).Text = Localizer2.GetLocalizedString("2502");
        
        
            ((NTreeListNodeStringSubItem)((NTreeListNode)((NTreeViewEx)dataTree).Nodes[0]).SubItems[0]).Text = Localizer2.GetLocalizedString("2503");
            ((NTreeListNodeStringSubItem)((NTreeListNode)(object)((NTreeViewEx)dataTree).Nodes[1]).SubItems[0]).Text = Localizer2.GetLocalizedString("8477");
            // Applies the freshly reloaded variants according to the flag left by the last
            // Update_UI.
            SetupDueToEra();
            ((NTreeListNodeStringSubItem)((NTreeListNode)((NTreeViewEx)MinMax).Nodes[1]).SubItems[0]).Text = Localizer2.GetLocalizedString("2504");
            ((NTreeListNodeStringSubItem)((NTreeListNode)((NTreeViewEx)DateTimeNode).Nodes[0]).SubItems[0]).Text = Localizer2.GetLocalizedString("2506");
            ((NTreeListNodeStringSubItem)((NTreeListNode)((NTreeViewEx)DateTimeNode).Nodes[1]).SubItems[0]).Text = Localizer2.GetLocalizedString("2507");
            ((NTreeListNodeStringSubItem)((NTreeListNode)((NTreeViewEx)PackageVersions).Nodes[0]).SubItems[0]).Text = Localizer2.GetLocalizedString("2503");
            this.lblPackage.Text = Localizer2.GetLocalizedString("8529");
         
            // Update_UI skips work when currentFile equals its argument, so currentFile is cleared
            // first to force a redraw. When nothing was shown, tmp is null and the call still
            // returns at that check.
            string tmp = currentFile;
            currentFile = null;
            Update_UI(tmp);
        }
    }

    private StyledToolbar commandContainer1;
    private Nevron.UI.WinForm.Controls.NRichTextLabel lblNotes;
    private Header hdrSummary;
    private ProjectListController controller;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Panel pnlPackage;
    private System.Windows.Forms.PictureBox picLock;
    private System.Windows.Forms.Label lblPackage;
    private System.Windows.Forms.PictureBox picPackage;
    private Nevron.UI.WinForm.Controls.NRichTextLabel lblReason;
    private Nevron.UI.WinForm.Controls.NRichTextLabel lblPackageTime;
    private System.Windows.Forms.Label lblTitle;
    private System.Windows.Forms.Label lblPath;
 

    /// <summary>
    /// Every list made here has two columns, no header, grid, selection or scrollbars, and no fill
    /// or border. Callers add rows with AddRow and size the height from the row count.
    /// </summary>
    internal static NTreeList CreateTreeList()
    { 
        HoverRowTreeList list1 = new HoverRowTreeList();
        list1.TabIndex = 1;
        AppHelpers.ScaleTreeListHeaders(list1, list1.ColumnHeaderHeight);
        list1.ShowRowHeader = false;
        list1.DefaultColumnHeaderContextMenu = false;
        list1.SortedColumnFillInfo.Draw = false;
        list1.BoxVisibility = TreeViewAdornerVisibility.Never;
        list1.SelectionMode = ItemSelectionMode.NoSelection;
        list1.FillInfo.Draw = false;
        list1.StrokeInfo.Draw = false;
        list1.ShowColumnHeader = false;
        NTreeListGridInfo gridInfo = list1.GridInfo;
        gridInfo.HLineStyle = TreeListGridLineHStyle.None;
        gridInfo.VLineStyle = TreeListGridLineVStyle.None;
        list1.GridInfo = gridInfo;
        list1.Columns.Add(new NTreeListColumn());
        list1.Columns.Add(new NTreeListColumn());
        list1.OddRowFillInfo.Draw = false;
        list1.EvenRowFillInfo.Draw = false;
        list1.AutoSizeColumns = false;
        list1.VScrollVisibility = Nevron.UI.ScrollVisibility.Never;
        list1.HScrollVisibility = Nevron.UI.ScrollVisibility.Never;
        list1.ShowFocusedItemCues = false;
        return list1;
    }


    /// <summary>
    /// Resizes everything to the control's width with a margin equal to the header's X on both
    /// sides, then re-centres the toolbar and stretches the gallery. Any exception is written to
    /// the console instead of propagating.
    /// </summary>
    private void ProjectInfo_Resize(object sender, System.EventArgs e)
    {
        try
        {
            int newWidth = this.ClientSize.Width - hdrSummary.Location.X*2;
            // Below 189 pixels, or while hidden, widths are left as they were; the toolbar, header
            // offset, gallery and path list are still recomputed.
            if (newWidth > 188 && this.Visible)
            { 
                hdrSummary.Width = newWidth;
                 
                // Columns split evenly. For example, ClientSize width 400 and header X 8 give
                // newWidth 384 and 192 per column; an odd width loses one pixel to integer
                // division.
                int half = newWidth / 2;  

                this.dataTree.Width = newWidth;
                this.dataTree.Columns[0].Width = half;
                this.dataTree.Columns[1].Width = half;


                this.DiTree.Width = newWidth;
                this.DiTree.Columns[0].Width = half;
                this.DiTree.Columns[1].Width = half;
 
                this.MinMax.Width = newWidth;
                this.MinMax.Columns[0].Width = half;
                this.MinMax.Columns[1].Width = half;
 
                this.DateTimeNode.Width = newWidth;
                this.DateTimeNode.Columns[0].Width = half;
                this.DateTimeNode.Columns[1].Width = half;

                this.PackageVersions.Width = newWidth;
                this.PackageVersions.Columns[0].Width = half;
                this.PackageVersions.Columns[1].Width = half;

                this.pnlPackage.Width = newWidth;
                // The package labels keep their left offset inside the panel and shrink by that
                // amount.
                this.lblReason.Width = newWidth - this.lblReason.Location.X;
                this.lblPackageTime.Width = newWidth - this.lblPackageTime.Location.X;
            }

            // Centres the toolbar within the header minus 4 pixels, shifted up by 1. With header Y
            // 18, height 31 and toolbar height 20, this gives 18 + (31 - 4 - 20) / 2 - 1 = 20.
            int ypos = hdrSummary.Location.Y + (hdrSummary.Height - 4 - commandContainer1.Height) / 2 - 1;
            commandContainer1.Location = new System.Drawing.Point(hdrSummary.Bounds.Right - commandContainer1.Width, ypos);

            // Tells the header how much space at its right the toolbar covers, plus 6 pixels,
            // before it recomputes its displayed text.
            this.hdrSummary.rightOffset = hdrSummary.Bounds.Right - commandContainer1.Location.X + 6;
            this.hdrSummary.UpdateDisplayText();

            galleryPanelEx.Width = this.ClientRectangle.Width - galleryPanelEx.Location.X * 2;
            // Leaves a bottom margin equal to the gallery's left offset, matching the side
            // margins.
            galleryPanelEx.Height = this.ClientRectangle.Height - galleryPanelEx.Location.Y - galleryPanelEx.Location.X; // keep margin on both sides of controls inside

            iList4.Width = dataTree.Width;
            // The path list has a single column that takes its full width.
            iList4.Columns[0].Width = iList4.Width; // path tree view
        }
        catch (System.Exception ex)
        {
            Console.Write(ex);
        }
    }

    /// <summary>
    /// Disposes the designer container only when disposing is true; other child controls are
    /// handled by the base class.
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
    /// Designer-style layout with fixed sizes and positions; the constructor later moves or resizes
    /// most of these controls.
    /// </summary>
    void InitializeComponent() 
    {
        this.lblNotes = new Nevron.UI.WinForm.Controls.NRichTextLabel();
        this.pnlPackage = new System.Windows.Forms.Panel();

        this.lblPackageTime = new Nevron.UI.WinForm.Controls.NRichTextLabel();
        this.picLock = new System.Windows.Forms.PictureBox();
        this.lblPackage = new System.Windows.Forms.Label();
        this.picPackage = new System.Windows.Forms.PictureBox();
        this.lblReason = new Nevron.UI.WinForm.Controls.NRichTextLabel();
        this.hdrSummary = new Header();

        this.lblTitle = new System.Windows.Forms.Label();
        this.lblPath = new System.Windows.Forms.Label();
        ((System.ComponentModel.ISupportInitialize)(this.lblNotes)).BeginInit();
        this.pnlPackage.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.lblPackageTime)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.picLock)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.picPackage)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.lblReason)).BeginInit();
        this.SuspendLayout();
        // 
        // lblNotes
        // 
        this.lblNotes.Location = new System.Drawing.Point(14, 55);
        this.lblNotes.Name = "lblNotes";
        this.lblNotes.Size = new System.Drawing.Size(378, 32);
        this.lblNotes.TabIndex = 52;

        // 
        // pnlPackage
        // 
        this.pnlPackage.Controls.Add(this.lblPackageTime);
        this.pnlPackage.Controls.Add(this.picLock);
        this.pnlPackage.Controls.Add(this.lblPackage);
        this.pnlPackage.Controls.Add(this.picPackage);
        this.pnlPackage.Controls.Add(this.lblReason);
        this.pnlPackage.Location = new System.Drawing.Point(578, 48);
        this.pnlPackage.Name = "pnlPackage";
        this.pnlPackage.Size = new System.Drawing.Size(336, 396);
        this.pnlPackage.TabIndex = 55;
        // 
        // lblPackageTime
        // 
        this.lblPackageTime.Location = new System.Drawing.Point(9, 41);
        this.lblPackageTime.Name = "lblPackageTime";
        this.lblPackageTime.Size = new System.Drawing.Size(318, 32);
        this.lblPackageTime.TabIndex = 59;
        // 
        // picLock
        // 
        this.picLock.Location = new System.Drawing.Point(9, 115);
        this.picLock.Name = "picLock";
        this.picLock.Size = new System.Drawing.Size(32, 32);
        this.picLock.TabIndex = 58;
        this.picLock.TabStop = false;
        // 
        // lblPackage
        // 
        this.lblPackage.AutoSize = true;
        this.lblPackage.Location = new System.Drawing.Point(51, 13);
        this.lblPackage.Name = "lblPackage";
        this.lblPackage.Size = new System.Drawing.Size(35, 13);
        this.lblPackage.TabIndex = 56;
        this.lblPackage.Text = "label1";
        // 
        // picPackage
        // 
        this.picPackage.Location = new System.Drawing.Point(9, 3);
        this.picPackage.Name = "picPackage";
        this.picPackage.Size = new System.Drawing.Size(32, 32);
        this.picPackage.TabIndex = 55;
        this.picPackage.TabStop = false;
        // 
        // lblReason
        // 
        this.lblReason.Location = new System.Drawing.Point(47, 115);
        this.lblReason.Name = "lblReason";
        this.lblReason.Size = new System.Drawing.Size(277, 161);
        this.lblReason.TabIndex = 54;
        // 
        // hdrSummary
        // 
        this.hdrSummary.BackColor = System.Drawing.Color.Transparent;
        this.hdrSummary.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
        this.hdrSummary.ForeColor = System.Drawing.Color.FromArgb(98, 98, 98);
        this.hdrSummary.Location = new System.Drawing.Point(8, 18);
        this.hdrSummary.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
        this.hdrSummary.Name = "hdrSummary";
        this.hdrSummary.Size = new System.Drawing.Size(368, 31);
        this.hdrSummary.TabIndex = 49;

        // 
        // lblTitle
        // 
        this.lblTitle.AutoSize = true;
        this.lblTitle.Location = new System.Drawing.Point(11, 293);
        this.lblTitle.Name = "lblTitle";
        this.lblTitle.Size = new System.Drawing.Size(35, 13);
        this.lblTitle.TabIndex = 57;
        this.lblTitle.Text = "label1";
        
        this.lblPath.AutoSize = true;
        this.lblPath.Location = new System.Drawing.Point(11, 325);
        this.lblPath.Name = "lblPath";
        this.lblPath.Size = new System.Drawing.Size(35, 13);
        this.lblPath.TabIndex = 58;
        this.lblPath.Text = "label1";

        // 
        // ProjectInfo
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.lblPath);  
        this.Controls.Add(this.lblTitle);      
        this.Controls.Add(this.pnlPackage);
        this.Controls.Add(this.lblNotes);
        this.Controls.Add(this.hdrSummary);
        this.Name = "ProjectInfo";
        this.Size = new System.Drawing.Size(1081, 605);
        ((System.ComponentModel.ISupportInitialize)(this.lblNotes)).EndInit();
        this.pnlPackage.ResumeLayout(false);
        this.pnlPackage.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.lblPackageTime)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.picLock)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.picPackage)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.lblReason)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    /// <summary>
    /// Kept only to pass to the controller's rename, move and delete calls.
    /// </summary>
    internal void SetBackstageView(Backstage backstage)
    {
        this.backStage = backstage;
    }

    #region Project Title/Filename Management


    /// <summary>
    /// Clears the notes and shows a localized message. It also forgets currentReportFile, so the
    /// next ShowItem redraws even for the same path.
    /// </summary>
    public void ClearDisplay()
    {
        ((System.Collections.CollectionBase)galleryPanelEx.Items).Clear();
        this.SetGD(Localizer2.GetLocalizedString("2513"));
        currentReportFile = null;
    }

    /// <summary>
    /// Puts the path into the single path row and grows the list to the text's measured height. Any
    /// change in height moves lblTitle and the gallery below it.
    /// </summary>
    private void SetFullTitle(string fileName)
    {
        NTreeListNode nTreeListNode = (NTreeListNode)this.iList4.Nodes[0];
        NTreeListNodeStringSubItem nTreeListNodeStringSubItem = (NTreeListNodeStringSubItem)((NTreeListNode)nTreeListNode).SubItems[0];
        ((NTreeListNodeTextSubItem)nTreeListNodeStringSubItem).Text = fileName;

        // Measured within the list width minus its horizontal padding, so long paths wrap onto
        // more lines and make the row taller.
        SizeF szMeasure = AppHelpers.SharedGraphics().MeasureString(fileName, this.iList4.Font, iList4.Width - iList4.Padding.Horizontal);

        // For example, a measured height of 26 with no vertical padding gives (int)(26 + 10.5) =
        // 36.
        int ht = (int)(szMeasure.Height + 10.5f + iList4.Padding.Vertical);

        this.iList4.Height = ht;
        // The node's preferred height removes the list padding and the node's own padding, so the
        // row fills the list exactly.
        nTreeListNode.PreferredHeight = ht - iList4.Padding.Vertical - ((NLightUIItem)nTreeListNode).Padding.Height;
        iList4.Refresh();

        int ySpacer = this.iList4.Bounds.Bottom + 10;
        // Followers are moved only when the spacing actually changes, which avoids relaying out
        // the gallery on every selection.
        if (this.lblTitle.Location.Y != ySpacer)
        {
            this.lblTitle.Location = new System.Drawing.Point(this.lblTitle.Location.X, ySpacer);
            this.galleryPanelEx.Location = new System.Drawing.Point(this.DiTree.Location.X, this.lblTitle.Location.Y + this.lblTitle.Height + 15);
        }
    }
    #endregion

    #region Project Title/Filename Menu and Event Handlers

    #region Commands
    private void NCTitle_Click(object sender, CommandEventArgs e)
    {
        if (controller != null)
        {
            // Renaming can change which commands apply, so their states are refreshed afterwards.
            controller.RenameProject(this.backStage);
            NRemove_EnableIf();
        }
    }

    /// <summary>
    /// Runs the controller's move operation. Command states are not refreshed here.
    /// </summary>
    private void NCDelete_Click(object sender, CommandEventArgs e)
    {
        if (controller != null)
        {
            controller.MoveProject(this.backStage);
        }
    }

    /// <summary>
    /// Runs the controller's remove operation. Command states are not refreshed here.
    /// </summary>
    private void NCRemove_Click(object sender, CommandEventArgs e)
    {
        if (controller != null)
        {
            controller.RemoveProject();
        }
    }


    /// <summary>
    /// Runs the same delete path that other code can call through DeleteProject.
    /// </summary>
    private void NCCopy_Click(object sender, CommandEventArgs e)
    {        
        DeleteProject();
    }

    /// <summary>
    /// Deletes through the controller and then refreshes the command states; it does nothing
    /// without a controller.
    /// </summary>
    internal void DeleteProject()
    {
        if (controller != null)
        {
            controller.DeleteProject(this.backStage);
            NRemove_EnableIf();
        }
    }



    
    /// <summary>
    /// Enables or disables the commands based upon the current selection.
    /// </summary>
    private void NRemove_EnableIf()
    {
        // Maps the controller's states to the commands. Rename needs rename enabled. Move needs
        // both rename and delete. Remove needs delete and a location of ReportSection.Value0.
        // Delete needs delete alone.
        if (controller != null)
        {
            bool bRenameEnabled;
            bool bDeleteEnabled;
            ReportSection eDesiredLocation;

            controller.GetCommandStates(out bRenameEnabled, out bDeleteEnabled, out eDesiredLocation);

            NCTitle.Enabled = bRenameEnabled;
            NCDelete.Enabled = bDeleteEnabled && bRenameEnabled;
            NCRemove.Enabled = bDeleteEnabled && eDesiredLocation == ReportSection.Value0;
            NCCopy.Enabled = bDeleteEnabled;
        }
    }
    #endregion

    #region SetGD/ShowItem

    /// <summary>
    /// Switches to message-only mode. The message goes into lblNotes, the summary lists, package
    /// panel, gallery and notes title are hidden, and the header gets its default title. The path
    /// row and lblPath stay visible. Clearing currentFile makes the next Update_UI redraw.
    /// </summary>
    private void SetGD(string GD)
    {
        this.lblNotes.Text = GD;
        this.pnlPackage.Visible = false;
        this.dataTree.Visible = false;
        this.DiTree.Visible = false;
        this.MinMax.Visible = false;
        this.DateTimeNode.Visible = false;
        currentFile = null;

        ((System.Collections.CollectionBase)galleryPanelEx.Items).Clear();
        this.galleryPanelEx.Visible = false;
        this.lblTitle.Visible = false;
        this.hdrSummary.Text = Localizer2.GetLocalizedString("1618");
        NRemove_EnableIf();
    }
    #endregion
    #endregion

    #region Other Methods

    /// <summary>
    /// Updates the information shown for the selected item, which is either 
    /// a package or the path of an input (.inp) file.
    /// </summary> 
    internal void ShowItem(object selectedObject, bool forceRefresh)
    {
        try
        {
            this.Visible = true;


            // Packages take a separate route that shows the package panel instead of the summary
            // lists.
            if (selectedObject is ProjectPackager)
            {
                UpdateProjectInfoForIL((ProjectPackager)selectedObject, forceRefresh);
                return;
            }

            // Any other selection is cast to string; a non-string object throws, and the exception
            // is reported by the catch below.
            string fileName = (string)selectedObject;

            // Reselecting the same path without forceRefresh leaves the display untouched.
            if (!forceRefresh && currentReportFile == fileName)
            {
                return;
            }
            else
            {
                this.currentReportFile = fileName;
                SetFullTitle(fileName);
            }

             
            // The extension test trims and ignores case, so "model.INP" is accepted.
            if (!(string.IsNullOrEmpty(fileName)) && AppHelpers.EqualsIgnoreCaseTrimmed(".inp", System.IO.Path.GetExtension(fileName))) 
            {
                if (File.Exists(fileName) == false)
                {
                    // A missing input file shows a localized message formatted with the bare file
                    // name.
                    this.SetGD(string.Format(Localizer2.GetLocalizedString("1231"), Path.GetFileName(fileName)));
                    return;
                }

                this.lblNotes.Text = string.Empty; 
                // An empty currentFile never equals the non-empty path, so the following Update_UI
                // call always redraws.
                this.currentFile = string.Empty;
                this.pnlPackage.Visible = false;
                FormMain formMain = AppContext.MainForm;

                if (!(formMain.IsSwmmEngine() && formMain.CurrentProjectFile != null && AppHelpers.EqualsIgnoreCaseTrimmed(formMain.CurrentProjectFile.InputFilePath, fileName)))
                {                        
                    ProjectFile item = new ProjectFile(fileName, false);
                    item.LoadScenarios(false);
                }                  

                Update_UI(fileName);
                NRemove_EnableIf();
                return;
            }
            // Empty paths and non-.inp paths show a localized message in place of the summary.
            SetGD(Localizer2.GetLocalizedString("2514"));
        }
        catch (System.Exception e)
        {
            AppHelpers.ShowErrorDialog(e, null);
        }
    }

    /// <summary>
    /// Shows package details: header title, author, relative write time and, for locked packages, a
    /// lock icon with the reason text. The same packager path is skipped unless forceRefresh is
    /// true.
    /// </summary>
    private void UpdateProjectInfoForIL(ProjectPackager packager, bool forceRefresh)
    {
        if ((forceRefresh == false) && currentReportFile == packager.filePath) // cancel if nothing to update
        {
            return;
        }

        this.currentReportFile = packager.filePath; 
        SetFullTitle(currentReportFile);

        // SetGD hides the summary lists and resets the header. It must run before the header is
        // given the package's project name.
        SetGD(string.Empty);
        pnlPackage.Visible = true;
        hdrSummary.Text = packager.ProjectName;

        AddKey(((NTreeViewEx)PackageVersions).Nodes[0], packager.author);        
        this.lblPackageTime.Text = GetCompactTime(packager.FileWriteTime);

        // A locked package shows its reason text in gray, with CRLF line breaks turned into <br/>
        // for the rich text label. A null reason leaves the label empty.
        if (packager.isLocked)
        {
            picLock.Visible = true;
            lblReason.Visible = true;
            string clr = AppHelpers.ColorToHex(Color.Gray);

            string lockNote = packager.reasonText;
            if (lockNote != null)
            {
                lockNote = lockNote.Replace("\r\n", "<br/>");
                this.lblReason.Text = string.Format("<font color='{0}'>{1}</font>", clr, lockNote);
            }
            else
            {
                this.lblReason.Text = string.Empty;
            }            
        }
        else
        {
            picLock.Visible = false;
            lblReason.Visible = false;
        }
    }

    /// <summary>
    /// Renders an input file's summary. For the active SWMM or EPANET project it uses the main
    /// form's ProjectFile and model; otherwise it builds both from disk. Values go in by fixed row
    /// index, and currentFile is recorded only after all rows are filled.
    /// </summary>
    private void Update_UI(string fileName)
    {
        if (this.currentFile == fileName) // optimization: no changes
        {
            return;
        }
        if (!(string.IsNullOrEmpty(fileName)) && AppHelpers.EqualsIgnoreCaseTrimmed(".inp", System.IO.Path.GetExtension(fileName)))
        {
            if (File.Exists(fileName) == false)
            {
                this.SetGD(string.Format(Localizer2.GetLocalizedString("1231"), Path.GetFileName(fileName)));
                return;
            }

            this.dataTree.Visible = true;
            this.DiTree.Visible = true;
            this.MinMax.Visible = true;            
            this.DateTimeNode.Visible = true;
            this.lblNotes.Text = string.Empty;
            this.pnlPackage.Visible = false;

            ProjectFile gdFileHelper;
            TBaseProject w;
            FormMain formMain = AppContext.MainForm;
            DueToEraShouldBeDisplayed = false;

            // The path comparison trims and ignores case. Only in this branch does the flag come
            // from the running engine, true when that engine is EPANET.
            if ((formMain.IsSwmmEngine() || formMain.IsEpanetEngine()) && formMain.CurrentProjectFile != null && AppHelpers.EqualsIgnoreCaseTrimmed(formMain.CurrentProjectFile.InputFilePath, fileName))
            {
                gdFileHelper = formMain.CurrentProjectFile;
                w = formMain.GetActiveProject();
                DueToEraShouldBeDisplayed = formMain.IsEpanetEngine();
            }
            else
            {
                gdFileHelper = new ProjectFile(fileName, false);
                // For files that are not active, the flag comes from the project's INI file. It
                // then selects the loader: an EPANET input is read with InpFileLoader, otherwise
                // ProjectInputReader is used and the stored run statistics are read.
                DueToEraShouldBeDisplayed = ProjectFile.IsEpanetProjectFile(gdFileHelper.IniFilePath);

                if (DueToEraShouldBeDisplayed)
                {
                    InpFileLoader helper2 = new InpFileLoader(formMain);
                    helper2.Load(fileName, null);
                    w = helper2.Project();
                }
                else
                {
                    ProjectInputReader helper3 = new ProjectInputReader(formMain);
                    helper3.ReadFile(fileName, 1, true);
                    w = helper3.Project();

                    ProjectInfo.ReadStatistics(gdFileHelper);
                }

                gdFileHelper.LoadAuthors();
                gdFileHelper.LoadScenarios(false); 
            }

            // editBoxComplete reads this Tag to rename the scenario.
            this.dataTree.Tag = gdFileHelper;

            // Fills Summary with notes, write time, start and end dates, duration and output size
            // taken from the loaded model.
            SetProjectFolderInfo(gdFileHelper, w);            
 
            this.hdrSummary.Text = gdFileHelper.ProjectName;

            // The notes are split into lines and parsed into separate notes for the gallery.
            string notes = gdFileHelper.Summary.Notes;

            List<string> list = new List<string>(TNote.SplitLines(notes));
            TNotes notesArray = new TNotes();

            notesArray.ParseLines(list);
            list.Clear();

            // A default note with no contents is dropped so the gallery does not show an empty
            // entry.
            if (notesArray.DefNote != null && string.IsNullOrEmpty(notesArray.DefNote.Contents))
            {
                notesArray.DefNote = null;
            }
            
            this.galleryPanelEx.LoadNotes(notesArray, true);


            this.lblTitle.Visible = true;
            // Shows how long ago the input file was written, as a relative time.
            this.lblNotes.Text = TaskDialog.FormatText(GetCompactTime(gdFileHelper.Summary.LastWriteTime));

            this.lblNotes.Visible = true;
  

            AuthorEntry helper_info = gdFileHelper.GetLastAuthor();
            // An empty author cell is shown when no author is recorded.
            string text = helper_info == null ? string.Empty : helper_info.Name;
            
            AddKey(((NTreeViewEx)this.dataTree).Nodes[0], text);

            ProjectScenario scenario;
            // Row 1 shows the scenario name when a scenario matches the input path, otherwise the
            // project name.
            if (gdFileHelper.TryGetScenarioByPath(gdFileHelper.InputFilePath, out scenario))
            {
                text = scenario.GetName();
            }
            else
            {
                text = gdFileHelper.ProjectName;
            }
            AddKey(((NTreeViewEx)this.dataTree).Nodes[1], text); 


            AddKey(((NTreeViewEx)DiTree).Nodes[0], gdFileHelper.Summary.StartDate);         // #0
            AddKey(((NTreeViewEx)DiTree).Nodes[1], gdFileHelper.Summary.Duration); // #1
   
            AddKey(((NTreeViewEx)MinMax).Nodes[0], gdFileHelper.GetOutputTimestamp()); // #0
            AddKey(((NTreeViewEx)MinMax).Nodes[1], gdFileHelper.Summary.GetComputeTime()); // #1
            SetupDueToEra();

            // EPANET projects hide the continuity-error list; its rows keep whatever values they
            // had before.
            if (DueToEraShouldBeDisplayed)
            {
                this.DateTimeNode.Visible = false;
            }
            else
            {
                AddKey(((NTreeViewEx)DateTimeNode).Nodes[0], gdFileHelper.Summary.RunoffError);
                AddKey(((NTreeViewEx)DateTimeNode).Nodes[1], gdFileHelper.Summary.RoutingError);
            }

            currentFile = fileName;
            this.dataTree.Refresh();
            this.DiTree.Refresh();
            this.MinMax.Refresh();
            this.DateTimeNode.Refresh();

            return;
        }        
        SetGD(Localizer2.GetLocalizedString("2514"));
    }

    /// <summary>
    /// Picks the largest unit whose total exceeds 1 and truncates it. For example, 90 minutes is
    /// 1.5 hours and shows as 1 hour, while exactly 60 minutes fails the hour test and shows as 60
    /// minutes. A future time gives a negative value in the seconds form. The result is wrapped in
    /// a size-10 font tag for the rich text labels.
    /// </summary>
    private string GetCompactTime(DateTime time)
    {
        TimeSpan timeSpan = DateTime.Now - time;

        string text;

        if (timeSpan.TotalDays > 1)
        {
            text = string.Format(Localizer2.GetLocalizedString("2515"), (int)timeSpan.TotalDays);
        }
        else if (timeSpan.TotalHours > 1)
        {

            text = string.Format(Localizer2.GetLocalizedString("2516"), (int)timeSpan.TotalHours);
        }
        else if (timeSpan.TotalMinutes > 1)
        {
            text = string.Format(Localizer2.GetLocalizedString("2517"), (int)timeSpan.TotalMinutes);
        }
        else
        {
            text = string.Format(Localizer2.GetLocalizedString("2518"), (int)timeSpan.TotalSeconds);
        }

        return string.Format("<font size='10'>{0}</font>", text);
    }

    /// <summary>
    /// Writes into the value column, so the node must have two sub-items; the single-column path
    /// list cannot be used here.
    /// </summary>
    private void AddKey(NTreeNode node, string value)
    {
        NTreeListNodeStringSubItem outString = (NTreeListNodeStringSubItem)((NTreeListNode)node).SubItems[1];
        ((NTreeListNodeTextSubItem)outString).Text = value;
    }

    /// <summary>
    /// Adds one row with a gray title cell. A value cell is added only when the list has at least
    /// two columns. The category is stored in the node's Tag, and every caller here passes 0.
    /// </summary>
    internal static void AddRow(NTreeList treeList, string title, string Value, int category)
    {
        NTreeListNode nTreeListNode2 = new NTreeListNode();

        NTreeListNodeStringSubItem nTreeListNodeStringSubItem1 = new NTreeListNodeStringSubItem();
        nTreeListNodeStringSubItem1.Text = title;
        nTreeListNodeStringSubItem1.Column = ((NTreeList)treeList).Columns[0];
        nTreeListNodeStringSubItem1.TextFillInfo = new NFillInfo();
        nTreeListNodeStringSubItem1.TextFillInfo.Color = System.Drawing.Color.Gray;
        nTreeListNodeStringSubItem1.TextFillInfo.FillStyle = Nevron.UI.WinForm.Controls.FillStyle.Solid;
        nTreeListNode2.SubItems.Add(nTreeListNodeStringSubItem1);
        if (((System.Collections.CollectionBase)((NTreeList)treeList).Columns).Count > 1)  
        {
            nTreeListNodeStringSubItem1 = new NTreeListNodeStringSubItem();
            nTreeListNodeStringSubItem1.Text = Value;
            nTreeListNodeStringSubItem1.Column = ((NTreeList)treeList).Columns[1];
            nTreeListNode2.SubItems.Add(nTreeListNodeStringSubItem1);
        }
        nTreeListNode2.Tag = category;
        ((NTreeViewEx)treeList).Nodes.Add(nTreeListNode2);
    }

    /// <summary>
    /// Does nothing for a null project or a missing INI file, so it never creates the file. The
    /// compute time is always written; the routing and runoff errors only when saveWait is true.
    /// </summary>
    public static void WriteStatistics(ProjectFile project, bool saveWait)
    {
        if (project == null){ return; }

        if (File.Exists(project.IniFilePath) == true)
        {
            IniFile helper = new IniFile(project.IniFilePath);
            helper.WriteString(SummarySectionName, ComputeTimeKey, project.Summary.GetComputeTime());
            if (saveWait == true)
            {
                helper.WriteString(SummarySectionName, ROUTING_ERROR, project.Summary.RoutingError);
                helper.WriteString(SummarySectionName, RUNOFF_ERROR, project.Summary.RunoffError);
            }
        }
    }

    /// <summary>
    /// Each value that is missing from an existing INI file becomes "n/a". When the file itself is
    /// missing, Summary keeps its previous values.
    /// </summary>
    public static void ReadStatistics(ProjectFile project)
    {
        if (project == null) { return; }

        if (File.Exists(project.IniFilePath) == true)
        {
            IniFile ht = new IniFile(project.IniFilePath);

            project.Summary.ComputeTime = ht.ReadString(SummarySectionName, ComputeTimeKey, "n/a");
            project.Summary.RoutingError = ht.ReadString(SummarySectionName, ROUTING_ERROR, "n/a");
            project.Summary.RunoffError = ht.ReadString(SummarySectionName, RUNOFF_ERROR, "n/a");
        }
    }

    /// <summary>
    /// Copies values from the loaded model into the ProjectFile summary, and does nothing if either
    /// argument is null. The start and end come from the model options, with a flag saying whether
    /// the model is a TProject.
    /// </summary>
    private static void SetProjectFolderInfo(ProjectFile gdFileHelper, PCSWMM.TBaseProject gdProject)
    {  
        if (gdProject != null && gdFileHelper != null)
        {

            // The model title becomes the summary notes, which Update_UI then parses into the
            // gallery.
            gdFileHelper.Summary.Notes = gdProject.Title;


            FileInfo fileInfo = new FileInfo(gdFileHelper.InputFilePath);
            gdFileHelper.Summary.LastWriteTime = fileInfo.LastWriteTime;


            DateTime startDate = gdProject.Options.GetStartDateTime(gdProject is PCSWMM.TProject);
            DateTime endDate = gdProject.Options.GetTimeStamp(gdProject is PCSWMM.TProject);
            TimeSpan temp = endDate - startDate;

            gdFileHelper.Summary.StartDate = startDate.ToString(Localizer2.GetDateFormat());
            gdFileHelper.Summary.EndDate = endDate.ToString(Localizer2.GetDateFormat());
   
            // Picks a unit by strict thresholds. For example, 400 days gives 1.1 years; 36 hours
            // gives 1.5 days; exactly 24 hours fails the day test and gives 24 hours. Values are
            // rounded to two decimals.
            if ((temp.TotalDays / 365) >= 1)
            {
                gdFileHelper.Summary.Duration = String.Format(Localizer2.GetLocalizedString("8530"), Math.Round(temp.TotalDays / 365, 2));
            }
            else if (temp.TotalDays > 1)
            {
                gdFileHelper.Summary.Duration = Math.Round(temp.TotalDays, 2).ToString() + Localizer2.GetLocalizedString("1183");
            }
            else if (temp.TotalHours > 1)
            {
                gdFileHelper.Summary.Duration = Math.Round(temp.TotalHours, 2).ToString() + Localizer2.GetLocalizedString("1184");
            }
            else if (temp.TotalMinutes > 1)
            {
                gdFileHelper.Summary.Duration = Math.Round(temp.TotalMinutes, 2).ToString() + Localizer2.GetLocalizedString("1185");
            }
            else
            {
                gdFileHelper.Summary.Duration = Math.Round(temp.TotalSeconds, 2).ToString() + Localizer2.GetLocalizedString("1186");
            }

            // Shows "n/a" when the output file does not exist.
            gdFileHelper.Summary.OutputSize = ProjectInfo.GetFileSizeText(gdFileHelper.OutputFilePath);



        }
    }

    /// <summary>
    /// Returns "n/a" when the file is missing, otherwise its length formatted by FormatByteSize.
    /// </summary>
    public static string GetFileSizeText(string aFileName)
    {
        if (File.Exists(aFileName) == true)
        {
            FileInfo helper = new FileInfo(aFileName);
            return FormatByteSize(helper.Length);
        }
        return "n/a";
    }



    /// <summary>
    /// Steps through units by dividing by 1024. Below 200 bytes the KB figure keeps two decimals:
    /// 150 bytes gives 0.15. Larger sizes keep one: 5000 bytes gives 4.9 KB, and 3,000,000 bytes
    /// gives 2929.7 KB, which passes 1024 and becomes 2.9 MB. Anything of 1024 MB or more is shown
    /// in GB.
    /// </summary>
    public static string FormatByteSize(double size)
    {
        double tmp = size / 1024.0; // kb, MB, GB
        string value = string.Empty;
 
        if (tmp < 1024) // as KB
        {
            int round;
            if (size < 200)
            {
                round = 2;
            }
            else
            {
                round = 1;
            }  
            value = Math.Round(tmp, round).ToString() + Localizer2.GetLocalizedString("2519");        
        }
        else
        {  
            tmp /= 1024.0; // MB
            if (tmp < 1024) 
            {

                value = Math.Round(tmp, 1).ToString() + Localizer2.GetLocalizedString("2520");
            }
            else
            {
                tmp /= 1024.0; // GB
             
                value = Math.Round(tmp, 1).ToString() + Localizer2.GetLocalizedString("2521");
            }
        }


        return value;
    }
   

    #endregion

    /// <summary>
    /// Adds this control's Bounds offset to the header's location, which gives the header's
    /// position in the parent's client coordinates.
    /// </summary>
    internal Point GetHeaderScreenLocation()
    {
        Point aPoint = this.hdrSummary.Location; 
        aPoint.X = aPoint.X + Bounds.X;
        aPoint.Y = aPoint.Y + Bounds.Y;
        return aPoint;
    } 
    #endregion
}
