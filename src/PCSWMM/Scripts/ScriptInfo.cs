/*
 * Ties one script file to every tree-view node that shows it, so refresh, rename, delete and
 * search act on all of them at once. CreateNode picks the node kind from the file: a ProjectNode
 * for a TPyProject, a FileNode with image 6 and the path as tag for a pyb file, and a plain
 * FileNode otherwise. It then records the node in the nodes list. DeleteNode and Delete detach
 * nodes from both the list and the tree. The constructor writes itself into the file's scriptInfo,
 * making the link two-way, and CompareTo orders instances by file name.
 */
using IronPython.Runtime;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PCSWMM.Scripts
{
    [DebuggerDisplay("{File?.Name}")]
    class ScriptInfo : IComparable
    {
        /// <summary>
        /// Nodes made by CreateNode, in creation order; the First lookups return the earliest
        /// match.
        /// </summary>
        private readonly List<System.Windows.Forms.TreeNode> nodes;
        /// <summary>
        /// 源文件
        /// </summary>
        internal readonly ScriptFile File;

        internal ScriptInfo(ScriptFile file)
        {
            this.File = file;
            this.nodes = new List<System.Windows.Forms.TreeNode>();
            // Back-reference from the file. A later ScriptInfo built for the same file replaces
            // it.
            file.scriptInfo = this;
        }

        internal System.Windows.Forms.TreeNode CreateNode()
        {
            System.Windows.Forms.TreeNode node;
            TPyProject project = File as TPyProject;
            if (project != null)
                node = new ProjectNode(project);
            else if (PybFile.Instance.IsPyb(File.FilePath))
            {
                node = new FileNode(this);
                node.Tag = File.FilePath;
                // Image 6 is used for both the normal and the selected state.
                node.SelectedImageIndex = node.ImageIndex = 6;
                node.Name = node.Text = File.Name;
            }
            else
                node = new FileNode(this);

            nodes.Add(node);

            return node;
        }

        /// <summary>
        /// Removes the node from this list and from its tree. A node that is not in the list is
        /// still detached from the tree.
        /// </summary>
        internal void DeleteNode(System.Windows.Forms.TreeNode node)
        {
            nodes.Remove(node);
            node.Remove();
        }

        /// <summary>
        /// With the default mode, returns the first node that is expanded or has an expanded
        /// parent. With any other mode, a node that is not a FileNode, or whose file has no
        /// project, matches at once whatever its expansion. Returns null when nothing matches.
        /// </summary>
        internal System.Windows.Forms.TreeNode First(ViewMode mode)
        {
            return nodes.FirstOrDefault(treeNode =>
            {
                if (mode != default(ViewMode))
                {
                    FileNode fnode = treeNode as FileNode;
                    if (fnode == null || fnode.File.GetProject() == null)
                        return true;
                }
                return treeNode.IsExpanded || (treeNode.Parent != null && treeNode.Parent.IsExpanded);
            });
        }

        internal System.Windows.Forms.TreeNode FirstVisible()
        {
            return nodes.FirstOrDefault(treeNode => treeNode.IsVisible);
        }

        internal System.Windows.Forms.TreeNode FirstExpanded()
        {
            // Stricter than First: the node must be visible and expanded and have an expanded
            // parent, so a root node never matches.
            return nodes.FirstOrDefault(treeNode => treeNode.IsVisible && treeNode.IsExpanded && treeNode.Parent != null && treeNode.Parent.IsExpanded);
        }

        /// <summary>
        /// Re-parses the file, then rebuilds the children of nodes already loaded. An unloaded
        /// FileNode gets one "dummy" child when the file has any class or function, so it shows as
        /// expandable. It loses its children when the file has none.
        /// </summary>
        internal void Refresh()
        {
            File.ParseScript();

            foreach (System.Windows.Forms.TreeNode node in nodes.Where(treeNode => (treeNode as FileNode)?.Loaded == true || (treeNode as ProjectNode)?.Loaded == true))
            {
                FileNode fnode = node as FileNode;
                if (fnode != null)
                    fnode.LoadChildren();
                else
                {
                    ProjectNode pnode = node as ProjectNode;
                    if (pnode != null)
                        pnode.LoadChildren();
                }
            }

            foreach (System.Windows.Forms.TreeNode node in nodes.Where(treeNode => (treeNode as FileNode)?.Loaded == false))
            {
                FileNode fnode = node as FileNode;
                if (fnode != null)
                {
                    if (File.classes.Count > 0 || File.functions.Count > 0)
                    {
                        if (fnode.Nodes.Count == 0)
                            fnode.Nodes.Add("dummy");
                    }
                    else
                    {
                        if (fnode.Nodes.Count > 0)
                            fnode.Nodes.Clear();
                    }
                }
            }
        }

        internal void Rename()
        {
            foreach (System.Windows.Forms.TreeNode node in nodes)
            {
                node.Text = File.Name;
            }
        }

        /// <summary>
        /// Only direct children are searched, and only the first child per node whose Text is
        /// oldName is renamed. Its Name key follows only if it equalled oldName, which keeps
        /// DeleteProjectFile's key lookup matching.
        /// </summary>
        internal void RenameProjectFile(string oldName, string newName)
        {
            if (oldName == newName)
                return;

            foreach (System.Windows.Forms.TreeNode node in nodes)
            {
                foreach (System.Windows.Forms.TreeNode subNode in node.Nodes)
                {
                    if (subNode.Text == oldName)
                    {
                        subNode.Text = newName;
                        if (subNode.Name == oldName)
                            subNode.Name = newName;
                        break;
                    }
                }
            }
        }

        internal void Delete()
        {
            foreach (System.Windows.Forms.TreeNode node in this.nodes)
            {
                // A node that is its parent's only child removes the parent along with it, so no
                // empty parent node is left.
                if (node.Parent != null && node.Parent.Nodes.Count == 1)
                    node.Parent.Remove();
                else
                    node.Remove();
            }
            this.nodes.Clear();
        }

        internal void AddProjectFile(string filepath)
        {
            foreach (System.Windows.Forms.TreeNode node in nodes)
            {
                ProjectNode pnode = node as ProjectNode;
                if (pnode != null && pnode.Loaded)
                    pnode.AddOneFile(filepath, false);
            }
        }

        internal void DeleteProjectFile(string fileName)
        {
            foreach (System.Windows.Forms.TreeNode node in nodes)
            {
                // Looks up by the node key (Name), not by Text; the string indexer gives null when
                // no key matches.
                System.Windows.Forms.TreeNode subNode = node.Nodes[fileName];
                if (subNode != null)
                    subNode.Remove();
            }
        }

        /// <summary>
        /// Matches Text among direct children and returns the first FileNode's file, or null.
        /// </summary>
        internal ScriptFile GetProjectFile(string name)
        {
            foreach (System.Windows.Forms.TreeNode node in nodes)
            {
                foreach (System.Windows.Forms.TreeNode subNode in node.Nodes)
                {
                    if (subNode != null && subNode.Text == name)
                    {
                        FileNode fnode = subNode as FileNode;
                        if (fnode != null)
                            return fnode.File;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Orders by file name with culture-sensitive string.Compare. A target that is not a
        /// ScriptInfo, including null, gives -1, and so does any exception thrown while comparing.
        /// </summary>
        public int CompareTo(object target)
        {
            try
            {
                ScriptInfo my = target as ScriptInfo;
                if (my != null)
                {
                    return string.Compare(this.File.Name, my.File.Name);
                }
                else
                    return -1;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Matches when text occurs in the file name, ignoring case, or when the file has that tag.
        /// For a project shown by exactly one ProjectNode, that node searches its contents. The
        /// method then reports a hit when the project's treeNodes list is non-empty.
        /// </summary>
        internal bool Hit(string text)
        {
            if (File.Name.IndexOf(text, System.StringComparison.OrdinalIgnoreCase) >= 0)
                return true;
            if (this.File.HasTag(text))
                return true;

            TPyProject pfile = File as TPyProject;
            if (pfile != null)
            {
                if (this.nodes != null)
                {
                    if (this.nodes.Count == 1)
                    {
                        ProjectNode pnode = this.nodes[0] as ProjectNode;
                        if (pnode != null)
                        {
                            pnode.Hit(text);
                            if (pfile.treeNodes.Count > 0)
                                return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
