/*
 * Holds one variable of a Python debugger's namespace (name, type text, value and child items) and
 * keeps a VariableNode tree in step with it. SetChilds, AddChild and AddMembers fill the child
 * list, skip system variable names and set each child's Parent, which GetExpr follows to build a
 * dotted path. UpdateNode only refreshes the text of a leaf, rebuilds a collapsed node's children,
 * or matches an expanded node's existing children by name. checkChild handles named child items
 * and checkArray handles object[] values, and expanded child nodes queue a TPyCommand on the
 * shared static Debugger.
 */
using static PCSWMM.Scripts.ScriptWatch;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace PCSWMM.Scripts
{
	internal class TNameSpaceItem
	{
		public string Name
		{
			get
			{
				return this.fName;
			}
			set
			{
				this.fName = value;
			}
		}

		public string ObjectType
		{
			get
			{
				return this.fObjectType;
			}
			set
			{
				this.fObjectType = value;
			}
		}

		public object Value
		{
			get
			{
				return this.fValue;
			}
			set
			{
				this.fValue = value;
			}
		}

		public object PyObject
		{
			get
			{
				return this.fPyObject;
			}
			set
			{
				try
				{
					this.fPyObject = value;
				}
				catch (Exception ex)
				{
					AppHelpers.LogException(ex);
				}
			}
		}

		public bool ExpandCommonTypes
		{
			get
			{
				return this.fExpandCommonTypes;
			}
			set
			{
				this.fExpandCommonTypes = value;
			}
		}

		public bool ExpandSequences
		{
			get
			{
				return this.fExpandSequences;
			}
			set
			{
				this.fExpandSequences = value;
			}
		}

		/// <summary>
		/// Set by init from the constructor argument.
		/// </summary>
		public int Level { get; internal set; }

		internal TNameSpaceItem(string name, int level)
		{
			this.init(name, level);
		}

		/// <summary>
		/// init does not touch the type, value or IsValueType, so setting them before the call is
		/// safe.
		/// </summary>
		internal TNameSpaceItem(string aName, string type, object value, bool isValueType, int level)
		{
			this.fObjectType = type;
			this.fValue = value;
			this.IsValueType = isValueType;
			this.init(aName, level);
		}

		/// <summary>
		/// True when the debugger reported children, when children are already loaded, or when the
		/// value is an object array. createNode and checkChild use this to decide whether a node
		/// gets a placeholder child.
		/// </summary>
		internal bool HasChildren()
		{
			return this.ChildCount > 0 || this.fChildNodes.Count > 0 || this.Value is object[];
		}

		/// <summary>
		/// Walks the Parent chain and prepends each name. For example, item "x" under "obj" under
		/// "mod" gives "mod.obj.x", and a root item gives just its own name.
		/// </summary>
		public string GetExpr()
		{
			string text = this.Name;
			for (TNameSpaceItem parent = this.Parent; parent != null; parent = parent.Parent)
			{
				text = parent.Name + "." + text;
			}
			return text;
		}

		/// <summary>
		/// Both constructors call this, and it creates fChildNodes, which every child method needs.
		/// By default sequences are expanded and common types are not.
		/// </summary>
		private void init(string aName, int level)
		{
			this.fName = aName;
			this.Level = level;
			this.fChildNodes = new List<TNameSpaceItem>();
			this.fExpandSequences = true;
			this.fExpandCommonTypes = false;
		}

		public void ClearChilds()
		{
			this.fChildNodes.Clear();
		}

		/// <summary>
		/// Anything that is not a TNameSpaceItem, or whose name counts as a system variable, is
		/// dropped without error.
		/// </summary>
		public void AddChild(object child)
		{
			TNameSpaceItem tnameSpaceItem = child as TNameSpaceItem;
			if (tnameSpaceItem != null)
			{
				if (ScriptEditorHelper.IsSystemVariable(tnameSpaceItem.Name))
				{
					return;
				}
				tnameSpaceItem.Parent = this;
				this.fChildNodes.Add(tnameSpaceItem);
			}
		}

		/// <summary>
		/// Takes an object[] of items, a single item, or a Python object that converts to object[].
		/// The list is cleared first, so other input leaves the item with no children, and a failed
		/// Python conversion is swallowed with the list left empty.
		/// </summary>
		public void SetChilds(object childObj, int level)
		{
			TNameSpaceItem.ChildScanContext context = new TNameSpaceItem.ChildScanContext
			{
				Owner = this
			};
			this.fChildNodes.Clear();
			object[] members = childObj as object[];
			if (members != null)
			{
				this.AddMembers(members, ref context);
				return;
			}
			TNameSpaceItem tnameSpaceItem = childObj as TNameSpaceItem;
			if (tnameSpaceItem != null)
			{
				tnameSpaceItem.Parent = this;
				this.fChildNodes.Add(tnameSpaceItem);
				return;
			}
			Python.Runtime.PyObject pyObject = childObj as Python.Runtime.PyObject;
			if (pyObject != null)
			{
				try
				{
					object[] members2 = pyObject.As<object[]>();
					this.AddMembers(members2, ref context);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Examples: null value with type "list" gives "a (list)"; null value and no type gives
		/// "a"; value 5 with no children gives "a = 5"; a Python object value shows only the name.
		/// </summary>
		public override string ToString()
		{
			if (this.Value == null)
			{
				if (!string.IsNullOrEmpty(this.ObjectType))
				{
					return string.Format("{0} ({1})", this.Name, this.ObjectType);
				}
				return this.Name;
			}
			else
			{
				if (this.HasChildren() && !string.IsNullOrEmpty(this.ObjectType))
				{
					return string.Format("{0} ({1})", this.Name, this.ObjectType);
				}
				if (this.Value is Python.Runtime.PyObject)
				{
					return this.Name;
				}
				return string.Format("{0} = {1}", this.Name, this.Value);
			}
		}

		/// <summary>
		/// Passing a null map to checkChild and checkArray makes every child a new node, so the old
		/// nodes are cleared first.
		/// </summary>
		private void populateNodes(VariableNode node)
		{
			List<VariableNode> list = new List<VariableNode>();
			node.SafeClearNodes();
			this.checkChild(null, list);
			this.checkArray(null, list);
			node.SetText(this.ToString());
			node.AddNodes(list);
		}

		/// <summary>
		/// The placeholder child lets the tree draw an expand arrow before the real children are
		/// fetched. Functions and methods never get one.
		/// </summary>
		private VariableNode createNode()
		{
			VariableNode variableNode = new VariableNode(this.Name);
			variableNode.data = this;
			if (this.HasChildren() && !this.isFunction && !this.isMethod)
			{
				variableNode.AddDummy();
			}
			return variableNode;
		}

		/// <summary>
		/// An expanded node is reconciled so that its open subtree is kept. A collapsed node is
		/// simply rebuilt.
		/// </summary>
		internal void UpdateNode(VariableNode node)
		{
			if (this.HasChildren())
			{
				if (node.SafeIsExpanded())
				{
					this.updateNode(node);
					return;
				}
				this.populateNodes(node);
				return;
			}
			else
			{
				node.SetText(this.ToString());
			}
		}

		/// <summary>
		/// subNodes maps child name to node, and checkChild and checkArray remove each name they
		/// reuse. For example, with existing nodes a and b and current children b and c: b is
		/// reused, c is created and added, and a is removed as stale.
		/// </summary>
		private void updateNode(VariableNode node)
		{
			List<VariableNode> list = new List<VariableNode>();
			Dictionary<string, VariableNode> subNodes = node.GetSubNodes();
			this.checkChild(subNodes, list);
			this.checkArray(subNodes, list);
			if (subNodes.Count > 0)
			{
				node.RemoveNodes(subNodes.Values.ToList<VariableNode>());
			}
			node.SetText(this.ToString());
			if (list.Count > 0)
			{
				node.AddNodes(list);
			}
		}

		/// <summary>
		/// Each child reuses the node with its name if one exists; otherwise a new node is made and
		/// collected in nodes for the caller to attach. The node's data is always pointed at the
		/// current item.
		/// </summary>
		private void checkChild(Dictionary<string, VariableNode> existingNodes, List<VariableNode> nodes)
		{
			int num = 0;
			while (num < this.fChildNodes.Count)
			{
				TNameSpaceItem tnameSpaceItem = this.fChildNodes[num];
				string text = tnameSpaceItem.Name;
				VariableNode variableNode;
				if (existingNodes != null && existingNodes.ContainsKey(text))
				{
					existingNodes.TryGetValue(text, out variableNode);
					existingNodes.Remove(text);
				}
				else
				{
					variableNode = tnameSpaceItem.createNode();
					if (existingNodes != null)
					{
						existingNodes.Add(text, variableNode);
					}
					nodes.Add(variableNode);
				}
				variableNode.data = tnameSpaceItem;
				// An expanded child is refreshed by a command queued on the static Debugger, so
				// Debugger must be set before any update reaches an expanded node.
				if (variableNode.Expanded())
				{
					TPyCommand command = new TPyCommand(Debugger, 2, variableNode, null);
					Debugger.AddCommand(command);
				}
				else if (tnameSpaceItem.HasChildren())
				{
					variableNode.AddDummy();
				}
				else if (tnameSpaceItem.IsValueType)
				{
					variableNode.SetText(tnameSpaceItem.ToString());
				}
				num++;
			}
		}

		/// <summary>
		/// Runs only when there are no named children. Elements are labelled by index, so a value
		/// {7, "x"} yields "[0] = 7" and "[1] = x".
		/// </summary>
		private void checkArray(Dictionary<string, VariableNode> existingNodes, List<VariableNode> nodes)
		{
			if (this.fChildNodes.Count == 0)
			{
				object[] array = this.Value as object[];
				if (array != null)
				{
					for (int i = 0; i < array.Length; i++)
					{
						string text = string.Format("[{0}]", i);
						VariableNode variableNode;
						if (existingNodes != null && existingNodes.ContainsKey(text))
						{
							existingNodes.TryGetValue(text, out variableNode);
							existingNodes.Remove(text);
						}
						else
						{
							variableNode = new VariableNode(text);
							if (existingNodes != null)
							{
								existingNodes.Add(text, variableNode);
							}
							nodes.Add(variableNode);
						}
						variableNode.data = array[i];
						variableNode.SetText(string.Format("[{0}] = {1}", i, array[i]));
					}
				}
			}
		}

		/// <summary>
		/// Entries that are not TNameSpaceItem are skipped, and so are system variable names.
		/// </summary>
		private void AddMembers(object[] members, ref TNameSpaceItem.ChildScanContext context)
		{
			for (int i = 0; i < members.Length; i++)
			{
				TNameSpaceItem tnameSpaceItem = members[i] as TNameSpaceItem;
				if (tnameSpaceItem != null)
				{
					context.name = tnameSpaceItem.Name;
					if (!ScriptEditorHelper.IsSystemVariable(context.name))
					{
						tnameSpaceItem.Parent = this;
						this.fChildNodes.Add(tnameSpaceItem);
					}
				}
			}
		}

		private object fPyObject;

		private bool fExpandCommonTypes;

		private bool fExpandSequences;

		private List<TNameSpaceItem> fChildNodes;

		private string fName;

		public bool isDict;

		public bool hasDict;

		public bool isSequence;

		public bool isModule;

		/// <summary>
		/// createNode checks isMethod and isFunction to withhold the placeholder child.
		/// </summary>
		public bool isMethod;

		public bool isFunction;

		public bool isClass;

		private string fObjectType;

		private object fValue;

		/// <summary>
		/// checkChild uses this to refresh the text of a collapsed leaf node.
		/// </summary>
		public bool IsValueType;

		/// <summary>
		/// A count reported for the item, letting HasChildren return true before any child is
		/// loaded.
		/// </summary>
		public int ChildCount;

		/// <summary>
		/// Shared by every item; expanded nodes queue their refresh commands here.
		/// </summary>
		internal static TPythonBuiltinDebugger Debugger;

		/// <summary>
		/// Set when the item is attached as a child; null for a root item, which ends the GetExpr
		/// walk.
		/// </summary>
		private TNameSpaceItem Parent;

		[StructLayout(LayoutKind.Auto)]
		private struct ChildScanContext
		{
			public string name;

			public TNameSpaceItem Owner;
		}
	}
}
