/*
 * Holds the shared state and helpers for one derived-result definition: lists of subcatchment,
 * node and link entries, a label, a kind, and the output functions built on the last run. Item
 * lists are filled either from the active project through the AddMissing methods or from shapes
 * selected on map layers through LoadFromLayer. Both paths first remove duplicate IDs, ignoring
 * case, through RemoveDuplicates. Subclasses override the empty virtual hooks to add menu
 * commands, parse and write settings, and compute results. During a run a subclass calls
 * ResetDerivedFunctions, then uses PrepareFunction, BuildSelectionMap and ApplySelection for each
 * output; SyncTreeSelection afterwards reveals those outputs in the chart tree.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Enums;
using TatukGIS.NDK;

internal class DeriveBase
{
  /// <summary>
  /// Label and OriginalLabel start equal through SetLabel; result headings use OriginalLabel, while
  /// ToString returns Label.
  /// </summary>
  internal string Label;
  internal string OriginalLabel;
  /// <summary>
  /// Subclass constructors set this; GetItemCount and GetItemNames switch on it, and Unknown yields
  /// 0 items and an empty name list.
  /// </summary>
  internal DeriveType DeriveKind = DeriveType.Unknown;
  /// <summary>
  /// Subclasses write this out as the CreateAfterRun= setting.
  /// </summary>
  internal bool CreateAfterRun;
  internal List<LocationEntry> SubcatchmentItems;
  internal List<LocationEntry> NodeItems;
  internal List<LocationEntry> LinkItems;
  /// <summary>
  /// When its parentDerive is not null, it is refreshed and marked dirty after item lists grow.
  /// </summary>
  internal DeriveSettings Owner;
  /// <summary>
  /// Maps the IDs of output locations that were selected before a function was rebuilt (ignoring
  /// case) to their old positions; only the keys are read back.
  /// </summary>
  private Dictionary<string, int> selectionMap;
  /// <summary>
  /// Stays null until ResetDerivedFunctions runs; each output function built during a run is added
  /// here, and SyncTreeSelection reads the list.
  /// </summary>
  protected List<PCSWMM.FunctionType> DerivedFunctions;

  internal DeriveBase(DeriveSettings owner)
  {
    this.Owner = owner;
    this.CreateAfterRun = false;
    this.SubcatchmentItems = new List<LocationEntry>();
    this.NodeItems = new List<LocationEntry>();
    this.LinkItems = new List<LocationEntry>();
  }

  internal virtual void AddCommands(NCommand parentCommand)
  {
  }

  internal virtual void AppendResults(StringBuilder output)
  {
  }

  internal virtual void RefreshCaptions()
  {
  }

  /// <summary>
  /// Returns the number of remembered selected IDs, or 0 when no map exists yet.
  /// </summary>
  protected int GetSelectedCount()
  {
    if (this.selectionMap == null || this.selectionMap.Count == 0)
      return 0;
    return this.selectionMap.Count;
  }

  internal virtual void WriteDefinition(StringBuilder output)
  {
  }

  internal virtual void ParseSetting(string line)
  {
  }

  /// <summary>
  /// Call this before overwriting an output function so that ApplySelection can restore the
  /// selection afterwards. Only the first index of each ID is kept.
  /// </summary>
  protected void BuildSelectionMap(PCSWMM.FunctionType function)
  {
    if (function == null)
      return;
    if (function.Locations == null || function.Locations.Count == 0)
      return;
    // The map is reused across calls; clearing it stops the selection of a previously rebuilt
    // function from leaking into this one.
    if (this.selectionMap == null)
      this.selectionMap = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
    else
      this.selectionMap.Clear();
    for (int index = 0; index < function.Locations.Count; ++index)
    {
      if (function.Locations[index].IsSelected && !this.selectionMap.ContainsKey(function.Locations[index].ID))
        this.selectionMap.Add(function.Locations[index].ID, index);
    }
  }

  /// <summary>
  /// Matches by ID rather than position, so a selection survives locations being added, removed or
  /// reordered between BuildSelectionMap and this call. It only sets flags and never clears them.
  /// </summary>
  protected void ApplySelection(PCSWMM.FunctionType function)
  {
    if (this.selectionMap == null || this.selectionMap.Count == 0)
      return;
    for (int index = 0; index < function.Locations.Count; ++index)
    {
      if (this.selectionMap.ContainsKey(function.Locations[index].ID))
        function.Locations[index].IsSelected = true;
    }
  }

  /// <summary>
  /// This must run before a derive pass adds to DerivedFunctions, which is otherwise null.
  /// </summary>
  internal void ResetDerivedFunctions()
  {
    if (this.DerivedFunctions == null)
      this.DerivedFunctions = new List<PCSWMM.FunctionType>();
    else
      this.DerivedFunctions.Clear();
  }

  /// <summary>
  /// Makes sure each derived function has something selected, then expands the chart tree to show
  /// them and selects the tree node of the first selected location.
  /// </summary>
  internal void SyncTreeSelection(GigaChart chart, PCSWMM.FileType file)
  {
    if (this.DerivedFunctions == null || this.DerivedFunctions.Count == 0)
      return;
    TreeNode node = chart.FindOrAddTreeNode(chart.fileTree, file, false);
    if (node == null)
      return;
    PCSWMM.TimeSeriesType firstSelected = null;
    PCSWMM.FunctionType functionType1;
    bool flag;
    // First pass: existing selections are kept, and a function with none gets a default selection.
    for (int index = 0; index < this.DerivedFunctions.Count; ++index)
    {
      functionType1 = this.DerivedFunctions[index];
      flag = false;
      for (int locationIndex = 0; locationIndex < functionType1.Locations.Count; ++locationIndex)
      {
        if (functionType1.Locations[locationIndex].IsSelected)
        {
          flag = true;
          if (firstSelected == null)
            firstSelected = functionType1.Locations[locationIndex];
          break;
        }
      }
      if (!flag && functionType1.Locations.Count > 0)
      {
        // For example, a function with 8 locations gets only index 0 selected, while one with 3
        // locations gets all three.
        if (functionType1.Locations.Count > 5)
          functionType1.Locations[0].IsSelected = true;
        else
          functionType1.SelectAll();
        // firstSelected tracks the earliest selected location in DerivedFunctions order, whether
        // it was selected before or by the default above.
        if (firstSelected == null)
          firstSelected = functionType1.Locations[0];
      }
    }
    // Second pass: walks every function node under the file node, not only the derived ones, two
    // levels deep, treating each grandchild's Tag as a FunctionType.
    foreach (TreeNode node1 in node.Nodes)
    {
      bool expanded = false;
      foreach (TreeNode node2 in node1.Nodes)
      {
        PCSWMM.FunctionType tag = (PCSWMM.FunctionType) node2.Tag;
        bool anySelected = false;
        for (int locationIndex = 0; locationIndex < tag.Locations.Count; ++locationIndex)
        {
          if (tag.Locations[locationIndex].IsSelected)
          {
            anySelected = true;
            break;
          }
        }
        if (anySelected)
        {
          // Expanded function nodes are then searched for a child whose Tag is the firstSelected
          // object itself, compared by reference.
          chart.ExpandNodeSafe(node2, true);
          node2.Expand();
          expanded = true;
          if (firstSelected != null)
          {
            foreach (TreeNode node3 in node2.Nodes)
            {
              if (node3.Tag == (object) firstSelected)
              {
                chart.fileTree.SelectedNode = node3;
                break;
              }
            }
          }
        }
      }
      // The parent is expanded when any of its function children was expanded.
      if (expanded)
        node1.Expand();
    }
  }

  /// <summary>
  /// Sets both names; Label may change later, while OriginalLabel keeps this value.
  /// </summary>
  internal void SetLabel(string label)
  {
    this.OriginalLabel = label;
    this.Label = label;
  }

  /// <summary>
  /// Counts the entries that apply to the kind: PollutantLoading adds subcatchments and links,
  /// ErosionIndex and ShearStress count links, ResidenceTime defers to the subclass, and Custom
  /// uses the EntityDeriver's entity kind. Other kinds, and Custom without an EntityDeriver, give
  /// 0.
  /// </summary>
  internal int GetItemCount()
  {
    switch (this.DeriveKind)
    {
      case DeriveType.PollutantLoading:
        return this.SubcatchmentItems.Count + this.LinkItems.Count;
      case DeriveType.ErosionIndex:
        return this.LinkItems.Count;
      case DeriveType.ShearStress:
        return this.LinkItems.Count;
      case DeriveType.ResidenceTime:
        // For the ResidenceTime kind the count comes from ResidenceTimeSection.LinkCount, reached
        // through a cast.
        return ((ResidenceTimeSection) this).LinkCount();
      case DeriveType.Custom:
        EntityDeriver entityDeriver = this as EntityDeriver;
        if (entityDeriver != null)
        {
          if (entityDeriver.EntityKind == EntityType.Subcatchments)
            return this.SubcatchmentItems.Count;
          if (entityDeriver.EntityKind == EntityType.Nodes)
            return this.NodeItems.Count;
          if (entityDeriver.EntityKind == EntityType.Links)
            return this.LinkItems.Count;
        }
        return 0;
      default:
        return 0;
    }
  }

  /// <summary>
  /// Joins IDs with the same kind rules as GetItemCount, except that ResidenceTime and unmatched
  /// kinds give an empty string. For example, subcatchments S1 and S2 plus link C1 give "S1, S2,
  /// C1".
  /// </summary>
  internal string GetItemNames()
  {
    StringBuilder names = new StringBuilder();
    switch (this.DeriveKind)
    {
      case DeriveType.PollutantLoading:
        this.AppendNames(names, this.SubcatchmentItems);
        this.AppendNames(names, this.LinkItems);
        break;
      case DeriveType.ErosionIndex:
        this.AppendNames(names, this.LinkItems);
        break;
      case DeriveType.ShearStress:
        this.AppendNames(names, this.LinkItems);
        break;
      case DeriveType.Custom:
        EntityDeriver entityDeriver = this as EntityDeriver;
        if (entityDeriver != null)
        {
          if (entityDeriver.EntityKind == EntityType.Subcatchments)
            this.AppendNames(names, this.SubcatchmentItems);
          else if (entityDeriver.EntityKind == EntityType.Nodes)
            this.AppendNames(names, this.NodeItems);
          else if (entityDeriver.EntityKind == EntityType.Links)
            this.AppendNames(names, this.LinkItems);
        }
        break;
    }
    return names.ToString();
  }

  private void AppendNames(StringBuilder builder, List<LocationEntry> items)
  {
    for (int index = 0; index < items.Count; ++index)
    {
      // The separator test checks the builder's length, so when two lists are appended in turn the
      // second continues the sequence with ", ".
      if (builder.Length == 0)
        builder.Append(items[index].Id);
      else
        builder.Append(", " + items[index].Id);
    }
  }

  /// <summary>
  /// Writes entries separated by commas without spaces and breaks the line after the entries at
  /// index 10, 20 and so on. For example, 25 entries give lines of 11, 10 and 4, and the caller
  /// ends the last line.
  /// </summary>
  internal void AppendItems(StringBuilder builder, List<LocationEntry> items)
  {
    for (int index = 0; index < items.Count; ++index)
    {
      if (index == 0)
        builder.Append(items[index]);
      else
        builder.Append("," + items[index]?.ToString());
      if (index > 0 && index % 10 == 0)
        builder.AppendLine();
    }
  }

  /// <summary>
  /// Virtual so that subclasses with extra lists can clear those as well.
  /// </summary>
  internal virtual void ClearItems()
  {
    this.SubcatchmentItems.Clear();
    this.LinkItems.Clear();
    this.NodeItems.Clear();
  }

  /// <summary>
  /// Removes duplicate entries, then adds an entry for each object in project list 3 whose ID is
  /// not already present. The parent view is refreshed only if something was added.
  /// </summary>
  internal void AddMissingSubcatchments()
  {
    bool flag = false;
    PCSWMM.TProject project = AppContext.MainForm.GetProject();
    if (project == null)
      return;

    Dictionary<string, int> ids;
    this.RemoveDuplicates(this.SubcatchmentItems, out ids);

    // New entries record 3 as their list index.
    foreach (TObject obj in project.Lists[3].Values)
    {
      if (!ids.ContainsKey(obj.ID))
      {
        flag = true;
        LocationEntry entry = new LocationEntry(obj.ID, 3);
        this.SubcatchmentItems.Add(entry);
      }
    }
    if (!flag || this.Owner.parentDerive == null)
      return;
    this.Owner.parentDerive.ShowSelectedLocations();
    this.Owner.parentDerive.SetDirty(true);
  }

  /// <summary>
  /// Merges every node list of the active project through AddMissingObjects without notification,
  /// then refreshes once. The flag is set when any node list has objects, whether or not a new
  /// entry was added.
  /// </summary>
  internal void AddMissingNodes()
  {
    bool flag = false;
    PCSWMM.TBaseProject project = AppContext.MainForm.GetActiveProject();
    if (project == null)
      return;
    foreach (int listIndex in project.GetNodeListIndexes())
    {
      this.AddMissingObjects(this.NodeItems, listIndex, false);
      if (project.Lists[listIndex].Count > 0)
        flag = true;
    }
    if (!flag || this.Owner.parentDerive == null)
      return;
    this.Owner.parentDerive.ShowSelectedLocations();
    this.Owner.parentDerive.SetDirty(true);
  }

  /// <summary>
  /// Link lists are 3–5 when IsEpanetEngine is true and 8–12 otherwise. Each list is merged with
  /// notify set to false, so the parent refreshes at most once, at the end.
  /// </summary>
  internal void AddMissingLinks()
  {
    bool flag1 = false;
    FormMain mainForm = AppContext.MainForm;
    PCSWMM.TBaseProject project = mainForm.GetActiveProject();
    if (project == null)
      return;
    if (mainForm.IsEpanetEngine())
    {
      for (int objectTypeListIndex = 3; objectTypeListIndex <= 5; ++objectTypeListIndex)
      {
        this.AddMissingObjects(this.LinkItems, objectTypeListIndex, false);
        if (project.Lists[objectTypeListIndex].Count > 0)
          flag1 = true;
      }
    }
    else
    {
      for (int objectTypeListIndex = 8; objectTypeListIndex <= 12; ++objectTypeListIndex)
      {
        this.AddMissingObjects(this.LinkItems, objectTypeListIndex, false);
        if (project.Lists[objectTypeListIndex].Count > 0)
          flag1 = true;
      }
    }
    if (!flag1 || this.Owner.parentDerive == null)
      return;
    this.Owner.parentDerive.ShowSelectedLocations();
    this.Owner.parentDerive.SetDirty(true);
  }

  /// <summary>
  /// Merges one project list into items: it removes duplicates, then adds entries tagged with
  /// listIndex for IDs not yet present. A missing project or an empty list returns without touching
  /// items. With notify set to true, the parent view is refreshed and marked dirty even when no
  /// entry was new.
  /// </summary>
  internal void AddMissingObjects(List<LocationEntry> items, int listIndex, bool notify)
  {
    LocationEntry entry;

    PCSWMM.TBaseProject project = AppContext.MainForm.GetActiveProject();
    if (project == null)
      return;
    if (project.Lists[listIndex].Count == 0)
      return;

    Dictionary<string, int> uidDictionary;
    // Removing duplicates first also yields the ID lookup used below.
    this.RemoveDuplicates(items, out uidDictionary);

    foreach (TObject obj in project.Lists[listIndex].Values)
    {
      if (!uidDictionary.ContainsKey(obj.ID))
      {
        entry = new LocationEntry(obj.ID, listIndex);
        items.Add(entry);
      }
    }
    if (!notify || this.Owner.parentDerive == null)
      return;

    this.Owner.parentDerive.ShowSelectedLocations();
    this.Owner.parentDerive.SetDirty(true);
  }

  /// <summary>
  /// Removes later entries whose ID matches an earlier one, ignoring case, and keeps the first; for
  /// example, [A, b, a, B] becomes [A, b]. ids maps each kept ID to its index after the removals.
  /// </summary>
  private void RemoveDuplicates(
    List<LocationEntry> items,
    out Dictionary<string, int> ids)
  {
    ids = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
    for (int index = 0; index < items.Count; ++index)
    {
      if (ids.ContainsKey(items[index].Id))
      {
        items.RemoveAt(index);
        // Steps back so that the element shifted into this slot is checked too.
        --index;
      }
      else
        ids.Add(items[index].Id, index);
    }
  }

  /// <summary>
  /// Adds entries for the shapes currently selected on the map layer that matches listIndex. loaded
  /// is true when the layer had any selected shapes, even if every one was already in the list.
  /// </summary>
  internal void LoadFromLayer(int listIndex, out bool loaded)
  {
    FormMain formMainLocal = AppContext.MainForm;
    loaded = false;
    int layerIndex;
    // List and layer numbers are the same when IsEpanetEngine is true and differ by 3 otherwise,
    // so list 8 maps to layer 5 and list 3 to layer 0.
    if (formMainLocal.IsEpanetEngine())
      layerIndex = listIndex;
    else
      layerIndex = listIndex - 3;

    string[] layerNames = formMainLocal.GetLayerNames();
    if (layerIndex < 0 || layerIndex >= layerNames.Length)
      return;
    TGIS_LayerVector layerVector = (TGIS_LayerVector) formMainLocal.tgis_ViewerWnd_0.Get(layerNames[layerIndex]);
    if (layerVector == null)
      return;
    List<long> shapeIds = AppHelpers.GetSelectedShapeIds(layerVector);
    if (shapeIds.Count == 0)
      return;
    List<LocationEntry> items;
    // Chooses the target list: layer 0 under the SWMM engine goes to subcatchments, a layer for
    // which IsLayerTypeEnabled is true goes to nodes, and anything else goes to links.
    if (layerIndex == 0 && formMainLocal.IsSwmmEngine())
      items = this.SubcatchmentItems;
    else if (formMainLocal.IsLayerTypeEnabled(layerIndex))
      items = this.NodeItems;
    else
      items = this.LinkItems;
    Dictionary<string, int> ids;
    this.RemoveDuplicates(items, out ids);
    for (int index = 0; index < shapeIds.Count; ++index)
    {
      TGIS_Shape editableShape = layerVector.GetShape(shapeIds[index]).MakeEditable();
      // The shape's name becomes the entry ID; new entries keep listIndex rather than the layer
      // index.
      string id = editableShape == null ? null : ShapeExtensions.GetName(editableShape);
      if (!ids.ContainsKey(id))
      {
        LocationEntry entry = new LocationEntry(id, listIndex);
        items.Add(entry);
      }
    }
    loaded = true;
  }

  /// <summary>
  /// Loads only what a run needs. When at most 100 items cover at most half of the function's
  /// locations, each matching location is loaded on its own; otherwise the whole function is loaded
  /// once. For example, 40 items out of 200 locations (0.2) load per location, while 60 out of 100
  /// (0.6) or 150 out of 1000 (more than 100) load the whole function. With zero locations the
  /// ratio is infinite or NaN, so the whole-function branch is taken.
  /// </summary>
  public void PrepareFunction(PCSWMM.FunctionType function, List<LocationEntry> items)
  {
    if (items.Count <= 100 && (double) items.Count * 1.0 / (double) function.Locations.Count <= 0.5)
    {
      Dictionary<string, int> dictionary = function.BuildIdIndex();
      for (int index = 0; index < items.Count; ++index)
      {
        if (dictionary.ContainsKey(items[index].Id))
        {
          int num;
          dictionary.TryGetValue(items[index].Id, out num);
          // Item IDs that the function lacks are skipped without a message.
          function.Locations[num].EnsureLoaded();
        }
      }
    }
    else
    {
      // A function that is already fully loaded is not loaded again.
      if (function.Loaded)
        return;
      function.Load(function.Index);
    }
  }

  public override string ToString() => this.Label;
}
