/*
 * Shows a vector layer's fields as a two-level tree, with category nodes at the top and field
 * nodes beneath them. LoadLayerFields rebuilds the tree from the layer and its catalog wrapper and
 * records the layer's index and flags. It then places each field through AddFieldNode and
 * GetCategoryNode. The drag overrides consult the same catalog to decide what may move and where.
 * MoveNode reports every completed move through OnFieldChanged, with the node's final index. Owner
 * drawing renders field nodes as a long name followed by a grey bracketed suffix.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

internal class FieldTree : ProjectTreeView
{
  /// <summary>
  /// Set by LoadLayerFields; CanDragNode returns false while it is null, and CanDropNode reads it
  /// as well.
  /// </summary>
  internal LayerFieldConfig catalog;
  private int layerIndex;
  private bool isEditable;
  private bool isSelectable;
  private FormMain formMain;

  internal bool IsEditable => this.isEditable;

  internal bool IsSelectable => this.isSelectable;

  public FieldTree()
  {
    this.formMain = AppContext.MainForm;
    // OwnerDrawText makes the tree raise OnDrawNode for each node, so DrawFieldNode can paint the
    // text.
    this.DrawMode = TreeViewDrawMode.OwnerDrawText;
    this.ItemHeight = AppHelpers.ScaleVertical(this.ItemHeight);
  }

  /// <summary>
  /// Rebuilds all nodes; a null layer leaves the tree empty and keeps the previous index, flags and
  /// catalog.
  /// </summary>
  internal void LoadLayerFields(TatukGIS.NDK.TGIS_LayerVector layer)
  {
    List<PCSWMM.LyrProp.TField> tfieldList1 = new List<PCSWMM.LyrProp.TField>();
    this.Nodes.Clear();
    if (layer == null)
      return;
    this.layerIndex = this.formMain.GetLayerNameIndex(((TatukGIS.NDK.TGIS_Layer) layer).Name);
    this.isEditable = this.formMain.IsValidLayerType(this.layerIndex);
    this.isSelectable = this.formMain.GetRunoffSettings().IsSubcatchmentLayer(layer);
    this.catalog = VectorLayerExtensions.GetOrCreateLayerWrapper(layer);
    // Category nodes are created first, in the catalog's order, so they keep that order;
    // categories found only on fields are appended later by GetCategoryNode.
    if (this.catalog.categoryOrder.Count > 0)
    {
      for (int index = 0; index < this.catalog.categoryOrder.Count; ++index)
      {
        string str = this.catalog.categoryOrder[index];
        if (!string.IsNullOrEmpty(str))
        {
          string text = str.Trim();
          TreeNode treeNode = new TreeNode() { Text = text };
          this.Nodes.Add(treeNode);
        }
      }
    }
    for (int index = 0; index < layer.Fields.Count; ++index)
    {
      TatukGIS.NDK.TGIS_FieldInfo fieldInfo = layer.FieldInfo(index);
      if (!fieldInfo.Deleted)
      {
        // Dictionary fields go straight into the tree in layer order; only the rest are collected
        // for reordering below.
        PCSWMM.LyrProp.TField tfield = this.catalog.GetFieldFromDictionary(fieldInfo.Name);
        if (tfield != null)
          this.AddFieldNode(tfield.Clone());
        if (tfield == null)
        {
          tfield = this.catalog.FindListFieldCopy(fieldInfo.Name);
          if (tfield != null)
            tfieldList1.Add(tfield);
        }
        if (tfield == null)
        {
          tfield = this.catalog.GetOrAddField(fieldInfo).Clone();
          if (tfield != null)
            tfieldList1.Add(tfield);
        }
      }
    }
    List<PCSWMM.LyrProp.TField> tfieldList2 = new List<PCSWMM.LyrProp.TField>();
    bool[] flagArray = new bool[tfieldList1.Count];
    // Maps each name to its first index, ignoring case; later duplicates are flagged so they are
    // never added. For example, with names [A, b, B, C] and fieldOrder [C, a], the result is [C,
    // A, b].
    Dictionary<string, int> source = new Dictionary<string, int>((IEqualityComparer<string>) StringComparer.InvariantCultureIgnoreCase);
    for (int index = 0; index < tfieldList1.Count; ++index)
    {
      if (source.ContainsKey(tfieldList1[index].Name))
        flagArray[index] = true;
      else
        source.Add(tfieldList1[index].Name, index);
    }
    for (int index1 = 0; index1 < this.catalog.fieldOrder.Count; ++index1)
    {
      string key = this.catalog.fieldOrder[index1];
      if (source.ContainsKey(key))
      {
        source.TryGetValue(key, out int index2);
        PCSWMM.LyrProp.TField tfield = tfieldList1[index2];
        flagArray[index2] = true;
        tfieldList2.Add(tfield);
        // Removing the key means a name listed twice in fieldOrder is placed only once.
        source.Remove(key);
      }
    }
    if (tfieldList2.Count < tfieldList1.Count)
    {
      for (int index = 0; index < tfieldList1.Count; ++index)
      {
        if (!flagArray[index])
        {
          PCSWMM.LyrProp.TField tfield = tfieldList1[index];
          tfieldList2.Add(tfield);
        }
      }
    }
    for (int index = 0; index < tfieldList2.Count; ++index)
      this.AddFieldNode(tfieldList2[index]);
    // Runs backwards so that removing a node does not shift indices still to be visited;
    // categories left without fields are dropped.
    for (int index = this.Nodes.Count - 1; index >= 0; --index)
    {
      if (this.Nodes[index].Nodes.Count == 0)
        this.Nodes.RemoveAt(index);
    }
  }

  private void AddFieldNode(PCSWMM.LyrProp.TField field)
  {
    if (field == null)
      return;
    TreeNode treeNode1 = this.GetCategoryNode(field.Category);
    TreeNode treeNode2 = new TreeNode()
    {
      Text = field.ToString(),
      Tag = (object) field
    };
    // On the SWMM engine, the infiltration model field of layer 0 is put first in its category
    // instead of last.
    if (this.formMain.IsSwmmEngine() && this.layerIndex == 0 && AppHelpers.EqualsIgnoreCaseTrimmed(field.Name, FieldCatalog.InfiltrationModelField.ShortName))
      treeNode1.Nodes.Insert(0, treeNode2);
    else
      treeNode1.Nodes.Add(treeNode2);
  }

  /// <summary>
  /// Matches top-level text trimmed and case-insensitively, and appends a new category at the end
  /// when none matches.
  /// </summary>
  internal TreeNode GetCategoryNode(string category)
  {
    TreeNode treeNode = (TreeNode) null;
    foreach (TreeNode node in this.Nodes)
    {
      if (AppHelpers.EqualsIgnoreCaseTrimmed(node.Text, category))
      {
        treeNode = node;
        break;
      }
    }
    if (treeNode == null)
    {
      treeNode = new TreeNode() { Text = category.Trim() };
      this.Nodes.Add(treeNode);
    }
    return treeNode;
  }

  protected override bool CanDragNode(TreeNode node)
  {
    if (node == null || this.catalog == null)
      return false;
    // Category nodes can always be dragged; a field can be dragged only when the catalog's
    // HasField rejects its name.
    if (node.Level == 0)
      return true;
    if (!(node.Tag is PCSWMM.LyrProp.TField tfield))
      return false;
    return !this.catalog.HasField(tfield.Name);
  }

  protected override void OnDrawNode(DrawTreeNodeEventArgs e)
  {
    if (e.Node != null && FieldTree.DrawFieldNode(e))
      return;
    base.OnDrawNode(e);
  }

  /// <summary>
  /// Returns false whenever the default drawing should be used, including when an exception is
  /// caught.
  /// </summary>
  internal static bool DrawFieldNode(DrawTreeNodeEventArgs e)
  {
    SolidBrush solidBrush = new SolidBrush(NUIManager.Palette.Highlight);
    Pen pen = new Pen(NUIManager.Palette.ControlBorder);
    try
    {
      Rectangle bounds = e.Node.Bounds;
      if (bounds.X < 1)
        return false;
      string str1;
      string str2;
      if (e.Node.Tag is PCSWMM.LyrProp.TField)
      {
        PCSWMM.LyrProp.TField tag = (PCSWMM.LyrProp.TField) e.Node.Tag;
        if (tag == null)
          return false;
        str1 = tag.LongName;
        // The bracketed suffix shows NewName and is drawn only when Name is not null; NewName also
        // stands in for an empty LongName.
        str2 = tag.Name != null ? string.Format(" [{0}]", (object) tag.NewName) : string.Empty;
        if (string.IsNullOrEmpty(str1))
          str1 = tag.NewName;
      }
      else
      {
        str1 = e.Node.Text;
        str2 = (string) null;
      }
      Graphics graphics = e.Graphics;
      Font font = e.Node.NodeFont ?? e.Node.TreeView.Font;
      int width1 = (int) graphics.MeasureString(e.Node.Text, font).Width;
      // Widens bounds to the measured node text so the selection highlight covers it.
      if (width1 > bounds.Width)
        bounds.Width = width1;
      if ((e.State & TreeNodeStates.Selected) != 0 && !e.Node.IsEditing)
        graphics.FillRectangle((Brush) solidBrush, bounds);
      // Centres the text vertically, clamped at 0; for example, a height of 20 with a 14-pixel
      // font gives an offset of 3.
      int num1 = (bounds.Height - font.Height) / 2;
      if (num1 < 0)
        num1 = 0;
      int num2 = bounds.Top + num1;
      solidBrush.Color = NUIManager.Palette.ControlText;
      graphics.DrawString(str1, font, (Brush) solidBrush, (float) bounds.X, (float) num2);
      if (str2 != null)
      {
        int width2 = (int) graphics.MeasureString(str2, font).Width;
        solidBrush.Color = Color.Gray;
        // Right-aligns the suffix, then clamps it between width3 minus 7 and width3 plus 3 past
        // bounds.X. The lower clamp is checked last, so it wins. For example, with X=10,
        // width3=50, Right=200 and width2=30, x goes from 169 to 63.
        int x = bounds.Right - width2 - 1;
        int width3 = (int) graphics.MeasureString(str1, font).Width;
        if (x > bounds.X + width3 + 3)
          x = bounds.X + width3 + 3;
        if (x < bounds.X + width3 - 7)
          x = bounds.X + width3 - 7;
        graphics.DrawString(str2, font, (Brush) solidBrush, (float) x, (float) num2);
      }
      if ((e.State & TreeNodeStates.Focused) != 0)
      {
        pen.DashStyle = DashStyle.Dot;
        // DrawRectangle paints one pixel past width and height, so shrinking keeps the dotted
        // focus box inside bounds.
        --bounds.Width;
        --bounds.Height;
        graphics.DrawRectangle(pen, bounds);
      }
      return true;
    }
    catch (Exception ex)
    {
      Console.Write(ex.ToString());
      return false;
    }
    finally
    {
      // The brush and pen are created on every paint and freed here on every path.
      solidBrush.Dispose();
      pen.Dispose();
    }
  }

  protected override bool CanDropNode(TreeNode dragNode, TreeNode targetNode)
  {
    if (dragNode == null || targetNode == null)
      return false;
    if (targetNode.Level == 0)
      return true;
    // Finds the category being moved, or the parent category of a dragged field; deeper nodes
    // cannot be dropped.
    TreeNode node = dragNode.Level == 0 ? dragNode : (dragNode.Level != 1 ? (TreeNode) null : dragNode.Parent);
    if (node == null)
      return false;
    if (this.catalog.HasCategory(node.Text))
      return false;
    return true;
  }

  /// <summary>
  /// Does nothing, so nodes are dragged without any preparation.
  /// </summary>
  protected override void PrepareDrag(ref TreeNode node)
  {
  }

  protected override bool MoveNode(
    TreeNode node,
    int index,
    TreeNode targetNode,
    bool toEnd)
  {
    if (node == null)
      return true;
    if (node.Level == 0)
    {
      if (toEnd)
      {
        node.Remove();
        this.Nodes.Add(node);
      }
      else
      {
        // Removing a node that sits before the target shifts the target down one. For example, a
        // node at 1 moved to 4 ends up inserted at 3.
        if (node.Index < index)
          --index;
        node.Remove();
        if (index < this.Nodes.Count)
          this.Nodes.Insert(index, node);
        else
          this.Nodes.Add(node);
      }
      TreeNodeEventArgs eventArgs1 = new TreeNodeEventArgs(node);
      eventArgs1.TargetIndex = node.Index;
      this.OnFieldChanged((EventArgs) eventArgs1);
    }
    else
    {
      if (node.Level != 1 || targetNode == null)
        return true;
      TreeNode treeNode1;
      // Dropping a field on a category puts it first in that category; dropping it on a field uses
      // that field's parent at the given index.
      if (targetNode.Level == 0)
      {
        treeNode1 = targetNode;
        index = 0;
      }
      else
        treeNode1 = targetNode.Parent;
      if (node.Parent == treeNode1)
      {
        if (node.Index < index)
          --index;
        // A negative index within the same category leaves the node in place and raises no event.
        if (index >= 0)
        {
          node.Remove();
          if (index < treeNode1.Nodes.Count)
            treeNode1.Nodes.Insert(index, node);
          else
            treeNode1.Nodes.Add(node);
          TreeNodeEventArgs eventArgs1 = new TreeNodeEventArgs(node);
          eventArgs1.TargetIndex = node.Index;
          this.OnFieldChanged((EventArgs) eventArgs1);
        }
        return true;
      }
      node.Remove();
      // Across categories, an index that is out of range appends the field to the end of the
      // target category.
      if (index >= 0 && index < treeNode1.Nodes.Count)
        treeNode1.Nodes.Insert(index, node);
      else
        treeNode1.Nodes.Add(node);
      TreeNodeEventArgs moveArgs = new TreeNodeEventArgs(node);
      moveArgs.TargetIndex = node.Index;
      this.OnFieldChanged((EventArgs) moveArgs);
    }
    return true;
  }
}
