/*
 * Shows and edits a legend's items as a tree of check boxes inside a floating panel. GetPanel
 * creates the controls the first time it is called and rebuilds the tree when it is flagged for
 * reload. It then sizes the layout and enables the toolbar commands for the current selection.
 * Each root node's Tag holds a LayerLegendItem and each child node's Tag holds a SectionEntry, so
 * checking, renaming or moving a node writes back to those objects. After a move, the legend's
 * item list is rewritten in root-node order, the legend is refreshed and its top page is updated.
 * The suppressEvents flag stops check changes made by code from running the check handlers again.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Print;
using PCSWMM.Properties;
using TatukGIS.NDK;

/// <summary>
/// Keeps one legend for its whole life; the panel can be disposed and built again while the legend
/// stays the same.
/// </summary>
internal class LegendEditorPanel
{
  /// <summary>
  /// Legend that the tree edits. The select-all handler sets it to null for a while, so the
  /// per-node handlers skip their legend refresh work.
  /// </summary>
  private BaseLegend legend;
  private NUIPanel panel;
  /// <summary>
  /// Root nodes are legend items and child nodes are the sections of an Option0 item.
  /// </summary>
  private ProjectTreeView layerTree;
  private NCheckBox selectAllCheckBox;
  private StyledToolbar toolbar;
  /// <summary>
  /// Opens the rename dialog for the selected node.
  /// </summary>
  private NCommand optionsPopupCommand;
  /// <summary>
  /// Moves the selected layer to the top.
  /// </summary>
  private NCommand pageCommandOne;
  /// <summary>
  /// Moves the selected layer up one place.
  /// </summary>
  private NCommand pageCommandTwo;
  /// <summary>
  /// Moves the selected layer down one place.
  /// </summary>
  private NCommand pageCommandThree;
  /// <summary>
  /// Moves the selected layer to the bottom.
  /// </summary>
  private NCommand editShapeCommand;
  private Label timeLabel;
  /// <summary>
  /// When true, the next GetPanel call rebuilds the tree from the legend; RebuildTree clears it.
  /// </summary>
  private bool needsReload;
  /// <summary>
  /// True while code, not the user, changes check states; both check handlers return at once while
  /// it is set.
  /// </summary>
  private bool suppressEvents;

  internal Control GetPanel()
  {
    // The first call builds the controls and forces a rebuild, so the tree is filled before it is
    // shown.
    if (this.panel == null)
    {
      this.CreatePanel();
      this.SetNeedsReload(true);
    }
    if (this.GetNeedsReload())
      this.RebuildTree();
    // These steps run on every call, so the select-all box, the size and the command states match
    // the current tree.
    this.UpdateSelectAllCheckBox();
    this.LayoutControls();
    this.UpdateCommandStates();
    return (Control) this.panel;
  }

  internal bool GetNeedsReload() => this.needsReload;

  internal void SetNeedsReload(bool value) => this.needsReload = value;

  internal LegendEditorPanel(BaseLegend baseLegend) => this.legend = baseLegend;

  internal void DisposePanel()
  {
    if (this.panel == null)
      return;
    ((Component) this.panel).Dispose();
    // Clearing the field makes the next GetPanel build a fresh panel and refill the tree.
    this.panel = (NUIPanel) null;
  }

  /// <summary>
  /// Checks select-all only when every root node counts as checked by IsNodeChecked. An empty tree
  /// leaves it checked.
  /// </summary>
  private void UpdateSelectAllCheckBox()
  {
    bool flag = true;
    foreach (TreeNode node in this.layerTree.Nodes)
    {
      if (!this.IsNodeChecked(node))
      {
        flag = false;
        break;
      }
    }
    // Setting Checked raises CheckedChanged; the flag makes that handler return, so the nodes are
    // not all rewritten.
    this.suppressEvents = true;
    ((CheckBox)this.selectAllCheckBox).Checked = flag;
    this.suppressEvents = false;
  }

  private void LayoutControls()
  {
    this.layerTree.ItemHeight = LayoutHelpers.ButtonHeight;
    // Height is one row per root node plus one spare row. For example, 10 nodes at an item height
    // of 24 give 264 pixels. Child rows are not counted.
    int num1 = (this.layerTree.Nodes.Count + 1) * this.layerTree.ItemHeight;
    // The tree's parent is sized and moved when the tree has one; otherwise the tree itself is
    // used.
    Control control = this.layerTree.Parent ?? (Control) this.layerTree;
    // Fixed vertical space: the top of the control, plus the select-all box height, plus one
    // margin.
    int num2 = control.Location.Y + ((Control) this.selectAllCheckBox).Height + LayoutHelpers.FormMargin;
    // The cap is half the primary screen height minus the fixed space and one button height, but
    // never below 500. For example, a 1080-pixel screen with 60 fixed pixels and 24-pixel buttons
    // gives 540-60-24=456, which is raised to 500.
    int maxHeight = Screen.PrimaryScreen.Bounds.Height / 2 - num2 - LayoutHelpers.ButtonHeight;
    maxHeight = System.Math.Max(maxHeight, 500);
    if (num1 > maxHeight)
      num1 = maxHeight;
    ((Control) this.panel).Height = num1 + num2;
    control.Size = new Size(((Control) this.panel).Width - AppHelpers.ScaleHorizontal(12), num1);
    ((Control) this.selectAllCheckBox).Location = new Point(control.Location.X - 2, control.Bottom + LayoutHelpers.ControlGap);
    LayoutHelpers.AlignAboveRight(this.toolbar, control);
  }

  /// <summary>
  /// Builds the child controls. Order matters: the tree's position depends on the toolbar height,
  /// and the hint label's position depends on the tree's.
  /// </summary>
  private void CreatePanel()
  {
    this.panel = new NUIPanel();
    ((Control) this.panel).Size = AppHelpers.ScaleDimensions(210, 288);
    this.panel.FillInfo.FillStyle = FillStyle.Solid;
    ((NRenderInfo) this.panel.FillInfo).Color = NUIManager.Palette.Control;
    this.panel.Border.Style = BorderStyle3D.Flat;
    this.timeLabel = new Label();
    this.timeLabel.AutoSize = true;
    this.timeLabel.BackColor = Color.Transparent;
    ((Control) this.panel).Controls.Add((Control) this.timeLabel);
    this.layerTree = new ProjectTreeView();
    this.layerTree.CheckBoxes = true;
    this.layerTree.LineColor = NUIManager.Palette.Border;
    this.layerTree.TabStop = false;
    this.layerTree.Width = ((Control) this.panel).Width - AppHelpers.ScaleHorizontal(12);
    this.layerTree.LabelEdit = true;
    ((Control) this.panel).Controls.Add((Control) this.layerTree);
    this.CreateToolbar();
    ((Control) this.panel).Controls.Add((Control) this.toolbar);
    this.layerTree.Location = new Point(LayoutHelpers.ControlGap, ((Control) this.toolbar).Height + 6);
    // The hint label sits 3 pixels above the tree, at the same left edge.
    this.timeLabel.Location = new Point(this.layerTree.Location.X, this.layerTree.Location.Y - 3 - this.timeLabel.Height);
    this.layerTree.AfterCheck += new TreeViewEventHandler(this.layerTree_AfterCheck);
    this.layerTree.AfterLabelEdit += new NodeLabelEditEventHandler(this.layerTree_AfterLabelEdit);
    // Registers OnTreeChanged as the tree's change callback, the same handler the move commands
    // call.
    this.layerTree.SetFieldChangedHandler(new ProjectTreeView.FieldChangedHandler(this.OnTreeChanged));
    this.layerTree.AfterSelect += new TreeViewEventHandler(this.layerTree_AfterSelect);
    ((Control) this.toolbar).Tag = (object) this.layerTree;
    this.selectAllCheckBox = new NCheckBox();
    ((Control) this.selectAllCheckBox).Text = Localizer2.GetLocalizedString("13");
    ((Control) this.selectAllCheckBox).AutoSize = false;
    ((Control) this.selectAllCheckBox).Tag = (object) this.layerTree;
    ((CheckBox) this.selectAllCheckBox).Checked = false;
    this.selectAllCheckBox.BackColor = Color.Transparent;
    ((CheckBox) this.selectAllCheckBox).CheckedChanged += new EventHandler(this.selectAllCheckBox_CheckedChanged);
    ((Control) this.selectAllCheckBox).Location = new Point(this.layerTree.Location.X - 2, this.layerTree.Bottom + LayoutHelpers.ControlGap);
    ((Control) this.panel).Height = ((Control) this.selectAllCheckBox).Bounds.Bottom + LayoutHelpers.ControlGap;
    ((Control) this.panel).Controls.Add((Control) this.selectAllCheckBox);
    AppHelpers.ResizeCheckAndRadioButtons((Control) this.panel);
    // After this call, LayoutControls sizes the tree's parent if it has one.
    FormRestructure.WrapInPanel((Control) this.layerTree);
    this.UpdateHintText();
  }

  internal void UpdateHintText()
  {
    // Does nothing until CreatePanel has made the label.
    if (this.timeLabel == null)
      return;
    this.timeLabel.Text = Localizer2.GetLocalizedString("8528");
  }

  /// <summary>
  /// Replaces all nodes with one root node for each item of the three handled stage kinds, in list
  /// order. Items of any other kind get no node.
  /// </summary>
  internal void RebuildTree()
  {
    if (this.panel == null)
      this.CreatePanel();
    LayerLegendItem layerItem = (LayerLegendItem) null;
    List<LayerLegendItem> list = this.legend.legendItems;
    this.layerTree.Nodes.Clear();
    if (this.legend != null && list.Count > 0)
    {
      for (int index = 0; index < list.Count; ++index)
      {
        if (list[index].stageKind == StageKind.Option0)
        {
          layerItem = list[index];
          TreeNode layerNode = this.AddLayerNode((TreeView) this.layerTree, layerItem);
          // Section child nodes are added only when a layer has two or more sections; a layer with
          // one section shows as a single root node.
          if (layerNode != null && layerItem.subItems != null && layerItem.subItems.Count > 1)
          {
            for (int subIndex = 0; subIndex < layerItem.subItems.Count; ++subIndex)
              this.AddSectionNode(layerNode, layerItem.subItems[subIndex]);
          }
        }
        else if (list[index].stageKind == StageKind.Option2)
          this.AddLayerNode((TreeView) this.layerTree, list[index]);
        else if (list[index].stageKind == StageKind.Option1)
          this.AddLayerNode((TreeView) this.layerTree, list[index]);
      }
    }
    // Clearing the flag stops GetPanel from rebuilding again until something sets it.
    this.layerTree.ExpandAll();
    this.SetNeedsReload(false);
  }

  private TreeNode AddLayerNode(TreeView view, LayerLegendItem item)
  {
    TreeNode treeNode = new TreeNode();
    treeNode.Tag = (object) item;
    // Check state is set before the node joins a tree, so AfterCheck is not raised here.
    treeNode.Checked = item.isVisible;
    treeNode.Text = item.GetCaption();
    view.Nodes.Add(treeNode);
    return treeNode;
  }

  private TreeNode AddSectionNode(TreeNode parentNode, SectionEntry entry)
  {
    TreeNode treeNode = new TreeNode();
    treeNode.Tag = (object) entry;
    treeNode.Checked = entry.visible;
    treeNode.Text = entry.GetCaption();
    // With a null parent the node is still created and returned, but it is not attached.
    parentNode?.Nodes.Add(treeNode);
    return treeNode;
  }

  /// <summary>
  /// Top level holds the rename command and a drop-down arrange command. Its four move commands
  /// start disabled until UpdateCommandStates runs.
  /// </summary>
  private void CreateToolbar()
  {
    this.toolbar = new StyledToolbar();
    this.optionsPopupCommand = new NCommand();
    this.optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("111");
    this.optionsPopupCommand.Properties.TooltipHeading = false;
    this.optionsPopupCommand.Properties.ImageInfo.Image = (Image) Resources.renameProject16;
    // Tooltip is the command text in bold, then the localized description.
    this.optionsPopupCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", (object) this.optionsPopupCommand.Properties.Text) + Localizer2.GetLocalizedString("8532");
    this.optionsPopupCommand.Click += new CommandEventHandler(this.optionsPopupCommand_Click);
    ((NCommandParent)this.toolbar).Commands.Add(this.optionsPopupCommand);
    NCommand arrangeCommand = new NCommand();
    arrangeCommand.Properties.Text = Localizer2.GetLocalizedString("5659");
    arrangeCommand.Properties.ImageInfo.Image = (Image) Resources.move_up_down16;
    arrangeCommand.Properties.DropDownBehavior = DropDownBehavior.DropDown;
    arrangeCommand.Properties.ShowArrowStyle = ShowArrowStyle.Always;
    arrangeCommand.Properties.TooltipHeading = false;
    arrangeCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", (object) arrangeCommand.Properties.Text) + Localizer2.GetLocalizedString("8533");
    ((NCommandParent)this.toolbar).Commands.Add(arrangeCommand);
    this.pageCommandOne = new NCommand();
    this.pageCommandOne.Click += new CommandEventHandler(this.pageCommandOne_Click);
    this.pageCommandOne.Enabled = false;
    this.pageCommandOne.Properties.Text = Localizer2.GetLocalizedString("1639");
    arrangeCommand.Commands.Add(this.pageCommandOne);
    this.pageCommandTwo = new NCommand();
    // BeginGroup starts a new group in the drop-down, setting the up and down moves apart.
    this.pageCommandTwo.Properties.BeginGroup = true;
    this.pageCommandTwo.Properties.ImageInfo.Image = (Image) Resources.moveUp16;
    this.pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("1397");
    this.pageCommandTwo.Click += new CommandEventHandler(this.pageCommandTwo_Click);
    this.pageCommandTwo.Enabled = false;
    arrangeCommand.Commands.Add(this.pageCommandTwo);
    this.pageCommandThree = new NCommand();
    this.pageCommandThree.Properties.ImageInfo.Image = (Image) Resources.moveDown16;
    this.pageCommandThree.Properties.Text = Localizer2.GetLocalizedString("1398");
    this.pageCommandThree.Click += new CommandEventHandler(this.pageCommandThree_Click);
    this.pageCommandThree.Enabled = false;
    arrangeCommand.Commands.Add(this.pageCommandThree);
    this.editShapeCommand = new NCommand();
    this.editShapeCommand.Properties.BeginGroup = true;
    this.editShapeCommand.Properties.Text = Localizer2.GetLocalizedString("1640");
    this.editShapeCommand.Click += new CommandEventHandler(this.editShapeCommand_Click);
    this.editShapeCommand.Enabled = false;
    arrangeCommand.Commands.Add(this.editShapeCommand);
  }

  /// <summary>
  /// Renames the selected node through an input dialog, then applies the change through the same
  /// handler as an in-place label edit.
  /// </summary>
  private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
  {
    try
    {
      string caption = Localizer2.GetLocalizedString("111");
      TreeNode selectedLayerNode = this.GetSelectedNode(false);
      if (selectedLayerNode == null)
      {
        // With nothing selected, the command is disabled instead of opening the dialog.
        this.optionsPopupCommand.Enabled = false;
      }
      else
      {
        // Root nodes can be renamed only for Option0 items; child section nodes are always
        // allowed.
        if (selectedLayerNode.Level == 0 && ((LayerLegendItem) selectedLayerNode.Tag).stageKind != StageKind.Option0)
          return;
        string str1 = selectedLayerNode.Text;
        FormInput formInput = new FormInput((Form) AppContext.MainForm, caption, Localizer2.GetLocalizedString("2072"));
        formInput.EditMode = true;
        formInput.InputText = str1;
        if (formInput.ShowDialog() != DialogResult.OK)
          return;
        string str = formInput.InputText.Trim();
        // Blank input, or text equal to the old caption after trimming, leaves everything
        // unchanged.
        if (string.IsNullOrEmpty(str) || str == str1)
          return;
        // The node text is set here because calling the handler directly does not update the node
        // the way a real edit does.
        selectedLayerNode.Text = str;
        NodeLabelEditEventArgs e1 = new NodeLabelEditEventArgs(selectedLayerNode, str);
        this.layerTree_AfterLabelEdit((object) selectedLayerNode.TreeView, e1);
      }
    }
    catch (Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, null);
    }
  }

  /// <summary>
  /// pageCommandOne and pageCommandTwo need an index above zero; pageCommandThree and
  /// editShapeCommand need an index below the root count minus one. With 3 roots and the first
  /// selected, only the last two are enabled.
  /// </summary>
  private void UpdateCommandStates()
  {
    LayerLegendItem layerItem = (LayerLegendItem) null;
    int count = this.layerTree.Nodes.Count;
    TreeNode treeNode = this.GetSelectedNode(false);
    if (treeNode != null && treeNode.Level == 0)
      layerItem = (LayerLegendItem) treeNode.Tag;
    // Rename is enabled for any child node, where layerItem stays null, or for a root Option0
    // item.
    this.optionsPopupCommand.Enabled = treeNode != null && (layerItem == null || layerItem.stageKind == StageKind.Option0);
    // The parent is the arrange drop-down, enabled whenever anything is selected.
    this.editShapeCommand.ParentCommand.Enabled = treeNode != null;
    this.pageCommandOne.Enabled = this.pageCommandTwo.Enabled = treeNode != null && treeNode.Index > 0;
    this.editShapeCommand.Enabled = this.pageCommandThree.Enabled = treeNode != null && treeNode.Index < count - 1;
  }

  /// <summary>
  /// With layerLevel true, a selected section row resolves to its parent layer node, so moves act
  /// on root nodes. Returns null before the toolbar exists or when nothing is selected.
  /// </summary>
  private TreeNode GetSelectedNode(bool layerLevel)
  {
    TreeNode treeNode = (TreeNode) null;
    if (this.toolbar != null)
    {
      treeNode = ((ProjectTreeView) ((Control) this.toolbar).Tag).SelectedNode;
      if (layerLevel && treeNode != null && treeNode.Level == 1)
        treeNode = treeNode.Parent;
    }
    return treeNode;
  }

  private void pageCommandOne_Click(object sender, CommandEventArgs e)
  {
    try
    {
      // Removes the node, reinserts it at index 0, syncs the legend, then selects the moved node
      // again.
      TreeNode treeNode = this.GetSelectedNode(true);
      if (treeNode == null || treeNode.Index <= 0)
        return;
      TreeView treeView = treeNode.TreeView;
      treeView.Nodes.Remove(treeNode);
      treeView.Nodes.Insert(0, treeNode);
      this.OnTreeChanged((object) treeView, (EventArgs) null);
      treeView.SelectedNode = treeNode;
    }
    catch (Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, null);
    }
    finally
    {
      // Command states are refreshed even after an early return or an error.
      this.UpdateCommandStates();
    }
  }

  private void editShapeCommand_Click(object sender, CommandEventArgs e)
  {
    try
    {
      TreeNode treeNode = this.GetSelectedNode(true);
      if (treeNode == null || treeNode.Index >= treeNode.TreeView.Nodes.Count - 1)
        return;
      TreeView treeView = treeNode.TreeView;
      treeView.Nodes.Remove(treeNode);
      // Add appends the node, so it becomes the last root node.
      treeView.Nodes.Add(treeNode);
      this.OnTreeChanged((object) treeView, (EventArgs) null);
      treeView.SelectedNode = treeNode;
    }
    catch (Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, null);
    }
    finally
    {
      this.UpdateCommandStates();
    }
  }

  private void pageCommandTwo_Click(object sender, CommandEventArgs e)
  {
    try
    {
      TreeNode treeNode;
      if ((treeNode = this.GetSelectedNode(true)) != null && treeNode.Index > 0)
      {
        // The target index is taken before Remove, and removal shifts only later nodes, so a node
        // at index 3 lands at 2.
        int index = treeNode.Index - 1;
        TreeView treeView = treeNode.TreeView;
        treeView.Nodes.Remove(treeNode);
        treeView.Nodes.Insert(index, treeNode);
        this.OnTreeChanged((object) treeView, (EventArgs) null);
        treeView.SelectedNode = treeNode;
      }
    }
    catch (Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, null);
    }
    finally
    {
      this.UpdateCommandStates();
    }
  }

  private void pageCommandThree_Click(object sender, CommandEventArgs e)
  {
    try
    {
      TreeNode treeNode;
      if ((treeNode = this.GetSelectedNode(true)) != null && treeNode.Index < treeNode.TreeView.Nodes.Count - 1)
      {
        // After Remove the later nodes shift back one place. For example, with A,B,C,D and B at 1:
        // removal gives A,C,D, and inserting at 2 gives A,C,B,D.
        int index = treeNode.Index + 1;
        TreeView treeView = treeNode.TreeView;
        treeView.Nodes.Remove(treeNode);
        treeView.Nodes.Insert(index, treeNode);
        this.OnTreeChanged((object) treeView, (EventArgs) null);
        treeView.SelectedNode = treeNode;
      }
    }
    catch (Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, null);
    }
    finally
    {
      this.UpdateCommandStates();
    }
  }

  /// <summary>
  /// Shared step after any change: rewrites the legend list in tree order, refreshes the legend,
  /// updates its top page and the commands.
  /// </summary>
  private void OnTreeChanged(object sender, EventArgs e)
  {
    TreeView view = (TreeView) sender;
    this.SyncLegendItems(view);
    this.RefreshLegend(view);
    if (this.legend != null && this.legend.TopPage != null)
      this.legend.TopPage.UpdatePage();
    this.UpdateCommandStates();
  }

  /// <summary>
  /// The legend's item order becomes the root-node order. Only root Tags are added; child nodes are
  /// not visited.
  /// </summary>
  private void SyncLegendItems(TreeView view)
  {
    if (this.legend == null)
      return;
    this.legend.legendItems.Clear();
    foreach (TreeNode node in view.Nodes)
    {
      LayerLegendItem tag = (LayerLegendItem) node.Tag;
      this.legend.AddItem(tag);
    }
  }

  private void layerTree_AfterSelect(object sender, TreeViewEventArgs e) => this.UpdateCommandStates();

  private void layerTree_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
  {
    TreeView treeView = (TreeView) sender;
    // A null label, as after a cancelled edit, or an empty label cancels the edit so the node
    // keeps its old text.
    if (string.IsNullOrEmpty(e.Label))
    {
      e.CancelEdit = true;
    }
    else
    {
      if (e.Node.Level == 0)
      {
        LayerLegendItem tag = (LayerLegendItem) e.Node.Tag;
        // An unchanged caption returns without refreshing.
        if (tag.GetCaption() == e.Label)
          return;
        if (tag.stageKind == StageKind.Option0)
        {
          tag.SetCaptionText(e.Label);
          if (this.legend != null && this.legend.TopPage != null)
            this.legend.TopPage.UpdatePage();
        }
        else
        {
          // Root items other than Option0 cannot be renamed, so the edit is cancelled and the text
          // reverts.
          e.CancelEdit = true;
          return;
        }
      }
      else if (e.Node.Level == 1)
      {
        SectionEntry tag = (SectionEntry) e.Node.Tag;
        if (tag.GetCaption() == e.Label)
          return;
        tag.SetCaption(e.Label);
      }
      this.RefreshLegend(treeView);
    }
  }

  /// <summary>
  /// Applies the new state to the item. For a root node it then pushes the state to each child with
  /// events suppressed, so each child is applied once here and not again through AfterCheck. The
  /// legend is refreshed once at the end.
  /// </summary>
  private void layerTree_AfterCheck(object sender, TreeViewEventArgs e)
  {
    if (this.suppressEvents)
      return;
    TreeView view = (TreeView) sender;
    TreeNode node = e.Node;
    if (node == null)
      return;
    this.ApplyNodeChecked(node, node.Checked);
    if (node.Level == 0 && node.Nodes != null && node.Nodes.Count > 0)
    {
      this.suppressEvents = true;
      foreach (TreeNode childNode in node.Nodes)
      {
        childNode.Checked = node.Checked;
        this.ApplyNodeChecked(childNode, node.Checked);
      }
      this.suppressEvents = false;
    }
    this.RefreshLegend(view);
  }

  /// <summary>
  /// A node counts as checked if it, or any direct child, is checked. For example, an unchecked
  /// layer with one checked section counts.
  /// </summary>
  private bool IsNodeChecked(TreeNode node)
  {
    if (node.Checked)
      return true;
    if (node.Nodes != null && node.Nodes.Count != 0)
    {
      foreach (TreeNode childNode in node.Nodes)
      {
        if (childNode.Checked)
          return true;
      }
    }
    return false;
  }

  private void RefreshLegend(TreeView view)
  {
    if (this.legend == null)
      return;
    // That legend type resizes to fit its content before the refresh.
    if (this.legend is PCSWMM.Animate.MapLegend)
      ((PCSWMM.Animate.MapLegend) this.legend).ResizeToContent();
    this.legend.RequestRefresh();
    // The canvas is not redrawn while a template is loading.
    if (this.legend.Canvas != null && !this.legend.IsLoadingTemplate)
      this.legend.Canvas.RedrawCanvas();
    int num = 0;
    foreach (TreeNode node in view.Nodes)
    {
      if (this.IsNodeChecked(node))
        ++num;
    }
    // NumLayers becomes the number of root nodes that count as checked.
    this.legend.NumLayers = num;
  }

  private void ApplyNodeChecked(TreeNode node, bool value)
  {
    LayerLegendItem owner = (LayerLegendItem) null;
    if (node.Tag is LayerLegendItem)
    {
      owner = (LayerLegendItem) node.Tag;
      this.SetItemVisible(owner, value);
    }
    else if (node.Tag is SectionEntry tag)
    {
      // A section row's parent holds its layer item. Checking a section turns on a hidden owner,
      // then the entry is stored back into the owner.
      owner = (LayerLegendItem) node.Parent.Tag;
      tag.visible = value;
      if (tag.visible && !owner.isVisible)
        owner.SetActive(true);
      owner.AddOrReplaceItem(tag);
    }
    // The page update is skipped when the owner is empty.
    if (owner != null && owner.isEmpty)
      return;
    if (this.legend != null && this.legend.TopPage != null)
      this.legend.TopPage.UpdatePage();
  }

  /// <summary>
  /// Option0 items go through SetActive. Option2 and Option1 set isVisible, then set the sequence
  /// or icon flag on a MapLegend and redraw that part of the canvas. Other kinds are ignored.
  /// </summary>
  private void SetItemVisible(LayerLegendItem item, bool value)
  {
    if (item.stageKind == StageKind.Option0)
    {
      item.SetActive(value);
    }
    else
    {
      StageKind kind = item.stageKind;
      if (kind == StageKind.Option2)
      {
        item.isVisible = value;
        if (this.legend == null || !(this.legend is MapLegend))
          return;
        ((MapLegend) this.legend).IncludeSequence = value;
        if (this.legend.Canvas == null)
          return;
        this.legend.Canvas.RedrawSequence();
      }
      else
      {
        if (kind != StageKind.Option1)
          return;
        item.isVisible = value;
        if (this.legend == null || !(this.legend is MapLegend))
          return;
        ((MapLegend) this.legend).IncludeIcon = value;
        if (this.legend.Canvas == null)
          return;
        this.legend.Canvas.RedrawIcons();
      }
    }
  }

  /// <summary>
  /// Sets every root node's check state while the legend is null, so the AfterCheck calls skip
  /// refreshing and skip setting MapLegend flags. The finally block restores the legend, applies
  /// visibility again for items other than Option0, and refreshes once.
  /// </summary>
  private void selectAllCheckBox_CheckedChanged(object sender, EventArgs e)
  {
    if (this.suppressEvents)
      return;
    int num1 = 0;
    BaseLegend savedLegend = this.legend;
    try
    {
      if (this.suppressEvents)
        return;
      this.legend = (BaseLegend) null;
      if (sender is NCheckBox ncheckBox)
      {
        if (((Control) ncheckBox).Tag is TreeView tag)
        {
          foreach (TreeNode node in tag.Nodes)
            node.Checked = ((CheckBox) ncheckBox).Checked;
          // NumLayers becomes the root count when checked, otherwise 0.
          if (((CheckBox) ncheckBox).Checked)
            num1 = tag.Nodes.Count;
        }
      }
    }
    catch (Exception ex)
    {
      // Errors are only written to the console.
      Console.Write(ex.ToString());
    }
    finally
    {
      this.legend = savedLegend;
      if (this.legend != null)
      {
        foreach (LayerLegendItem item in this.legend.legendItems)
        {
          if (item.stageKind != StageKind.Option0)
            this.SetItemVisible(item, item.isVisible);
        }
        this.legend.RequestRefresh();
        if (this.legend.Canvas != null && !this.legend.IsLoadingTemplate)
          this.legend.Canvas.RedrawCanvas();
        this.legend.NumLayers = num1;
      }
    }
  }
}
