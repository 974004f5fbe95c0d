/*
 * A WinForms side panel that lists Python scripts and script projects from the scripts folder in a
 * tree, grouped either as projects with loose files or under tags. PopulateListAsync reads the
 * scripts on a pool thread into scriptInfos and collects their tags into Tags. It then rebuilds
 * the tree and fills the filter combo. A FileSystemWatcher keeps scriptInfos, prjScriptInfos and
 * the tree in step with files created, changed, renamed or deleted on disk. Clicks and disk
 * changes reach the host through events and the static RenameTab and RemoveTab hooks.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Properties;
using PCSWMM.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Timers;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace PCSWMM.Scripts
{
    /// <summary>
    /// Holds its state in instance fields, except the fonts, the search list and the tab hooks,
    /// which are static and so shared by every instance.
    /// </summary>
    internal class CodeExplorer : UserControl
    {
        /// <summary>
        /// Raised with the chosen script when a file node is clicked or right-clicked, when a
        /// project is added, or through a ProjectNode's SelectFile callback; several callers test
        /// for a subscriber first, so with none the tree selection can also stay unchanged.
        /// </summary>
        internal event EventHandler<FileEventArgs> FileSelected;
        /// <summary>
        /// Raised from the debounce timer in watcher_Changed once a listed script's write time has
        /// moved past its cached time.
        /// </summary>
        internal event EventHandler<FileEventArgs> FileChanged;
        /// <summary>
        /// Carry the script and line of a clicked class or function node, for the host to move to
        /// that line.
        /// </summary>
        internal event EventHandler<LineEventArgs> ClassSelected;
        internal event EventHandler<LineEventArgs> FunctionSelected;
        static readonly List<string> savedSearches = new List<string>();

        /// <summary>
        /// Fixed tag names that initFilter adds first to the combo, in the order Import, SaveSend,
        /// MapTools, RunEPANET, RunSWMM; useExtTags treats the first three positions as tags that
        /// may have suffixed variants.
        /// </summary>
        internal const string Tag_MapTools = "MapTools";
        internal const string Tag_Import = "FileImport";
        internal const string Tag_SaveSend = "FileSaveAndSend";
        internal const string Tag_RunSWMM = "RunSWMM";
        internal const string Tag_RunEPANET = "RunEPANET";
        #region Image List
        private const int index_RunEPANET = 3;
        #endregion

        /// <summary>
        /// Image positions in iconList; the order of the SetKeyName calls in InitializeComponent
        /// must stay in step with these values.
        /// </summary>
        internal const int Tag_Index = 0;
        internal const int PyFile_Index = 1;
        internal const int PyClass_Index = 2;
        internal const int PyMethod_Index = 3;
        internal const int PyProject_Index = 4;
        internal const int File_Index = 5;
        internal const int PybFile_Index = 6;

        /// <summary>
        /// Set in codeExplorer_Load from the tree's font; treeFiles_DrawNode recognises bold nodes
        /// by comparing NodeFont with BoldFont by reference, so a node must be given this very
        /// instance to be drawn bold.
        /// </summary>
        internal static Font BoldFont;
        internal static Font NormalFont;
        
        /// <summary>
        /// Localized placeholder text; the combo counts as having no search when it shows this text
        /// in gray.
        /// </summary>
        string strSearch;
        /// <summary>
        /// Time the combo last got focus; txtFilter_MouseUp uses it to tell the click that focused
        /// the box from later clicks.
        /// </summary>
        DateTime enterTime;

        /// <summary>
        /// Only the latest changed file is kept: if two scripts change within one 200 ms window,
        /// the timer reports only the later one.
        /// </summary>
        FileEventArgs changedFileArgs;
        /// <summary>
        /// Created on first need in watcher_Changed and disposed in Dispose.
        /// </summary>
        System.Timers.Timer tmrFileChanged;
        /// <summary>
        /// Hooks the host sets to rename or close an editor tab for a file; the rename and removal
        /// paths here call them directly, so they are expected to be set before the watcher starts.
        /// </summary>
        internal static Action<IFileItem> RenameTab;
        internal static Action<IFileItem> RemoveTab;

        /// <summary>
        /// Handed to a ProjectNode as its SelectFile callback in NewProjectFile; with no
        /// FileSelected subscriber or a null node it does nothing, not even change the tree
        /// selection.
        /// </summary>
        private void selectFileNode(FileNode fileNode)
        {
            if (FileSelected != null && fileNode != null)
            {
                treeFiles.SelectedNode = fileNode;
                FileSelected?.Invoke(this, new FileEventArgs(fileNode.File));
            }
        }

        /// <summary>
        /// Created by AddFileWatcher and released by RemoveFileWatcher; null while nothing is
        /// watched.
        /// </summary>
        FileSystemWatcher watcher;
        readonly TextBox txtFilter;
        /// <summary>
        /// Started by key presses with a 600 ms interval; its Tick runs cmbFilter_TextChanged, and
        /// runFilter stops it again.
        /// </summary>
        readonly System.Windows.Forms.Timer filterTimer;
        /// <summary>
        /// Top-level scripts and projects, one ScriptInfo each; the tree, the filters and FileCount
        /// all work over these entries.
        /// </summary>
        Dictionary<ScriptFile, ScriptInfo> scriptInfos;
        /// <summary>
        /// Scripts inside projects, filled on demand through ProjectNode.GetScriptInfo;
        /// GetFileByPath searches it for paths in project subfolders.
        /// </summary>
        Dictionary<ScriptFile, ScriptInfo> prjScriptInfos;
        /// <summary>
        /// The all-scripts group of the tags view, set when that view is built without a tag
        /// search; addFilenode, AddProject and getProjectNodeByFolder rely on it in the tags view.
        /// </summary>
        TagNode nodeAll;
        /// <summary>
        /// True while a search is applied to the tree; it decides whether emptying the text
        /// rebuilds the full list and whether entering or leaving the combo touches its text.
        /// </summary>
        bool filtering;
        /// <summary>
        /// Every tag collected from top-level scripts; only the keys are read in this control.
        /// </summary>
        internal readonly Dictionary<string, int> Tags;

        /// <summary>
        /// True only when the tree holds focus and a file node is selected.
        /// </summary>
        internal bool CanDelete
            => treeFiles.ContainsFocus && (treeFiles.SelectedNode as FileNode) != null;
        internal TreeNode SelectedFile => treeFiles.SelectedNode;
        internal IScriptHost Host { get; set; }
        internal PanelHeader Header => lblHeader;
        internal PCSWMM.Scripts.ViewMode ViewMode { get; private set; }
        /// <summary>
        /// Counts loose scripts and projects alike, since both are keys of scriptInfos.
        /// </summary>
        internal int FileCount => scriptInfos.Count;
        /// <summary>
        /// Set by the host; invoked when PopulateListAsync has finished filling the list.
        /// </summary>
        internal Action UpdateFileCount;
        /// <summary>
        /// The combo's inner text box can only be found after InitializeComponent has created the
        /// combo. SelectedIndexChanged shares the TextChanged handler, so picking an item from the
        /// list filters at once without waiting for the timer.
        /// </summary>
        public CodeExplorer()
        {
            InitializeComponent();

            this.ViewMode = PCSWMM.Scripts.ViewMode.Projects;

            lblHeader.UseAccentText = true;

            UpdateScheme();

            scriptInfos = new Dictionary<ScriptFile, ScriptInfo>();
            prjScriptInfos = new Dictionary<ScriptFile, ScriptInfo>();
            // GetScriptInfo is assigned through the ProjectNode type, so the explorer constructed
            // last supplies the ScriptInfo objects for every project node.
            ProjectNode.GetScriptInfo = getProjectScriptInfo;

            Tags = new Dictionary<string, int>();

            // The combo's editable text box is a child TextBox; Mono keeps it out of Controls, in the
            // private field textbox_ctrl.
            txtFilter = cmbFilter.Controls.OfType<TextBox>().SingleOrDefault() ?? (TextBox)typeof(ComboBox).GetField("textbox_ctrl", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(cmbFilter);
            txtFilter.KeyPress += txtFilter_KeyPress;
            txtFilter.MouseUp += txtFilter_MouseUp;
            cmbFilter.SelectedIndexChanged += cmbFilter_TextChanged;
            cmbFilter.BeforeDrop += cmbFilter_BeforeDrop;

            filtering = false;
            filterTimer = new System.Windows.Forms.Timer();
            filterTimer.Interval = 600;
            filterTimer.Tick += cmbFilter_TextChanged;

            // Only the label is owner-drawn; the tree still draws icons and lines, and
            // treeFiles_DrawNode paints the text.
            treeFiles.DrawMode = TreeViewDrawMode.OwnerDrawText;
            treeFiles.DrawNode += treeFiles_DrawNode;

            UpdateStrings();
        }

        /// <summary>
        /// Reloads the header caption and the placeholder text from the string table; strSearch
        /// must be set before the filter handlers can recognise the placeholder.
        /// </summary>
        internal void UpdateStrings()
        {
            lblHeader.HeaderText = StringTable.GetLocalizedString("10233");
            strSearch = StringTable.GetLocalizedString("8977");
        }

        /// <summary>
        /// Hooks right-clicks on the tree. A file node is first announced through FileSelected;
        /// then a node inside a project, the project node included, is selected and shows the
        /// project menu after updateProjectMenu prepares it, while a top-level file node shows the
        /// root menu. Other nodes open no menu. Each call adds another handler.
        /// </summary>
        internal void AddManagerMenu(TimedContextMenu menu, TimedContextMenu menuProject, Action<TreeNode> updateProjectMenu, Action<FileNode> updateRootMenu)
        {
            treeFiles.NodeMouseClick += (object sender, TreeNodeMouseClickEventArgs e) =>
            {
                if (e.Button == MouseButtons.Right)
                {
                    if (e.Node is FileNode fileNode && FileSelected != null)
                    {
                        FileSelected?.Invoke(this, new FileEventArgs(fileNode.File));
                    }
                    if (getProjectNode(e.Node) != null)
                    {
                        treeFiles.SelectedNode = e.Node;
                        updateProjectMenu(e.Node);
                        menuProject.Show(Control.MousePosition);
                    }
                    else
                    {
                        if(e.Node is FileNode node)
                        {
                            updateRootMenu(node);
                            menu.Show(Control.MousePosition);
                        }
                    }
                }
            };
        }

        /// <summary>
        /// True for a file node inside a project that isn't already the startup file; the paths are
        /// compared with exact, case-sensitive string equality.
        /// </summary>
        internal bool CanSetAsStartup(TreeNode node)
        {
            if (node is FileNode fileNode)
            {
                TPyProject prj = getProjectNode(node)?.Project;
                if (prj != null && prj.StartupFilepath != fileNode.File.FilePath)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// The opposite test of CanSetAsStartup, using the same exact path comparison; false for
        /// nodes outside a project.
        /// </summary>
        internal bool IsStartup(TreeNode node)
        {
            if (node is FileNode fileNode)
            {
                TPyProject prj = getProjectNode(node)?.Project;
                if (prj != null && prj.StartupFilepath == fileNode.File.FilePath)
                {
                    return true;
                }
            }
            return false;
        }

        internal bool IsScriptFile(TreeNode node)
        {
            return node is FileNode;
        }
        internal bool IsProject(TreeNode node)
        {
            return node is ProjectNode;
        }
        /// <summary>
        /// Reports whether the selected node lies inside a project, giving the project node's text
        /// as the name.
        /// </summary>
        internal bool IsProject(out string projectName)
        {
            ProjectNode projNode = getProjectNode(treeFiles.SelectedNode);
            if (projNode != null)
            {
                projectName = projNode.Text;
                return true;
            }
            else
            {
                projectName = null;
                return false;
            }
        }
        /// <summary>
        /// False when the selection isn't inside a project; otherwise the containing project
        /// decides whether a script of that name exists.
        /// </summary>
        internal bool ProjectFileExists(string name)
        {
            ProjectNode projNode = getProjectNode(this.SelectedFile);
            return projNode != null && projNode.Project.ScriptExists(name);
        }
        /// <summary>
        /// selectFileNode is handed to the project node before the script is added, so the project
        /// node can select and announce the new file through it. Does nothing outside a project.
        /// </summary>
        internal void NewProjectFile(string name, string contents)
        {
            ProjectNode projNode = getProjectNode(this.SelectedFile);
            if (projNode != null)
            {
                projNode.SelectFile = selectFileNode;
                projNode.Project.AddScript(name, contents);
            }
        }
        /// <summary>
        /// Adds an existing file to the project that holds the selection and selects it; no effect
        /// outside a project.
        /// </summary>
        internal void AddProjectFile(string filepath)
        {
            ProjectNode projNode = getProjectNode(this.SelectedFile);
            if (projNode != null)
                addProjectFile(projNode, filepath, true);
        }
        /// <summary>
        /// Skipped while the project reports busy. In the projects view the project node adds the
        /// file; in the tags view the project's ScriptInfo does. EndOperation sits in finally, so
        /// an exception still closes the operation opened by BeginOperation.
        /// </summary>
        void addProjectFile(ProjectNode projNode, string filepath, bool selectFile)
        {
            TPyProject project = projNode?.Project;
            if (project == null || project.GetIsBusy())
            {
                return;
            }
            try
            {
                project.BeginOperation();
                
                if (this.ViewMode == ViewMode.Projects)
                {
                    projNode.AddOneFile(filepath, selectFile);
                }
                else
                {
                    // With no entry for the project, projectInfo stays null and the add is
                    // skipped.
                    scriptInfos.TryGetValue(project, out ScriptInfo projectInfo);
                    projectInfo?.AddProjectFile(filepath);
                }
            }
            finally
            {
                project.EndOperation();
            }
        }

        /// <summary>
        /// Unsaved edits in the chosen file's editor are saved first, then the project's startup
        /// path is set and the project entry reloaded through RefreshFile; getEditor may return
        /// null when the file isn't open.
        /// </summary>
        internal void SetStartupFile(Func<ScriptFile, ScriptEditor> getEditor, Action<ScriptEditor> saveFile)
        {
            if (this.SelectedFile is FileNode fileNode)
            {
                ProjectNode projNode = getProjectNode(this.SelectedFile);
                if (projNode != null)
                {
                    ScriptEditor editor = getEditor(fileNode.File);
                    if (editor != null && editor.HasChanged)
                    {
                        saveFile(editor);
                    }
                    projNode.Project.SetStartupFile(fileNode.File.FilePath);
                    RefreshFile(projNode.Project);
                }
            }
        }

        /// <summary>
        /// Collects the tree nodes of files open in the host so they survive a filter pass. Each
        /// node is taken once; project nodes go to the front and file nodes keep the host's order.
        /// If nothing is selected, the first collected node becomes the one to select.
        /// </summary>
        private List<TreeNode> getOpenedFiles(out TreeNode selectedNode)
        {
            Dictionary<TreeNode, int> added = new Dictionary<TreeNode, int>();
            List<TreeNode> nodes = new List<TreeNode>();
            selectedNode = treeFiles.SelectedNode;
            foreach (IFileItem open in Host.GetOpenedFiles())
            {
                // Only ScriptFile items have nodes; other open items are skipped.
                if (open is ScriptFile template)
                {
                    TreeNode node = getTreeNodeByFile(template);
                    if (node != null && !added.ContainsKey(node))
                    {
                        added.Add(node, 0);
                        if (node is ProjectNode)
                        {
                            nodes.Insert(0, node);
                        }
                        else
                        {
                            nodes.Add(node);
                        }
                    }
                }
            }
            if (selectedNode == null && nodes.Count > 0)
            {
                selectedNode = nodes[0];
            }
            return nodes;

        }
        
        /// <summary>
        /// Puts the open-file nodes back into the freshly built tree, then drops roots whose text
        /// appeared earlier, tracked separately for projects and files. Example in the projects
        /// view: tree [P1, f2], nodes [P1', f1']; index starts at 1, f1' goes in at 1 giving [P1,
        /// f1', f2], then P1' at 0 giving [P1', P1, f1', f2], and the later P1 is removed.
        /// </summary>
        private void setSelectedFile(List<TreeNode> nodes, TreeNode selectedNode)
        {
            if (nodes != null)
            {
                Dictionary<string, int> dictionary;
                try
                {
                    treeFiles.BeginUpdate();
                    Dictionary<string, int> prjAdded = new Dictionary<string, int>();
                    Dictionary<string, int> pyAdded = new Dictionary<string, int>();

                    int index = 0; 
                    // Counts the leading project nodes so reinserted file nodes land after them;
                    // in the tags view index stays 0.
                    if(this.ViewMode == ViewMode.Projects)
                    {
                        for(int i = 0; i < treeFiles.Nodes.Count; i++)
                        {
                            if (!(treeFiles.Nodes[i] is ProjectNode))
                            {
                                break;
                            }
                            index++;
                        }
                    }

                    // Walking backwards while inserting at fixed positions keeps the reinserted
                    // nodes in their list order.
                    for (int i = nodes.Count - 1; i >= 0; i--)
                    {
                        if (this.ViewMode == ViewMode.Projects && nodes[i] is ProjectNode)
                        {
                            treeFiles.Nodes.Insert(0, nodes[i]);
                            index++;
                        }
                        else
                        {
                            treeFiles.Nodes.Insert(index, nodes[i]);
                        }
                    }

                    // The first root with a given text is kept; reinserted nodes sit before the
                    // rebuilt ones of their kind, so the rebuilt duplicate is the one removed.
                    List<TreeNode> removes = new List<TreeNode>();
                    for (int i = 0; i < treeFiles.Nodes.Count; i++)
                    {
                        dictionary = treeFiles.Nodes[i] is ProjectNode ? prjAdded : pyAdded;

                        if (dictionary.ContainsKey(treeFiles.Nodes[i].Text))
                        {
                            removes.Add(treeFiles.Nodes[i]);
                        }
                        else
                        {
                            dictionary.Add(treeFiles.Nodes[i].Text, i);
                        }
                    }

                    // Removal happens after the scan so the index loop over the roots isn't
                    // disturbed.
                    for (int i = 0; i < removes.Count; i++)
                    {
                        removes[i].Remove();
                    }

                    // EndUpdate sits in finally so the tree resumes painting even if a step
                    // throws.
                    treeFiles.SelectedNode = selectedNode;
                }
                finally
                {
                    treeFiles.EndUpdate();
                }
            }
            
        }

        /// <summary>
        /// True when one of the first three combo items is selected, which initFilter makes Import,
        /// SaveSend and MapTools; those searches match names and tag prefixes and expand to
        /// suffixed tags.
        /// </summary>
        bool useExtTags
            => cmbFilter.SelectedIndex >= 0 && cmbFilter.SelectedIndex < 3;
        /// <summary>
        /// Filters scriptInfos by the combo text and rebuilds the tree from the matches;
        /// whitespace-only text does nothing here. Open-file nodes are captured before the rebuild
        /// and put back after it.
        /// </summary>
        void runFilter()
        {
            filterTimer.Stop();
            string search = cmbFilter.Text;
            if (!string.IsNullOrWhiteSpace(search))
            {
                filtering = true;
                IEnumerable<ScriptInfo> selected;
                // A chosen fixed tag matches by name substring or tag prefix; any other text is
                // judged by ScriptInfo.Hit.
                if (useExtTags)
                {
                    selected = scriptInfos.Values.Where(MakeNameOrTagFilter(search));
                }
                else
                {
                    selected = scriptInfos.Values.Where(MakeHitFilter(search));
                }
                // Exact key match, so only a complete tag name in the tags view switches to the
                // tag-search layout.
                bool isTagSearch = this.ViewMode == ViewMode.Tags && Tags.ContainsKey(search);

                TreeNode selectedNode;
                List<TreeNode> openedNodes = getOpenedFiles(out selectedNode);

                // ToList evaluates the deferred Where here, once, before the tree is cleared.
                refreshFiles(selected.ToList(), isTagSearch);

                if (this.ViewMode == ViewMode.Tags)
                {
                    // In the tags view every group is opened so the matches are visible.
                    foreach (TreeNode node in treeFiles.Nodes) node.Expand();
                }

                setSelectedFile(openedNodes, selectedNode);
            }
        }
        /// <summary>
        /// Clears the placeholder when the box is entered. The TextChanged handler is detached
        /// around ResetText so the emptied text is not handled as a change that could rebuild the
        /// list.
        /// </summary>
        void emptyFilter()
        {
            txtFilter.ForeColor = Color.Black;
            filtering = false;
            filterTimer.Stop();
            cmbFilter.TextChanged -= cmbFilter_TextChanged;
            cmbFilter.ResetText();
            cmbFilter.TextChanged += cmbFilter_TextChanged;
        }
 
        #region Load, Refresh files

        /// <summary>
        /// Passes all tag names with ';' to GetKeyword and stores the result in
        /// FormScripts.defaultPath; it runs after Tags may have gained entries.
        /// </summary>
        void buildTagSuggestions()
        {
            FormScripts.defaultPath = ScriptEditorHelper.GetKeyword(";", this.Tags.Keys);
        }
        /// <summary>
        /// Full rebuild: project hit lists are cleared first so projects show their normal children
        /// again.
        /// </summary>
        void RefreshFiles()
        {
            clearHitNodes();
            refreshFiles(scriptInfos.Values.ToList(), false);
        }
        /// <summary>
        /// Calls Delete on every selected ScriptInfo before building, then fills the tree for the
        /// current view mode. EndUpdate and Refresh run in finally, which covers the early return
        /// in the projects view too.
        /// </summary>
        void refreshFiles(List<ScriptInfo> selected, bool isTagSearch)
        {
            try
            {
                treeFiles.BeginUpdate();
                treeFiles.Nodes.Clear();
                foreach (ScriptInfo info in selected)
                {
                    info.Delete();
                }

                if (this.ViewMode == ViewMode.Projects)
                {
                    showProjectsView(selected);
                    return;
                }

                if (this.ViewMode == PCSWMM.Scripts.ViewMode.Tags)
                {
                    showTagsView(selected, isTagSearch);
                }
            }
            finally
            {
                treeFiles.EndUpdate();
                treeFiles.Refresh();
            }
        }
        /// <summary>
        /// Projects come first, then loose files, each list sorted by ScriptInfo's own ordering. A
        /// project whose treeNodes list is non-empty, as after a search, is expanded and gets those
        /// nodes as its only children.
        /// </summary>
        void showProjectsView(List<ScriptInfo> selected)
        {
            List<ScriptInfo> prjInfos = new List<ScriptInfo>();
            List<ScriptInfo> fileinfos = new List<ScriptInfo>();

            foreach (ScriptInfo info in selected)
            {
                if (info.File is TPyProject)
                {
                    prjInfos.Add(info);
                }
                else
                {
                    fileinfos.Add(info);
                }
            }
            prjInfos.Sort();
            fileinfos.Sort();

            TreeNode node;
            for (int i = 0; i < prjInfos.Count; i++)
            {
                node = prjInfos[i].CreateNode();
                treeFiles.Nodes.Add(node);
                if (prjInfos[i].File is TPyProject prj && prj.treeNodes.Count > 0)
                {
                    node.Expand();
                    node.Nodes.Clear();
                    node.Nodes.AddRange(prj.treeNodes.ToArray());
                }
            }
            for (int i = 0; i < fileinfos.Count; i++)
            {
                node = fileinfos[i].CreateNode();
                treeFiles.Nodes.Add(node);
            }
        }
        /// <summary>
        /// With a tag search, only the group for that tag and, for a chosen fixed tag, groups for
        /// its suffixed variants are built. Otherwise the all-scripts group, a recent-projects
        /// group when the main form has a project open, and one group per tag are built. Tag groups
        /// with no matching script are left out.
        /// </summary>
        void showTagsView(IEnumerable<ScriptInfo> selected, bool isTagSearch)
        {
            if (isTagSearch)
            {
                List<string> searchPython = new List<string>();
                searchPython.Add(cmbFilter.Text);
                IEnumerable<ScriptInfo> scriptInfos;
                if (useExtTags)
                {
                    // Each suffix in FormMain.projectTypeNames is appended to the searched tag, so
                    // scripts tagged with any suffixed variant get their own group next to the
                    // base tag.
                    for (int i = 0; i < FormMain.projectTypeNames.Length; i++)
                    {
                        searchPython.Add(searchPython[0] + FormMain.projectTypeNames[i]);
                    }
                }
                foreach (string tag in searchPython)
                {
                    scriptInfos = selected.Where(MakeTagFilter(tag));
                    if (scriptInfos.Any())
                    {
                        addTagNode(scriptInfos, tag);
                    }
                }
            }
            else
            {
                nodeAll = addTagNode(selected, StringTable.GetLocalizedString("2048"));
                if (AppContext.MainForm != null && AppContext.MainForm.HasOpenProject())
                {
                    addTagNode(getProjectList(selected), StringTable.GetLocalizedString("5630"));
                }

                // OrderBy with string.Intern as key sorts by the tag text itself, with the default
                // string comparer.
                foreach (string tag in Tags.Keys.OrderBy(string.Intern))
                {
                    IEnumerable<ScriptInfo> scriptInfos = selected.Where(MakeTagFilter(tag));
                    if (scriptInfos.Any())
                    {
                        addTagNode(scriptInfos, tag);
                    }
                }
            }
        }
        /// <summary>
        /// Reloads a script's tags after its text changed. Loose scripts add their tags to Tags,
        /// rebuilding suggestions when CollectTagsInto returns true; project scripts contribute
        /// none. In the tags view the script is then added to or removed from each existing tag
        /// group, and a group is created for a tag it has that has none yet.
        /// </summary>
        private void refreshTags(ScriptInfo info)
        {
            info.File.LoadTags();
            if (info.File.GetProject() == null)
            {
                if (info.File.CollectTagsInto(Tags))
                {
                    buildTagSuggestions();
                }
            }

            // Tag groups exist only in the tags view, so the projects view stops once Tags is
            // updated.
            if (this.ViewMode == ViewMode.Projects) return;

            foreach (string tag in Tags.Keys)
            {
                bool has = info.File.HasTag(tag);
                TagNode node = getTagNode(tag);
                if (node != null)
                {
                    bool contains = node.Contains(info.File.Name);
                    if (has && !contains)
                    {
                        node.AddFile(info);
                    }
                    else if (!has & contains)
                    {
                        node.RemoveFile(info);
                    }
                }
                else if (has)
                {
                    addTagNode(new ScriptInfo[] { info }, tag);
                }
            }
        }
        /// <summary>
        /// Appends a root group for the tag and adds the scripts to it sorted by file name.
        /// </summary>
        private TagNode addTagNode(IEnumerable<ScriptInfo> taggedFiles, string tag)
        {
            TagNode tagNode = new TagNode(tag);
            this.treeFiles.Nodes.Add(tagNode);

            foreach (ScriptInfo info in taggedFiles.OrderBy(info => info.File.Name))
            {
                tagNode.AddFile(info);
            }
            return tagNode;
        }
        /// <summary>
        /// Looks up a root by key through the tree's indexer; null when no root has that key or the
        /// node found isn't a TagNode.
        /// </summary>
        private TagNode getTagNode(string tag)
        {
            return this.treeFiles.Nodes[tag] as TagNode;
        }
        /// <summary>
        /// Keeps recent-project order: for each recent name, the first info whose name matches
        /// ignoring case and surrounding spaces is added; names with no match are skipped. Called
        /// only when a main form exists.
        /// </summary>
        private List<ScriptInfo> getProjectList(IEnumerable<ScriptInfo> files)
        {
            FormMain main = AppContext.MainForm;
            List<ScriptInfo> infos = new List<ScriptInfo>();
            if (main.GetRecentProjects() != null)
            {
                foreach (string progName in main.GetRecentProjects())
                {
                    foreach (ScriptInfo info in files)
                    {
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(progName, info.File.Name))
                        {
                            infos.Add(info);
                            break;
                        }
                    }
                }
            }
            return infos;
        }
        #endregion

        #region Mouse, Keyboard events
        /// <summary>
        /// Free-text search; ScriptInfo.Hit decides what counts as a match.
        /// </summary>
        internal static Func<ScriptInfo, bool> MakeHitFilter(string search)
        {
            return scriptInfo =>
                scriptInfo.Hit(search);
        }
        /// <summary>
        /// Matches a case-insensitive substring of the script name, or a tag starting with the
        /// search as HasTagWithPrefix defines it.
        /// </summary>
        internal static Func<ScriptInfo, bool> MakeNameOrTagFilter(string search)
        {
            return scriptInfo =>
                scriptInfo.File.Name.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0
                || scriptInfo.File.HasTagWithPrefix(search);
        }
        /// <summary>
        /// Exact tag match as HasTag defines it; used to fill tag groups.
        /// </summary>
        internal static Func<ScriptInfo, bool> MakeTagFilter(string tag)
        {
            return info => info.File.HasTag(tag);
        }

        /// <summary>
        /// Key presses start the filter timer instead of filtering at once.
        /// </summary>
        private void txtFilter_KeyPress(object sender, EventArgs e)
        {
            filterTimer.Start();
        }

        /// <summary>
        /// Runs for typed text, list choices and timer ticks. Empty text or the gray placeholder
        /// counts as no search: if a search was applied the full list is rebuilt, otherwise nothing
        /// happens. Any other text is filtered at once.
        /// </summary>
        private void cmbFilter_TextChanged(object sender, EventArgs e)
        {
            bool isSearch = cmbFilter.Text == strSearch
                && txtFilter.ForeColor == Color.Gray;

            if (string.IsNullOrWhiteSpace(cmbFilter.Text) | isSearch)
            {
                if (filtering)
                {
                    filtering = false;
                    filterTimer.Stop();
                    RefreshFiles();
                }
                return;
            }
            runFilter();
        }

        /// <summary>
        /// While a search is applied, a click within 0.1 s of the box getting focus selects the
        /// whole text, so typing replaces the search; later clicks place the caret as usual.
        /// </summary>
        private void txtFilter_MouseUp(object sender, MouseEventArgs e)
        {
            //https://stackoverflow.com/questions/2146857/how-to-highlight-all-text-in-a-winform-text-box-upon-entry-focus
            if (filtering)
            {
                if ((DateTime.Now - enterTime).TotalSeconds < 0.1)
                {
                    txtFilter.SelectAll();
                }
            }
        }

        /// <summary>
        /// Entering with no search applied clears the placeholder so typing starts in an empty box.
        /// </summary>
        private void cmbFilter_Enter(object sender, EventArgs e)
        {
            enterTime = DateTime.Now;

            if (!filtering)
            {
                emptyFilter();
            }
        }
        /// <summary>
        /// Leaving with no search applied brings back the gray placeholder; an applied search stays
        /// visible.
        /// </summary>
        private void cmbFilter_Leave(object sender, EventArgs e)
        {
            if (!filtering)
            {
                ResetFilter();
            }
        }
        /// <summary>
        /// Offsets the drop-down by the combo width minus the arrow width and one pixel just before
        /// it opens.
        /// </summary>
        private void cmbFilter_BeforeDrop(object sender, EventArgs e)
        {
            cmbFilter.SetDropDownOffset(cmbFilter.Width - 1 - cmbFilter.GetArrowWidth());
        }
        /// <summary>
        /// Acts only when real search text is shown: the placeholder comes back and the full list
        /// is rebuilt.
        /// </summary>
        private void btnClear_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(cmbFilter.Text) && !(cmbFilter.Text == strSearch && txtFilter.ForeColor == Color.Gray))
            {
                ResetFilter();
                RefreshFiles();
            }
        }

        /// <summary>
        /// Left clicks raise one event chosen by node kind, file, class or function; each is
        /// skipped when nobody listens.
        /// </summary>
        private void treeFiles_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (e.Node is FileNode fileNode && FileSelected != null)
                {
                    FileSelected?.Invoke(this, new FileEventArgs(fileNode.File));
                    return;
                }
                if (e.Node is ClassNode classNode && ClassSelected != null)
                {
                    ClassSelected?.Invoke(this, new LineEventArgs(classNode.Script, classNode.Line));
                    return;
                }
                if (e.Node is FuncNode funcNode && FunctionSelected != null)
                {
                    FunctionSelected?.Invoke(this, new LineEventArgs(funcNode.Script, funcNode.Line));
                    return;
                }
            }
        }

        /// <summary>
        /// Children load lazily on first expand. A file node whose script isn't parsed yet is
        /// parsed first, otherwise CheckInfo runs; project nodes just load their children.
        /// </summary>
        private void treeFiles_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            if (e.Node is FileNode fileNode && !fileNode.Loaded)
            {
                if (scriptInfos.TryGetValue(fileNode.File, out ScriptInfo info) && !info.File.GetIsParsed())
                {
                    info.File.ParseScript();
                }
                else
                {
                    fileNode.CheckInfo();
                }
                fileNode.LoadChildren();
            }
            else if (e.Node is ProjectNode projNode && !projNode.Loaded)
            {
                projNode.LoadChildren();
            }
        }

        /// <summary>
        /// Handles new paths under the scripts folder. Inside a project folder a new file joins
        /// that project, unless it is the .pyproj itself; a new folder holding a .pyproj becomes a
        /// project; a new loose .py is listed; a pyb file gets an entry and node. BeginInvoke needs
        /// a created handle, hence the handle and disposal test.
        /// </summary>
        private void watcher_Created(object sender, FileSystemEventArgs e)
        {
            CodeExplorer form = this;
            try
            {
                if (form != null && form.IsHandleCreated && !form.IsDisposed)
                {
                    if (IsProjectFile(e.FullPath))
                    {
                        if (Path.GetExtension(e.FullPath) == ".pyproj")
                        {
                            return;
                        }
                        ProjectNode projNode = getProjectNodeByFolder(Path.GetDirectoryName(e.FullPath));
                        if (projNode != null)
                        {
                            form.BeginInvoke(new Action(() =>
                            {
                                addProjectFile(projNode, e.FullPath, false);
                            }));
                        }
                    }
                    else if (IsProjectFolder(e.FullPath, out string prjFilepath))
                    {
                        // A project already shown for this folder isn't added a second time.
                        if (getProjectNodeByFolder(e.FullPath) == null)
                        {
                            form.BeginInvoke(new Action(() =>
                            {
                                AddProject(prjFilepath);
                            }));
                        }
                    }
                    // A script already listed is not added again: Mono reports a rename made in
                    // this window as Created for the new name.
                    else if (isPyFile(e.FullPath) && GetFileByPath(e.FullPath) == null)
                    {
                        // The new file may still be open by the process that is writing it. The
                        // short wait gives that writer time before the script and its tags are
                        // read.
                        Thread.Sleep(100);
                        ListScript(e.FullPath);
                    }
                    else if(PybFile.Instance.IsPyb(e.FullPath))
                    {
                        ScriptFile file = new ScriptFile(e.FullPath);
                        // Storing through the indexer replaces any entry whose key compares equal.
                        var info = form.scriptInfos[file] = new ScriptInfo(file);
                        form.BeginInvoke(new Action(() =>
                        {
                            form.addFilenode(info);
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex);
            }
        }

        /// <summary>
        /// Lists a script put into the scripts folder, with its node. Called by the watcher, whose
        /// events run on this control's thread (its SynchronizingObject), and by the new-script command.
        /// </summary>
        internal ScriptFile ListScript(string path)
        {
            ScriptFile file = new ScriptFile(path);
            var info = scriptInfos[file] = new ScriptInfo(file);
            // Script and tags are read before addFilenode, which places the script into tag groups
            // by HasTag.
            file.LoadScript();
            file.LoadTags();
            addFilenode(info);
            return file;
        }

        /// <summary>
        /// Case-insensitive .py test; any exception from GetExtension counts as not a .py file.
        /// </summary>
        private bool isPyFile(string fullPath)
        {
            try
            {
                return Path.GetExtension(fullPath).ToLower() == ".py";
            }
            catch { return false; }
        }
        /// <summary>
        /// Places a new script in the tree: sorted among the root files in the projects view, or
        /// under the all-scripts group and each existing group of its tags in the tags view. A tag
        /// with no group yet gets none here.
        /// </summary>
        private void addFilenode(ScriptInfo info)
        {
            if (this.ViewMode == ViewMode.Projects)
            {
                addFile(info);
            }
            else if (this.ViewMode == ViewMode.Tags)
            {
                this.nodeAll.AddFile(info);
                foreach (TagNode n in Tags.Keys.Where(info.File.HasTag).Select(getTagNode))
                {
                    n?.AddFile(info);
                }
                nodeAll.Expand();
            }
        }
        /// <summary>
        /// Inserts before the first non-project root whose text sorts after the name, using
        /// culture-aware string.Compare. Example: roots [P, alpha, gamma] and name beta stop at
        /// gamma, index 2, giving [P, alpha, beta, gamma].
        /// </summary>
        private void addFile(ScriptInfo info)
        {
            int index = 0;
            for (; index < treeFiles.Nodes.Count; index++)
            {
                if (!(treeFiles.Nodes[index] is ProjectNode) && string.Compare(treeFiles.Nodes[index].Text, info.File.Name) > 0)
                {
                    break;
                }
            }
            TreeNode newNode = info.CreateNode();
            treeFiles.Nodes.Insert(index, newNode);
        }

        internal static bool IsProjectFile(string fullPath)
        {
            // A path is a project file when, after the script folder prefix, it still contains a
            // directory separator past the first character, which means it sits in a subfolder. The check is
            // textual only, so it also holds for paths that no longer exist, such as deleted
            // files.
            if (fullPath != null && fullPath.StartsWith(ScriptBase.ScriptFolder, StringComparison.OrdinalIgnoreCase))
            {
                // Example, with a script folder prefix that ends in a separator: 'proj' plus
                // separator plus 'a.py' remains, the separator sits at 4, so true; 'a.py' alone
                // has no separator, so false.
                string filepath = fullPath.Substring(ScriptBase.ScriptFolder.Length);
                if (!string.IsNullOrEmpty(filepath) && filepath.IndexOf(Path.DirectorySeparatorChar) > 0)
                { //Project folder path ~ "Script/project_folder_name(.project)/filename.ext"
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// True when the path is an existing folder below the scripts folder that holds a .pyproj;
        /// prjFilepath gets the first one GetFiles returns. Unlike IsProjectFile this test reads
        /// the disk.
        /// </summary>
        internal static bool IsProjectFolder(string fullPath, out string prjFilepath)
        {
            prjFilepath = null;
            if (fullPath != null && fullPath.StartsWith(ScriptBase.ScriptFolder, StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrEmpty(fullPath.Substring(ScriptBase.ScriptFolder.Length)) && Directory.Exists(fullPath))
                {
                    string[] names = Directory.GetFiles(fullPath, "*.pyproj");
                    if (names != null && names.Length > 0)
                    {
                        prjFilepath = names[0];
                        return File.Exists(prjFilepath);
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Loads or reloads the project in the .pyproj's folder. An entry for that folder is first
        /// removed, along with its scripts' project infos and editor tabs. The new TPyFolderProject
        /// is listed only when Open succeeds; its node is then expanded and the startup file, or
        /// else the first child, selected and announced. The project is returned whether or not it
        /// opened.
        /// </summary>
        internal TPyProject AddProject(string prjPath)
        {
            string prjFolder = Path.GetDirectoryName(prjPath);

            TPyProject project = GetProjectByFolder(prjFolder, out ScriptInfo prjInfo);
            if (project != null)
            {
                scriptInfos.Remove(project);
                prjInfo.Delete();

                foreach (string name in project.PyFiles.Keys)
                {
                    ScriptFile script = GetFileByPath(Path.Combine(project.ProjectFolder, name));
                    if (script != null)
                    {
                        prjScriptInfos.Remove(script);
                        RemoveTab(script);
                    }
                }
            }
            project = new TPyFolderProject(prjFolder);
            if (project.Open())
            {
                prjInfo = scriptInfos[project] = new ScriptInfo(project);

                TreeNode node;
                if (this.ViewMode == ViewMode.Projects)
                {
                    node = prjInfo.CreateNode();
                    TagNode.AddFile(treeFiles.Nodes, node, true);
                }
                else
                {
                    node = nodeAll.AddFile(prjInfo);
                    nodeAll.Expand();
                }
                node.Expand();

                // Falls back to the first child when none is the startup file; an empty project
                // selects nothing.
                if (node.Nodes.Count > 0)
                {
                    TreeNode selectNode = node.Nodes[0];
                    foreach (TreeNode n in node.Nodes)
                    {
                        if (n is FileNode fileN && fileN.File.FilePath == project.StartupFilepath)
                        {
                            selectNode = n;
                            break;
                        }
                    }
                    treeFiles.SelectedNode = selectNode;
                    if (FileSelected != null && selectNode is FileNode fNode)
                    {
                        FileSelected?.Invoke(this, new FileEventArgs(fNode.File));
                    }
                }
            }
            return project;
        }
        
        /// <summary>
        /// Reports outside edits of a listed script; busy files are skipped. A change counts only
        /// when the new write time is more than 0.1 s past the cached one: 50 ms later is ignored,
        /// 2 s later is reported. Reports pass through a 200 ms timer that each change restarts, so
        /// a burst of writes gives one FileChanged.
        /// </summary>
        private void watcher_Changed(object sender, FileSystemEventArgs e)
        {
            ScriptFile file = null;
            try
            {
                CodeExplorer form = this;
                if (form != null && form.IsHandleCreated && !form.IsDisposed)
                {
                    file = GetFileByPath2(e.FullPath);
                    if (file != null)
                    {
                        if (file.GetIsBusy())
                        {
                            return;
                        }
                        // Locking the file keeps its LastModified update and the comparison
                        // together.
                        lock (file)
                        {
                            file.LastModified = File.GetLastWriteTime(file.FilePath);
                            if ((file.LastModified - file.GetCachedWriteTime()).TotalSeconds > 0.1)
                            {
                                changedFileArgs = new FileEventArgs(file);
                                // This timer has no SynchronizingObject, so Elapsed, and
                                // FileChanged with it, runs on a thread-pool thread; handlers that
                                // touch controls have to marshal to the UI thread.
                                if (tmrFileChanged == null)
                                {
                                    tmrFileChanged = new System.Timers.Timer();
                                    tmrFileChanged.Interval = 200;
                                    tmrFileChanged.Elapsed += delegate
                                    {
                                        tmrFileChanged.Stop();
                                        FileChanged?.Invoke(this, changedFileArgs);
                                    };
                                }

                                tmrFileChanged.Stop();
                                tmrFileChanged.Start();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex);
            }
        }

        /// <summary>
        /// Disposes the components, the base control and then the change timer; exceptions during
        /// disposal are swallowed. The watcher is released separately through RemoveFileWatcher.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components != null)
                {
                    components.Dispose();
                }
                base.Dispose(disposing);
                if (tmrFileChanged != null)
                {
                    tmrFileChanged.Dispose();
                }
            }
            catch { }
        }

        /// <summary>
        /// Reloads a script from disk and updates its entry. Project scripts are reloaded and
        /// reparsed and their own ScriptInfo refreshed; loose scripts listed in scriptInfos are
        /// reloaded, refreshed and have their tag groups synced, and unlisted loose scripts are
        /// left alone. With an editor, its text is replaced while keeping read-only state, scroll
        /// position and breakpoints.
        /// </summary>
        internal void RefreshFile(ScriptFile file, ScriptEditor editor = null)
        {
            if (file.GetProject() != null)
            {
                file.Script = null;
                file.LoadScript();
                file.ParseScript();
                file.scriptInfo?.Refresh();
            }
            else
            {
                if (scriptInfos.TryGetValue(file, out ScriptInfo scriptInfo))
                {
                    file.Script = null;
                    file.LoadScript();
                    scriptInfo.Refresh();
                    refreshTags(scriptInfo);
                }
            }

            if (editor != null)
            {
                // ReadOnly is lifted only for the text swap and restored right after it.
                bool isReadOnly = editor.Editor.ReadOnly;
                editor.Editor.ReadOnly = false;

                int firstVisibleLine = editor.Editor.FirstVisibleLine;
                Dictionary<int, string> breaks = editor.GetBrokenLines();
                int preLines = editor.Editor.Lines.Count;
                editor.Editor.Text = file.Script;

                editor.Editor.ReadOnly = isReadOnly;
                editor.Editor.FirstVisibleLine = firstVisibleLine;
                editor.Save(true);
                if (breaks != null && breaks.Count > 0)
                {
                    int lines = editor.Editor.Lines.Count - preLines;
                    bool add = true;
                    if (lines < 0)
                    {
                        lines = -lines;
                        add = false;
                    }

                    foreach (KeyValuePair<int, string> bk in breaks)
                    {
                        editor.ToggleBreakpoint(bk.Key, bk.Value, add, lines);
                    }
                }

                // CurrentTab is cleared first so SetCurrentTab is called with an editor that isn't
                // already the current one.
                if (editor == ScriptEditor.CurrentTab)
                {
                    ScriptEditor.CurrentTab = null;
                    ScriptEditor.SetCurrentTab(editor);
                }
            }
        }

        /// <summary>
        /// The project holding the selection, or null outside a project.
        /// </summary>
        internal PCSWMM.Scripts.TPyProject GetCurrentProject()
        {
            return getProjectNode(treeFiles.SelectedNode)?.Project;
        }
        /// <summary>
        /// True with the file when a file node is selected; class, function, tag and project nodes
        /// give false.
        /// </summary>
        internal bool GetCurrentFile(out ScriptFile file)
        {
            if (treeFiles.SelectedNode is FileNode fileNode)
            {
                file = fileNode.File;
                return true;
            }
            file = null;
            return false;
        }
        /// <summary>
        /// Walks up through the parents and returns the first ProjectNode, which may be the node
        /// itself; null once the root is passed.
        /// </summary>
        private ProjectNode getProjectNode(TreeNode treeNode)
        {
            TreeNode node = treeNode;
            while (node != null)
            {
                if (node is ProjectNode projectNode)
                {
                    return projectNode;
                }
                node = node.Parent;
            }
            return null;
        }
        /// <summary>
        /// Folder match is exact and case-sensitive here, unlike GetProjectByFolder. The projects
        /// view searches the roots; the tags view searches only the all-scripts group's children.
        /// </summary>
        private ProjectNode getProjectNodeByFolder(string folder)
        {
            if (this.ViewMode == ViewMode.Projects)
            {
                foreach (object root in treeFiles.Nodes)
                {
                    if (root is ProjectNode pNode && pNode.Project.ProjectFolder == folder)
                    {
                        return pNode;
                    }
                }
            }
            else if (this.ViewMode == ViewMode.Tags)
            {
                foreach (object child in nodeAll.Nodes)
                {
                    if (child is ProjectNode pNode && pNode.Project.ProjectFolder == folder)
                    {
                        return pNode;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Handles renames on disk. Inside a project, a rename keeping the extension renames the
        /// entry, while one changing it removes the old entry and adds the new path, since scripts
        /// and other files are kept differently; renames to .pyproj are ignored. A loose .py is
        /// found by its old script name, skipped while busy, given the new path, and its node and
        /// tab renamed synchronously.
        /// </summary>
        private void watcher_Renamed(object sender, RenamedEventArgs e)
        {
            TPyProject prj;
            ScriptInfo info;
            try
            {
                CodeExplorer form = this;
                if (form != null && form.IsHandleCreated && !form.IsDisposed)
                {
                    // The old script name is taken because the listed entry still carries it.
                    string name = TPythonBuiltinDebugger.GetScriptName(e.OldFullPath);
                    if (IsProjectFile(e.OldFullPath))
                    {
                        if (Path.GetExtension(e.FullPath) == ".pyproj")
                        {
                            return;
                        }
                        prj = GetProjectByFolder(Path.GetDirectoryName(e.FullPath), out info);
                        if (prj != null)
                        {
                            string oldExt = Path.GetExtension(e.OldFullPath);
                            string newExt = Path.GetExtension(e.FullPath);
                            if (oldExt == newExt)
                            {
                                // Queued with BeginInvoke so the project changes run after this
                                // handler returns.
                                Action<TPyProject, string, string, ScriptInfo, ScriptFile> action = renameProjectFile;
                                form.BeginInvoke(action, prj, e.OldFullPath, e.FullPath, info, null);
                                return;
                            }

                            Action actionDelete = () =>
                            {
                                removeProjectFile(prj, e.OldFullPath, info);
                                ProjectNode projNode = getProjectNodeByFolder(prj.ProjectFolder);
                                if (projNode != null)
                                {
                                    addProjectFile(projNode, e.FullPath, false);
                                }
                            };
                            form.BeginInvoke(actionDelete);
                        }
                    }
                    else if (isPyFile(e.FullPath))
                    {
                        var script = GetFileByName(name);
                        if (script != null)
                        {
                            if (script.GetIsBusy())
                            {
                                return;
                            }
                            if (scriptInfos.TryGetValue(script, out info))
                            {
                                // The new path is set first so the node and tab pick up the new
                                // name.
                                script.SetFilePath(e.FullPath);
                                // Invoke, unlike BeginInvoke, renames the node and tab before the
                                // handler returns.
                                this.Invoke(new Action(info.Rename));
                                if (RenameTab != null)
                                {
                                    this.Invoke(RenameTab, script);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex);
            }
        }
        /// <summary>
        /// Updates the tree after a rename made inside the application. A project script goes
        /// through renameProjectFile with oldName as the old path; a loose file is found by its
        /// current name, its node renamed and its tab renamed later through BeginInvoke. A project
        /// script whose project has no entry changes nothing.
        /// </summary>
        internal void Rename(IFileItem file, string oldName)
        {
            if(file is ScriptFile gfile && gfile.GetProject() != null)
            {
                if (scriptInfos.TryGetValue(gfile.GetProject(), out ScriptInfo info))
                {
                    renameProjectFile(gfile.GetProject(), oldName, file.FilePath, info, gfile);
                    return;
                }
            }
            else if (file != null)
            {
                var gfile2 = GetFileByName(file.Name);
                if (gfile2 != null && scriptInfos.TryGetValue(gfile2, out ScriptInfo info))
                {
                    info.Rename();
                    if(file != null)
                    {
                        this.BeginInvoke(RenameTab, file);
                    }
                }
            }
        }
        /// <summary>
        /// Renames one entry inside a project, skipped while the project is busy. A new .py path
        /// renames the script by script name and its tab follows; other files are renamed by file
        /// name with extension. With no file passed, the project info supplies it by old name
        /// before the rename.
        /// </summary>
        void renameProjectFile(TPyProject project, string oldPath, string newPath, ScriptInfo infoProject, ScriptFile file)
        {
            if (project == null || project.GetIsBusy())
            {
                return;
            }
            try
            {
                project.BeginOperation();
                string oldName, newName;
                if (isPyFile(newPath))
                {
                    oldName = TPythonBuiltinDebugger.GetScriptName(oldPath);
                    newName = TPythonBuiltinDebugger.GetScriptName(newPath);

                    project.RenameOneScript(oldName, newName);
                    if (infoProject != null)
                    {
                        if (file == null)
                        {
                            file = infoProject.GetProjectFile(oldName);
                        }
                        infoProject.RenameProjectFile(oldName, newName);
                    }
                    if (file != null)
                    {
                        RenameTab(file);
                    }
                }
                else
                {
                    oldName = Path.GetFileName(oldPath);
                    newName = Path.GetFileName(newPath);

                    project.RenameOneFile(oldName, newName);
                    if (infoProject != null)
                    {
                        infoProject.RenameProjectFile(oldName, newName);
                    }
                }
            }
            finally
            {
                project.EndOperation();
            }
        }
        /// <summary>
        /// Callback handed to ProjectNode.Rename for each file it moves.
        /// </summary>
        void renameOneFile(ScriptFile file, string oldName)
        {
            Rename(file, oldName);
        }
        /// <summary>
        /// Loose files leave scriptInfos, their tab is closed and their nodes deleted. A project
        /// script not listed at top level is removed from its project with no ScriptInfo, so its
        /// tab is not closed through an info lookup.
        /// </summary>
        internal void RemoveFile(ScriptFile file)
        {
            if (scriptInfos.TryGetValue(file, out ScriptInfo info))
            {
                scriptInfos.Remove(file);
                RemoveTab(file);
                info.Delete();
            }
            else if(file.GetProject() != null)
            {
                removeProjectFile(file.GetProject(), file.FilePath, null);
            }
        }
        /// <summary>
        /// Removes one file from a project, skipped while the project is busy. The lookup name is
        /// the script name for .py and the file name otherwise; when the info knows the file, its
        /// own path and name replace the derived ones and its tab is closed. The project and its
        /// info then drop the entry, as a script or a plain file by the path's extension.
        /// </summary>
        void removeProjectFile(TPyProject project, string filepath, ScriptInfo info)
        {
            if (project == null || project.GetIsBusy())
            {
                return;
            }
            try
            {
                project.BeginOperation();
                string name;
                if (Path.GetExtension(filepath)?.ToLower() == ".py")
                {
                    name = Path.GetFileNameWithoutExtension(filepath);
                }
                else
                {
                    name = Path.GetFileName(filepath);
                }

                ScriptFile file = info?.GetProjectFile(name);
                if (file != null)
                {
                    filepath = file.FilePath;
                    name = file.Name;
                    RemoveTab(file);
                }

                if (isPyFile(filepath))
                {
                    project.RemoveScript(filepath);
                    if (scriptInfos.TryGetValue(project, out info))
                    {
                        info.DeleteProjectFile(name);
                    }
                }
                else
                {
                    project.RemoveFile(filepath);
                    if (scriptInfos.TryGetValue(project, out info))
                    {
                        name = Path.GetFileName(filepath);
                        info.DeleteProjectFile(name);
                    }
                }
            }
            finally
            {
                project.EndOperation();
            }
        }

        /// <summary>
        /// Queues removal of deleted files: project entries through removeProjectFile, loose .py
        /// scripts through RemoveFile unless busy. Errors go to the console here rather than to a
        /// dialog.
        /// </summary>
        private void watcher_Deleted(object sender, FileSystemEventArgs e)
        {
            try
            {
                CodeExplorer form = this;
                if (form != null && form.IsHandleCreated && !form.IsDisposed)
                {
                    if (IsProjectFile(e.FullPath))
                    {
                        if (Path.GetExtension(e.FullPath) == ".pyproj")
                        {
                            return;
                        }
                        TPyProject project = GetProjectByFolder(Path.GetDirectoryName(e.FullPath), out ScriptInfo info);
                        if (project != null)
                        {
                            Action<TPyProject, string, ScriptInfo> action = removeProjectFile;
                            form.BeginInvoke(action, project, e.FullPath, info);
                        }
                    }
                    else if (isPyFile(e.FullPath))
                    {
                        var file = GetFileByName(TPythonBuiltinDebugger.GetScriptName(e.FullPath));
                        if (file != null)
                        {
                            if (file.GetIsBusy())
                            {
                                return;
                            }
                            Action<ScriptFile> action = RemoveFile;
                            form.BeginInvoke(action, file);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Linear, case-insensitive name search over top-level entries, returning the first match
        /// in dictionary order; projects are keys here too, so a project can be returned.
        /// </summary>
        internal ScriptFile GetFileByName(string fileName)
        {
            if (scriptInfos != null)
            {
                foreach (ScriptFile file in scriptInfos.Keys)
                {
                    if (file.Name.Equals(fileName, StringComparison.OrdinalIgnoreCase))
                    {
                        return file;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Exact path match ignoring case; a path in a project subfolder is searched among project
        /// scripts, any other among top-level entries.
        /// </summary>
        internal ScriptFile GetFileByPath(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return null;
            }
            if (IsProjectFile(filePath))
            {
                if (prjScriptInfos != null)
                {
                    foreach (ScriptFile file in prjScriptInfos.Keys)
                    {
                        if (file.FilePath.Equals(filePath, StringComparison.OrdinalIgnoreCase))
                        {
                            return file;
                        }
                    }
                }
            }
            else if (scriptInfos != null)
            {
                foreach (ScriptFile file in scriptInfos.Keys)
                {
                    if (file.FilePath.Equals(filePath, StringComparison.OrdinalIgnoreCase))
                    {
                        return file;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Finds the entry for a watcher path: inside a project, by script name within the project
        /// found from the folder; otherwise a .py or pyb path by script name among top-level
        /// entries. Null when nothing matches.
        /// </summary>
        internal ScriptFile GetFileByPath2(string fullPath)
        {
            if (string.IsNullOrEmpty(fullPath))
            {
                return null;
            }

            ScriptFile file = null;
            if (IsProjectFile(fullPath))
            {
                ScriptInfo info;
                if (GetProjectByFolder(Path.GetDirectoryName(fullPath), out info) != null)
                {
                    string prjName = TPythonBuiltinDebugger.GetScriptName(fullPath);
                    file = info.GetProjectFile(prjName);
                }
            }
            else 
            {
                if (isPyFile(fullPath))
                {
                    ScriptFile f = GetFileByName(TPythonBuiltinDebugger.GetScriptName(fullPath));
                    if (f != null)
                    {
                        file = f;
                    }
                }
                if (file == null && PybFile.Instance.IsPyb(fullPath))
                {
                    ScriptFile f = GetFileByName(TPythonBuiltinDebugger.GetScriptName(fullPath));
                    if (f != null)
                    {
                        file = f;
                    }
                }

            }
            return file;
        }

        /// <summary>
        /// First project whose folder equals prjFolder ignoring case and surrounding spaces; both
        /// results are null when none does.
        /// </summary>
        internal TPyProject GetProjectByFolder(string prjFolder, out ScriptInfo info)
        {
            TPyProject project = null;
            info = null;
            foreach (var item in scriptInfos)
            {
                if (item.Key is TPyProject prj && AppHelpers.EqualsIgnoreCaseTrimmed(prj.ProjectFolder, prjFolder))
                {
                    project = prj;
                    info = item.Value;
                    break;
                }
            }
            return project;
        }
        
        /// <summary>
        /// For a project script the project node selects the file itself; for a file node a
        /// collapsed parent is expanded first so the selection is visible.
        /// </summary>
        internal void Select(ScriptFile template)
        {
            TreeNode node = getTreeNodeByFile(template);
            if (node is ProjectNode projectNode)
            {
                projectNode.SelectFileNode(template);
                return;
            }
            if (node is FileNode fileNode)
            {
                if (fileNode.Parent != null && !fileNode.Parent.IsExpanded)
                {
                    fileNode.Parent.Expand();
                }
                this.treeFiles.SelectedNode = fileNode;
            }
        }
        /// <summary>
        /// A script can have several nodes, one per tag group for example. For project scripts the
        /// project's node is chosen, preferring an expanded one, then a visible one, then the first
        /// for the view mode; loose scripts prefer a visible node.
        /// </summary>
        private TreeNode getTreeNodeByFile(ScriptFile template)
        {
            TreeNode node = null;
            if (template.GetProject() != null && scriptInfos.TryGetValue(template.GetProject(), out ScriptInfo prjInfo))
            {
                node = prjInfo.FirstExpanded();
                if (node == null)
                {
                    node = prjInfo.FirstVisible();
                }
                if (node == null)
                {
                    node = prjInfo.First(this.ViewMode);
                }
            }
            else if (scriptInfos.TryGetValue(template, out ScriptInfo info))
            {
                node = info.FirstVisible();
                if (node == null)
                {
                    node = info.First(this.ViewMode);
                }
            }
            return node;
        }
        /// <summary>
        /// Restores the gray placeholder and clears the list choice with the handler detached, so
        /// neither change runs a filter pass. The tree is not rebuilt here; callers that need that
        /// call RefreshFiles.
        /// </summary>
        internal void ResetFilter()
        {
            filtering = false;
            cmbFilter.TextChanged -= cmbFilter_TextChanged;
            cmbFilter.SelectedIndex = -1;
            cmbFilter.Text = strSearch;
            txtFilter.ForeColor = Color.Gray;
            cmbFilter.TextChanged += cmbFilter_TextChanged;
        }
        /// <summary>
        /// showProjectsView uses a non-empty treeNodes list as a project's children, so clearing
        /// the lists before a full rebuild lets projects show all their children.
        /// </summary>
        void clearHitNodes()
        {
            foreach (ScriptInfo info in scriptInfos.Values)
            {
                if (info.File is TPyProject prj)
                {
                    prj.treeNodes.Clear();
                }
            }
        }

        /// <summary>
        /// Reading runs on a pool thread; when started from the UI thread, as codeExplorer_Load
        /// does, the code after await continues there and fills Tags, scriptInfos and the tree.
        /// Being async void, completion is signalled only through UpdateFileCount.
        /// </summary>
        internal async void PopulateListAsync()
        {
            scriptInfos.Clear();
            Task<List<ScriptFile>> loadTask = getScripts();
            foreach (ScriptFile script in await loadTask)
            {
                script.CollectTagsInto(Tags);
                scriptInfos[script] = new ScriptInfo(script);
            }
            
            buildTagSuggestions();

            loadTask.Dispose();

            RefreshFiles();
            initFilter();
            this.UpdateFileCount?.Invoke();
        }

        /// <summary>
        /// Fills the filter combo: the five fixed tags first, then the remaining tags sorted, with
        /// the fixed tags and the suffixed variants of the first three left out. The first
        /// remaining tag's item is replaced by a separator item bearing the same text, marking
        /// where those tags begin. Every item gets the single tag image.
        /// </summary>
        private void initFilter()
        {
            List<string> tags = Tags.Keys.ToList();
            foreach (string tag in new string[]{Tag_Import, Tag_SaveSend, Tag_MapTools, Tag_RunEPANET, Tag_RunSWMM})
            {
                if (tags.Contains(tag))
                {
                    tags.Remove(tag);
                }
            }
            cmbFilter.Items.AddRange(new string[] { Tag_Import, Tag_SaveSend, Tag_MapTools, Tag_RunEPANET, Tag_RunSWMM });
            int itemCount = cmbFilter.Items.Count;
            if (tags.Count > 0)
            {
                for (int i = 0; i < 3; i++)
                {
                    removeTags(tags, new string[] { Tag_Import, Tag_SaveSend, Tag_MapTools, Tag_RunEPANET, Tag_RunSWMM }[i]);
                }
                if (tags.Count > 0)
                {
                    tags.Sort();
                    SeparatorListItem categoryItem = new SeparatorListItem(false);
                    cmbFilter.Items.AddRange(tags.ToArray());
                    categoryItem.Text = tags[0];
                    cmbFilter.Items[itemCount] = categoryItem;
                }
            }
            cmbFilter.DropDownItems = 20;
            cmbFilter.ImageList = new ImageList();
            cmbFilter.ImageList.Images.Add(Resources.tag5);
            for (int i = 0; i < cmbFilter.Items.Count; i++)
            {
                cmbFilter.Items[i].ImageIndex = 0;
            }
        }
        /// <summary>
        /// Removes baseTag combined with each suffix in FormMain.projectTypeNames from the list.
        /// </summary>
        static void removeTags(List<string> list, string baseTag)
        {
            for (int i = 0; i < FormMain.projectTypeNames.Length; i++)
            {
                list.Remove(baseTag + FormMain.projectTypeNames[i]);
            }
        }
        /// <summary>
        /// Get-or-create cache of ScriptInfo for project scripts, keyed by ScriptFile equality.
        /// </summary>
        private ScriptInfo getProjectScriptInfo(ScriptFile file)
        {
            if (prjScriptInfos.ContainsKey(file))
            {
                prjScriptInfos.TryGetValue(file, out ScriptInfo info);
                return info;
            }
            ScriptInfo prjInfo = new ScriptInfo(file);
            prjScriptInfos[file] = prjInfo;
            return prjInfo;
        }

        /// <summary>
        /// Watches every file in the scripts folder and its subfolders; each handler acts only once
        /// the control's handle exists.
        /// </summary>
        internal void AddFileWatcher()
        {
            this.watcher = new System.IO.FileSystemWatcher(ScriptBase.ScriptFolder, "*.*");
            this.watcher.IncludeSubdirectories = true;
            // Its events run on this control's thread, which owns scriptInfos and the tree; under
            // Mono they would otherwise arrive on pool threads that overlap.
            this.watcher.SynchronizingObject = this;
            this.watcher.Created += watcher_Created;
            this.watcher.Changed += watcher_Changed;
            this.watcher.Renamed += watcher_Renamed;
            this.watcher.Deleted += watcher_Deleted;
            this.watcher.EnableRaisingEvents = true;
        }
        /// <summary>
        /// Returns at once when not watching; otherwise unhooks the handlers, disposes the watcher
        /// and clears the field.
        /// </summary>
        internal void RemoveFileWatcher()
        {
            if (this.watcher == null) return;

            this.watcher.Created -= watcher_Created;
            this.watcher.Changed -= watcher_Changed;
            this.watcher.Renamed -= watcher_Renamed;
            this.watcher.Deleted -= watcher_Deleted;
            this.watcher.Dispose();
            this.watcher = null;
        }

        #region ScriptExec
        /// <summary>
        /// Returns scripts tagged tagName or, when postfix is given, tagName plus postfix, each
        /// once, sorted by ToolName with culture-aware compare. Example: ToolNames C, A, B become
        /// A, C, B after the first pass, then A, B, C.
        /// </summary>
        internal static async Task<List<ScriptFile>> GetScriptsByTagAsync(string tagName, string postfix)
        {
            List<ScriptFile> scripts = new List<ScriptFile>();
            string extTag = null;
            if (!string.IsNullOrEmpty(postfix))
            {
                extTag = tagName + postfix;
            }
            foreach (ScriptFile script in await getScripts())
            {
                if (extTag != null && script.HasTag(extTag))
                {
                    scripts.Add(script);
                    continue;
                }
                if (script.HasTag(tagName))
                {
                    scripts.Add(script);
                }
            }

            for (int i = 0; i < scripts.Count - 1; i++)
            {
                for (int j = i + 1; j < scripts.Count; j++)
                {
                    if (string.Compare(scripts[i].ToolName, scripts[j].ToolName) > 0)
                    {
                        ScriptFile template = scripts[i];
                        scripts[i] = scripts[j];
                        scripts[j] = template;
                    }
                }
            }
            return scripts;
        }
        /// <summary>
        /// Runs on a pool thread: loads the script items, keeps the ScriptFile ones and reads their
        /// tags there, so file reading stays off the UI thread.
        /// </summary>
        private static Task<List<ScriptFile>> getScripts()
        {
            return Task.Run(new Func<List<ScriptFile>>(() =>
            {
                List<ScriptFile> scripts = new List<ScriptFile>();
                foreach (IFileItem scriptInfo in FormScripts.LoadScriptItems())
                {
                    if (scriptInfo is ScriptFile script)
                    {
                        script.LoadTags();
                        scripts.Add(script);
                    }
                }
                return scripts;
            }));
        }
        /// <summary>
        /// Runs a script by name with a new interpreter and output window; the workspace is saved
        /// when it finishes, and the main viewer is locked before the run starts.
        /// </summary>
        internal static void RunScript(string name)
        {
            ScriptExec exec = new ScriptExec(new PCSWMMpy());
            WindowOutput output = new WindowOutput() { ScriptName = name };
            exec.Finished += FormScripts.SaveWorkspace;
            AppContext.MainForm.tgis_ViewerWnd_0.Lock();
            exec.Run(name, output);
        }

        #endregion

        #region Python Interpreters

        /// <summary>
        /// Rebuilds each interpreter's list of script names. Interpreters are keyed by Key, the
        /// first one winning for a repeated key; then, on a pool thread, each script whose
        /// interpreter name matches a key is added to that interpreter. Being async void, callers
        /// can't await it.
        /// </summary>
        internal async void LoadInterpreterAsync(List<PyInterpreter> pythonInterpreters)
        {
            Dictionary<string, PyInterpreter> keys = new Dictionary<string, PyInterpreter>();
            foreach (PyInterpreter interpreter in pythonInterpreters)
            {
                interpreter.Scripts.Clear();
                string key = interpreter.Key;
                if (!keys.ContainsKey(key))
                {
                    keys.Add(key, interpreter);
                }
            }
            await Task.Run(delegate ()
            {
                foreach (ScriptFile script in this.scriptInfos.Keys)
                {
                    string interpreterPath = script.GetInterpreterName();
                    PyInterpreter interpreter;
                    if (!string.IsNullOrEmpty(interpreterPath) && keys.TryGetValue(interpreterPath, out interpreter))
                    {
                        interpreter.Scripts.Add(script.Name);
                    }
                }
            });
        }
        #endregion

        #region Project Filemanagement

        /// <summary>
        /// Acts only when the selection is inside a project and isn't a file node; the project node
        /// then removes that node.
        /// </summary>
        internal void DeleteProjectFile()
        {
            TreeNode node = treeFiles.SelectedNode;
            ProjectNode prjNode = getProjectNode(node);
            if (prjNode != null)
            {
                if (node is FileNode)
                {
                    return;
                }
                prjNode.RemoveFile(node);
            }
        }

        /// <summary>
        /// Asks for confirmation, deletes the project, then removes its entry and closes the tabs
        /// of its file nodes; tabs are closed only when the project had an entry. Errors show a
        /// dialog.
        /// </summary>
        internal void DeleteProject(string title)
        {
            try
            {
                if (treeFiles.SelectedNode is ProjectNode prjNode)
                {
                    var msg = string.Format(StringTable.GetLocalizedString("1303") 
                        , "'" + prjNode.Text + "'");
                    var ret = FormMessage.ShowTextWithKindCaption(msg, title, MessageButtons.YesNo, MessageBoxIcon.Question);
                    if (ret != PCSWMM.Utility.DlgResult.Yes)
                    {
                        return;
                    }
                    prjNode.Project.Delete();
                    if (scriptInfos.TryGetValue(prjNode.Project, out ScriptInfo info))
                    {
                        scriptInfos.Remove(prjNode.Project);
                        info.Delete();
                        foreach (object child in prjNode.Nodes)
                        {
                            if (child is FileNode fileNode)
                            {
                                RemoveTab(fileNode.File);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex);
            }
        }
        /// <summary>
        /// Prompts for a new name, with a validation callback that accepts any name. Keeping the
        /// same folder does nothing and an existing folder shows a message; otherwise the project
        /// node renames, calling renameOneFile for each file it moves, and the project's entry is
        /// renamed.
        /// </summary>
        internal void RenameProject()
        {
            try
            {
                if (treeFiles.SelectedNode is ProjectNode prjNode)
                {
                    string title = StringTable.GetLocalizedString("2407");
                    string oldName = StringTable.GetLocalizedString("2072");
                    string newName;
                    if (PrintPage.PromptAndValidateName(out newName, prjNode.Text, false, title, oldName, (string name) => false))
                    {
                        string newPath = Path.Combine(ScriptBase.ScriptFolder, newName);
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(newPath, prjNode.Project.ProjectFolder))
                        {
                            return;
                        }
                        if (Directory.Exists(newPath))
                        {
                            FormMessage.ShowTextWithCaptionAndIcon(string.Format(StringTable.GetLocalizedString("896"), newName), title, MessageBoxIcon.Hand);
                            return;
                        }
                        prjNode.Rename(newName, renameOneFile);
                        if (scriptInfos.TryGetValue(prjNode.Project, out ScriptInfo info))
                        {
                            info.Rename();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex);
            }
        }
        #endregion

        #region Handle Mouse Event
        /// <summary>
        /// Bold nodes are drawn in BoldFont and all others in NormalFont; if drawing throws, the
        /// tree draws the node itself.
        /// </summary>
        void treeFiles_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            System.Windows.Forms.DrawTreeNodeEventArgs drawArgs = e;
            Graphics graphics = drawArgs.Graphics;
            try
            {
                if (drawArgs.Node.NodeFont == BoldFont)
                {
                    treeNodeDraw(BoldFont, drawArgs, graphics);
                }
                else if ((drawArgs.State & TreeNodeStates.Selected) != TreeNodeStates.Selected)
                {
                    treeNodeDraw(NormalFont, drawArgs, graphics);
                }
                else
                {
                    treeNodeDraw(NormalFont, drawArgs, graphics);
                }
            }
            catch
            {
                drawArgs.DrawDefault = true;
            }
        }
        /// <summary>
        /// Paints only the text width plus one pixel. Selected nodes get the highlight background;
        /// highlight text and a focus rectangle appear only while the tree has focus, so an
        /// unfocused selection keeps the node's own text color on the highlight.
        /// </summary>
        private static void treeNodeDraw(Font font, System.Windows.Forms.DrawTreeNodeEventArgs e, Graphics graphics)
        {
            Rectangle rect = e.Bounds;
            bool isFocused = false;
            Size textSize = TextRenderer.MeasureText(e.Node.Text, font);
            rect.Width = textSize.Width + 1;

            TreeNodeStates states = e.State;

            Color foreColor = (states & TreeNodeStates.Selected) != TreeNodeStates.Selected || !e.Node.TreeView.Focused
                ? (e.Node.ForeColor != Color.Empty
                    ? e.Node.ForeColor
                    : e.Node.TreeView.ForeColor)
                : NUIManager.Palette.HighlightText;

            Color backColor;
            if ((states & TreeNodeStates.Selected) == TreeNodeStates.Selected)
            {
                if (e.Node.TreeView.Focused)
                {
                    backColor = NUIManager.Palette.Highlight;
                    isFocused = true;
                }
                else
                {
                    backColor = NUIManager.Palette.Highlight;
                }
            }
            else
            {
                backColor = e.Node.TreeView.BackColor;
            }
            using (Brush brush = new SolidBrush(backColor))
            {
                graphics.FillRectangle(brush, rect);
            }

            if (isFocused)
            {
                ControlPaint.DrawFocusRectangle(graphics, rect, foreColor, NUIManager.Palette.SelectedBorder);
            }

            // Centers the text when the bounds are taller than it. Example: text 13 high in
            // 17-high bounds gives v = -2, and Inflate shrinks the rectangle by 2 at top and
            // bottom to 13.
            int v = (textSize.Height - rect.Height) / 2;
            if (v < 0)
            {
                rect.Inflate(0, v);
            }
            TextRenderer.DrawText(graphics, e.Node.Text, font, rect, foreColor);
        }
        #endregion

        /// <summary>
        /// Applies the current palette to this control and recolors the right-hand separator line
        /// to the palette's border color.
        /// </summary>
        internal void UpdateScheme()
        {
            NUIManager.ApplyPalette(this);

            SeparatorLine line = this.lnRightCodeExplorer;
            line.LineColor = NUIManager.Palette.ControlBorder;
        }

        /// <summary>
        /// Fonts are taken from the tree here, and loading is skipped in the designer. AfterExpand
        /// shares the collapse handler; both repaint the tree so the owner-drawn labels are
        /// redrawn.
        /// </summary>
        private void codeExplorer_Load(object sender, EventArgs e)
        {
            NormalFont = treeFiles.Font;
            BoldFont = new Font(treeFiles.Font, FontStyle.Bold);

            if (!this.DesignMode)
            {
                PopulateListAsync();
            }

            treeFiles.AfterCollapse += treeFiles_AfterCollapse;
            treeFiles.AfterExpand += treeFiles_AfterCollapse;
        }

        private void treeFiles_AfterCollapse(object sender, TreeViewEventArgs e)
        {
            treeFiles.Refresh();
        }

        #region Component Designer generated code

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Tree of scripts; InitializeComponent sets it to single selection.
        /// </summary>
        private MultiSelectTreeView treeFiles;
        private PanelHeader lblHeader;
        private System.Windows.Forms.ImageList iconList;
        /// <summary>
        /// Filter combo; its inner text box is reached through txtFilter.
        /// </summary>
        private ComboBoxWithDefaultText cmbFilter;
        private System.Windows.Forms.Panel pnlFilter;
        private TransparentButton btnClear;
        private SeparatorLine lnRightCodeExplorer;

        /// <summary>
        /// Builds the child controls; the order of iconList's images must match the Index
        /// constants.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CodeExplorer));
            this.iconList = new System.Windows.Forms.ImageList(this.components);
            this.pnlFilter = new System.Windows.Forms.Panel();
            this.btnClear = new TransparentButton();
            this.cmbFilter = new ComboBoxWithDefaultText();
            this.treeFiles = new MultiSelectTreeView();
            this.lnRightCodeExplorer = new SeparatorLine();
            this.lblHeader = new PanelHeader();
            this.pnlFilter.SuspendLayout();
            this.SuspendLayout();
            // 
            // iconList
            // 
            this.iconList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("iconList.ImageStream")));
            this.iconList.TransparentColor = System.Drawing.Color.Transparent;
            this.iconList.Images.SetKeyName(0, "tag16.png");
            this.iconList.Images.SetKeyName(1, "tree_class_file.png");
            this.iconList.Images.SetKeyName(2, "tree_class.png");
            this.iconList.Images.SetKeyName(3, "tree_method_3.png");
            this.iconList.Images.SetKeyName(4, "folder_python.png");
            this.iconList.Images.SetKeyName(5, "file.png");
            this.iconList.Images.SetKeyName(6, "pythonLock16.png");
            // 
            // pnlFilter
            // 
            this.pnlFilter.BackColor = System.Drawing.Color.WhiteSmoke;
            this.pnlFilter.Controls.Add(this.btnClear);
            this.pnlFilter.Controls.Add(this.cmbFilter);
            this.pnlFilter.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlFilter.Location = new System.Drawing.Point(0, 26);
            this.pnlFilter.Name = "pnlFilter";
            this.pnlFilter.Size = new System.Drawing.Size(214, 22);
            this.pnlFilter.TabIndex = 21;
            // 
            // btnClear
            // 
            this.btnClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClear.Border.Style = Nevron.UI.BorderStyle3D.Flat;
            this.btnClear.ButtonProperties.ShowFocusRect = false;
            this.btnClear.FlatAppearance.BorderSize = 0;
            this.btnClear.Image = PCSWMM.Properties.Resources._16_cross;
            this.btnClear.Location = new System.Drawing.Point(178, 0);
            this.btnClear.Name = "btnClear";
            this.btnClear.Selectable = false;
            this.btnClear.Size = new System.Drawing.Size(20, 20);
            this.btnClear.TabIndex = 22;
            this.btnClear.TabStop = false;
            this.btnClear.TransparentBackground = true;
            this.btnClear.UseVisualStyleBackColor = false;
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // cmbFilter
            // 
            this.cmbFilter.AcceptTextChangeOnReturnOnly = true;
            this.cmbFilter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbFilter.DefaultText = "";
            this.cmbFilter.Editable = true;
            this.cmbFilter.ListProperties.CheckBoxDataMember = "";
            this.cmbFilter.ListProperties.DataSource = null;
            this.cmbFilter.ListProperties.DisplayMember = "";
            this.cmbFilter.Location = new System.Drawing.Point(-1, -1);
            this.cmbFilter.Name = "cmbFilter";
            this.cmbFilter.SetDropDownOffset(0);
            this.cmbFilter.Size = new System.Drawing.Size(218, 22);
            this.cmbFilter.TabIndex = 20;
            this.cmbFilter.Text = "Search";
            this.cmbFilter.TextChanged += new System.EventHandler(this.cmbFilter_TextChanged);
            this.cmbFilter.Enter += new System.EventHandler(this.cmbFilter_Enter);
            this.cmbFilter.Leave += new System.EventHandler(this.cmbFilter_Leave);
            // 
            // treeFiles
            // 
            this.treeFiles.Border.Style = Nevron.UI.BorderStyle3D.Flat;
            this.treeFiles.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.treeFiles.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeFiles.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.treeFiles.HideSelection = false;
            this.treeFiles.ImageIndex = 0;
            this.treeFiles.ImageList = this.iconList;
            this.treeFiles.LineColor = System.Drawing.Color.FromArgb(127, 127, 127);
            this.treeFiles.Location = new System.Drawing.Point(0, 48);
            this.treeFiles.SetMultiSelect(false);
            this.treeFiles.Name = "treeFiles";
            this.treeFiles.SelectedImageIndex = 0;
            this.treeFiles.SetSelectedNodes(((System.Collections.ArrayList)(resources.GetObject("treeFiles.SelectedNodes"))));
            this.treeFiles.Size = new System.Drawing.Size(214, 464);
            this.treeFiles.TabIndex = 1;
            this.treeFiles.UseCustomScrollBars = false;
            this.treeFiles.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeFiles_BeforeExpand);
            this.treeFiles.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeFiles_NodeMouseClick);
            // 
            // lnRightCodeExplorer
            // 
            this.lnRightCodeExplorer.BackColor = System.Drawing.Color.Transparent;
            this.lnRightCodeExplorer.Dock = System.Windows.Forms.DockStyle.Right;
            this.lnRightCodeExplorer.ThumbLength = 40;
            this.lnRightCodeExplorer.Expandable = false;
            this.lnRightCodeExplorer.ScrollPosition = 0;
            this.lnRightCodeExplorer.LineColor = System.Drawing.Color.FromArgb(180, 180, 180);
            this.lnRightCodeExplorer.LineStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            this.lnRightCodeExplorer.Thickness = 1;
            this.lnRightCodeExplorer.GalleryPanel = null;
            this.lnRightCodeExplorer.Location = new System.Drawing.Point(214, 26);
            this.lnRightCodeExplorer.Name = "lnRightCodeExplorer";
            this.lnRightCodeExplorer.Direction = ToggleState.Value1;
            this.lnRightCodeExplorer.Size = new System.Drawing.Size(1, 486);
            this.lnRightCodeExplorer.TabIndex = 19;
            this.lnRightCodeExplorer.TabStop = false;
            this.lnRightCodeExplorer.Text = "line1";
            // 
            // lblHeader
            // 
            this.lblHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblHeader.Location = new System.Drawing.Point(0, 0);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.ShowProfileOnly = false;
            this.lblHeader.ShowSelectedOnly = false;
            this.lblHeader.Size = new System.Drawing.Size(215, 26);
            this.lblHeader.TabIndex = 2;
            this.lblHeader.TabStop = false;
            this.lblHeader.HeaderText = null;
            // 
            // CodeExplorer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.treeFiles);
            this.Controls.Add(this.pnlFilter);
            this.Controls.Add(this.lnRightCodeExplorer);
            this.Controls.Add(this.lblHeader);
            this.Name = "CodeExplorer";
            this.Size = new System.Drawing.Size(215, 512);
            this.Load += new System.EventHandler(this.codeExplorer_Load);
            this.pnlFilter.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
