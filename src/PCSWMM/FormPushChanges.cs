/*
 * Pushes chosen parts of the open project into other scenario projects. The left list holds the
 * scenarios, which are every entry of formMain.gclass1_0.list_0 except the one matching
 * string_108. The right side shows one of three check trees, picked from a drop-down: selectedTree
 * (built from shapes selected on the map), ntvMatching (with field sub-nodes) or ntvAll (without).
 * When the form is shown, and whenever a scenario tick changes, a background pass compares the
 * base input text with each ticked scenario's input file and marks tree nodes with the resulting
 * DragState. Push and Run gather the ticked scenarios and the ProjectSyncTask objects behind
 * checked nodes, apply each task to each scenario and log the outcome; Run also returns scenario
 * indexes in Tag. Static fields carry the ticks, the last check set and the last page from one
 * opening to the next.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM.LyrProp;
using TatukGIS.NDK;

namespace PCSWMM
{
    public class FormPushChanges : HelpAwareForm, IFavoriteStore
    {
        /// <summary>
        /// ItemNotify code that both tree handlers treat as a check change; any other code is
        /// ignored.
        /// </summary>
        private const int CheckedChangedCode = 6;

        /// <summary>
        /// Input paths of the scenarios ticked last time, shared by every instance; values are row
        /// indexes. The constructor keeps a non-empty dictionary passed in as the same reference,
        /// not a copy. GetCheckedScenarios clears and refills it on each push, so the next dialog
        /// pre-ticks the same rows.
        /// </summary>
        private static Dictionary<string, int> selectedScenarios;

        /// <summary>
        /// Check set saved by StoreChecked on each push and reapplied by SelectFavorite when the
        /// next dialog is shown; the first constructor call creates it empty.
        /// </summary>
        private static PushFavorite lastFavorite;

        /// <summary>
        /// Page tag of the last push made while not opened for selected shapes; the constructor
        /// uses it to choose the opening page. Its starting value, Value1, opens the ntvMatching
        /// page.
        /// </summary>
        private static DrawMode2 lastMode = DrawMode2.Value1;

        /// <summary>
        /// Owning main form, which supplies the project, the scenario list, the map layers and the
        /// engine type.
        /// </summary>
        private FormMain formMain;

        /// <summary>
        /// Holds the single drop-down command whose three sub-commands switch pages.
        /// </summary>
        private StyledToolbar modeToolbar;

        /// <summary>
        /// Drop-down command. Its Text shows the current page, and its Properties.Tag holds that
        /// page's DrawMode2, which PushChanges reads as the push mode.
        /// </summary>
        private Nevron.UI.WinForm.Controls.NCommand optionsPopupCommand;

        /// <summary>
        /// Page command for selectedTree, tag Value0. While it is checked, GetNodePath and
        /// ApplyFavorite also use group-prefixed paths.
        /// </summary>
        private Nevron.UI.WinForm.Controls.NCommand pageCommandOne;

        /// <summary>
        /// Page command for ntvMatching, tag Value1.
        /// </summary>
        private Nevron.UI.WinForm.Controls.NCommand pageCommandTwo;

        /// <summary>
        /// Page command for ntvAll, tag Value2; favorites are disabled on this page.
        /// </summary>
        private Nevron.UI.WinForm.Controls.NCommand pageCommandThree;

        /// <summary>
        /// Tree of layers that have selected shapes, placed over ntvMatching with the same bounds.
        /// Its captions carry a " (count)" suffix, which GetNodeText strips.
        /// </summary>
        private ScrollbarWidthTreeView selectedTree;

        /// <summary>
        /// Holds editShapeCommand, right-aligned just above the scenario list.
        /// </summary>
        private StyledToolbar scenarioToolbar;

        /// <summary>
        /// Holds flagCommand, right-aligned just above the favorites panel.
        /// </summary>
        private StyledToolbar itemsToolbar;

        /// <summary>
        /// Select-all / select-none toggle for the scenario rows. On click, its current Text
        /// decides the action, so the Text must always equal selectAllText or selectNoneText.
        /// </summary>
        private Nevron.UI.WinForm.Controls.NCommand editShapeCommand;

        /// <summary>
        /// Select-all / select-none toggle for the top-level nodes of the visible tree, driven by
        /// its Text in the same way as editShapeCommand.
        /// </summary>
        private Nevron.UI.WinForm.Controls.NCommand flagCommand;

        /// <summary>
        /// Compared by text equality in both toggle handlers. CreateScenarioToolbar sets it, so
        /// CreateItemsToolbar must run after that method.
        /// </summary>
        private string selectAllText;

        /// <summary>
        /// Set in ApplyLocalizedText, which must run before LoadScenarios reads it.
        /// </summary>
        private string selectNoneText;

        /// <summary>
        /// Caption of the nodes group in ntvMatching and ntvAll. It also serves as a state-map key
        /// in PropagateGroupStates and as a path prefix on the selected page; BuildTree sets it.
        /// </summary>
        private string nodesGroupText;

        /// <summary>
        /// Caption of the links group, used in the same three ways as nodesGroupText and also set
        /// by BuildTree.
        /// </summary>
        private string linksGroupText;

        /// <summary>
        /// True when the dialog was opened for selected shapes. It forces the selected page on open
        /// and stops PushChanges from updating lastMode.
        /// </summary>
        private bool pushSelected = false;

        /// <summary>
        /// Favorites panel; it calls back into this form through the IFavoriteStore members.
        /// </summary>
        private PushFavoriteControl favoritesControl;

        /// <summary>
        /// Push log. PushChanges replaces it before any task runs, and AppendLog writes into
        /// whichever builder is current.
        /// </summary>
        private StringBuilder log;

        /// <summary>
        /// One state map per scenario row, indexed like lstScenarios, mapping node captions to
        /// DragState. CompareScenarios fills entries lazily and they are kept for the dialog's
        /// lifetime, so unticking and re-ticking a row reuses its map. A null entry means the row
        /// has not been compared.
        /// </summary>
        private Dictionary<string, DragState>[] scenarioStates;

        /// <summary>
        /// Rows ticked when the current comparison started, read on the UI thread and indexed like
        /// lstScenarios. A null entry means that row is not ticked.
        /// </summary>
        private ProjectScenario[] checkedScenarios = new ProjectScenario[0];

        /// <summary>
        /// True while RefreshStatesAsync is running; it keeps a second run from starting alongside.
        /// </summary>
        private bool refreshRunning;

        /// <summary>
        /// Set when a tick changes during a running comparison, so that the running loop goes round
        /// once more.
        /// </summary>
        private bool refreshPending;

        /// <summary>
        /// Text lines of the base project produced by its input writer; built once by
        /// LoadBaseGroups.
        /// </summary>
        private List<string> baseLines;

        /// <summary>
        /// Sections split from baseLines. It stays null until LoadBaseGroups succeeds, which is
        /// what lets that method run its work only once.
        /// </summary>
        private List<ComparisonGroup> baseGroups;

        private IContainer components = null;

        private System.Windows.Forms.Label lblItems;

        /// <summary>
        /// Checkbox list of scenarios; each item's Tag holds its ProjectScenario.
        /// </summary>
        private ThemedListBox lstScenarios;

        private Nevron.UI.WinForm.Controls.NButton btnPush;

        private Nevron.UI.WinForm.Controls.NButton btnCancel;

        private System.Windows.Forms.Label lblScenarios;

        /// <summary>
        /// Tree built with field sub-nodes; its bounds are the reference the other two trees are
        /// placed on.
        /// </summary>
        private ScrollbarWidthTreeView ntvMatching;

        private System.Windows.Forms.Label lblNotes;

        private Nevron.UI.WinForm.Controls.NButton btnRun;

        private System.Windows.Forms.PictureBox picIcon;

        /// <summary>
        /// Tree built without field sub-nodes, moved onto ntvMatching's bounds at the end of the
        /// constructor.
        /// </summary>
        private ScrollbarWidthTreeView ntvAll;

        /// <summary>
        /// Log sink handed to ProjectSyncTask.Initialize so tasks write into the current push log;
        /// PushToScenario also uses it for each scenario heading.
        /// </summary>
        private void AppendLog(string text)
        {
            log.AppendLine(text);
        }

        /// <summary>
        /// The set-up calls must keep this order. InitializeComponent creates the controls, and
        /// CreateScenarioToolbar sets selectAllText before CreateItemsToolbar reads it.
        /// ApplyLocalizedText sets selectNoneText before LoadScenarios uses it. BuildTree sets the
        /// group captions. The page handlers need favoritesControl and all three trees. The
        /// selected-shapes tree is filled later, in the Shown handler.
        /// </summary>
        public FormPushChanges(FormMain owner, Dictionary<string, int> scenarios, bool pushSelected)
        {
            this.HelpTopic = 106;
            this.pushSelected = pushSelected;
            this.formMain = owner;
            this.Owner = owner;
            this.InitializeComponent();
            this.CreateSelectedTree();
            this.CreateModeToolbar();
            this.CreateScenarioToolbar();
            this.CreateItemsToolbar();
            this.ApplyLocalizedText();
            this.CreateFavoritesControl();
            // A non-empty set from the caller replaces the remembered ticks. Otherwise the set
            // from the last dialog is kept, or an empty case-insensitive one is created on first
            // use.
            if (scenarios != null && scenarios.Count > 0)
            {
                selectedScenarios = scenarios;
            }
            else if (selectedScenarios == null)
            {
                selectedScenarios = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            }
            if (FormPushChanges.lastFavorite == null)
            {
                FormPushChanges.lastFavorite = new PushFavorite();
            }
            AppHelpers.ResizeCheckAndRadioButtons(this);
            Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
            BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;

            btnPush.Click += new EventHandler(btnPush_Click);
            btnCancel.Click += new EventHandler(btnCancel_Click);

            this.BuildTree(this.ntvMatching);
            this.BuildTree(this.ntvAll, false);

            LoadScenarios();

            // Opening page: pushSelected forces the selected page. Otherwise lastMode picks it:
            // Value1 gives the ntvMatching page, Value0 the selected page, and any other value the
            // ntvAll page.
            if (pushSelected)
            {
                pageCommandOne_Click(null, null);
            }
            else if (FormPushChanges.lastMode == DrawMode2.Value1)
            {
                pageCommandTwo_Click(null, null);
            }
            else if (FormPushChanges.lastMode == DrawMode2.Value0)
            {
                pageCommandOne_Click(null, null);
            }
            else
            {
                pageCommandThree_Click(null, null);
            }

            attachEventHandlers();
            selectedTree.ItemCheckStyle = Nevron.UI.WinForm.Controls.ItemCheckStyle.Tristate;

            // Make the checkbox portion at the same height as the list below
            var h = lstScenarios.Height;
            // With the designer values (list top 121, height 444, tree top 155), the tree height
            // is 444 - (155 - 121) = 410, so both trees end at the list's bottom.
            ntvMatching.Height = selectedTree.Height = h - (ntvMatching.Top - lstScenarios.Top);

            // h becomes the y just below the list plus a 12 px gap: 121 + 444 + 12 = 577 with the
            // designer values. Only when that lies above the Cancel button are the three buttons
            // moved up. The client area then shrinks to 12 px below Cancel: 577 + 28 + 12 = 617.
            h += lstScenarios.Location.Y + 12;
            if (h < this.btnCancel.Location.Y)
            {
                btnRun.Location = new System.Drawing.Point(btnRun.Location.X, h);
                btnPush.Location = new System.Drawing.Point(btnPush.Location.X, h);
                btnCancel.Location = new System.Drawing.Point(btnCancel.Location.X, h);
                h = btnCancel.Bounds.Bottom + 12;
                ClientSize = new Size(this.ClientSize.Width, h);
            }

            // Moves the notes label down if it would otherwise sit under the enlarged mode
            // toolbar.
            h = this.modeToolbar.Bounds.Bottom + 1;
            if (h > this.lblNotes.Location.Y)
                this.lblNotes.Location = new System.Drawing.Point(this.lblNotes.Location.X, h);

            // All three trees end up sharing one set of bounds, and only the visible one is seen.
            this.ntvAll.Bounds = this.ntvMatching.Bounds;
        }

        /// <summary>
        /// Places the favorites panel in the strip between the top of the scenario list and the top
        /// of the trees, extending to the trees' right edge. The items toolbar then sits just above
        /// the panel's right end, and the +2 lets it reach two pixels past that edge.
        /// </summary>
        private void CreateFavoritesControl()
        {
            this.favoritesControl = new PushFavoriteControl(this);
            this.Controls.Add(this.favoritesControl);

            this.favoritesControl.Location = new System.Drawing.Point(this.ntvMatching.Location.X, this.lstScenarios.Top);
            this.favoritesControl.Height = this.ntvMatching.Top - this.favoritesControl.Top - LayoutHelpers.ControlGap;
            this.favoritesControl.Width = this.ntvMatching.Bounds.Right - this.favoritesControl.Location.X;

            this.itemsToolbar.Location = new System.Drawing.Point(this.favoritesControl.Bounds.Right - this.itemsToolbar.Width + 2, this.favoritesControl.Location.Y - this.itemsToolbar.Height);
        }

        /// <summary>
        /// Both ntvMatching and ntvAll share ntvAll_ItemNotify. selectedTree has its own handler
        /// because its toggle rule treats partly checked nodes differently.
        /// </summary>
        protected override void attachEventHandlers()
        {
            this.Shown += new EventHandler(FormPushChanges_Shown);
            this.ntvMatching.ItemNotify += new NLightUIItemNotifyEventHandler(ntvAll_ItemNotify);
            this.ntvAll.ItemNotify += new NLightUIItemNotifyEventHandler(ntvAll_ItemNotify);
            this.selectedTree.ItemNotify += new NLightUIItemNotifyEventHandler(selectedTree_ItemNotify);
            this.lstScenarios.CheckedChanged += new NListBoxItemCheckedEventHandler(lstScenarios_CheckedChanged);
            this.btnRun.Click += new EventHandler(btnRun_Click);
        }

        /// <summary>
        /// On a check change in selectedTree, refreshes the items toggle using the selected-tree
        /// rule.
        /// </summary>
        private void selectedTree_ItemNotify(object sender, NLightUIItemNotifyData notifyData)
        {
            if (notifyData.NotifyCode == CheckedChangedCode)
            {
                this.UpdateSelectedToggleText();
            }
        }

        /// <summary>
        /// Adds one checkbox row per scenario, skipping the entry whose InputPath matches
        /// string_108, and ticks the rows whose path is in selectedScenarios. The toggle reads
        /// select-none only if every added row was ticked, which also holds when no row was added.
        /// Finally it sizes scenarioStates to the row count, which ties that array's indexing to
        /// lstScenarios.
        /// </summary>
        private void LoadScenarios()
        {
            NListBoxItem lbi;
            var b = true;
            for (int i = 0; i < this.formMain.gclass1_0.list_0.Count; i++)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(this.formMain.gclass1_0.list_0[i].InputPath,
                    this.formMain.gclass1_0.string_108))
                    continue;

                lbi = new NListBoxItem();
                lbi.Text = this.formMain.gclass1_0.list_0[i].BaseName;
                lbi.Tag = this.formMain.gclass1_0.list_0[i];

                if (FormPushChanges.selectedScenarios.ContainsKey(this.formMain.gclass1_0.list_0[i].InputPath))
                    lbi.Checked = true;
                else
                    b = false;
                this.lstScenarios.Items.Add(lbi);
            }
            if (b)
            {
                this.editShapeCommand.Properties.Text = this.selectNoneText;
            }
            else
            {
                this.editShapeCommand.Properties.Text = this.selectAllText;
            }
            this.scenarioStates = new Dictionary<string, DragState>[this.lstScenarios.Items.Count];
        }

        /// <summary>
        /// Sets captions from localized strings and turns on the list checkboxes. BringToFront
        /// keeps selectedTree above ntvMatching, which it overlaps.
        /// </summary>
        private void ApplyLocalizedText()
        {
            this.selectNoneText = Localizer2.GetLocalizedString("36");

            this.lstScenarios.CheckBoxes = true;
            this.selectedTree.BringToFront();
            this.lblScenarios.Text = Localizer2.GetLocalizedString("8641");

            this.btnCancel.Text = Localizer2.GetLocalizedString("32");
            this.Text = Localizer2.GetLocalizedString("8642");

            AppHelpers.ConfigureDialog(this, null, this.btnCancel, new Action<Form>(FormMain.ApplyButtonTheme));
        }

        /// <summary>
        /// Builds the toolbar holding the items toggle. The toggle starts with the caption read
        /// from selectAllText, which must already be set.
        /// </summary>
        private void CreateItemsToolbar()
        {
            this.itemsToolbar = new StyledToolbar();
            this.itemsToolbar.ShowTooltips = false;
            this.flagCommand = new Nevron.UI.WinForm.Controls.NCommand();
            this.flagCommand.Properties.Text = this.selectAllText;
            this.flagCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Text;
            this.flagCommand.Click += new CommandEventHandler(flagCommand_Click);

            this.itemsToolbar.Commands.Add(this.flagCommand);
            this.Controls.Add(this.itemsToolbar);
        }

        /// <summary>
        /// Builds the scenario toggle toolbar and sets selectAllText. The toolbar is right-aligned
        /// to the list and placed so that it overlaps the list's top by 3 px.
        /// </summary>
        private void CreateScenarioToolbar()
        {
            this.scenarioToolbar = new StyledToolbar();
            this.scenarioToolbar.ShowTooltips = false;
            this.editShapeCommand = new Nevron.UI.WinForm.Controls.NCommand();
            this.editShapeCommand.Properties.Text = this.selectAllText = Localizer2.GetLocalizedString("13");
            this.editShapeCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Text;
            this.editShapeCommand.Click += new CommandEventHandler(editShapeCommand_Click);
            this.scenarioToolbar.Commands.Add(this.editShapeCommand);
            this.scenarioToolbar.Location = new System.Drawing.Point(this.lstScenarios.Bounds.Right - this.scenarioToolbar.Width + 2, this.lstScenarios.Location.Y - this.scenarioToolbar.Height + 3);
            Controls.Add(this.scenarioToolbar);
        }

        /// <summary>
        /// Builds the mode toolbar at 1.5 times the default font size, just above lblNotes. It then
        /// adds the drop-down and the three page commands, which require the drop-down to exist
        /// first.
        /// </summary>
        private void CreateModeToolbar()
        {
            this.modeToolbar = new StyledToolbar();

            this.modeToolbar.Font = new System.Drawing.Font(this.modeToolbar.Font.FontFamily, this.modeToolbar.Font.Size * 1.5f);
            this.Controls.Add(this.modeToolbar);

            this.modeToolbar.ShowTooltips = false;
            this.modeToolbar.Location = new System.Drawing.Point(this.lblNotes.Location.X - 9, this.lblNotes.Location.Y - this.modeToolbar.Height);

            CreateModeCommand();
            AddSelectedCommand();
            AddMatchingCommand();
            AddAllItemsCommand();
        }

        /// <summary>
        /// Each page command carries its DrawMode2 in Properties.Tag. Its click handler copies that
        /// tag to optionsPopupCommand, where PushChanges reads it.
        /// </summary>
        private void AddAllItemsCommand()
        {
            this.pageCommandThree = new Nevron.UI.WinForm.Controls.NCommand();
            this.pageCommandThree.Properties.Text = Localizer2.GetLocalizedString("8640");
            this.pageCommandThree.Properties.Tag = DrawMode2.Value2;
            this.optionsPopupCommand.Commands.Add(this.pageCommandThree);
            this.pageCommandThree.Click += new CommandEventHandler(pageCommandThree_Click);
        }

        /// <summary>
        /// Matching-page command, carrying Value1.
        /// </summary>
        private void AddMatchingCommand()
        {
            this.pageCommandTwo = new Nevron.UI.WinForm.Controls.NCommand();
            this.pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("8639");
            this.pageCommandTwo.Properties.Tag = DrawMode2.Value1;
            this.optionsPopupCommand.Commands.Add(this.pageCommandTwo);
            this.pageCommandTwo.Click += new CommandEventHandler(pageCommandTwo_Click);
        }

        /// <summary>
        /// Selected-page command, carrying Value0.
        /// </summary>
        private void AddSelectedCommand()
        {
            this.pageCommandOne = new Nevron.UI.WinForm.Controls.NCommand();
            this.pageCommandOne.Properties.Text = Localizer2.GetLocalizedString("8638");
            this.pageCommandOne.Properties.Tag = DrawMode2.Value0;
            this.optionsPopupCommand.Commands.Add(this.pageCommandOne);
            this.pageCommandOne.Click += new CommandEventHandler(pageCommandOne_Click);
        }

        /// <summary>
        /// The page handlers overwrite this text; the literal is only the caption shown before the
        /// first page switch.
        /// </summary>
        private void CreateModeCommand()
        {
            this.optionsPopupCommand = new Nevron.UI.WinForm.Controls.NCommand();
            this.optionsPopupCommand.Properties.Text = "Push";
            this.optionsPopupCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Text;
            this.optionsPopupCommand.Properties.ShowArrowStyle = Nevron.UI.WinForm.Controls.ShowArrowStyle.HotTracked;
            this.optionsPopupCommand.Properties.DropDownBehavior = Nevron.UI.WinForm.Controls.DropDownBehavior.OpenDropDown;

            this.modeToolbar.Commands.Add(this.optionsPopupCommand);
        }

        /// <summary>
        /// Creates selectedTree at ntvMatching's position and size, with the same tab index.
        /// </summary>
        private void CreateSelectedTree()
        {
            this.selectedTree = new ScrollbarWidthTreeView();
            this.selectedTree.HideSelection = false;
            this.selectedTree.Location = this.ntvMatching.Location;
            this.selectedTree.Size = this.ntvMatching.Size;
            this.selectedTree.TabIndex = 3;

            this.Controls.Add(this.selectedTree);
        }

        /// <summary>
        /// Any tick change updates the scenario toggle caption, which reads select-none only when
        /// every row is ticked or the list is empty. It then starts or queues a comparison run.
        /// </summary>
        private void lstScenarios_CheckedChanged(object sender, NListBoxItemCheckEventArgs e)
        {
            var b = true;

            for (var i = 0; i < this.lstScenarios.Items.Count; i++)
            {
                if (!this.lstScenarios.Items[i].Checked)
                {
                    b = false;
                    break;
                }
            }

            if (b)
            {
                this.editShapeCommand.Properties.Text = this.selectNoneText;
            }
            else
            {
                this.editShapeCommand.Properties.Text = this.selectAllText;
            }

            RefreshStatesAsync();
        }

        /// <summary>
        /// Shared by ntvMatching and ntvAll: a check change updates the items toggle for the
        /// visible tree.
        /// </summary>
        private void ntvAll_ItemNotify(object sender, NLightUIItemNotifyData notifyData)
        {
            if (notifyData.NotifyCode == CheckedChangedCode)
            {
                this.UpdateItemsToggleText();
            }
        }

        /// <summary>
        /// On first display: paints, fills the selected tree from the current map selection,
        /// reapplies the last check set, lists the saved favorites and starts the comparison.
        /// BuildSelectedTree must come before SelectFavorite so the selected page has nodes to
        /// check.
        /// </summary>
        private void FormPushChanges_Shown(object sender, EventArgs e)
        {
            this.Refresh();
            this.BuildSelectedTree();
            this.SelectFavorite(FormPushChanges.lastFavorite);
            LoadFavorites();
            this.RefreshStatesAsync();
        }

        /// <summary>
        /// Builds the base side of the comparison once, called from CompareScenarios on a
        /// thread-pool thread. It writes the active project's input text, keeps the writer's line
        /// tags, and splits the lines into sections marked Value0. bool_18 is cleared while the
        /// writer runs and restored afterwards, also when the writer throws. If anything throws,
        /// baseGroups stays null and the next call tries again.
        /// </summary>
        private void LoadBaseGroups()
        {
            if (this.baseGroups != null)
            {
                return;
            }
            bool previous = this.formMain.bool_18;
            try
            {
                this.formMain.bool_18 = false;
                ProjectTextExporter exporter = this.formMain.GetActiveProject().CreateInputWriter(this.formMain.gclass1_0.tswmm_0);
                this.baseLines = exporter.CreateExtraLines(false);
                List<int> tags = exporter.lineTags;
                this.formMain.bool_18 = previous;
                List<ComparisonGroup> groups = new List<ComparisonGroup>();
                // Base lines are marked Value0 and carry the writer's line tags. Scenario lines in
                // CompareScenarios are marked Value3 and carry no tags.
                ItemFactory.SplitSections(groups, this.baseLines, DragState.Value0, tags);
                this.baseGroups = groups;
                ItemFactory.GetInstance().CancelScans(null);
            }
            catch
            {
            }
            finally
            {
                this.formMain.bool_18 = previous;
            }
        }

        /// <summary>
        /// Takes a snapshot of the ticked rows on the UI thread, runs CompareScenarios on a
        /// thread-pool thread, then applies the states to the trees. After the await, execution
        /// resumes on the form's UI thread, so both flags are only touched there. A call made
        /// during a run only sets refreshPending, and the loop then repeats with a fresh snapshot.
        /// An exception ends the current pass, and the loop still checks refreshPending.
        /// </summary>
        private async void RefreshStatesAsync()
        {
            // Only one comparison runs at a time; a change made meanwhile runs another afterwards.
            if (this.refreshRunning)
            {
                this.refreshPending = true;
                return;
            }
            this.refreshRunning = true;
            do
            {
                this.refreshPending = false;
                try
                {
                    // Unticked rows stay null, following the convention described on
                    // checkedScenarios.
                    ProjectScenario[] rows = new ProjectScenario[this.lstScenarios.Items.Count];
                    for (int i = 0; i < rows.Length; i++)
                    {
                        if (this.lstScenarios.Items[i].Checked)
                        {
                            rows[i] = this.lstScenarios.Items[i].Tag as ProjectScenario;
                        }
                    }
                    this.checkedScenarios = rows;
                    await Task.Run(new Action(this.CompareScenarios));
                    this.ApplyStates();
                }
                catch
                {
                }
            }
            while (this.refreshPending);
            this.refreshRunning = false;
        }

        /// <summary>
        /// Runs off the UI thread. For each ticked row with no cached map, it reads the scenario's
        /// input file, splits it into sections marked Value3 and compares them with the base
        /// sections through CompareToRtf. It then stores the scenario's state map merged with the
        /// base map. A row whose file does not exist stays null and is tried again on the next run.
        /// </summary>
        private void CompareScenarios()
        {
            this.LoadBaseGroups();
            for (int i = 0; i < this.checkedScenarios.Length; i++)
            {
                if (this.checkedScenarios[i] != null && this.scenarioStates[i] == null)
                {
                    ProjectScenario scenario = this.checkedScenarios[i];
                    if (scenario != null && File.Exists(scenario.InputPath))
                    {
                        List<ComparisonGroup> groups = new List<ComparisonGroup>();
                        List<string> lines = new List<string>();
                        lines.AddRange(File.ReadAllLines(scenario.InputPath));
                        ItemFactory.SplitSections(groups, lines, DragState.Value3, null);
                        // baseGroups is shared by all scenarios, so its statuses are reset to
                        // Value0 before each comparison. BuildStateMap then reads the statuses as
                        // they stand after CompareToRtf.
                        foreach (ComparisonGroup group in this.baseGroups)
                        {
                            group.Status = DragState.Value0;
                        }
                        List<InputLine> inputLines = new List<InputLine>();
                        MemoryStream baseStream;
                        MemoryStream scenarioStream;
                        ItemFactory.GetInstance().CompareToRtf(Color.White, inputLines, this.baseLines, this.baseGroups, lines, groups, out baseStream, out scenarioStream);
                        Dictionary<string, DragState> baseStates = this.BuildStateMap(this.baseGroups);
                        this.scenarioStates[i] = this.BuildStateMap(groups);
                        this.MergeStates(baseStates, this.scenarioStates[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Maps each group key to its Status; when a key appears twice, the first group wins. For
        /// SWMM and EPANET it also copies the status of two particular sections to extra keys
        /// (ProjectControl and AppConstants names) that are also used as node names when the trees
        /// are built.
        /// </summary>
        private Dictionary<string, DragState> BuildStateMap(List<ComparisonGroup> groups)
        {
            string key;
            Dictionary<string, DragState> states;
            states = new Dictionary<string, DragState>();
            foreach (ComparisonGroup current in groups)
            {
                if (!states.ContainsKey(current.Key))
                {
                    states.Add(current.Key, current.Status);
                }
            }
            if (this.formMain.IsSwmmEngine())
            {
                key = ItemFactory.GetSwmmSections()[1].Key;
                if (states.ContainsKey(key))
                {
                    states[ProjectControl.KeyNone] = states[key];
                }
                key = ItemFactory.GetSwmmSections()[12].Key;
                if (states.ContainsKey(key))
                {
                    states[AppConstants.ToolbarLabels()[4]] = states[key];
                }
            }
            else if (this.formMain.IsEpanetEngine())
            {
                key = ItemFactory.GetEpanetSections()[8].Key;
                if (states.ContainsKey(key))
                {
                    states[ProjectControl.DataFolderPath] = states[key];
                }
                key = ItemFactory.GetEpanetSections()[7].Key;
                if (states.ContainsKey(key))
                {
                    states[ProjectControl.KeySimpleControls] = states[key];
                }
            }
            return states;
        }

        /// <summary>
        /// Rolls section states up to group keys in both maps, then lets base entries of Value3 or
        /// Value1 override the scenario map. Example: base {K: Value1} and scenario {K: Value0}
        /// give scenario K = Value1. A base entry of Value0 or Value2 leaves the scenario entry as
        /// it is.
        /// </summary>
        private void MergeStates(Dictionary<string, DragState> baseStates, Dictionary<string, DragState> scenarioStates)
        {
            PropagateGroupStates(baseStates);
            PropagateGroupStates(scenarioStates);
            foreach (KeyValuePair<string, DragState> keyValuePair in baseStates)
            {
                if (keyValuePair.Value == DragState.Value3)
                {
                    scenarioStates[keyValuePair.Key] = DragState.Value3;
                }
                else if (keyValuePair.Value == DragState.Value1)
                {
                    scenarioStates[keyValuePair.Key] = DragState.Value1;
                }
            }
        }

        /// <summary>
        /// For the active engine, rolls section states up through PropagateState to another section
        /// key, to nodesGroupText or linksGroupText, or to ProjectControl.KeyNone. Later calls for
        /// the same target overwrite earlier ones, so call order decides the result when sources
        /// disagree. With neither engine active, nothing changes.
        /// </summary>
        private void PropagateGroupStates(Dictionary<string, DragState> states)
        {
            if (this.formMain.IsSwmmEngine())
            {
                PropagateState(ItemFactory.GetSwmmSections()[6].Key, ItemFactory.GetSwmmSections()[5].Key, states);
                PropagateState(ItemFactory.GetSwmmSections()[7].Key, ItemFactory.GetSwmmSections()[5].Key, states);
                PropagateState(ItemFactory.GetSwmmSections()[9].Key, ItemFactory.GetSwmmSections()[5].Key, states);
                PropagateState(ItemFactory.GetSwmmSections()[52].Key, ItemFactory.GetSwmmSections()[5].Key, states);
                PropagateState(ItemFactory.GetSwmmSections()[27].Key, ItemFactory.GetSwmmSections()[5].Key, states);
                PropagateState(ItemFactory.GetSwmmSections()[32].Key, ItemFactory.GetSwmmSections()[5].Key, states);
                PropagateState(ItemFactory.GetSwmmSections()[40].Key, ItemFactory.GetSwmmSections()[5].Key, states);
                PropagateState(ItemFactory.GetSwmmSections()[51].Key, ItemFactory.GetSwmmSections()[5].Key, states);
                PropagateState(ItemFactory.GetSwmmSections()[58].Key, ItemFactory.GetSwmmSections()[5].Key, states);
                PropagateState(ItemFactory.GetSwmmSections()[19].Key, this.linksGroupText, states);
                PropagateState(ItemFactory.GetSwmmSections()[39].Key, this.linksGroupText, states);
                PropagateState(ItemFactory.GetSwmmSections()[21].Key, ItemFactory.GetSwmmSections()[14].Key, states);
                PropagateState(ItemFactory.GetSwmmSections()[56].Key, ItemFactory.GetSwmmSections()[14].Key, states);
                PropagateState(ItemFactory.GetSwmmSections()[28].Key, this.nodesGroupText, states);
                PropagateState(ItemFactory.GetSwmmSections()[29].Key, this.nodesGroupText, states);
                PropagateState(ItemFactory.GetSwmmSections()[31].Key, this.nodesGroupText, states);
                PropagateState(ItemFactory.GetSwmmSections()[38].Key, this.nodesGroupText, states);
                PropagateState(ItemFactory.GetSwmmSections()[48].Key, this.nodesGroupText, states);
                PropagateState(ItemFactory.GetSwmmSections()[25].Key, ItemFactory.GetSwmmSections()[24].Key, states);
                PropagateState(ItemFactory.GetSwmmSections()[26].Key, ItemFactory.GetSwmmSections()[24].Key, states);
                PropagateState(ItemFactory.GetSwmmSections()[35].Key, ProjectControl.KeyNone, states);
                PropagateState(ItemFactory.GetSwmmSections()[54].Key, ProjectControl.KeyNone, states);
                PropagateState(ItemFactory.GetSwmmSections()[36].Key, ProjectControl.KeyNone, states);
                PropagateState(ItemFactory.GetSwmmSections()[59].Key, ProjectControl.KeyNone, states);
                PropagateState(ItemFactory.GetSwmmSections()[53].Key, ItemFactory.GetSwmmSections()[4].Key, states);
                PropagateState(ItemFactory.GetSwmmSections()[46].Key, ItemFactory.GetSwmmSections()[4].Key, states);
                return;
            }
            if (this.formMain.IsEpanetEngine())
            {
                PropagateState(ModelConstants.SectionHeaderList()[12], ModelConstants.SectionHeaderList()[1], states);
                PropagateState(ModelConstants.SectionHeaderList()[19], ModelConstants.SectionHeaderList()[3], states);
                PropagateState(ModelConstants.SectionHeaderList()[13], this.nodesGroupText, states);
                PropagateState(ModelConstants.SectionHeaderList()[24], this.nodesGroupText, states);
                PropagateState(ModelConstants.SectionHeaderList()[16], this.nodesGroupText, states);
                PropagateState(ModelConstants.SectionHeaderList()[25], this.linksGroupText, states);
                PropagateState(ModelConstants.SectionHeaderList()[20], ProjectControl.KeyNone, states);
                PropagateState(ModelConstants.SectionHeaderList()[21], ProjectControl.KeyNone, states);
            }
        }

        /// <summary>
        /// Copies only Value3 or Value1 from source to target; any other state, or a missing
        /// source, leaves the target unchanged. Example: with A = Value3 and B = Value1 both
        /// feeding T, calling A then B leaves T = Value1, while calling B then A leaves T = Value3.
        /// </summary>
        private static void PropagateState(string source, string target, Dictionary<string, DragState> states)
        {
            if (states.ContainsKey(source))
            {
                DragState state = states[source];
                if (state == DragState.Value3)
                {
                    states[target] = DragState.Value3;
                    return;
                }
                if (state == DragState.Value1)
                {
                    states[target] = DragState.Value1;
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread after a comparison. The first call passes applyChecked false, so
        /// its map argument is not read and the call only clears states. It then gathers the cached
        /// maps of ticked rows, skipping rows not yet compared, and resolves node states in all
        /// three trees. If no row is ticked, states are cleared instead. Only the visible tree is
        /// repainted.
        /// </summary>
        private void ApplyStates()
        {
            this.ApplyBaseStates(this.scenarioStates[0], false);
            var stateList = new List<Dictionary<string, DragState>>();
            var anyChecked = false;
            for (int i = 0; i < this.lstScenarios.Items.Count; i++)
            {
                if (this.lstScenarios.Items[i].Checked)
                {
                    anyChecked = true;
                    if (this.scenarioStates[i] != null)
                        stateList.Add(this.scenarioStates[i]);
                }
            }
            Dictionary<string, DragState>[] stateMaps = stateList.ToArray();
            this.ApplyStatesToNodes(this.ntvMatching.Nodes, anyChecked, stateMaps);
            this.ApplyStatesToNodes(this.ntvAll.Nodes, anyChecked, stateMaps);
            this.ApplyStatesToNodes(this.selectedTree.Nodes, anyChecked, stateMaps);
            ScrollbarWidthTreeView tree = this.GetActiveTree();
            if (tree != null)
            {
                tree.Refresh();
            }
        }

        /// <summary>
        /// Each legend node resolves its state from its own caption across all maps and passes that
        /// state to a legend parent. The walk descends only into legend nodes whose GetIsActive is
        /// true and into top-level nodes that are not legend nodes.
        /// </summary>
        private void ApplyStatesToNodes(NTreeNodeCollection nodes, bool hasChecked, Dictionary<string, DragState>[] stateMaps)
        {
            string nodeText;
            foreach (NTreeNode node in nodes)
            {
                LegendTreeNode legendNode = node as LegendTreeNode;
                if (legendNode != null)
                {
                    nodeText = this.GetNodeText(legendNode);
                    if (hasChecked)
                    {
                        legendNode.ResolveStateFromLayers(nodeText, stateMaps);
                        LegendTreeNode parent = legendNode.Parent as LegendTreeNode;
                        if (parent != null)
                        {
                            parent.ResolveState(legendNode.GetState());
                        }
                    }
                    else
                    {
                        legendNode.ClearState();
                    }
                    if (legendNode.GetIsActive())
                    {
                        this.ApplyStatesToNodes(legendNode.Nodes, hasChecked, stateMaps);
                    }
                }
                else if (node.Parent == null)
                {
                    this.ApplyStatesToNodes(node.Nodes, hasChecked, stateMaps);
                }
            }
        }

        /// <summary>
        /// Runs the three-tree update through Invoke so it executes on the form's UI thread; the
        /// delegate uses the captured applyChecked and states.
        /// </summary>
        private void ApplyBaseStates(Dictionary<string, DragState> states, bool applyChecked)
        {
            Action action;
            action = new Action(delegate
            {
                this.ApplyBaseStatesToNodes(this.ntvMatching.Nodes, applyChecked, states);
                this.ApplyBaseStatesToNodes(this.ntvAll.Nodes, applyChecked, states);
                this.ApplyBaseStatesToNodes(this.selectedTree.Nodes, applyChecked, states);
                ScrollbarWidthTreeView tree = this.GetActiveTree();
                if (tree != null)
                {
                    tree.Refresh();
                }
            });
            this.Invoke(action);
        }

        /// <summary>
        /// With applyChecked true, a legend node whose caption is in the map gets TryActivate with
        /// that state; with false, its state is cleared. It recurses only into top-level nodes that
        /// are not legend nodes, never into legend nodes' children.
        /// </summary>
        private void ApplyBaseStatesToNodes(NTreeNodeCollection nodes, bool applyChecked, Dictionary<string, DragState> states)
        {
            string nodeText;
            foreach (NTreeNode node in nodes)
            {
                LegendTreeNode legendNode = node as LegendTreeNode;
                if (legendNode != null)
                {
                    nodeText = this.GetNodeText(legendNode);
                    if (applyChecked)
                    {
                        if (states.ContainsKey(nodeText))
                        {
                            legendNode.TryActivate(states[nodeText]);
                        }
                    }
                    else
                    {
                        legendNode.ClearState();
                    }
                }
                else if (node.Parent == null)
                {
                    this.ApplyBaseStatesToNodes(node.Nodes, applyChecked, states);
                }
            }
        }

        /// <summary>
        /// Rebuilds the favorites panel from the .ini files in the favorites folder. Each entry
        /// gets only its name, the file name without extension, and is keyed by that name.
        /// </summary>
        private void LoadFavorites()
        {
            string[] files = this.GetFavoriteFiles();
            PushFavorite item;
            this.favoritesControl.favorites.Clear();
            for (int i = 0; i < files.Length; i++)
            {
                item = new PushFavorite();
                item.Name = System.IO.Path.GetFileNameWithoutExtension(files[i]);
                this.favoritesControl.favorites.Add(item.Name, item);
            }
            this.favoritesControl.RefreshFavorites();
        }

        /// <summary>
        /// Returns .ini files from the top folder only; subfolders are not searched.
        /// </summary>
        private string[] GetFavoriteFiles()
        {
            string[] dirs = Directory.GetFiles(PushFavorite.GetFavoritesFolder(), "*.ini", SearchOption.TopDirectoryOnly);
            return dirs;
        }

        /// <summary>
        /// Unchecks and collapses every top-level node of the visible tree, then checks and expands
        /// to each node whose path the favorite holds. A null favorite changes nothing. The toggle
        /// switches to select-none only when every top-level node ends up fully checked.
        /// </summary>
        internal void SelectFavorite(PushFavorite favorite)
        {
            if (favorite == null)
            {
                return;
            }
            foreach (NTreeNode current in this.SetAllChecked(false).Nodes)
            {
                current.CollapseAll();
            }
            var attributes = favorite.GetAttributes();
            var b = true;
            foreach (NTreeNode node in GetActiveTree().Nodes)
            {
                this.ApplyFavorite(attributes, node);
                if (node.CheckState != ItemCheckState.AllChecked)
                {
                    b = false;
                }
            }
            if (b)
            {
                flagCommand.Properties.Text = this.selectNoneText;
            }
        }

        /// <summary>
        /// Adds one checked node per map layer with selected shapes, captioned with the layer
        /// display name and the count, e.g. "Name (3)". Under SWMM, layer 0 gets a
        /// SubcatchmentFieldCopier, layers passing IsLayerTypeEnabled a NodeFieldCopier, and the
        /// rest an InletUsageFieldCopier. Other engines get a ProjectLayerSyncTask; for EPANET,
        /// layer 0 is followed by an extra KeyAdvanced node with the same count. An empty tree
        /// disables the selected page and, if that page was current, switches to the matching page.
        /// </summary>
        private void BuildSelectedTree()
        {
            NTreeNode node;
            List<long> ids;
            TGIS_LayerVector layer;
            string[] layerNames = this.formMain.GetLayerNames();
            for (int i = 0; i < layerNames.Length; i++)
            {
                layer = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(layerNames[i]);
                ids = AppHelpers.GetSelectedShapeIds(layer);
                if (ids.Count > 0)
                {
                    if (this.formMain.IsSwmmEngine())
                    {
                        if (i == 0)
                        {
                            node = this.AddNodeWithFields(this.selectedTree.Nodes, new SubcatchmentFieldCopier());
                        }
                        else if (this.formMain.IsLayerTypeEnabled(i))
                        {
                            node = this.AddNodeWithFields(this.selectedTree.Nodes, new NodeFieldCopier(i));
                        }
                        else
                        {
                            node = this.AddNodeWithFields(this.selectedTree.Nodes, new InletUsageFieldCopier(i));
                        }
                    }
                    else
                    {
                        node = this.AddNodeWithFields(this.selectedTree.Nodes, new ProjectLayerSyncTask(i, layer.Name));
                    }
                    node.Text = this.formMain.GetLayerDisplayName(layer) + string.Format(" ({0})", ids.Count);
                    node.CheckState = ItemCheckState.AllChecked;
                    if (this.formMain.IsEpanetEngine() && i == 0)
                    {
                        JunctionSyncTask task = new JunctionSyncTask(ProjectControl.KeyAdvanced);
                        node = this.AddNode(this.selectedTree.Nodes, task);
                        node.Text = ProjectControl.KeyAdvanced + string.Format(" ({0})", ids.Count);
                        node.CheckState = ItemCheckState.AllChecked;
                    }
                }
            }
            this.AddArmSubcatchmentNode(this.selectedTree.Nodes, true, true);
            if (this.selectedTree.Nodes.Count == 0)
            {
                this.pageCommandOne.Enabled = false;
                if (this.pageCommandOne.Checked)
                {
                    pageCommandTwo_Click(null, null);
                }
            }
        }

        /// <summary>
        /// Applies only under SWMM with runoff settings enabled, and only when the "ARM
        /// Subcatchments" layer has shapes (the selected ones when selectedOnly, otherwise all) and
        /// is a SubcatchmentLayer. In selected mode the node shows the count and starts checked. In
        /// the full trees it shows the plain name and its check state is left as created.
        /// </summary>
        private void AddArmSubcatchmentNode(NTreeNodeCollection nodes, bool withFields, bool selectedOnly)
        {
            if (this.formMain.IsSwmmEngine() && this.formMain.GetRunoffSettings().IsEnabled())
            {
                TGIS_LayerVector layer = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get("ARM Subcatchments");
                List<long> shapeIds;
                if (selectedOnly)
                {
                    shapeIds = AppHelpers.GetSelectedShapeIds(layer);
                }
                else
                {
                    shapeIds = AppHelpers.GetAllShapeIds(layer);
                }
                if (shapeIds.Count > 0)
                {
                    SubcatchmentLayer armLayer = layer as SubcatchmentLayer;
                    if (armLayer != null)
                    {
                        ExistingLayerSyncTask task = new ExistingLayerSyncTask(armLayer);

                        NTreeNode result;
                        if (withFields)
                        {
                            result = this.AddNodeWithFields(nodes, task);
                        }
                        else
                        {
                            result = this.AddNode(nodes, task);
                        }
                        if (selectedOnly)
                        {
                            result.Text = this.formMain.GetLayerDisplayName(layer) + string.Format(" ({0})", shapeIds.Count);
                        }
                        else
                        {
                            result.Text = this.formMain.GetLayerDisplayName(layer);
                        }
                        if (selectedOnly)
                        {
                            result.CheckState = ItemCheckState.AllChecked;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks a node whose path is a favorite key and stops there, without visiting its
        /// children. On the selected page, a stored group caption also checks every node whose path
        /// starts with that caption, because GetNodePath adds such prefixes there. Otherwise it
        /// recurses into the children.
        /// </summary>
        private void ApplyFavorite(Dictionary<string, int> attributes, NTreeNode node)
        {
            if (node == null)
            {
                return;
            }
            string key = this.GetNodePath(node);
            if (attributes.ContainsKey(key))
            {
                node.CheckState = ItemCheckState.AllChecked;
                this.ExpandToNode(node);
                return;
            }
            if (this.pageCommandOne.Checked)
            {
                if (attributes.ContainsKey(this.nodesGroupText) && key.StartsWith(this.nodesGroupText))
                {
                    node.CheckState = ItemCheckState.AllChecked;
                    this.ExpandToNode(node);
                    return;
                }
                if (attributes.ContainsKey(this.linksGroupText) && key.StartsWith(this.linksGroupText))
                {
                    node.CheckState = ItemCheckState.AllChecked;
                    this.ExpandToNode(node);
                    return;
                }
            }
            if (node.Nodes != null && node.Nodes.Count > 0)
            {
                foreach (NTreeNode current in node.Nodes)
                {
                    this.ApplyFavorite(attributes, current);
                }
            }
        }

        /// <summary>
        /// Expands the node if it has children, then each collapsed ancestor up to the root, so a
        /// node checked from a favorite becomes visible.
        /// </summary>
        private void ExpandToNode(NTreeNode node)
        {
            if (node == null)
            {
                return;
            }
            if (node.Nodes.Count > 0 && !node.IsExpanded)
            {
                if (node.CheckState == ItemCheckState.AllChecked)
                {
                    node.Expand();
                }
                else
                {
                    node.Expand();
                }
            }
            if (node.Parent != null)
            {
                NTreeNode parent = node.Parent as NTreeNode;
                if (parent != null)
                {
                    if (!parent.IsExpanded)
                    {
                        parent.Expand();
                    }
                    this.ExpandToNode(parent);
                }
            }
        }

        /// <summary>
        /// Records the path of each fully checked node and does not descend below it; partly
        /// checked and unchecked nodes are searched through their children. Every value is 0, and a
        /// repeated path is simply overwritten. Example: a fully checked group "G" stores only "G",
        /// not "G\child".
        /// </summary>
        private void CollectChecked(Dictionary<string, int> attributes, NTreeNode node)
        {
            if (node == null)
            {
                return;
            }
            if (node.CheckState == ItemCheckState.AllChecked)
            {
                string key = this.GetNodePath(node);
                if (attributes.ContainsKey(key))
                {
                    attributes[key] = 0;
                    return;
                }
                attributes.Add(key, 0);
                return;
            }
            else
            {
                if (node.Nodes != null && node.Nodes.Count > 0)
                {
                    foreach (NTreeNode current in node.Nodes)
                    {
                        this.CollectChecked(attributes, current);
                    }
                }
            }
        }

        /// <summary>
        /// Joins captions from the root down with backslashes, so root "A" with child "B" gives
        /// "A\B". On the selected page, the root caption's layer index decides a prefix:
        /// nodesGroupText when IsLayerTypeEnabled, linksGroupText when IsLayerTypeExtended. This
        /// gives the group-prefixed path shape used in the other two trees.
        /// </summary>
        private string GetNodePath(NTreeNode node)
        {
            string path = GetNodeText(node);
            while (node.Parent != null)
            {
                NTreeNode parent = node.Parent as NTreeNode;
                if (parent == null)
                {
                    break;
                }
                node = parent;
                path = GetNodeText(node) + "\\" + path;
            }
            if (pageCommandOne.Checked)
            {
                if (node != null)
                {
                    int index = this.formMain.GetLayerNameIndex(GetNodeText(node));
                    if (formMain.IsLayerTypeEnabled(index))
                        return this.nodesGroupText + "\\" + path;
                    else if (formMain.IsLayerTypeExtended(index))
                        return this.linksGroupText + "\\" + path;
                }
            }
            return path;
        }

        /// <summary>
        /// In selectedTree, cuts the " (count)" suffix, so "Name (3)" becomes "Name". The suffix is
        /// cut only when it starts after position 0. Captions from the other trees are returned
        /// unchanged.
        /// </summary>
        private string GetNodeText(NTreeNode node)
        {
            string caption = node.Text;
            if (object.ReferenceEquals(node.TreeView, this.selectedTree))
            {
                int suffixIndex = caption.IndexOf(" (");
                if (suffixIndex > 0)
                {
                    caption = caption.Substring(0, suffixIndex);
                }
            }
            return caption;
        }

        /// <summary>
        /// Switches to the selected page. Push and the drop-down take the page caption, Run adds a
        /// localized suffix, the page tag is copied for PushChanges, only selectedTree is shown,
        /// and the toggle uses the selected-tree rule. The constructor also calls it directly with
        /// null arguments.
        /// </summary>
        private void pageCommandOne_Click(object sender, CommandEventArgs e)
        {
            this.btnPush.Text = this.optionsPopupCommand.Properties.Text = this.pageCommandOne.Properties.Text;
            this.btnRun.Text = this.btnPush.Text + Localizer2.GetLocalizedString("8643");
            this.optionsPopupCommand.Properties.Tag = this.pageCommandOne.Properties.Tag;
            this.lblNotes.Text = Localizer2.GetLocalizedString("8644");
            this.lblItems.Text = Localizer2.GetLocalizedString("8645");
            this.pageCommandOne.Checked = true;
            this.pageCommandTwo.Checked = false;
            this.pageCommandThree.Checked = false;
            this.selectedTree.Visible = true;
            this.ntvMatching.Visible = false;
            this.ntvAll.Visible = false;
            this.favoritesControl.Enabled = true;
            UpdateSelectedToggleText();
            FitButtons();
        }

        /// <summary>
        /// Shows select-none unless some top-level node is fully unchecked, so partly checked nodes
        /// count as selected here, unlike in UpdateItemsToggleText. It then realigns the toolbar to
        /// the trees' right edge.
        /// </summary>
        private void UpdateSelectedToggleText()
        {
            bool b = true;

            foreach (NTreeNode node in this.selectedTree.Nodes)
            {
                if (node.CheckState == ItemCheckState.AllUnchecked)
                {
                    b = false;
                    break;
                }
            }
            if (b)
            {
                this.flagCommand.Properties.Text = this.selectNoneText;
            }
            else
            {
                this.flagCommand.Properties.Text = this.selectAllText;
            }

            int x = this.ntvMatching.Bounds.Right - this.itemsToolbar.Width + 2;
            if (x != this.itemsToolbar.Location.X)
            {
                this.itemsToolbar.Location = new System.Drawing.Point(x, this.itemsToolbar.Location.Y);
            }
        }

        /// <summary>
        /// Performs the same switch for the ntvMatching page; BuildSelectedTree also calls it when
        /// the selected page turns out empty.
        /// </summary>
        private void pageCommandTwo_Click(object sender, CommandEventArgs e)
        {
            this.btnPush.Text = this.optionsPopupCommand.Properties.Text = this.pageCommandTwo.Properties.Text;
            this.btnRun.Text = this.btnPush.Text + Localizer2.GetLocalizedString("8643");
            this.optionsPopupCommand.Properties.Tag = this.pageCommandTwo.Properties.Tag;
            this.lblNotes.Text = Localizer2.GetLocalizedString("8646");
            this.lblItems.Text = Localizer2.GetLocalizedString("8645");
            this.pageCommandOne.Checked = false;
            this.pageCommandTwo.Checked = true;
            this.pageCommandThree.Checked = false;
            this.selectedTree.Visible = false;
            this.ntvMatching.Visible = true;
            this.ntvAll.Visible = false;
            this.favoritesControl.Enabled = true;
            UpdateItemsToggleText();
            FitButtons();
        }

        /// <summary>
        /// Widens Push to its text width plus 8 px, keeping its right edge, and moves Run to 6 px
        /// left of it; Run is then widened the same way. Example: a 200 px caption gives 208 &gt;
        /// 179, so Push's left edge moves 29 px left. The buttons are never made narrower.
        /// </summary>
        private void FitButtons()
        {
            int width = AppHelpers.MeasureTextWidth(this.btnPush.Text, this.btnPush.Font) + 8;
            if (width > this.btnPush.Width)
            {
                this.btnPush.Location = new System.Drawing.Point(this.btnPush.Bounds.Right - width, this.btnPush.Location.Y);
                this.btnPush.Width = width;
                this.btnRun.Location = new System.Drawing.Point(this.btnPush.Location.X - 6 - this.btnRun.Width, this.btnRun.Location.Y);
            }
            width = AppHelpers.MeasureTextWidth(this.btnRun.Text, this.btnRun.Font) + 8;
            if (width > this.btnRun.Width)
            {
                this.btnRun.Location = new System.Drawing.Point(this.btnRun.Bounds.Right - width, this.btnRun.Location.Y);
                this.btnRun.Width = width;
            }
        }

        /// <summary>
        /// The checked page command decides the tree; when neither of the first two is checked,
        /// ntvAll is returned.
        /// </summary>
        private ScrollbarWidthTreeView GetActiveTree()
        {
            if (this.pageCommandOne.Checked)
            {
                return this.selectedTree;
            }
            if (this.pageCommandTwo.Checked)
            {
                return this.ntvMatching;
            }
            return this.ntvAll;
        }

        /// <summary>
        /// Shows select-none only when every top-level node of the visible tree is fully checked,
        /// which also holds for an empty tree.
        /// </summary>
        private void UpdateItemsToggleText()
        {
            bool allChecked = true;
            foreach (NTreeNode current in this.GetActiveTree().Nodes)
            {
                if (current.CheckState != ItemCheckState.AllChecked)
                {
                    allChecked = false;
                    break;
                }
            }
            if (allChecked)
            {
                this.flagCommand.Properties.Text = this.selectNoneText;
            }
            else
            {
                this.flagCommand.Properties.Text = this.selectAllText;
            }
            int x = this.ntvMatching.Bounds.Right - this.itemsToolbar.Width + 2;
            if (x != this.itemsToolbar.Location.X)
            {
                this.itemsToolbar.Location = new System.Drawing.Point(x, this.itemsToolbar.Location.Y);
            }
        }

        /// <summary>
        /// Switches to the ntvAll page. It uses its own Push caption rather than the page name,
        /// disables favorites and does not call FitButtons.
        /// </summary>
        private void pageCommandThree_Click(object sender, CommandEventArgs e)
        {
            this.btnPush.Text = Localizer2.GetLocalizedString("1062");
            this.btnRun.Text = this.btnPush.Text + Localizer2.GetLocalizedString("8643");
            this.optionsPopupCommand.Properties.Text = this.pageCommandThree.Properties.Text;
            this.optionsPopupCommand.Properties.Tag = this.pageCommandThree.Properties.Tag;
            this.lblNotes.Text = Localizer2.GetLocalizedString("8647");
            this.lblItems.Text = Localizer2.GetLocalizedString("8648");
            this.pageCommandOne.Checked = false;
            this.pageCommandTwo.Checked = false;
            this.pageCommandThree.Checked = true;
            this.selectedTree.Visible = false;
            this.ntvMatching.Visible = false;
            this.ntvAll.Visible = true;
            this.favoritesControl.Enabled = false;
            UpdateItemsToggleText();
        }

        /// <summary>
        /// EPANET layout: two fixed nodes, a nodes group with layers 0-2, a links group with layers
        /// 3-5, then five more fixed nodes. Only the six layer nodes go through addNode and so get
        /// field sub-nodes when withFields is true. The group nodes carry no task, so
        /// GetCheckedTasks looks inside them.
        /// </summary>
        private void BuildEpanetTree(NTreeViewEx tree, bool withFields)
        {
            Func<NTreeNodeCollection, ProjectSyncTask, NTreeNode> addNode;
            if (withFields)
                addNode = this.AddNodeWithFields;
            else
                addNode = this.AddNode;

            ProjectSyncTask task = new ProjectActionRunner(ProjectControl.KeyDefault);
            this.AddNode(tree.Nodes, task);
            task = new ProjectSettingsSyncTask(ProjectControl.KeyNone);
            this.AddNode(tree.Nodes, task);

            LegendTreeNode group = new LegendTreeNode();
            group.SetIsActive(true);
            group.Text = this.nodesGroupText;

            addNode(group.Nodes, new ProjectLayerSyncTask(0, ModelConstants.ObjectGroupNames[0]));
            addNode(group.Nodes, new ProjectLayerSyncTask(1, ModelConstants.ObjectGroupNames[1]));
            addNode(group.Nodes, new ProjectLayerSyncTask(2, ModelConstants.ObjectGroupNames[2]));

            tree.Nodes.Add(group);

            group = new LegendTreeNode();
            group.SetIsActive(true);
            group.Text = this.linksGroupText;

            addNode(group.Nodes, new ProjectLayerSyncTask(3, ModelConstants.ObjectGroupNames[3]));
            addNode(group.Nodes, new ProjectLayerSyncTask(4, ModelConstants.ObjectGroupNames[4]));
            addNode(group.Nodes, new ProjectLayerSyncTask(5, ModelConstants.ObjectGroupNames[5]));

            tree.Nodes.Add(group);

            task = new SimpleControlsSyncTask(ProjectControl.KeySimpleControls);
            this.AddNode(tree.Nodes, task);

            task = new ControlRulesSyncTask(ProjectControl.DataFolderPath);
            this.AddNode(tree.Nodes, task);

            task = new JunctionSyncTask(ProjectControl.KeyAdvanced);
            this.AddNode(tree.Nodes, task);

            task = new VersionCheckedSyncTask(ProjectControl.KeyLegend);
            this.AddNode(tree.Nodes, task);
            task = new VersionCheckedSyncTask(ProjectControl.KeyCalibration);
            this.AddNode(tree.Nodes, task);
        }

        /// <summary>
        /// Clears the tree and rebuilds it for the current engine, first setting the group captions
        /// used for state keys and paths. For SWMM: fixed section nodes, subcatchments and ARM
        /// subcatchments, a nodes group (layers 1-4), a links group (layers 5-9), further sections
        /// (two only when IsSwmmVersionAtLeast), a curves group with one node per curve kind, and
        /// two final sections. Only the subcatchment and layer nodes can get fields. The curves
        /// group is not SetIsActive, unlike the two layer groups.
        /// </summary>
        private void BuildTree(NTreeViewEx tree, bool withFields = true)
        {
            Func<NTreeNodeCollection, ProjectSyncTask, NTreeNode> addNode;
            if (withFields)
            {
                addNode = this.AddNodeWithFields;
            }
            else
            {
                addNode = this.AddNode;
            }
            this.nodesGroupText = Localizer2.GetLocalizedString("276");
            this.linksGroupText = Localizer2.GetLocalizedString("281");

            tree.Nodes.Clear();

            if (formMain.IsEpanetEngine())
            {
                BuildEpanetTree(tree, withFields);
                return;
            }
            ProjectSyncTask task = new ProjectActionRunner(ProjectControl.KeyDefault);
            this.AddNode(tree.Nodes, task);
            task = new ProjectSettingsSyncTask(ProjectControl.KeyNone);
            this.AddNode(tree.Nodes, task);
            task = new ClimatologySyncTask(ProjectControl.KeyReset);
            this.AddNode(tree.Nodes, task);
            task = new VersionCheckedSyncTask(ProjectControl.FileExtension);
            this.AddNode(tree.Nodes, task);
            addNode(tree.Nodes, new SubcatchmentFieldCopier());
            AddArmSubcatchmentNode(tree.Nodes, withFields, false);
            task = new VersionCheckedSyncTask(ProjectControl.FileNameColumn);
            this.AddNode(tree.Nodes, task);
            task = new VersionCheckedSyncTask(ProjectControl.DateColumn);
            this.AddNode(tree.Nodes, task);
            task = new VersionCheckedSyncTask(ProjectControl.KeyJunctions);
            this.AddNode(tree.Nodes, task);
            task = new VersionCheckedSyncTask(ProjectControl.DurationColumn);
            this.AddNode(tree.Nodes, task);
            LegendTreeNode nodesGroup = new LegendTreeNode();
            nodesGroup.SetIsActive(true);
            nodesGroup.Text = this.nodesGroupText;
            addNode(nodesGroup.Nodes, new NodeFieldCopier(1));
            addNode(nodesGroup.Nodes, new NodeFieldCopier(2));
            addNode(nodesGroup.Nodes, new NodeFieldCopier(3));
            addNode(nodesGroup.Nodes, new NodeFieldCopier(4));
            tree.Nodes.Add(nodesGroup);
            LegendTreeNode linksGroup = new LegendTreeNode();
            linksGroup.SetIsActive(true);
            linksGroup.Text = this.linksGroupText;
            addNode(linksGroup.Nodes, new InletUsageFieldCopier(5));
            addNode(linksGroup.Nodes, new InletUsageFieldCopier(6));
            addNode(linksGroup.Nodes, new InletUsageFieldCopier(7));
            addNode(linksGroup.Nodes, new InletUsageFieldCopier(8));
            addNode(linksGroup.Nodes, new InletUsageFieldCopier(9));
            tree.Nodes.Add(linksGroup);
            task = new VersionCheckedSyncTask(ProjectControl.KeyStorage);
            this.AddNode(tree.Nodes, task);
            if (this.formMain.IsSwmmVersionAtLeast())
            {
                task = new VersionCheckedSyncTask(ProjectControl.ExportFileFilter);
                this.AddNode(tree.Nodes, task);
                task = new VersionCheckedSyncTask(ProjectControl.ExportFolderLabel);
                this.AddNode(tree.Nodes, task);
            }
            task = new ControlRulesSyncTask(ProjectControl.DataFolderPath);
            this.AddNode(tree.Nodes, task);
            task = new VersionCheckedSyncTask(ProjectControl.KeyPatterns);
            this.AddNode(tree.Nodes, task);
            task = new VersionCheckedSyncTask(ProjectControl.EndDateLabel);
            this.AddNode(tree.Nodes, task);
            LegendTreeNode curvesGroup = new LegendTreeNode();
            curvesGroup.Text = Localizer2.GetLocalizedString("291");
            for (int i = 0; i < FormCurve.LocalizedCurveKindNames().Length; i++)
            {
                task = new VersionCheckedSyncTask(FormCurve.LocalizedCurveKindNames()[i]);
                this.AddNode(curvesGroup.Nodes, task);
            }
            tree.Nodes.Add(curvesGroup);
            task = new VersionCheckedSyncTask(ProjectControl.KeyRainGages);
            this.AddNode(tree.Nodes, task);
            task = new VersionCheckedSyncTask(ProjectControl.KeyMapBackdrop);
            this.AddNode(tree.Nodes, task);
            tree.CollapseAll();
        }

        /// <summary>
        /// Adds the task node, then field sub-nodes only when the task is a ProjectLayerSyncTask.
        /// </summary>
        private NTreeNode AddNodeWithFields(NTreeNodeCollection nodes, ProjectSyncTask task)
        {
            NTreeNode node = this.AddNode(nodes, task);
            ProjectLayerSyncTask layerTask = task as ProjectLayerSyncTask;
            if (layerTask != null)
            {
                this.AddFieldNodes(node, layerTask);
            }
            return node;
        }

        /// <summary>
        /// Each task node is a LegendTreeNode captioned with the task name and holding the task in
        /// Tag, which GetCheckedTasks later reads.
        /// </summary>
        private NTreeNode AddNode(NTreeNodeCollection nodes, ProjectSyncTask task)
        {
            LegendTreeNode node = new LegendTreeNode();
            node.Text = task.GetName();
            node.Tag = task;
            nodes.Add(node);
            return node;
        }

        /// <summary>
        /// Adds one node per layer field that is non-null, not a results field and importable by
        /// the task, then extra KindedTreeNodes by task type. Subcatchment tasks get an optional
        /// node when project list 32 has items, plus the localized text node. ARM, inlet-usage and
        /// link tasks get the text node. Node tasks get it only for layer 4 when
        /// IsSwmmVersionAtLeast, plus two pollutant groups when list 26 has items. A null layer
        /// adds nothing.
        /// </summary>
        private void AddFieldNodes(NTreeNode parent, ProjectLayerSyncTask layerTask)
        {
            PcswmmVectorLayer layer = layerTask.GetLayer();
            if (layer == null)
            {
                return;
            }
            List<NTreeNode> fieldNodes = FormPrefers.CreateFieldNodes(layer, new Func<TField, bool>(delegate (TField field)
            {
                if (field == null)
                    return false;
                if (field.IsResults)
                    return false;
                if (!layerTask.IsFieldImportable(field))
                    return false;
                return true;
            }));
            string text = Localizer2.GetLocalizedString("10848");
            KindedTreeNode node;
            if (layerTask is SubcatchmentFieldCopier)
            {
                if (this.formMain.GetProject().Lists[32].Count > 0)
                {
                    node = new KindedTreeNode(ProjectControl.RadarFolderPath, AnchorKind.Option0);
                    fieldNodes.Add(node);
                }
                node = new KindedTreeNode(text, AnchorKind.Option1);
                fieldNodes.Add(node);
            }
            else if (layerTask is ExistingLayerSyncTask)
            {
                node = new KindedTreeNode(text, AnchorKind.Option1);
                fieldNodes.Add(node);
            }
            else if (layerTask is InletUsageFieldCopier || layerTask.IsLinkLayer())
            {
                node = new KindedTreeNode(text, AnchorKind.Option1);
                fieldNodes.Add(node);
            }
            else
            {
                if (layerTask is NodeFieldCopier)
                {
                    if (layerTask.GetLayerIndex() == 4 && this.formMain.IsSwmmVersionAtLeast())
                    {
                        node = new KindedTreeNode(text, AnchorKind.Option1);
                        fieldNodes.Add(node);
                    }
                    if (this.formMain.GetProject().Lists[26].Count > 0)
                    {
                        string prefix = Localizer2.GetLocalizedString("4069");
                        AddPollutantNodes(fieldNodes, prefix + AppConstants.WordSpacing() + Localizer2.GetLocalizedString("6372").ToLower(), AnchorKind.Option2);
                        AddPollutantNodes(fieldNodes, prefix + AppConstants.WordSpacing() + Localizer2.GetLocalizedString("1542").ToLower(), AnchorKind.Option3);
                    }
                }
            }

            parent.Nodes.AddRange(fieldNodes.ToArray());
        }

        /// <summary>
        /// Adds a caption node with one child per entry of project list 26, each captioned by its
        /// pollutant ID. Parent and children share the AnchorKind, which is what tells the two
        /// groups apart.
        /// </summary>
        private void AddPollutantNodes(List<NTreeNode> nodes, string caption, AnchorKind kind)
        {
            KindedTreeNode node = new KindedTreeNode(caption, kind);
            nodes.Add(node);
            foreach (TObject item in this.formMain.GetProject().Lists[26].Values)
            {
                KindedTreeNode child = new KindedTreeNode(((TPollutant)item).ID, kind);
                node.Nodes.Add(child);
            }
        }

        /// <summary>
        /// Pushes first and stops if that fails. It then maps each input path to its first index in
        /// formMain.gclass1_0.list_0, compared case-insensitively, and returns through Tag the
        /// list_0 indexes of the ticked rows. These can differ from row indexes because
        /// LoadScenarios skipped one entry. The dialog then closes with DialogResult OK.
        /// </summary>
        private void btnRun_Click(object sender, EventArgs e)
        {
            if (!PushChanges())
            {
                return;
            }
            List<int> scenarioIndexes = new List<int>();
            Dictionary<string, int> indexByPath = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            for (int i = 0; i < this.formMain.gclass1_0.list_0.Count; i++)
            {
                if (!indexByPath.ContainsKey(this.formMain.gclass1_0.list_0[i].InputPath))
                {
                    indexByPath.Add(this.formMain.gclass1_0.list_0[i].InputPath, i);
                }
            }
            for (int i = 0; i < this.lstScenarios.Items.Count; i++)
            {
                if (this.lstScenarios.Items[i].Checked)
                {
                    var scenario = (ProjectScenario)this.lstScenarios.Items[i].Tag;
                    if (indexByPath.ContainsKey(scenario.InputPath))
                    {
                        int index;
                        indexByPath.TryGetValue(scenario.InputPath, out index);
                        scenarioIndexes.Add(index);
                    }
                }
            }
            Tag = scenarioIndexes;
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Closes only when PushChanges returns true; a validation message or a thrown error keeps
        /// the dialog open.
        /// </summary>
        private void btnPush_Click(object sender, EventArgs e)
        {
            if (!this.PushChanges())
            {
                return;
            }
            base.Close();
        }

        /// <summary>
        /// Needs at least one ticked scenario and one checked task. Otherwise it shows message 1719
        /// using the label text lowercased with its last character cut (e.g. "Items:" becomes
        /// "items"; Math.Max keeps an empty label from throwing) and returns false. It then saves
        /// the check set to lastFavorite, disables the form, records the page tag as lastMode
        /// unless pushSelected, and pushes to each scenario, collecting per-scenario errors without
        /// stopping.
        /// </summary>
        private bool PushChanges()
        {
            StringBuilder oneError = null;
            List<ProjectScenario> scenarios = this.GetCheckedScenarios();
            if (scenarios.Count == 0)
            {
                string arg = this.lblScenarios.Text;
                arg = arg.ToLower().Substring(0, Math.Max(arg.Length - 1, 0));
                FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("1719"), arg), this.Text, MessageBoxIcon.Hand);
                return false;
            }
            ScrollbarWidthTreeView tree = this.GetActiveTree();
            List<ProjectSyncTask> tasks = this.GetCheckedTasks(tree);
            if (tasks.Count == 0)
            {
                string arg = this.lblItems.Text;
                arg = arg.ToLower().Substring(0, Math.Max(arg.Length - 1, 0));
                FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("1719"), arg), this.Text, MessageBoxIcon.Hand);
                return false;
            }
            try
            {
                this.log = new StringBuilder();
                oneError = new StringBuilder();
                // Tasks write through AppendLog into the new log, so this call must follow the log
                // reset.
                ProjectSyncTask.Initialize(new Action<string>(this.AppendLog));
                this.StoreChecked(FormPushChanges.lastFavorite);
                this.Enabled = false;
                DrawMode2 tag = (DrawMode2)this.optionsPopupCommand.Properties.Tag;
                if (!pushSelected)
                    lastMode = tag;

                for (int i = 0; i < scenarios.Count; i++)
                    PushToScenario(scenarios[i], tag, tasks, oneError);

                return true;
            }
            catch (Exception ex)
            {
                oneError.AppendLine(AppHelpers.GetExceptionDetails(ex));
                return false;
            }
            finally
            {
                // Runs whether pushing finished or threw: it re-enables the form and sends the log
                // to formMain, prefixed by the application title and the errors when there are
                // any.
                this.Enabled = true;
                string message;
                if (oneError.Length > 0)
                {
                    message = AppConstants.ApplicationTitle + "\r\n" +
                        oneError.ToString() + "\r\n\r\n" + this.log.ToString();
                }
                else
                {
                    message = this.log.ToString();
                }
                this.formMain.WriteLogMessage(message, this.Text);
            }
        }

        /// <summary>
        /// Collects the paths of fully checked nodes in the visible tree into a case-insensitive
        /// set and hands it to the favorite. With a null favorite, the collected set is simply
        /// dropped.
        /// </summary>
        private void StoreChecked(PushFavorite favorite)
        {
            Dictionary<string, int> checkedItems = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            foreach (NTreeNode current in this.GetActiveTree().Nodes)
            {
                this.CollectChecked(checkedItems, current);
            }
            if (favorite != null)
            {
                favorite.SetAttributes(checkedItems);
            }
        }

        /// <summary>
        /// Returns the ticked scenarios in row order and, along the way, rewrites the shared
        /// selectedScenarios with their paths and row indexes. A later row with an input path
        /// already added (by the dictionary's comparer) is skipped, so each file is pushed once.
        /// </summary>
        private List<ProjectScenario> GetCheckedScenarios()
        {
            List<ProjectScenario> scenarios = new List<ProjectScenario>();
            selectedScenarios.Clear();
            for (var i = 0; i < this.lstScenarios.Items.Count; i++)
            {
                if (this.lstScenarios.Items[i].Checked)
                {
                    ProjectScenario scenario = (ProjectScenario)this.lstScenarios.Items[i].Tag;
                    if (!FormPushChanges.selectedScenarios.ContainsKey(scenario.InputPath))
                    {
                        FormPushChanges.selectedScenarios.Add(scenario.InputPath, i);
                        scenarios.Add(scenario);
                    }
                }
            }
            return scenarios;
        }

        /// <summary>
        /// Looks three levels deep. A node that has a task and is not fully unchecked is taken, and
        /// its children are skipped. Nodes without a task, such as the groups, are looked through.
        /// Example: a partly checked nodes group yields the tasks of its checked or partly checked
        /// layer nodes.
        /// </summary>
        private List<ProjectSyncTask> GetCheckedTasks(NTreeViewEx tree)
        {
            List<ProjectSyncTask> tasks = new List<ProjectSyncTask>();
            foreach (NTreeNode node in tree.Nodes)
            {
                if (!AddIfChecked(node, tasks) && node.Nodes != null && node.Nodes.Count > 0)
                {
                    foreach (NTreeNode child in node.Nodes)
                    {
                        if (!AddIfChecked(child, tasks) && child.Nodes != null && child.Nodes.Count > 0)
                        {
                            foreach (NTreeNode grandChild in child.Nodes)
                            {
                                AddIfChecked(grandChild, tasks);
                            }
                        }
                    }
                }
            }
            return tasks;
        }

        /// <summary>
        /// Partly checked counts as checked here. The task's CheckCheckedNodes receives the node
        /// before the task is added to the list.
        /// </summary>
        private static bool AddIfChecked(NTreeNode node, List<ProjectSyncTask> tasks)
        {
            if (node.CheckState != ItemCheckState.AllUnchecked)
            {
                ProjectSyncTask task = node.Tag as ProjectSyncTask;
                if (task != null)
                {
                    task.CheckCheckedNodes(node);
                    tasks.Add(task);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Loads the scenario project and logs a heading with its file path; for language 0 the
        /// heading's plural word is made singular. It applies each task in order; under SWMM, only
        /// tasks whose CheckVersion accepts the scenario's model run. It then calls the writer,
        /// result and details-panel updates. An error from loading or any task ends this scenario
        /// and is added to oneError under a heading with the scenario name, so the caller moves on
        /// to the next scenario.
        /// </summary>
        private void PushToScenario(ProjectScenario scenario, DrawMode2 mode,
            List<ProjectSyncTask> tasks, StringBuilder oneError)
        {
            StringBuilder scenarioErrors = new StringBuilder();
            try
            {
                var project = scenario.LoadProject(scenarioErrors);
                string heading = Localizer2.GetLocalizedString("8641");
                if (Localizer2.GetLanguage() == 0)
                {
                    heading = heading.Replace("Scenarios", "Scenario");
                }
                this.AppendLog(heading + AppConstants.WordSpacing() + scenario.FilePath);
                for (int j = 0; j < tasks.Count; j++)
                {
                    if (!formMain.IsSwmmEngine() || tasks[j].CheckVersion(scenario.gclass1_0.tswmm_0))
                    {
                        tasks[j].ApplyChanges(project, mode);
                    }
                }
                this.log.AppendLine();
                this.log.AppendLine();

                // Notify of the change
                project.CreateInputWriter(scenario.gclass1_0.tswmm_0).ShouldSkipLine(scenario.InputPath);

                // Copy the changes to the instance of this scenario if necessary
                scenario.gclass1_0.MarkCurrentResultsHidden();

                // Update the status details for this pushed changes
                formMain.DetailsPanel.OnScenarioChanged(scenario.InputPath);
                // Drops the loaded project reference from the scenario once the push is done.
                scenario.Project = null;
            }
            catch (Exception ex)
            {
                scenarioErrors.AppendLine(AppHelpers.GetExceptionDetails(ex));
            }
            finally
            {
                if (scenarioErrors.Length > 0)
                {
                    oneError.AppendLine(string.Format(Localizer2.GetLocalizedString("8649"), scenario.BaseName));
                    oneError.AppendLine(scenarioErrors.ToString());
                }
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The current caption decides the action: select-all checks every top-level node of the
        /// visible tree, otherwise they are unchecked. It then flips the caption and realigns the
        /// toolbar.
        /// </summary>
        private void flagCommand_Click(object sender, CommandEventArgs e)
        {
            bool selectAll = this.flagCommand.Properties.Text == this.selectAllText;
            this.SetAllChecked(selectAll);
            if (selectAll)
            {
                this.flagCommand.Properties.Text = this.selectNoneText;
            }
            else
            {
                this.flagCommand.Properties.Text = this.selectAllText;
            }
            int x = this.ntvMatching.Bounds.Right - this.itemsToolbar.Width + 2;
            if (x != this.itemsToolbar.Location.X)
            {
                this.itemsToolbar.Location = new System.Drawing.Point(x, this.itemsToolbar.Location.Y);
            }
        }

        /// <summary>
        /// Sets only the top-level check states and repaints, returning the visible tree so
        /// SelectFavorite can keep working on it.
        /// </summary>
        private ScrollbarWidthTreeView SetAllChecked(bool check)
        {
            ScrollbarWidthTreeView tree = this.GetActiveTree();
            foreach (NTreeNode node in tree.Nodes)
            {
                if (check)
                {
                    node.CheckState = ItemCheckState.AllChecked;
                }
                else
                {
                    node.CheckState = ItemCheckState.AllUnchecked;
                }
            }
            tree.Refresh();
            return tree;
        }

        /// <summary>
        /// Ticks or unticks every scenario row according to the current caption, flips the caption
        /// and realigns the toolbar to the list's right edge.
        /// </summary>
        private void editShapeCommand_Click(object sender, CommandEventArgs e)
        {
            bool b = this.editShapeCommand.Properties.Text == this.selectAllText;
            for (var i = 0; i < this.lstScenarios.Items.Count; i++)
            {
                this.lstScenarios.Items[i].Checked = b;
            }
            if (b)
            {
                this.editShapeCommand.Properties.Text = this.selectNoneText;
            }
            else
            {
                this.editShapeCommand.Properties.Text = this.selectAllText;
            }
            var x = this.lstScenarios.Bounds.Right - this.scenarioToolbar.Width + 2;
            if (x != this.scenarioToolbar.Location.X)
            {
                this.scenarioToolbar.Location = new System.Drawing.Point(x, this.scenarioToolbar.Location.Y);
            }
        }

        /// <summary>
        /// Saves through the panel's favorite manager under the favorite's own name and returns the
        /// manager's result.
        /// </summary>
        bool IFavoriteStore.TryAdd(BaseFavorite favorite)
        {
            return this.favoritesControl.favoriteManager.SaveFavorite(favorite, favorite.Name);
        }

        /// <summary>
        /// Stores the name as display text when the manager is a PushFavoriteManager, and updates
        /// the panel text in either case.
        /// </summary>
        void IFavoriteStore.Rename(string name)
        {
            PushFavoriteManager manager = this.favoritesControl.favoriteManager as PushFavoriteManager;
            if (manager != null)
            {
                manager.displayText = name;
            }
            this.favoritesControl.ApplyText(name);
        }

        void IFavoriteStore.Delete(string name)
        {
        }

        string IFavoriteStore.GetName()
        {
            return Localizer2.GetLocalizedString("10835");
        }

        string IFavoriteStore.GetPath()
        {
            return Localizer2.GetLocalizedString("10836");
        }

        bool IFavoriteStore.Save(string name, string path, bool overwrite)
        {
            return true;
        }

        bool IFavoriteStore.LoadList(List<BaseFavorite> favorites)
        {
            return true;
        }

        bool IFavoriteStore.IsEmpty()
        {
            return false;
        }

        bool IFavoriteStore.IsValid()
        {
            return false;
        }

        void IFavoriteStore.Reset()
        {
        }

        /// <summary>
        /// The favorite offered for saving is a fresh snapshot of the visible tree's checks, not
        /// lastFavorite.
        /// </summary>
        BaseFavorite IFavoriteStore.GetSelected()
        {
            return this.CreateFavorite();
        }

        /// <summary>
        /// Builds a new PushFavorite holding the fully checked paths of the visible tree.
        /// </summary>
        public BaseFavorite CreateFavorite()
        {
            PushFavorite favorite = new PushFavorite();
            this.StoreChecked(favorite);
            return favorite;
        }

        /// <summary>
        /// Disposes the component container when disposing; the base Form disposal handles the
        /// controls added to Controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the fixed controls. ApplyLocalizedText and the page handlers later
        /// replace the captions set here, and the constructor adjusts several positions and sizes.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblItems = new System.Windows.Forms.Label();
            this.lstScenarios = new ThemedListBox();
            this.btnPush = new Nevron.UI.WinForm.Controls.NButton();
            this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
            this.lblScenarios = new System.Windows.Forms.Label();
            this.ntvMatching = new ScrollbarWidthTreeView();
            this.lblNotes = new System.Windows.Forms.Label();
            this.btnRun = new Nevron.UI.WinForm.Controls.NButton();
            this.picIcon = new System.Windows.Forms.PictureBox();
            this.ntvAll = new ScrollbarWidthTreeView();
            ((System.ComponentModel.ISupportInitialize)(this.picIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // lblItems
            // 
            this.lblItems.AutoSize = true;
            this.lblItems.Location = new System.Drawing.Point(392, 100);
            this.lblItems.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblItems.Name = "lblItems";
            this.lblItems.Size = new System.Drawing.Size(122, 16);
            this.lblItems.TabIndex = 15;
            this.lblItems.Text = "Attributes matching:";
            // 
            // lstScenarios
            // 
            this.lstScenarios.CheckBoxDataMember = "";
            this.lstScenarios.Location = new System.Drawing.Point(37, 121);
            this.lstScenarios.Margin = new System.Windows.Forms.Padding(4);
            this.lstScenarios.Name = "lstScenarios";
            this.lstScenarios.Size = new System.Drawing.Size(344, 444);
            this.lstScenarios.TabIndex = 1;
            // 
            // btnPush
            // 
            this.btnPush.Location = new System.Drawing.Point(473, 601);
            this.btnPush.Margin = new System.Windows.Forms.Padding(4);
            this.btnPush.Name = "btnPush";
            this.btnPush.Size = new System.Drawing.Size(179, 28);
            this.btnPush.TabIndex = 6;
            this.btnPush.Text = "Finish";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(660, 601);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(4);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(100, 28);
            this.btnCancel.TabIndex = 8;
            this.btnCancel.Text = "Cancel";
            // 
            // lblScenarios
            // 
            this.lblScenarios.AutoSize = true;
            this.lblScenarios.Location = new System.Drawing.Point(33, 100);
            this.lblScenarios.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblScenarios.Name = "lblScenarios";
            this.lblScenarios.Size = new System.Drawing.Size(122, 16);
            this.lblScenarios.TabIndex = 106;
            this.lblScenarios.Text = "Attributes matching:";
            // 
            // ntvMatching
            // 
            this.ntvMatching.CheckLength = ((short)(14));
            this.ntvMatching.ItemCheckStyle = Nevron.UI.WinForm.Controls.ItemCheckStyle.Tristate;
            this.ntvMatching.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(127)))), ((int)(((byte)(127)))));
            this.ntvMatching.Location = new System.Drawing.Point(396, 155);
            this.ntvMatching.Margin = new System.Windows.Forms.Padding(4);
            this.ntvMatching.Name = "ntvMatching";
            this.ntvMatching.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.ntvMatching.Size = new System.Drawing.Size(344, 431);
            this.ntvMatching.TabIndex = 3;
            // 
            // lblNotes
            // 
            this.lblNotes.AutoSize = true;
            this.lblNotes.Location = new System.Drawing.Point(117, 54);
            this.lblNotes.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblNotes.Name = "lblNotes";
            this.lblNotes.Size = new System.Drawing.Size(122, 16);
            this.lblNotes.TabIndex = 107;
            this.lblNotes.Text = "Attributes matching:";
            // 
            // btnRun
            // 
            this.btnRun.Location = new System.Drawing.Point(287, 601);
            this.btnRun.Margin = new System.Windows.Forms.Padding(4);
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new System.Drawing.Size(179, 28);
            this.btnRun.TabIndex = 5;
            this.btnRun.Text = "Finish";
            // 
            // picIcon
            // 
            this.picIcon.BackgroundImage = global::PCSWMM.Properties.Resources.scenario48;
            this.picIcon.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.picIcon.Location = new System.Drawing.Point(36, 22);
            this.picIcon.Margin = new System.Windows.Forms.Padding(4);
            this.picIcon.Name = "pic";
            this.picIcon.Size = new System.Drawing.Size(64, 59);
            this.picIcon.TabIndex = 109;
            this.picIcon.TabStop = false;
            // 
            // ntvAll
            // 
            this.ntvAll.CheckLength = ((short)(14));
            this.ntvAll.ItemCheckStyle = Nevron.UI.WinForm.Controls.ItemCheckStyle.Tristate;
            this.ntvAll.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(127)))), ((int)(((byte)(127)))));
            this.ntvAll.Location = new System.Drawing.Point(489, 134);
            this.ntvAll.Margin = new System.Windows.Forms.Padding(4);
            this.ntvAll.Name = "ntvAll";
            this.ntvAll.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.ntvAll.Size = new System.Drawing.Size(344, 431);
            this.ntvAll.TabIndex = 110;
            // 
            // FormPushChanges
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(776, 644);
            this.Controls.Add(this.ntvAll);
            this.Controls.Add(this.picIcon);
            this.Controls.Add(this.btnRun);
            this.Controls.Add(this.lblNotes);
            this.Controls.Add(this.ntvMatching);
            this.Controls.Add(this.lblScenarios);
            this.Controls.Add(this.btnPush);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lstScenarios);
            this.Controls.Add(this.lblItems);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "FormPushChanges";
            this.Text = "FormPushChanges";
            ((System.ComponentModel.ISupportInitialize)(this.picIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
