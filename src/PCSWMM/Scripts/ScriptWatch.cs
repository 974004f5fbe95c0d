/*
 * Shows script variables as an expandable tree that can be refreshed from the owner's execution
 * context. Each watched expression is a root VariableNode, tracked in a dictionary by the text the
 * user entered. Refresh either resolves the value directly, splitting dotted names, or, under
 * Python.NET, hands the node to ScriptExec.RefreshNode with a callback into updateNode. Members
 * load lazily: a "Loading..." placeholder child makes a node expandable, and expanding it replaces
 * the placeholder with member nodes. Node methods marshal through TreeView.Invoke because
 * refreshes can arrive off the UI thread, and text that changes between refreshes turns red.
 */
using Nevron.GraphicsCore;
using Nevron.UI.WinForm.Commands;
using Nevron.UI.WinForm.Controls;
using Python.Runtime;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace PCSWMM.Scripts
{
    public partial class ScriptWatch : UserControl
    {
        /// <summary>
        /// Set to the most recently constructed panel in the constructor, so a later construction
        /// replaces it.
        /// </summary>
        internal static ScriptWatch Instance;

        /// <summary>
        /// Supplies the execution context, the word under the cursor and the hide action; the
        /// null-conditional calls make those commands do nothing while no owner is set.
        /// </summary>
        IScriptHost _owner;
        internal IScriptHost Owner { get => _owner; set => _owner = value; }

        /// <summary>
        /// Keys use the default case-sensitive comparer, so "Foo" and "foo" are two separate
        /// watches, unlike the case-insensitive lookup in GetSubNodes.
        /// </summary>
        readonly Dictionary<string, VariableNode> variables;
        /// <summary>
        /// Returns a new list each call, so changing it does not change the watched set.
        /// </summary>
        internal List<VariableNode> Variables => variables.Values.ToList();
        static internal List<Type> IgnoredTypes = new List<Type>
        {
            typeof(int),
            typeof(long),
            typeof(float),
            typeof(double),
            typeof(bool),
        };

        static internal Dictionary<Type, String[]> IgnoredMembers = new Dictionary<Type, string[]>
        {
            { typeof(string), new[]{ "Empty", "Chars" } },
            { typeof(string[]), new[]{ "SyncRoot" } },
        };

        /// <summary>
        /// Null while no owner is set; Refresh reads context.UsePythonNet before anything else, so
        /// refreshing needs an owner with a context.
        /// </summary>
        IScriptContext execContext => Owner?.ExecContext;

        public ScriptWatch()
        {
            Instance = this;
            InitializeComponent();

            lblHeader.ForeColor = FormMain.darkGrayColor;
            BackColor = NUIManager.Palette.Window;

            variables = new Dictionary<string, VariableNode>();

            // The arrow icon is rotated 90 degrees and flipped horizontally to point the way the
            // hide button acts; the icon's second output is discarded.
            Image ImageRotated = ProjectControl.CreateArrowIcon(true, out _);
            ImageRotated.RotateFlip(RotateFlipType.Rotate90FlipX);
            cmdHideWatch.Properties.ImageInfo.Image = ImageRotated;

            treeWatch.AfterExpand += treeWatch_AfterExpand;
            treeWatch.KeyDown += treeWatch_KeyDown;
            treeWatch.DragEnter += treeWatch_DragEnter;
            treeWatch.DragDrop += treeWatch_DragDrop;
            // Must run after BackColor is taken from the palette so the tree blends with the
            // panel.
            treeWatch.BackColor = this.BackColor;
            UpdateStrings();
        }

        internal void UpdateStrings()
        {
            lblHeader.Text = StringTable.GetLocalizedString("10221");

            // Each tooltip is a bold localized title, a blank line, then a localized description.
            cmdHideWatch.Properties.TooltipText = $"<b>{StringTable.GetLocalizedString("10196")}</b><br/><br/>" +
                                                  StringTable.GetLocalizedString("10197");

            cmdAddWatch.Properties.TooltipText = $"<b>{StringTable.GetLocalizedString("10217")}</b><br/><br/>" +
                                                 StringTable.GetLocalizedString("10218");

            cmdRemoveWatch.Properties.TooltipText = $"<b>{StringTable.GetLocalizedString("10219")}</b><br/><br/>" +
                                                  StringTable.GetLocalizedString("10220");
        }

        internal void SetHeaderHeight(int height)
        {
            // Auto sizing is switched off first so the decorator keeps the explicit height given
            // here.
            pnlHeader.SetAutoSizeEnabled(false);
            pnlHeader.Height = height;
        }

        private void cmdAddWatch_Click(object sender, EventArgs e)
        {
            // Nothing is added when the owner reports no word; Add also ignores names that are
            // already watched.
            var curr = Owner?.GetCurrentWord();
            if (!string.IsNullOrEmpty(curr))
                Add(curr);
        }

        private void cmdRemoveWatch_Click(object sender, EventArgs e)
        {
            var node = treeWatch.SelectedNode;
            if (node != null)
            {
                // Only root nodes are keys in the dictionary, so only they are removed from it.
                if (node.Parent == null)
                    variables.Remove(node.Name);
                treeWatch.Nodes.Remove(node);
            }
        }

        private void cmdHideWatch_Click(object sender, CommandEventArgs e)
        {
            Owner?.HideWatch();
        }

        void treeWatch_AfterExpand(object sender, TreeViewEventArgs e)
        {
            // Expanding a node that still holds the placeholder makes updateNode load its members
            // for the first time.
            if (e.Node is VariableNode node)
                node.Refresh(execContext);
        }

        void treeWatch_KeyDown(object sender, KeyEventArgs e)
        {
            // The placeholder is a plain TreeNode, so selecting it and pressing Delete does
            // nothing.
            if (e.KeyCode == Keys.Delete && treeWatch.SelectedNode is VariableNode node)
            {
                if (node.Parent == null)
                    variables.Remove(node.Name);
                treeWatch.Nodes.Remove(node);
            }
        }

        private void treeWatch_DragEnter(object sender, DragEventArgs e)
        {
            // Any drag carrying string data is accepted with whatever effect the source allows;
            // anything else is refused.
            e.Effect = e.Data.GetData(typeof(string)) != null ? e.AllowedEffect : DragDropEffects.None;
        }

        private void treeWatch_DragDrop(object sender, DragEventArgs e)
        {
            // A dropped "a.b" becomes one root watch, resolved member by member when refreshed.
            if (e.Data.GetData(typeof(string)) is string text)
                Add(text);
        }

        internal void UpdateScheme()
        {
            pnlHeader.BackColor = NUIManager.Palette.Control;
            lnOverOutputHeader.LineColor = NUIManager.Palette.ControlBorder;
            // The separator is repainted explicitly so the new line colour shows at once.
            lnOverOutputHeader.Refresh();
        }

        internal void Add(string str)
        {
            if (!variables.ContainsKey(str))
            {
                // The node is added to the tree before Refresh so TreeView is set when its text
                // and children are updated.
                variables[str] = new VariableNode(str);
                treeWatch.Nodes.Add(variables[str]);
                variables[str].Refresh(execContext);
            }
        }

        internal void ResetValues()
        {
            // Clears each root's cached value, Python item, children and red highlight, so the
            // next Refresh reads everything afresh from the context.
            foreach (var variable in variables.Values)
                variable.Reset();
        }

        internal void RefreshValues()
        {
            foreach (var variable in variables.Values)
                variable.Refresh(execContext);
        }

        /// <summary>
        /// A watched variable or member; Name is the member name, or the whole typed expression for
        /// a root.
        /// </summary>
        internal class VariableNode : TreeNode
        {
            /// <summary>
            /// One placeholder per node; ContainsDummy is true while it is attached anywhere, which
            /// EnsureDummy narrows to this node.
            /// </summary>
            private readonly TreeNode dummy;
            internal bool ContainsDummy => dummy.Parent != null;

            /// <summary>
            /// value is the last resolved object, data holds the TNameSpaceItem wrapping a Python
            /// object.
            /// </summary>
            public object value;
            public object data;
            public string datatype;

            /// <summary>
            /// Stays false until the first text is applied, so a first value is never shown as
            /// changed.
            /// </summary>
            private bool checkTextColor;
            internal VariableNode(string name)
            {
                Text = Name = name;
                Tag = name;
                dummy = new TreeNode("Loading...");
            }

            internal void Reset()
            {
                value = null;
                data = null;
                datatype = null;
                checkTextColor = false;
                ForeColor = Color.Black;
                Collapse();
                Text = Name;
                Nodes.Clear();
            }

            /// <summary>
            /// Joins ancestor names with dots: node "c" under "b" under root "a" gives "a.b.c"; a
            /// root typed as "x.y" stays whole, so its child "z" gives "x.y.z".
            /// </summary>
            public string GetExpr()
            {
                var retstr = Name;
                var p = Parent;
                while (p != null)
                {
                    retstr = p.Name + "." + retstr;
                    p = p.Parent;
                }
                return retstr;
            }

            internal Dictionary<string, VariableNode> GetSubNodes()
            {
                // The first child wins when names differ only in case; the placeholder is skipped
                // because it is not a VariableNode.
                var dict = new Dictionary<string, VariableNode>(StringComparer.OrdinalIgnoreCase);
                foreach (var node in Nodes)
                {
                    var current = node as VariableNode;
                    if (current != null && !dict.ContainsKey(current.Name))
                        dict.Add(current.Name, current);
                }
                return dict;
            }

            internal void Refresh(IScriptContext context)
            {
                //Load in the value when pythonNet is present. 
                if (context.UsePythonNet && value == null && Level == 0)
                {
                    // Under Python.NET only an unresolved root looks itself up by its full name; a
                    // Python result updates an existing item or gets a new one.
                    context.TryGetValue(Name, out value);
                    if (value as PyObject != null)
                    {
                        if (data is TNameSpaceItem pyitem)
                        {
                            pyitem.Value = value;
                        }
                        else
                        {
                            // A root named "pcpy" keeps its raw value and gets no TNameSpaceItem.
                            if (!Name.Equals("pcpy"))
                            {
                                pyitem = new TNameSpaceItem(Name, Level);
                                pyitem.PyObject = value;
                                data = pyitem; 
                            }
                        }
                    }
                }

                // The Python route is taken for nodes with a Python item, a Python value, or an
                // unresolved root, so a root whose lookup found nothing is still handed to
                // ScriptExec.
                if (context.UsePythonNet && (data is TNameSpaceItem || value is PyObject || (value is null && Level == 0)))
                {
                    // The callback may run on a worker thread, so it reaches updateNode through
                    // the tree's Invoke when needed; its argument is ignored.
                    Action<object> action = (argv) =>
                    {
                        Action<IScriptContext> update = updateNode;
                        if (TreeView != null && TreeView.InvokeRequired)
                        {
                            TreeView.Invoke(update, context);
                        }
                        else
                        {
                            updateNode(context);
                        }
                    };
                    ((ScriptExec)context).RefreshNode(this, action);
                } 
                else
                {
                    // Only roots resolve here: "a.b.c" reads "a", then "b" and "c" through
                    // GetMember, each call given the whole name; children keep the values set by
                    // their parent.
                    if (Parent == null)
                    {
                        var sepobj = Name.Split('.');
                        if (!sepobj.Any()) return;
                        context.TryGetValue(sepobj[0], out value);
                        for (var i = 1; i < sepobj.Length; i++)
                        {
                            value = context.GetMember(Name, value, sepobj[i]);
                        }
                    }

                    updateNode(context);
                }


            }

            /// <summary>
            /// Python items update themselves; a null value shows just the name; an expanded node
            /// loads members or merges them; a collapsed node drops children and redraws its value.
            /// </summary>
            private void updateNode(IScriptContext context)
            {
                var item = data as TNameSpaceItem;
                if (item != null)
                {
                    item.UpdateNode(this);
                    return;
                }

                if (value == null)
                {
                    Text = Name;
                    return;
                }

                if (IsExpanded)
                {
                    if (dummy.Parent != null)
                        addVariable(context, value);
                    else
                        updateVariable(context, value);
                }
                else
                {
                    // Children are dropped so a collapsed node reloads members the next time it is
                    // expanded.
                    Nodes.Clear();
                    setValue(value, context, true);
                }
            }

            /// <summary>
            /// Text is set without a placeholder because the node is expanded and its members are
            /// merged right after.
            /// </summary>
            private void updateVariable(IScriptContext context, object value)
            {
                setValue(value, context, false);
                var subValues = context.GetMembers(Name, value);
                populateNodes(subValues, context);
            }

            /// <summary>
            /// Children {x, y} against members {y, z}: y is updated in place, x is removed, z is
            /// added; matched names are taken out of subValues so only new ones remain.
            /// </summary>
            private void populateNodes(IDictionary<string, object> subValues, IScriptContext context)
            {
                var nodesToRemove = new List<VariableNode>();
                foreach (var item in Nodes)
                {
                    if (item is VariableNode node)
                    {
                        if (subValues.ContainsKey(node.Name))
                        {
                            subValues.TryGetValue(node.Name, out var subOjb);
                            // Expanded children recurse so their own members stay current;
                            // collapsed ones only update their text.
                            if (node.IsExpanded)
                                node.updateVariable(context, subOjb);
                            else
                                node.setValue(subOjb, context, false);
                            subValues.Remove(node.Name);
                        }
                        else
                        {
                            nodesToRemove.Add(node);
                        }
                    }
                }

                if (nodesToRemove.Count > 0)
                    RemoveNodes(nodesToRemove);

                addVariables(subValues, context);
            }

            /// <summary>
            /// Removal is marshalled to the UI thread when called from a worker.
            /// </summary>
            internal void RemoveNodes(List<VariableNode> nodes)
            {
                if (TreeView != null && TreeView.InvokeRequired)
                {
                    Action<List<VariableNode>> action = removeNodes;
                    TreeView.Invoke(action, nodes);
                }
                else
                {
                    removeNodes(nodes);
                }
            }

            private void removeNodes(List<VariableNode> nodesToRemove)
            {
                if (nodesToRemove==null || !nodesToRemove.Any()) return;
                for (var i = 0; i < nodesToRemove.Count; i++)
                    Nodes.Remove(nodesToRemove[i]);
            }

            private void addVariables(IDictionary<string, object> subValues, IScriptContext context)
            {
                if (subValues.Count > 0)
                {
                    var addNodes = getVariableNodes(context, subValues);
                    AddNodes(addNodes);
                }
            }

            private void addVariable(IScriptContext context, object value)
            {
                // The placeholder goes first so it never stays beside the real member nodes.
                Nodes.Remove(dummy);
                var subValues = context.GetMembers(Name, value);
                addVariables(subValues, context);
            }

            private static List<VariableNode> getVariableNodes(IScriptContext context, IDictionary<string, object> subValues)
            {
                var addNodes = new List<VariableNode>();
                foreach (var kvp in subValues)
                {
                    var node = new VariableNode(kvp.Key);
                    addNodes.Add(node);
                    // Nodes are built with addDummy true, so any that have members get a
                    // placeholder and can expand lazily.
                    node.setValue(kvp.Value, context, true);
                }
                return addNodes;
            }

            internal void AddNodes(List<VariableNode> nodes)
            {
                Action action = () =>
                {
                    // An empty list changes nothing and skips the repaint.
                    if (nodes.Count > 0)
                    {
                        Nodes.AddRange(nodes.ToArray());
                        TreeView?.Refresh();
                    }
                };
                if (TreeView != null && TreeView.InvokeRequired)
                {
                    TreeView.Invoke(action);
                }
                else
                {
                    action();
                }
            }

            internal bool Expanded()
            {
                if (TreeView != null && TreeView.InvokeRequired)
                {
                    Func<bool> action = () => { return IsExpanded; };
                    var obj = TreeView.Invoke(action);
                    // Falls back to false when the marshalled call does not return a bool.
                    return obj is bool b && b;
                }

                return IsExpanded;
            }

            internal void SetText(string text)
            {
                if (TreeView != null && TreeView.InvokeRequired)
                {
                    Action<string> action = ApplyText;
                    TreeView.Invoke(action, text);
                }
                else
                {
                    ApplyText(text);
                }
            }

            private void setValue(object value, IScriptContext context, bool addDummy)
            {
                // Stored before anything else so setText formats the new value.
                this.value = value;

                var pyvalue = value as PyObject;
                if (pyvalue != null)
                {
                    var pyitem = data as TNameSpaceItem;
                    if (pyitem != null)
                    {
                        // The node's depth is copied onto the item whenever it differs.
                        if (pyitem.Level != Level)
                        {
                            pyitem.Level = Level;
                        }
                    }
                    else
                    {
                        pyitem = new TNameSpaceItem(Name, Level);
                        pyitem.PyObject = pyvalue;
                        data = pyitem;
                        // A node not yet in a tree gets Text directly, bypassing the change
                        // highlight; otherwise SetText marshals the update.
                        if (TreeView == null)
                            Text = pyitem.ToString();
                        else
                            SetText(pyitem.ToString());
                    }

                    ((ScriptExec)context).RefreshNode(this, null);

                    // Python values return before GetMembers; their children come from ScriptExec
                    // instead.
                    return;
                }

                var subValues = context.GetMembers(Name, value);
                setText(this, subValues, addDummy);
            }

            /// <summary>
            /// With members, a string shows as a = "hi" and others as a (value); without members it
            /// shows n = 5, and a bare Python object is replaced by the text "Python Object".
            /// </summary>
            private static void setText(VariableNode curr, IDictionary<string, object> subValues, bool addDummy)
            {
                if (subValues.Any())
                {
                    if (addDummy)
                        curr.Nodes.Add(curr.dummy);
                    curr.SetText(curr.value is string ? $"{curr.Name} = \"{curr.value}\""
                        : $"{curr.Name} ({curr.value})");
                }
                else
                {
                    if (curr.value is PyObject)
                        curr.value = "Python Object";
                    curr.SetText($"{curr.Name} = {curr.value}");
                }
            }

            internal void AddDummy()
            {
                // Attaching the placeholder is marshalled to the UI thread when called from a
                // worker.
                if (TreeView != null && TreeView.InvokeRequired)
                {
                    Action action = EnsureDummy;
                    TreeView.Invoke(action);
                }
                else
                {
                    EnsureDummy();
                }
            }

            internal bool SafeIsExpanded()
            {
                if (TreeView != null && TreeView.InvokeRequired)
                {
                    Func<bool> action = () =>
                    {
                        // True only for an expanded node whose members are loaded, meaning the
                        // placeholder is gone.
                        return IsExpanded && !ContainsDummy;
                    };
                    return (bool)TreeView.Invoke(action);
                }

                return IsExpanded && !ContainsDummy;
            }

            internal void SafeClearNodes()
            {
                if (TreeView != null && TreeView.InvokeRequired)
                {
                    // Clearing runs through Invoke when called from a worker thread.
                    Action action = () => { Nodes.Clear(); };
                    TreeView.Invoke(action);
                }
                else
                {
                    Nodes.Clear();
                }
            }

            private void ApplyText(string newText)
            {
                // "n = 1" is set in black on first display; "n = 2" next turns red; "n = 2" again
                // turns it back to black.
                if (Text == newText)
                {
                    //Reset back to normal text output
                    if (ForeColor == Color.Red)
                        ForeColor = Color.Black;
                }
                else
                {
                    Text = newText;
                    if (checkTextColor)
                    {
                        ForeColor = Color.Red;
                    }
                }

                if (!checkTextColor)
                {
                    checkTextColor = true;
                }
            }

            private void EnsureDummy()
            {
                // If the placeholder sits under another node it is detached first, since a tree
                // node belongs to one collection at a time; if already here, nothing changes.
                if (dummy.Parent == null)
                {
                    Nodes.Add(dummy);
                }
                else if (!ReferenceEquals(dummy.Parent, this))
                {
                    dummy.Remove();
                    Nodes.Add(dummy);
                }
            }
        }
    }
}
