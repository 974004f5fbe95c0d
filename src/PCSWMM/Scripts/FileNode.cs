/*
 * Tree nodes for the script explorer. ProjectNode lists a project's Python files and other files.
 * FileNode shows one script and lists its parsed classes and functions as ClassNode and FuncNode
 * children. TagNode groups file nodes under a tag name. FileNode and ProjectNode start with a
 * single "dummy" child so the tree draws an expand glyph; their LoadChildren replaces it with real
 * children, restores the expanded state captured before clearing, and sets Loaded. ProjectNode
 * needs the static GetScriptInfo factory assigned before it can add any Python file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace PCSWMM.Scripts
{
    class FileNode : TreeNode
    {
        /// <summary>
        /// ScriptInfo this node was built from; File and LoadChildren both read through it.
        /// </summary>
        private ScriptInfo info;

        internal ScriptFile File => this.info.File;

        /// <summary>
        /// Stays false until LoadChildren has replaced the placeholder child.
        /// </summary>
        internal bool Loaded = false;

        internal FileNode(ScriptInfo info)
        {
            this.info = info;
            // Name is the key that TreeNodeCollection lookups use, such as TagNode.Contains and
            // the indexer in TagNode.RemoveFile, so it must equal the file name.
            this.Text = this.Name = this.File.Name;
            this.Loaded = false;

            this.SelectedImageIndex = 1;
            this.ImageIndex = 1;

            // The script text is loaded now because the next test needs it to decide whether this
            // node gets an expand glyph.
            this.File.LoadScript();
            // This is a plain substring test: any occurrence of "class " or "def " in the text
            // adds the placeholder, and a null script adds none.
            if (this.File.Script != null && (this.File.Script.Contains("class ") || this.File.Script.Contains("def ")))
            {
                // Placeholder only; LoadChildren clears it before adding class and function nodes.
                this.Nodes.Add("dummy");
            }
        }

        /// <summary>
        /// Parses the script at most once, guarded by GetIsParsed. LoadChildren does not parse; it
        /// reads File.classes and File.functions as they stand.
        /// </summary>
        internal void CheckInfo()
        {
            if (this.info.File != null)
            {
                if (!this.info.File.GetIsParsed())
                {
                    this.info.File.ParseScript();
                }
            }
        }

        internal void LoadChildren()
        {
            // The file may have been renamed since construction, so the label and lookup key are
            // refreshed first.
            if (this.Name != this.File.Name)
            {
                this.Text = this.Name = this.File.Name;
            }

            // The expanded state is captured before Clear and handed back after the rebuild, so
            // reloading does not collapse the branches the user had open.
            var expanedNodes = ScriptEditorHelper.GetExpandedNodes(this);
            this.Nodes.Clear();
            // Classes are added before top-level functions, and that is the order they appear
            // under the file.
            foreach (var item in this.info.File.classes)
            {
                addClassNode(this, item);
            }
            foreach (var func in this.info.File.functions)
            {
                addFuncNode(this,func);
            }

            ScriptEditorHelper.SetExpandedNodes(this, expanedNodes);
            this.Loaded = true;
        }
        void addFuncNode(TreeNode node, PyFunction item)
        {
            node.Nodes.Add(new FuncNode(this.File, item));
        }
        /// <summary>
        /// Recurses so that each class node holds its nested classes first, then its own functions.
        /// </summary>
        void addClassNode(TreeNode node, PyClass item)
        {
            var classNode = new ClassNode(this.File, item);
            node.Nodes.Add(classNode);

            foreach (var sub in item.SubClasses)
            {
                addClassNode(classNode, sub);
            }

            foreach (var func in item.Functions)
            {
                addFuncNode(classNode, func);
            }

        }
    }

    /// <summary>
    /// Reuses TagNode's label setup but uses its own icon and lazily loads the project's files.
    /// </summary>
    class ProjectNode : TagNode
    {
        internal bool Loaded = false;

        internal TPyProject Project { get; private set; }

        /// <summary>
        /// Static factory shared by every ProjectNode. addPythonFile invokes it without a null
        /// check, so it must be assigned before any Python file is added.
        /// </summary>
        internal static Func<ScriptFile, ScriptInfo> GetScriptInfo;
        
        /// <summary>
        /// One-shot callback that AddOneFile uses when selectFile is false. It is cleared at the
        /// end of AddOneFile but left set by that method's early returns.
        /// </summary>
        internal Action<FileNode> SelectFile;

        internal ProjectNode(TPyProject pyProject) : base(pyProject.Name)
        {
            this.Project = pyProject;
            this.Name = this.Text = pyProject.Name;

            this.SelectedImageIndex = 4;
            this.ImageIndex = 4;
            // Placeholder so the tree shows an expand glyph before LoadChildren runs.
            this.Nodes.Add("dummy");
        }

        /// <summary>
        /// Python files are inserted through addPythonFileNode and other files through
        /// addOtherFileNode, so FileNodes stay grouped ahead of other entries and each group is in
        /// text order.
        /// </summary>
        internal void LoadChildren()
        {
            var expanedNodes = ScriptEditorHelper.GetExpandedNodes(this);
            this.Nodes.Clear();
            foreach (var temp in this.Project.PyFiles.Values)
            {
                addPythonFile(temp, this.addPythonFileNode);
            }

            foreach (var otherFile in this.Project.OtherFileNames)
            {
                addOtherFile(otherFile, this.addOtherFileNode);
            }
            ScriptEditorHelper.SetExpandedNodes(this, expanedNodes);
            this.Loaded = true;
        }
        /// <summary>
        /// Builds the node through GetScriptInfo and CreateNode and marks the startup file in bold.
        /// It returns null when CreateNode gives a node that is not a FileNode, although the node
        /// has still been inserted.
        /// </summary>
        FileNode addPythonFile(ScriptFile temp, Action<TreeNode> addFile)
        {
            var node = GetScriptInfo(temp).CreateNode();
            if (AppHelpers.EqualsIgnoreCaseTrimmed(temp.FilePath, this.Project.StartupFilepath))
            {
                node.NodeFont = CodeExplorer.BoldFont;
            }
            addFile(node);
            return node as FileNode;
        }
        /// <summary>
        /// Copies a file from outside the project into the project location, asking before it
        /// overwrites. If a node for that file already exists, that node is selected; otherwise the
        /// file is registered with the project and a node is inserted.
        /// </summary>
        internal void AddOneFile(string filepath, bool selectFile)
        {
            var projectFilePath = this.Project.GetFilePath(filepath);
            var filename = System.IO.Path.GetFileName(filepath);
            // Unequal paths (an ordinal comparison, so a difference in letter case counts) mean
            // the source is not already the project copy.
            if (filepath != projectFilePath)
            {
                if (System.IO.File.Exists(projectFilePath))
                {
                    // When the target already exists, any answer other than Yes aborts with
                    // nothing copied or added.
                    if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("1302"), filename), MessageButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) != Utility.DlgResult.Yes)
                    {
                        return;
                    }
                }
                System.IO.File.Copy(filepath, projectFilePath, true);
            }

            // Duplicate check. Plain file nodes keep their full path in Tag, and FileNodes expose
            // it through File.FilePath, so both forms are tested.
            foreach (TreeNode node in this.Nodes)
            {

                if (node.Tag?.ToString() == projectFilePath)
                {

                    if (selectFile && node != null)
                    {
                        TreeView.SelectedNode = node;
                    }
                    return;
                }
                if (node is FileNode fileNode && fileNode.File.FilePath == projectFilePath)
                {

                    if (selectFile && node != null)
                    {
                        TreeView.SelectedNode = node;
                    }
                    return;
                }
            }

            TreeNode nodeToSelect;
            // The extension test ignores case. A Python file is registered by file name only and
            // then looked up again, so a null lookup yields no node.
            if (System.IO.Path.GetExtension(filepath).ToLower() == ".py")
            {
                this.Project.AddPythonFile(filename, true);
                var file = this.Project.GetPythonFile(filename);
                nodeToSelect = file == null ? null : addPythonFile(file, this.addPythonFileNode);
            }
            else
            {
                this.Project.AddFile(filepath, true);
                nodeToSelect = addOtherFile(filepath, this.addOtherFileNode);
            }
            // With selectFile set, the tree selection moves to the new node; otherwise only a
            // FileNode is passed to the SelectFile callback.
            if (nodeToSelect != null)
            {
                if (selectFile)
                {
                    TreeView.SelectedNode = nodeToSelect;
                }
                else if (this.SelectFile != null)
                {
                    if (nodeToSelect is FileNode fileNode)
                    {
                        SelectFile(fileNode);
                    }
                }
            }

            this.SelectFile = null;
        }
        /// <summary>
        /// Keeps FileNodes first, in text order, by inserting before the first node that is not a
        /// FileNode or whose Text sorts after the new one. Example: with [a.py, c.py, notes.txt],
        /// b.py goes in at index 1.
        /// </summary>
        void addPythonFileNode(TreeNode nodeToAdd)
        {
            int index = 0;
            while (index < this.Nodes.Count)
            {
                if (!(this.Nodes[index] is FileNode) || string.Compare(this.Nodes[index].Text, nodeToAdd.Text) > 0)
                {
                    break;
                }
                index++;
            }
            this.Nodes.Insert(index, nodeToAdd);
        }
        /// <summary>
        /// Skips every FileNode and inserts before the first other node whose Text sorts after the
        /// new one. Example: with [a.py, data.csv, z.txt], m.txt goes in at index 2. string.Compare
        /// here uses the current culture.
        /// </summary>
        void addOtherFileNode(TreeNode nodeToAdd)
        {
            int index = 0;
            while (index < this.Nodes.Count)
            {
                if (!(this.Nodes[index] is FileNode) && string.Compare(this.Nodes[index].Text, nodeToAdd.Text) > 0)
                {
                    break;
                }
                index++;
            }
            this.Nodes.Insert(index, nodeToAdd);
        }
        /// <summary>
        /// Returns null, and adds nothing, for an empty name, for the project file itself, or for a
        /// path that does not exist on disk.
        /// </summary>
        TreeNode addOtherFile(string otherFile, Action<TreeNode> addNode)
        {
            if (string.IsNullOrEmpty(otherFile))
            {
                return null;
            }
            var fileName = this.Project.GetFilePath(otherFile);
            if (fileName != this.Project.ProjectFilepath)
            {
                if (System.IO.File.Exists(fileName))
                {
                    TreeNode tn;
                    // A PYB file gets a FileNode, so it behaves like a script node and can be
                    // shown in bold as the startup file. Any other file gets a plain TreeNode.
                    if (PybFile.Instance.IsPyb(fileName))
                    {
                        tn = new FileNode(new ScriptInfo(new ScriptFile(fileName, this.Project)));
                        tn.SelectedImageIndex = 6;
                        tn.ImageIndex = 6;
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(fileName, this.Project.StartupFilepath))
                        {
                            tn.NodeFont = CodeExplorer.BoldFont;
                        }
                    }
                    else
                    {
                        tn = new TreeNode();
                        tn.SelectedImageIndex = 5;
                        tn.ImageIndex = 5;
                    }
                    // The resolved full path is kept in Tag, and both AddOneFile's duplicate check
                    // and Rename read it back from there.
                    tn.Tag = fileName;
                    tn.Name = tn.Text = System.IO.Path.GetFileName(otherFile);
                    addNode(tn);
                    return tn;
                }
            }
            return null;
        }
        /// <summary>
        /// The path comes from Tag through an as-cast, so a node without a string Tag passes null
        /// to Project.RemoveFile.
        /// </summary>
        internal void RemoveFile(TreeNode fileNode)
        {
            var p = (fileNode.Tag as string);
            fileNode.Remove();
            this.Project.RemoveFile(p);
        }
        /// <summary>
        /// Renames the project, then moves each child's path into the new ProjectFolder while
        /// keeping its file name. Each FileNode's file is handed to renameOneFile together with its
        /// name from before the move.
        /// </summary>
        internal void Rename(string name, Action<ScriptFile, string> renameOneFile)
        {
            this.Project.Rename(name);
            this.Name = this.Text = this.Project.Name;
            foreach (var item in this.Nodes)
            {
                if (item is FileNode fn)
                {
                    // The old name is captured before SetFilePath changes it, so the callback can
                    // still find the old entry.
                    var n = fn.File.Name;
                    fn.File.SetFilePath(System.IO.Path.Combine(this.Project.ProjectFolder, System.IO.Path.GetFileName(fn.File.FilePath)));

                    renameOneFile(fn.File, n);
                    if (fn.Text != fn.File.Name)
                    {
                        fn.Text = fn.Name = fn.File.Name;
                    }
                }
                else if (item is TreeNode tn)
                {
                    if(tn.Tag is string path)
                    {
                        tn.Tag = System.IO.Path.Combine(this.Project.ProjectFolder, System.IO.Path.GetFileName(path));

                    }
                }
            }
        }
        /// <summary>
        /// Expands the project first, then selects the first FileNode whose file is the same object
        /// or has an equal FilePath. If nothing matches, the selection is left unchanged.
        /// </summary>
        internal void SelectFileNode(ScriptFile template)
        {
            if (!IsExpanded)
            {
                Expand();
            }
            foreach (var item in this.Nodes)
            {
                if (item is FileNode fn && (fn.File == template || fn.File.FilePath == template.FilePath))
                {
                    TreeView.SelectedNode = fn;
                    return;
                }
            }
            
        }
        /// <summary>
        /// Rebuilds the project's treeNodes with Python files whose name contains filter (case-insensitive) or that
        /// carry it as a tag; an empty filter leaves the list empty.
        /// </summary>
        internal void Hit(string filter)
        {
            this.Project.treeNodes.Clear();
            if (string.IsNullOrEmpty(filter))
            {
                return;
            }

            // An unexpanded project holds only the placeholder, so a child count that differs from
            // the project's file count triggers a reload before filtering.
            if (this.Nodes.Count != this.Project.PyFiles.Count + this.Project.OtherFileNames.Count)
            {
                LoadChildren();
            }

            foreach (var item in this.Nodes)
            {
                if(item is FileNode fn)
                {
                    // The name match is an ordinal, case-insensitive substring test; HasTag is an
                    // alternative way for a file to match.
                    if(fn.File.Name.IndexOf(filter,StringComparison.OrdinalIgnoreCase) >= 0 || fn.File.HasTag(filter))
                    {
                        this.Project.treeNodes.Add(fn);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Groups file or project nodes under a tag label; each child's Name is its lookup key.
    /// </summary>
    class TagNode : TreeNode
    {
        internal TagNode(string tagName)
        {
            this.Text = this.Name = tagName;

            this.SelectedImageIndex = 0;
            this.ImageIndex = 0;
        }
        internal bool Contains(string fileName)
        {
            // TreeNodeCollection key lookups ignore case, so "A.py" and "a.py" count as the same
            // child.
            return this.Nodes.ContainsKey(fileName);
        }

        internal TreeNode AddFile(ScriptInfo info)
        {
            TreeNode treeNode = info.CreateNode();
            TagNode.AddFile(this.Nodes, treeNode, false);
            return treeNode;
        }

        /// <summary>
        /// Sorted insertion that places a new node after any existing node with equal Text.
        /// Example: with [a, c], adding b lands at index 1 and adding c at index 2. When
        /// projectOnly is true, the scan also stops at the first node that is not a ProjectNode.
        /// </summary>
        internal static void AddFile(TreeNodeCollection Nodes, TreeNode nodeToAdd, bool projectOnly = false)
        {
            int num = 0;
            while (num < Nodes.Count && !(projectOnly && !(Nodes[num] is ProjectNode)) && string.Compare(Nodes[num].Text, nodeToAdd.Text) <= 0)
            {
                num++;
            }
            Nodes.Insert(num, nodeToAdd);
        }

        internal void RemoveFile(ScriptInfo info)
        {
            // Looks the child up by file name; a missing key gives null, and then neither delete
            // branch runs.
            var node = Nodes[info.File.Name];

            if (node is FileNode fn)
            {
                info.DeleteNode(fn);
            }
            else if (node is ProjectNode pj)
            {
                info.DeleteNode(pj);
            }
            
            // A tag node left with no children removes itself from the tree.
            if (this.Nodes.Count == 0)
            {
                this.Remove();
            }
        }
    }
    class ClassNode : TreeNode
    {
        internal ScriptFile Script { get; private set; }
        PyClass classDef;
        /// <summary>
        /// Read from the PyClass each time it is accessed, so it reflects the class definition's
        /// current line.
        /// </summary>
        internal int Line => classDef.Line;

        internal ClassNode(ScriptFile owner, PyClass pyClass)
        {
            this.classDef = pyClass;
            this.Script = owner;
            this.Text = this.Name = pyClass.Name;

            this.SelectedImageIndex = 2;
            this.ImageIndex = 2;
            // Each node gets its own italic Font instance built from the control default font.
            this.NodeFont = new System.Drawing.Font(Control.DefaultFont, System.Drawing.FontStyle.Italic);
        }
    }
    class FuncNode : TreeNode
    {
        internal ScriptFile Script { get; private set; }
        PyFunction functionDef;
        internal int Line => functionDef.Line;

        internal FuncNode(ScriptFile owner, PyFunction pyFunction)
        {
            this.functionDef = pyFunction;
            this.Script = owner;
            // Name holds the bare function name for key lookups, while Text adds "()" for display
            // only.
            this.Name = pyFunction.Name;
            this.Text = pyFunction.Name + "()";

            this.SelectedImageIndex = 3;
            this.ImageIndex = 3;
            this.NodeFont = new System.Drawing.Font(Control.DefaultFont, System.Drawing.FontStyle.Italic);
        }
    }
}
