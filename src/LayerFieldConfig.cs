/*
 * Keeps the field metadata for one GIS vector layer and writes it back to a settings file. System
 * fields come from catalog definitions, and user fields are layer columns that no definition
 * claims. The constructor registers the instance on the layer, loads system fields for the active
 * engine and layer kind, then parses saved settings. It then attaches default expressions, links
 * expression fields into a dependency graph and reports missing references or cycles. Static
 * helpers find the instance for a layer, order expression fields so each one follows the fields it
 * reads, compile them, and turn layer field infos into property-grid items. Category order and its
 * index are shared state that BuildCategoryIndex and the category methods keep in step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PCSWMM;
using PCSWMM.LyrProp;
using PCSWMM.User_Controls;
using TatukGIS.NDK;

internal class LayerFieldConfig
{
  /// <summary>
  /// Expression favorites shared by every instance. The static constructor builds them, and
  /// InitFavorites can rebuild the two area-based ones when the project's unit system changes.
  /// </summary>
  internal static TExpressionFavorite DepthSumFavorite;
  internal static TExpressionFavorite RimDepthFavorite;
  internal static TExpressionFavorite LengthFavorite;
  internal static TExpressionFavorite WidthFavorite;
  /// <summary>
  /// Category given to every user field created by AddUserField, and to any system field that
  /// AddOrUpdateField receives with an empty category.
  /// </summary>
  internal const string OtherCategory = "Other";
  /// <summary>
  /// The section tags are matched with StartsWith, so "[Fields" has to be tested before "[Field",
  /// and "[FieldType]" before "[Field". Otherwise a "[Fields]" or "[FieldType]" header would be
  /// taken for a "[Field n]" section.
  /// </summary>
  private const string FieldsSectionTag = "[Fields";
  private const string FieldSectionTag = "[Field";
  private const string CategorySectionTag = "[Category";
  private const string DecimalsSectionTag = "[Decimals]";
  private const string OrderSectionTag = "[Order]";
  private const string FieldTypeSectionTag = "[FieldType]";
  private const string NameKey = "Name=";
  private const string LongNameKey = "LongName=";
  private const string UnitsKey = "Units=";
  private const string DescriptionKey = "Description=";
  private const string CategoryKey = "Category=";
  private const string DefaultKey = "Default=";
  private const string LookupKey = "Lookup=";
  private const string DataEntryTypeKey = "DataEntryType=";
  private const string TextBoxValue = "TextBox";
  private const string CurrencyValue = "Currency";
  internal const string ExpressionSectionTag = "[Expression";
  /// <summary>
  /// Section codes held in the section field while ParseIniLines reads lines. ParseIniLines
  /// compares against the same literal values 1 to 7, and -1 means an unknown or not-yet-seen
  /// section whose lines are ignored.
  /// </summary>
  private const int SectionField = 1;
  private const int SectionCategory = 2;
  private const int SectionDecimals = 3;
  private const int SectionOrder = 4;
  private const int SectionExpression = 5;
  private const int SectionFields = 6;
  private const int SectionFieldType = 7;
  private TGIS_LayerVector layer;
  private bool isSpecialLayer;
  /// <summary>
  /// System fields keyed without regard to case, filled by AddOrUpdateField. When a name is added
  /// twice, the first TField is the one stored.
  /// </summary>
  private Dictionary<string, TField> systemFields;
  /// <summary>
  /// User fields in the order they were found. They come from layer columns left over after system
  /// fields are matched, from the [Fields] list and from [Decimals] lines that name a layer column.
  /// </summary>
  internal List<TField> fieldList;
  /// <summary>
  /// Scratch map of the layer's non-deleted columns. AddOrUpdateField removes each name it claims,
  /// so the entries left afterwards become user fields in LoadSystemFields, which then clears the
  /// map.
  /// </summary>
  private Dictionary<string, TGIS_FieldInfo> layerFieldInfos;
  /// <summary>
  /// Category names in display order. An entry may start with tab characters that mark its
  /// indentation depth, and categoryIndex maps the trimmed name to its position here.
  /// </summary>
  internal List<string> categoryOrder;
  /// <summary>
  /// User field names read from the [Order] section. AddPropertiesTo emits these first, in this
  /// order.
  /// </summary>
  internal List<string> fieldOrder;
  private int layerIndex;
  /// <summary>
  /// Dependency graph with one node per system and user field. Down holds the fields an expression
  /// reads, and Up2 holds the fields whose expressions read this one.
  /// </summary>
  private List<FieldTreeNode> nodes;
  /// <summary>
  /// Result of GetCachedFields. It is reused only while the node count and the list's own count
  /// still match the two counters below, and ResetCache sets both counters to -1 to force a
  /// rebuild.
  /// </summary>
  private List<TField> cachedExpressionFields;
  private int cachedNodeCount;
  private int cachedFieldCount;
  private Dictionary<string, int> categoryIndex;
  /// <summary>
  /// Current section code while ParseIniLines walks the lines.
  /// </summary>
  private int section;

  /// <summary>
  /// Builds the two fixed elevation favorites: InvertElev plus Depth, and Max(0, RimElev minus
  /// InvertElev). It then builds the unit-dependent length and width favorites through
  /// InitFavorites.
  /// </summary>
  static LayerFieldConfig()
  {
    LayerFieldConfig.DepthSumFavorite = new TExpressionFavorite();
    LayerFieldConfig.DepthSumFavorite.ExprType = LevelKind.Option1;
    LayerFieldConfig.DepthSumFavorite.Expression = "[InvertElev]+[Depth]";
    // AttrAndUnits lists each attribute the expression reads, with empty units. BuildFieldNodes
    // reloads these keys from the expression text before linking nodes.
    LayerFieldConfig.DepthSumFavorite.AttrAndUnits.Add("InvertElev", string.Empty);
    LayerFieldConfig.DepthSumFavorite.AttrAndUnits.Add("Depth", string.Empty);
    LayerFieldConfig.RimDepthFavorite = new TExpressionFavorite();
    LayerFieldConfig.RimDepthFavorite.ExprType = LevelKind.Option2;
    LayerFieldConfig.RimDepthFavorite.Expression = "Max(0, [RimElev]-[InvertElev])";
    LayerFieldConfig.RimDepthFavorite.AttrAndUnits.Add("InvertElev", string.Empty);
    LayerFieldConfig.RimDepthFavorite.AttrAndUnits.Add("RimElev", string.Empty);
    LayerFieldConfig.InitFavorites();
  }

  /// <summary>
  /// Returns a new list holding only system fields flagged as results or event-analysis fields.
  /// User fields are never included.
  /// </summary>
  internal List<TField> GetResultFields()
  {
    List<TField> tfieldList = new List<TField>();
    foreach (TField tfield in this.systemFields.Values)
    {
      if (tfield.IsResults || tfield.IsEventAnalysis)
        tfieldList.Add(tfield);
    }
    return tfieldList;
  }

  /// <summary>
  /// Can be called more than once. It creates each favorite only when it is missing, names its
  /// attribute only when reusing it, and clears AttrAndUnits before re-adding the keys, so a second
  /// call does not add duplicate keys.
  /// </summary>
  internal static void InitFavorites()
  {
    double areaFactor = LayerFieldConfig.GetAreaFactor();
    if (LayerFieldConfig.LengthFavorite == null)
      LayerFieldConfig.LengthFavorite = new TExpressionFavorite();
    else
      LayerFieldConfig.LengthFavorite.Attribute = "Length";
    LayerFieldConfig.LengthFavorite.ExprType = LevelKind.Option3;
    // The area factor is spliced into the expression as text. For an SI project this gives
    // "CONDITION([Width]\r\n>0: [Area]*10000/[Width])", so Length is computed as Area times the
    // factor divided by Width, guarded on Width being greater than 0.
    LayerFieldConfig.LengthFavorite.Expression = "CONDITION([Width]\r\n>0: [Area]*" + areaFactor.ToString() + "/[Width])";
    LayerFieldConfig.LengthFavorite.AttrAndUnits.Clear();
    LayerFieldConfig.LengthFavorite.AttrAndUnits.Add("Area", string.Empty);
    LayerFieldConfig.LengthFavorite.AttrAndUnits.Add("Width", string.Empty);
    if (LayerFieldConfig.WidthFavorite == null)
      LayerFieldConfig.WidthFavorite = new TExpressionFavorite();
    else
      LayerFieldConfig.WidthFavorite.Attribute = "Width";
    LayerFieldConfig.WidthFavorite.ExprType = LevelKind.Option4;
    LayerFieldConfig.WidthFavorite.Expression = "CONDITION([Length]\r\n>0: [Area]*" + areaFactor.ToString() + "/[Length])";
    LayerFieldConfig.WidthFavorite.AttrAndUnits.Clear();
    LayerFieldConfig.WidthFavorite.AttrAndUnits.Add("Area", string.Empty);
    LayerFieldConfig.WidthFavorite.AttrAndUnits.Add("Length", string.Empty);
  }

  /// <summary>
  /// Returns 10000 only when a main form exists, IsEpanetEngine is false, a project exists and its
  /// unit system is SI. Every other case, including no main form or no project, returns 43560.
  /// </summary>
  internal static double GetAreaFactor()
  {
    FormMain formMain = AppContext.MainForm;
    if (formMain != null && !formMain.IsEpanetEngine())
    {
      TProject project = formMain.GetProject();
      if (project != null && project.UnitSystem == FieldCatalog.TUnitSystem.SI)
        return 10000.0;
    }
    return 43560.0;
  }

  public bool GetIsSpecialLayer()
  {
    return this.isSpecialLayer;
  }

  public int GetLayerIndex()
  {
    return this.layerIndex;
  }

  private void SetLayerIndex(int index)
  {
    this.layerIndex = index;
  }

  /// <summary>
  /// The order matters. System fields must exist before LoadConfig, because the [Field n] parsing
  /// skips system names and [Expression] sections look up their targets. Default expressions come
  /// after the config, so they replace any expression the file gave RimElev, Depth, Length or
  /// Width. The dependency graph is built last, from the final expressions.
  /// </summary>
  internal LayerFieldConfig(TGIS_LayerVector vectorLayer)
  {
    this.layer = vectorLayer;
    // Stores this instance on the layer's UserObject, so the layer carries its own field
    // configuration.
    this.layer.UserObject = (object) this;
    this.fieldOrder = new List<string>();
    this.nodes = new List<FieldTreeNode>();
    this.InitializeCollections();
    this.LoadSystemFields();
    this.LoadConfig();
    this.AssignDefaultExpressions();
    StringBuilder  output = new StringBuilder();
    this.BuildFieldNodes(this.nodes, output);
    string dependencyError;
    // Cycle text is added to the same buffer as missing-reference messages, so both appear under
    // one heading.
    if (this.TryGetDependencyError(out dependencyError))
      output.AppendLine(dependencyError);
    // Nothing is printed when the graph has no missing references and no cycle.
    if (output.Length <= 0)
      return;
    FormMain.AppendMessage(string.Format(Localizer2.GetLocalizedString("6560"), (object) this.layer.Caption) + AppConstants.ColonSeparator());
    FormMain.AppendMessage(output.ToString());
  }

  /// <summary>
  /// Appends to categoryOrder any category used by a system field or user field that is not already
  /// listed. Names are compared after trimming and with case taken into account, and the first
  /// untrimmed spelling is kept. For example, with categoryOrder ["\tHydraulics"], a field category
  /// "Hydraulics " trims to a name already present, so nothing is added.
  /// </summary>
  private void MergeMissingCategories()
  {
    Dictionary<string, int> dictionary = new Dictionary<string, int>((IEqualityComparer<string>) StringComparer.InvariantCulture);
    List<string> stringList = new List<string>();
    if (this.categoryOrder.Count > 0)
    {
      for (int index = 0; index < this.categoryOrder.Count; ++index)
      {
        string key = this.categoryOrder[index];
        if (!string.IsNullOrEmpty(key))
        {
          string category = key.Trim();
          if (!dictionary.ContainsKey(category))
            dictionary.Add(category, index);
        }
      }
    }
    // Only membership matters from here on. The stored values are never read, so system-field
    // categories are simply entered with 0.
    foreach (TField tfield in this.systemFields.Values)
    {
      if (!string.IsNullOrEmpty(tfield.Category))
      {
        string category = tfield.Category.Trim();
        if (!dictionary.ContainsKey(category))
        {
          dictionary.Add(category, 0);
          stringList.Add(tfield.Category);
        }
      }
    }
    for (int index = 0; index < this.fieldList.Count; ++index)
    {
      if (!string.IsNullOrEmpty(this.fieldList[index].Category))
      {
        string category = this.fieldList[index].Category.Trim();
        if (!dictionary.ContainsKey(category))
        {
          dictionary.Add(category, index);
          stringList.Add(this.fieldList[index].Category);
        }
      }
    }
    if (stringList.Count <= 0)
      return;
    // AddCategories still filters the collected names, so those holding '?' never reach
    // categoryOrder.
    this.AddCategories(stringList);
  }

  /// <summary>
  /// Appends each name that is not null or empty and does not contain '?', in the order given.
  /// </summary>
  private void AddCategories(List<string> categories)
  {
    for (int index = 0; index < categories.Count; ++index)
    {
      string category = categories[index];
      if (!string.IsNullOrEmpty(category) && category.IndexOf('?') < 0)
        this.categoryOrder.Add(category);
    }
  }

  /// <summary>
  /// Runs only when IsSwmmEngine is true. For layer types where IsLayerTypeEnabled holds, index 2
  /// gets nothing. Otherwise, with ShowNotes set RimElev is computed from InvertElev plus Depth,
  /// and without it Depth is computed from RimElev minus InvertElev. Only one of the pair ever gets
  /// an expression, so the two cannot form a cycle. Each assignment sets data-entry type 2, the
  /// value the code pairs with expressions throughout.
  /// </summary>
  private void AssignDefaultExpressions()
  {
    FormMain formMain = AppContext.MainForm;
    if (!formMain.IsSwmmEngine())
      return;
    int index = formMain.GetLayerNameIndex(this.layer.Name);
    if (formMain.IsLayerTypeEnabled(index))
    {
      if (index == 2)
        return;
      if (formMain.ShowNotes)
      {
        TField tfield = this.GetFieldFromDictionary("RimElev");
        if (tfield != null)
        {
          tfield.Expression = LayerFieldConfig.DepthSumFavorite;
          tfield.DataEntryType = 2;
          return;
        }
      }
      else
      {
        TField tfield = this.GetFieldFromDictionary("Depth");
        if (tfield != null)
        {
          tfield.Expression = LayerFieldConfig.RimDepthFavorite;
          tfield.DataEntryType = 2;
          return;
        }
      }
    }
    else if (index == 0)
      this.AssignAreaExpression();
  }

  /// <summary>
  /// IsMapReady picks one direction. Either Length is computed from Area and Width, or Width from
  /// Area and Length. Only one is assigned, so Length and Width never depend on each other. A field
  /// the layer does not have is left alone.
  /// </summary>
  private void AssignAreaExpression()
  {
    if (AppContext.MainForm.IsMapReady)
    {
      TField tfield = this.GetFieldFromDictionary("Length");
      if (tfield == null)
        return;
      tfield.Expression = LayerFieldConfig.LengthFavorite;
      tfield.DataEntryType = 2;
    }
    else
    {
      TField tfield = this.GetFieldFromDictionary("Width");
      if (tfield == null)
        return;
      tfield.Expression = LayerFieldConfig.WidthFavorite;
      tfield.DataEntryType = 2;
    }
  }

  /// <summary>
  /// Returns the list from LayerFieldCache when it has one. Otherwise it builds the ordered list of
  /// expression fields that depend on this single attribute.
  /// </summary>
  public static List<TField> GetFieldsByAttribute(
    TGIS_LayerVector vectorLayer,
    string attribute)
  {
    List<TField> tfieldList = LayerFieldCache.GetCachedFields(vectorLayer, attribute);
    if (tfieldList != null)
      return tfieldList;
    string[] strArray = new string[1]{ attribute };
    return LayerFieldConfig.GetFieldsByNames(vectorLayer, strArray);
  }

  /// <summary>
  /// Collects the definitions' names and delegates to GetFieldsByNames. A null array returns null
  /// rather than an empty list.
  /// </summary>
  public static List<TField> GetFieldsByGroups(
    TGIS_LayerVector vectorLayer,
    FieldCatalog.FieldDefinition[] definitions)
  {
    if (definitions == null)
      return (List<TField>) null;
    string[] strArray = new string[definitions.Length];
    for (int index = 0; index < definitions.Length; ++index)
      strArray[index] = definitions[index].Name;
    return LayerFieldConfig.GetFieldsByNames(vectorLayer, strArray);
  }

  /// <summary>
  /// Returns the expression fields to recompute when the named attributes change, ordered so each
  /// field comes after every field it reads. It visits each named attribute at level 0 and walks to
  /// its dependents, giving each reached node a level at least equal to its longest path from a
  /// start. Levels 1 and up are then collected and compiled, so the named attributes themselves are
  /// left out unless another named attribute feeds them. A null layer returns an empty list.
  /// </summary>
  public static List<TField> GetFieldsByNames(
    TGIS_LayerVector vectorLayer,
    params string[] attributes)
  {
    List<TField> list = new List<TField>();
    if (vectorLayer == null)
      return list;
    LayerFieldConfig config = VectorLayerExtensions.GetOrCreateLayerWrapper(vectorLayer);
    // Sets the static current layer on ExpressionParser before the graph is rebuilt and the
    // expressions are compiled.
    ExpressionParser.CurrentLayer = vectorLayer;
    string output;
    // The cycle check comes first. ShiftNodeIndex follows dependents without checking marks, so on
    // a cycle it would keep recursing. With a cycle, the message is shown and an empty list is
    // returned.
    if (config.TryGetDependencyError(out output))
    {
      FormMain.AppendMessage(output);
      return list;
    }
    // The graph is rebuilt and every mark and level is reset on each call, so levels from an
    // earlier query do not leak into this one.
    config.RebuildFieldNodes();
    config.ResetNodes();
    Dictionary<string, FieldTreeNode> nodesByName = config.IndexNodes(config.nodes);
    for (int index = 0; index < attributes.Length; ++index)
    {
      FieldTreeNode node;
      // An unknown name leaves node null, and VisitNode ignores null.
      nodesByName.TryGetValue(attributes[index], out node);
      config.VisitNode(node, 0);
    }
    config.CollectOrderedFields(list, vectorLayer);
    LayerFieldConfig.CompileExpressions(list);
    return list;
  }

  /// <summary>
  /// Adds the fields at level 1, then level 2 and so on, keeping node order within a level. A node
  /// is added only if its field has an expression and, when a layer is given, the layer has that
  /// field. It stops at the first level that adds nothing.
  /// </summary>
  private void CollectOrderedFields(List<TField> fields, TGIS_LayerVector vectorLayer)
  {
    for (int level = 1; level < this.nodes.Count; ++level)
    {
      int added = 0;
      for (int index = 0; index < this.nodes.Count; ++index)
      {
        if (this.nodes[index].Index == level && this.nodes[index].Field.Expression != null && (vectorLayer == null || VectorLayerExtensions.HasField(vectorLayer, this.nodes[index].Field.Name)))
        {
          fields.Add(this.nodes[index].Field);
          ++added;
        }
      }
      if (added == 0)
        break;
    }
  }

  /// <summary>
  /// Gives the node the current level and visits its dependents one level deeper. When a node is
  /// already marked, a longer path raises its level and its dependents' levels through
  /// ShiftNodeIndex. For example, if B and C read A and B also reads C, visiting A sets B and C to
  /// 1. Then C's visit reaches B at level 2, so B is shifted to 2 and is collected after C.
  /// </summary>
  private void VisitNode(FieldTreeNode node, int level)
  {
    if (node == null)
      return;
    if (node.Marked)
    {
      // A path that is no longer than the one already recorded changes nothing.
      if (level <= node.Index)
        return;
      this.ShiftNodeIndex(node, level - node.Index);
    }
    else
    {
      node.Marked = true;
      node.Index = level;
      ++level;
      for (int index = 0; index < node.Up2.Count; ++index)
        this.VisitNode(node.Up2[index], level);
    }
  }

  /// <summary>
  /// Adds the offset to this node and, recursively, to every node depending on it, so dependents
  /// stay below the node they read. Null or non-positive offsets do nothing.
  /// </summary>
  private void ShiftNodeIndex(FieldTreeNode node, int offset)
  {
    if (node == null || offset <= 0)
      return;
    node.Index += offset;
    for (int index = 0; index < node.Up2.Count; ++index)
      this.ShiftNodeIndex(node.Up2[index], offset);
  }

  /// <summary>
  /// Compiles each field's expression text. Number and Float fields use an AttributeNode parser and
  /// all other types use a FunctionParser. On a parse error, two messages are shown and the field's
  /// expressionCache is left as it was. Otherwise the parser becomes the cache and is bound to the
  /// field. Every field in the list must have a non-null Expression.
  /// </summary>
  internal static void CompileExpressions(List<TField> fields)
  {
    for (int index = 0; index < fields.Count; ++index)
    {
      TField tfield = fields[index];
      ExpressionParser parser;
      switch (tfield.FieldType)
      {
        case TGIS_FieldType.Number:
        case TGIS_FieldType.Float:
          parser = (ExpressionParser) new AttributeNode(null);
          break;
        default:
          parser = (ExpressionParser) new FunctionParser();
          break;
      }
      parser.ParseText(tfield.Expression.GetExpressionText());
      if (parser.HasError())
      {
        FormMain.AppendMessage(string.Format("Invalid expression for attribute {0}.", (object) tfield.ToString()));
        FormMain.AppendMessage(parser.ErrorMessage());
      }
      else
      {
        tfield.expressionCache = parser;
        tfield.expressionCache.AssignField(tfield);
      }
    }
  }

  /// <summary>
  /// Returns the ordered expression fields reachable from every node of the layer, reusing the
  /// previous list while the node count and the list's own count are unchanged. The same list
  /// instance is returned each time, so a caller that adds or removes entries changes its count and
  /// forces a rebuild on the next call. A null layer yields an empty list and nothing is cached.
  /// </summary>
  public static List<TField> GetCachedFields(TGIS_LayerVector vectorLayer)
  {
    List<string> stringList = new List<string>();
    LayerFieldConfig config = (LayerFieldConfig) null;
    if (vectorLayer != null)
    {
      config = VectorLayerExtensions.GetOrCreateLayerWrapper(vectorLayer);
      if (config.cachedExpressionFields != null && config.cachedNodeCount == config.nodes.Count && config.cachedFieldCount == config.cachedExpressionFields.Count)
        return config.cachedExpressionFields;
      for (int index = 0; index < config.nodes.Count; ++index)
        stringList.Add(config.nodes[index].Name);
      // The node count is recorded before GetFieldsByNames rebuilds the graph, so a rebuild that
      // changes the count makes the next call recompute.
      config.cachedNodeCount = config.nodes.Count;
    }
    List<TField> list = LayerFieldConfig.GetFieldsByNames(vectorLayer, stringList.ToArray());
    if (config != null)
    {
      config.cachedExpressionFields = list;
      config.cachedFieldCount = list.Count;
    }
    return list;
  }

  /// <summary>
  /// Sets both counters to -1, which no list count can equal, so the next GetCachedFields call
  /// recomputes.
  /// </summary>
  internal void ResetCache()
  {
    this.cachedExpressionFields = (List<TField>) null;
    this.cachedNodeCount = -1;
    this.cachedFieldCount = -1;
  }

  /// <summary>
  /// Returns a new list of the system fields only. User fields are available from GetFieldList.
  /// </summary>
  internal List<TField> GetAllFields()
  {
    List<TField> tfieldList = new List<TField>();
    foreach (TField tfield in this.systemFields.Values)
      tfieldList.Add(tfield);
    return tfieldList;
  }

  /// <summary>
  /// Returns a copy of the user-field list, so adding or removing entries in the result does not
  /// change the configuration, although the TField objects are shared.
  /// </summary>
  internal List<TField> GetFieldList()
  {
    List<TField> tfieldList = new List<TField>();
    tfieldList.AddRange((IEnumerable<TField>) this.fieldList);
    return tfieldList;
  }

  /// <summary>
  /// Maps user fields by their exact name with the default, case-sensitive comparer. When two share
  /// a name, the later one wins.
  /// </summary>
  internal Dictionary<string, TField> GetFieldDictionary()
  {
    Dictionary<string, TField> fieldsByName = new Dictionary<string, TField>();
    if (this.fieldList.Count > 0)
    {
      foreach (TField tfield in this.fieldList)
        fieldsByName[tfield.Name] = tfield;
    }
    return fieldsByName;
  }

  /// <summary>
  /// Checks system fields first, then user fields, and returns false when neither has the name.
  /// </summary>
  internal bool IsExpressionField(string name)
  {
    TField tfield = this.FindFieldAny(name);
    return tfield != null && tfield.IsExpression;
  }

  /// <summary>
  /// When categoryOrder is empty, seeds it from the categories of system fields and then user
  /// fields. Each name is taken once without regard to case, trimmed and passed through
  /// AddCategories. It then maps each trimmed name to its first position. For example, order
  /// ["Hydraulics", "\tInflows", "hydraulics"] maps Hydraulics to 0 and Inflows to 1, and the third
  /// entry is skipped.
  /// </summary>
  internal void BuildCategoryIndex()
  {
    this.categoryIndex = new Dictionary<string, int>((IEqualityComparer<string>) StringComparer.InvariantCultureIgnoreCase);
    if (this.categoryOrder.Count == 0)
    {
      foreach (TField tfield in this.systemFields.Values)
      {
        if (!this.categoryIndex.ContainsKey(tfield.Category))
          this.categoryIndex.Add(tfield.Category, 0);
      }
      foreach (TField tfield in this.fieldList)
      {
        if (!string.IsNullOrEmpty(tfield.Category) && !this.categoryIndex.ContainsKey(tfield.Category))
          this.categoryIndex.Add(tfield.Category, 0);
      }
      foreach (string key in this.categoryIndex.Keys)
        this.categoryOrder.Add(key.Trim());
      // The seeded list is swapped out and filtered again, so names containing '?' are dropped.
      List<string> categories = this.categoryOrder;
      this.categoryOrder = new List<string>();
      this.AddCategories(categories);
    }
    // The seeding pass used the same dictionary, so it is cleared before it is filled with
    // positions.
    this.categoryIndex.Clear();
    for (int index = 0; index < this.categoryOrder.Count; ++index)
    {
      string key = this.categoryOrder[index].Trim();
      if (!this.categoryIndex.ContainsKey(key))
        this.categoryIndex.Add(key, index);
    }
  }

  /// <summary>
  /// Builds a configuration for the named layer. The constructor registers it on the layer, so the
  /// new instance is not kept here. An unknown layer name does nothing.
  /// </summary>
  internal static void AttachToLayer(string layerName)
  {
    TGIS_LayerVector vectorLayer = (TGIS_LayerVector) AppContext.MainForm.Viewer.Get(layerName);
    if (vectorLayer == null)
      return;
    new LayerFieldConfig(vectorLayer);
  }

  /// <summary>
  /// Replaces the given text with the stored spelling, including any leading tabs, when the trimmed
  /// name is known. For example, " Inflows" becomes "\tInflows" when that entry is stored. An
  /// unknown name is appended with only trailing blanks removed, and its trimmed form is indexed at
  /// the new last position. Null or empty input is left unchanged.
  /// </summary>
  internal void ResolveCategory(ref string category)
  {
    if (string.IsNullOrEmpty(category))
      return;
    string key = category.Trim();
    if (this.categoryIndex == null)
      this.BuildCategoryIndex();
    if (this.categoryIndex.ContainsKey(key))
    {
      category = this.categoryOrder[this.categoryIndex[key]];
    }
    else
    {
      int count = this.categoryOrder.Count;
      category = category.TrimEnd();
      this.categoryOrder.Add(category);
      this.categoryIndex.Add(key, count);
    }
  }

  /// <summary>
  /// Overwrites the stored spelling at the known name's position, for example to change its
  /// indentation. Unknown names are ignored, and any exception is swallowed.
  /// </summary>
  internal void SetCategory(string category)
  {
    try
    {
      if (string.IsNullOrEmpty(category))
        return;
      string key = category.Trim();
      if (this.categoryIndex == null)
        this.BuildCategoryIndex();
      if (!this.categoryIndex.ContainsKey(key))
        return;
      this.categoryOrder[this.categoryIndex[key]] = category;
    }
    catch
    {
    }
  }

  /// <summary>
  /// Returns a sorted copy of categoryOrder using the default string comparer, and leaves
  /// categoryOrder itself unsorted. The index is rebuilt first when it is missing or the order is
  /// empty.
  /// </summary>
  private string[] GetSortedCategories()
  {
    if (this.categoryIndex == null || this.categoryOrder.Count == 0)
      this.BuildCategoryIndex();
    string[] categories = this.categoryOrder.ToArray();
    Array.Sort<string>(categories);
    return categories;
  }

  /// <summary>
  /// Position is 1-based, like the result of IndexOfCategory. The category is removed from the
  /// sorted, trimmed list and reinserted at position minus 1, clamped at 0 and appended when past
  /// the end. The list is then rebuilt and everything saved. For example, moving "C" to 1 in sorted
  /// [A, B, C] gives [C, A, B].
  /// </summary>
  internal void MoveCategory(string category, int position)
  {
    if (string.IsNullOrEmpty(category) || this.IndexOfCategory(category) == position)
      return;
    category = category.Trim();
    List<string> stringList = new List<string>();
    foreach (string existing in this.GetSortedCategories())
    {
      string trimmed = existing.Trim();
      if (!category.Equals(trimmed, StringComparison.OrdinalIgnoreCase))
        stringList.Add(trimmed);
    }
    --position;
    if (position < 0)
      position = 0;
    if (position < stringList.Count)
      stringList.Insert(position, category);
    else
      stringList.Add(category);
    this.RebuildCategories(stringList);
    AppContext.MainForm.SaveAll();
  }

  /// <summary>
  /// Rebuilds categoryOrder from the end of the list to the front, inserting each entry at position
  /// 0. Each time the later neighbour's first character is less than or equal to this entry's first
  /// character, one more tab is added to the indent. The indent never shrinks, so for [B, A] the
  /// entry B gets one more tab than A. Empty entries are skipped, and the index is rebuilt at the
  /// end.
  /// </summary>
  internal void RebuildCategories(List<string> categories)
  {
    this.categoryOrder.Clear();
    string indent = string.Empty;
    string previous = AppConstants.UnindentedText;
    for (int index = categories.Count - 1; index >= 0; --index)
    {
      string category = categories[index];
      if (!string.IsNullOrEmpty(category))
      {
        string trimmed = category.Trim();
        if (previous.Length > 0 && (int) previous[0] <= (int) trimmed[0])
          indent += "\t";
        this.categoryOrder.Insert(0, indent + trimmed);
        previous = trimmed;
      }
    }
    this.BuildCategoryIndex();
  }

  /// <summary>
  /// Returns the 1-based position of the category in the sorted list, comparing trimmed lower-case
  /// text. It returns -1 when the name is absent or an exception is thrown, as with a null
  /// category.
  /// </summary>
  internal int IndexOfCategory(string category)
  {
    try
    {
      string[] categories = this.GetSortedCategories();
      category = category.Trim().ToLower();
      for (int index = 0; index < categories.Length; ++index)
      {
        if (categories[index]?.ToLower().Trim() == category)
          return index + 1;
      }
    }
    catch
    {
    }
    return -1;
  }

  /// <summary>
  /// Returns the sorted categories with their indent tabs removed, or null if building them throws.
  /// </summary>
  internal string[] GetCategories()
  {
    try
    {
      string[] strArray = this.GetSortedCategories();
      for (int index = 0; index < strArray.Length; ++index)
        strArray[index] = strArray[index].Trim();
      return strArray;
    }
    catch
    {
    }
    return (string[]) null;
  }

  /// <summary>
  /// Adds one property item per field of the shape. Field infos that are both hidden and read-only
  /// are skipped, as are repeats of a name already seen without regard to case. Names listed in
  /// fieldOrder come first, then the rest in layer order. GetOrAddField can create user fields
  /// along the way. Category, value type, editor, display name, description and read-only state are
  /// worked out for each field.
  /// </summary>
  internal static void AddPropertiesTo(
    List<TGIS_FieldInfo> fieldInfos,
    TGIS_Shape shape,
    CustomProperty customProperty)
  {
    List<TField> orderedFields = new List<TField>();
    if (fieldInfos == null || fieldInfos.Count == 0 || shape == null || customProperty == null)
      return;
    TGIS_LayerVector shapeLayer = shape.Layer;
    LayerFieldConfig config = VectorLayerExtensions.GetOrCreateLayerWrapper(shapeLayer);
    config.BuildCategoryIndex();
    int layerNameIndex = AppContext.MainForm.GetLayerNameIndex(shapeLayer.Name);
    bool isNodeLayer = AppContext.MainForm.IsLayerTypeEnabled(layerNameIndex);
    bool isLinkLayer = AppContext.MainForm.IsLayerTypeExtended(layerNameIndex);
    string labelStyleField = (string) null;
    if (isNodeLayer)
      labelStyleField = AppContext.MainForm.HydraulicPanel.GetActiveStyle()?.GetLabelStyles().NodeLabelStyleField;
    else if (isLinkLayer)
      labelStyleField = AppContext.MainForm.HydraulicPanel.GetActiveStyle()?.GetLabelStyles().LinkLabelStyleField;
    // Flags parallel to fieldInfos. A flag is true once the info is emitted or skipped, so the
    // second pass adds only the remaining ones.
    bool[] handled = new bool[fieldInfos.Count];
    Dictionary<string, int> fieldIndexes = new Dictionary<string, int>((IEqualityComparer<string>) StringComparer.InvariantCultureIgnoreCase);
    for (int index = 0; index < fieldInfos.Count; ++index)
    {
      TGIS_FieldInfo fieldInfo = fieldInfos[index];
      if (fieldInfo.Hidden && fieldInfo.ReadOnly || fieldIndexes.ContainsKey(fieldInfos[index].Name))
      {
        handled[index] = true;
      }
      else
      {
        fieldIndexes.Add(fieldInfos[index].Name, index);
        handled[index] = false;
      }
    }
    // fieldOrder names are matched through fieldIndexes, so saved order survives changes of case
    // in the layer's column names.
    for (int index = 0; index < config.fieldOrder.Count; ++index)
    {
      string key = config.fieldOrder[index];
      if (fieldIndexes.ContainsKey(key))
      {
        int infoIndex;
        fieldIndexes.TryGetValue(key, out infoIndex);
        TField tfield = config.GetOrAddField(fieldInfos[infoIndex]);
        handled[infoIndex] = true;
        orderedFields.Add(tfield);
      }
    }
    if (orderedFields.Count < fieldInfos.Count)
    {
      for (int index = 0; index < fieldInfos.Count; ++index)
      {
        if (!handled[index])
        {
          TField tfield = config.GetOrAddField(fieldInfos[index]);
          orderedFields.Add(tfield);
        }
      }
    }
    for (int index = 0; index < orderedFields.Count; ++index)
    {
      TField field = orderedFields[index];
      string name = field.Name;
      string category;
      // A field with no category is filed under DeepIndentText. ResolveCategory then swaps in the
      // stored spelling, or registers the category at the end of the order.
      if (string.IsNullOrEmpty(field.Category))
        category = AppConstants.DeepIndentText;
      else
        category = field.Category;
      config.ResolveCategory(ref category);
      Type valueType;
      Type secondaryEditorType = (Type) null;
      switch (field.FieldType)
      {
        case TGIS_FieldType.String:
          valueType = typeof (string);
          break;
        // A Number field with a non-zero decimal count is edited as double, and with zero decimals
        // as int.
        case TGIS_FieldType.Number:
          valueType = typeof (int);
          if (field.Decimal != 0)
          {
            valueType = typeof (double);
            break;
          }
          break;
        case TGIS_FieldType.Float:
          valueType = typeof (double);
          break;
        case TGIS_FieldType.Boolean:
          valueType = typeof (bool);
          break;
        case TGIS_FieldType.Date:
          valueType = typeof (DateTime);
          secondaryEditorType = typeof (DateEditor);
          break;
        default:
          valueType = typeof (string);
          break;
      }
      Type editorType;
      FieldCatalog.TEditStyle editStyle;
      // The combo-list editor is used only when the field has lookups and data-entry type 1, the
      // type the parsers set alongside lookups.
      if (field.Lookups.Count > 0 && field.DataEntryType == 1)
      {
        editorType = typeof (ComboListEditor);
        editStyle = FieldCatalog.TEditStyle.esComboList;
      }
      else
      {
        editorType = (Type) null;
        editStyle = FieldCatalog.TEditStyle.esEdit;
      }
      // The value is read through NewName, the pending name of the column.
      string value = AppHelpers.GetShapeFieldString(shape, field.NewName);
      string displayName;
      if (string.IsNullOrEmpty(field.LongName))
        displayName = name;
      else
        displayName = field.LongName;
      string description = field.Description;
      // With units set, the display name gets " (units)". The description gets the same text
      // before its sentence end unless it already contains it after the first character, in which
      // case only a missing sentence end is added. For example, units "m" turn "Depth" into "Depth
      // (m)" followed by the sentence end. A null or empty description stays as it is.
      if (!string.IsNullOrEmpty(field.Units))
      {
        description = description?.Trim();
        string unitsText = " (" + field.Units + ")";
        displayName += unitsText;
        if (!string.IsNullOrEmpty(description))
        {
          if (description.IndexOf(unitsText) <= 0)
          {
            if (description.EndsWith(AppConstants.SentenceEnd()))
              description = description.Substring(0, description.Length - AppConstants.SentenceEnd().Length);
            description = description + unitsText + AppConstants.SentenceEnd();
          }
          else if (!description.EndsWith(AppConstants.SentenceEnd()))
            description += AppConstants.SentenceEnd();
        }
      }
      bool isReadOnly;
      bool isComputed;
      // Expression fields override the earlier choices. They are read-only, shown as double, have
      // no editor and are flagged as computed. Data-entry type 3 makes a field read-only without
      // marking it computed.
      if (config.IsExpressionField(name))
      {
        isReadOnly = true;
        editStyle = FieldCatalog.TEditStyle.esReadOnly;
        editorType = (Type) null;
        valueType = typeof (double);
        isComputed = true;
      }
      else if (field.DataEntryType == 3)
      {
        isReadOnly = true;
        isComputed = false;
      }
      else
      {
        isReadOnly = false;
        isComputed = false;
      }
      // The active label-style field gets a style selector as its secondary editor, which takes
      // the place of the date editor if both apply.
      if (field.Name == labelStyleField)
        secondaryEditorType = typeof (StyleSelectorEditor);
      // Currency editors apply only to Float fields, with the combo variant kept when the field
      // already uses a combo list.
      if (field.IsCurrency && field.FieldType == TGIS_FieldType.Float)
      {
        if (editStyle == FieldCatalog.TEditStyle.esComboList)
          editorType = typeof (CurrencyComboEditor);
        else
          editorType = typeof (CurrencyEditor);
      }
      CustomPropertyItem item = new CustomPropertyItem(displayName, name, valueType, category, description, (object) value, isReadOnly, editorType, secondaryEditorType, (int) editStyle, 0);
      item.Field = field;
      if (isComputed)
        item.IsComputed = isComputed;
      if (field.EditInViewer && field.FieldType == TGIS_FieldType.String)
        item.ViewerEditorType = typeof (ButtonEditorType);
      customProperty.Properties.Add(item);
    }
  }

  /// <summary>
  /// Opens the file in append mode, so the sections are added after any existing text. The [Fields]
  /// list is not written here, unlike in ToBytes.
  /// </summary>
  internal void SaveToFile(string path)
  {
    if (path == null || path.Length == 4)
      return;
    using (StreamWriter writer = new StreamWriter(path, true, AppHelpers.DefaultEncoding()))
      this.WriteSections(writer);
  }

  /// <summary>
  /// Writes the per-field sections, then decimals, categories, order, expressions and field types,
  /// in that order.
  /// </summary>
  private void WriteSections(StreamWriter writer)
  {
    this.WriteFieldSections(writer);
    this.WriteDecimals(writer);
    this.WriteCategories(writer);
    this.WriteOrder(writer);
    this.WriteExpressions(writer);
    this.WriteFieldTypes(writer);
  }

  /// <summary>
  /// Writes the [Fields] list before the other sections, so that ParseIniLines creates those user
  /// fields before their [Field n], [Order] or [Decimals] lines look them up. The writer uses
  /// StreamWriter's default UTF-8 encoding. It is disposed before ToArray so its buffered text
  /// reaches the stream.
  /// </summary>
  internal byte[] ToBytes()
  {
    using (MemoryStream memoryStream = new MemoryStream())
    {
      using (StreamWriter writer = new StreamWriter((Stream) memoryStream))
      {
        this.WriteFieldList(writer);
        this.WriteSections(writer);
      }
      return memoryStream.ToArray();
    }
  }

  /// <summary>
  /// Numbers the [Expression n] sections consecutively across both loops. For example, one system
  /// expression and two user expressions are numbered 1, 2 and 3. A system field is written only
  /// when its expression's ExprType equals the enum's default value. User-field expressions are
  /// always written, after their Attribute and AttrUnits are refreshed from the field.
  /// </summary>
  private void WriteExpressions(StreamWriter writer)
  {
    int expressionNumber = 1;
    foreach (TField tfield in this.systemFields.Values)
    {
      if (tfield.DataEntryType == 2 && tfield.Expression != null && tfield.Expression.ExprType == default (LevelKind))
      {
        tfield.Expression.WriteExpressionSection(writer, expressionNumber);
        ++expressionNumber;
      }
    }
    for (int index = 0; index < this.fieldList.Count; ++index)
    {
      TField tfield = this.fieldList[index];
      if (tfield.DataEntryType == 2 && tfield.Expression != null)
      {
        tfield.Expression.Attribute = tfield.Name;
        tfield.Expression.AttrUnits = tfield.Units;
        tfield.Expression.WriteExpressionSection(writer, expressionNumber);
        ++expressionNumber;
      }
    }
  }

  /// <summary>
  /// Writes one "name=position" line per ordered user field. ParseIniLines keeps only the name, so
  /// the order is carried by line order, not by the number.
  /// </summary>
  private void WriteOrder(StreamWriter writer)
  {
    if (this.fieldOrder == null || this.fieldOrder.Count <= 0)
      return;
    writer.WriteLine();
    writer.WriteLine("[Order]");
    for (int index = 0; index < this.fieldOrder.Count; ++index)
      writer.WriteLine(string.Format("{0}={1}", (object) this.fieldOrder[index], (object) index));
  }

  /// <summary>
  /// Writes nothing, not even a header, when no field needs a type line.
  /// </summary>
  private void WriteFieldTypes(StreamWriter writer)
  {
    List<string> stringList = this.GetFieldTypeLines();
    if (stringList.Count == 0)
      return;
    writer.WriteLine();
    writer.WriteLine("[FieldType]");
    for (int index = 0; index < stringList.Count; ++index)
      writer.WriteLine(stringList[index]);
  }

  /// <summary>
  /// Reads one "name=value" line, looking the name up among system fields and then user fields.
  /// "TextBox" sets EditInViewer and "Currency" sets IsCurrency. Other values, unknown names and
  /// lines without a name before '=' are ignored.
  /// </summary>
  private void ParseFieldTypeLine(string line)
  {
    int length = line.IndexOf('=');
    if (length <= 0)
      return;
    string name = line.Substring(0, length);
    string value = line.Substring(length + 1);
    TField tfield = this.GetFieldFromDictionary(name);
    if (tfield == null)
      tfield = this.FindListField(name);
    if (tfield == null)
      return;
    if (value == "TextBox")
      tfield.EditInViewer = true;
    else
    {
      if (!(value == "Currency"))
        return;
      tfield.IsCurrency = true;
    }
  }

  /// <summary>
  /// Writes "position=tabs,name", where tabs counts the leading tab characters and the name is
  /// written trimmed. For example, "\t\tInflows" stored at position 3 becomes "3=2,Inflows", and
  /// ParseCategoryLine turns it back into two tabs plus the name. An entry with no leading tabs is
  /// written untrimmed.
  /// </summary>
  private void WriteCategories(StreamWriter writer)
  {
    if (this.categoryOrder == null || this.categoryOrder.Count <= 0)
      return;
    writer.WriteLine();
    writer.WriteLine("[Category]");
    for (int index1 = 0; index1 < this.categoryOrder.Count; ++index1)
    {
      string category = this.categoryOrder[index1];
      int tabCount = 0;
      for (int index2 = 0; index2 < category.Length && (int) category[index2] == 9; ++index2)
        ++tabCount;
      if (tabCount > 0)
        category = category.Trim();
      writer.WriteLine(string.Format("{0}={1},{2}", (object) index1, (object) tabCount, (object) category));
    }
  }

  /// <summary>
  /// Writes one tab-separated line per user field, holding name, type name, width and decimals, for
  /// example "Notes\tString\t50\t0". ParseFieldListLine expects exactly these four parts. Nothing
  /// is written, not even the header, when there are no user fields.
  /// </summary>
  private void WriteFieldList(StreamWriter writer)
  {
    if (this.fieldList.Count == 0)
      return;
    writer.WriteLine("[Fields]");
    for (int index = 0; index < this.fieldList.Count; ++index)
    {
      TField tfield = this.fieldList[index];
      writer.WriteLine(tfield.Name + "\t" + tfield.FieldType.ToString() + "\t" + tfield.Width.ToString() + "\t" + tfield.Decimal.ToString());
    }
  }

  /// <summary>
  /// Writes a numbered [Field n] section for each user field, holding only the properties that are
  /// set. The squared and cubed symbols in units are written as "^2" and "^3", but only when they
  /// appear after the first character, and ParseFieldProperty converts them back. A Lookup line is
  /// written only for data-entry type 1.
  /// </summary>
  private void WriteFieldSections(StreamWriter writer)
  {
    string format = "[Field {0}]";
    for (int index = 0; index < this.fieldList.Count; ++index)
    {
      TField tfield = this.fieldList[index];
      writer.WriteLine(string.Format(format, (object) index));
      writer.WriteLine("Name=" + tfield.Name);
      if (!string.IsNullOrEmpty(tfield.LongName))
        writer.WriteLine("LongName=" + tfield.LongName);
      if (!string.IsNullOrEmpty(tfield.Description))
        writer.WriteLine("Description=" + tfield.Description);
      if (!string.IsNullOrEmpty(tfield.Units))
      {
        string units = tfield.Units;
        if (units.IndexOf(FieldCatalog.SquaredSymbol()) > 0)
          units = units.Replace(FieldCatalog.SquaredSymbol(), "^2");
        if (units.IndexOf(FieldCatalog.CubedSymbol()) > 0)
          units = units.Replace(FieldCatalog.CubedSymbol(), "^3");
        writer.WriteLine("Units=" + units);
      }
      if (!string.IsNullOrEmpty(tfield.Category))
        writer.WriteLine("Category=" + tfield.Category);
      if (!string.IsNullOrEmpty(tfield.Default))
        writer.WriteLine("Default=" + tfield.Default);
      if (tfield.DataEntryType > 0)
        writer.WriteLine("DataEntryType=" + tfield.DataEntryType.ToString());
      if (tfield.DataEntryType == 1 && tfield.Lookups.Count > 0)
        writer.WriteLine("Lookup=" + tfield.JoinLookups());
      writer.WriteLine();
    }
  }

  private void WriteDecimals(StreamWriter writer)
  {
    List<string> stringList = this.GetDecimalLines();
    if (stringList.Count == 0)
      return;
    writer.WriteLine("[Decimals]");
    for (int index = 0; index < stringList.Count; ++index)
      writer.WriteLine(stringList[index]);
  }

  /// <summary>
  /// Lists "name=digits" for Float fields whose digits differ from the default. A system field is
  /// compared with its own DefDigits and a user field with 3. For example, a user Float field set
  /// to 2 digits yields "Name=2".
  /// </summary>
  private List<string> GetDecimalLines()
  {
    List<string> stringList = new List<string>();
    foreach (TField tfield in this.systemFields.Values)
    {
      if (tfield.FieldType == TGIS_FieldType.Float && tfield.FracDigits != tfield.DefDigits)
        stringList.Add(tfield.Name + "=" + tfield.FracDigits.ToString());
    }
    for (int index = 0; index < this.fieldList.Count; ++index)
    {
      TField tfield = this.fieldList[index];
      if (tfield.FieldType == TGIS_FieldType.Float && tfield.FracDigits != 3)
        stringList.Add(tfield.Name + "=" + tfield.FracDigits.ToString());
    }
    return stringList;
  }

  /// <summary>
  /// Clears the shared graph and rebuilds it. Missing expression references are reported under a
  /// heading naming the layer, and nothing is printed when there are none or the layer is null.
  /// </summary>
  internal void RebuildFieldNodes()
  {
    StringBuilder  output = new StringBuilder();
    this.nodes.Clear();
    this.BuildFieldNodes(this.nodes, output);
    if (output.Length <= 0 || this.layer == null)
      return;
    FormMain.AppendMessage(string.Format(Localizer2.GetLocalizedString("6560"), (object) this.layer.Caption) + AppConstants.ColonSeparator());
    FormMain.AppendMessage(output.ToString());
  }

  /// <summary>
  /// Adds a node for each system field and then each user field, and links every expression field
  /// to the fields its expression names. The attribute keys come from AttrAndUnits after
  /// LoadAttributesFromExpression runs. GIS_Area and GIS_Length are never looked up as fields.
  /// Names with no node are collected into a message, but only when a message buffer is given.
  /// Lookup ignores case and keeps the first node per name, so a user field that shares a system
  /// field's name links to the system node.
  /// </summary>
  internal void BuildFieldNodes(
    List<FieldTreeNode> fieldNodes,
    StringBuilder messages)
  {
    foreach (TField tfield in this.systemFields.Values)
    {
      FieldTreeNode node = new FieldTreeNode(tfield);
      fieldNodes.Add(node);
    }
    for (int index = 0; index < this.fieldList.Count; ++index)
    {
      FieldTreeNode node = new FieldTreeNode(this.fieldList[index]);
      fieldNodes.Add(node);
    }
    // Nodes already in the list when it is passed in also lose their edges, so the graph holds
    // only the links made in this pass.
    for (int index = 0; index < fieldNodes.Count; ++index)
    {
      FieldTreeNode node = fieldNodes[index];
      node.Up2.Clear();
      node.Down.Clear();
    }
    Dictionary<string, FieldTreeNode> nodesByName = this.IndexNodes(fieldNodes);
    for (int index = 0; index < fieldNodes.Count; ++index)
    {
      FieldTreeNode node = fieldNodes[index];
      if (node.Field.Expression != null)
      {
        string missing = string.Empty;
        node.Field.Expression.LoadAttributesFromExpression(this.layer);
        foreach (string attribute in node.Field.Expression.AttrAndUnits.Keys)
        {
          if (!AppHelpers.EqualsIgnoreCaseTrimmed(attribute, "GIS_Area") && !AppHelpers.EqualsIgnoreCaseTrimmed(attribute, "GIS_Length"))
          {
            if (!nodesByName.ContainsKey(attribute))
            {
              missing = missing + "\t" + string.Format(Localizer2.GetLocalizedString("1108"), (object) attribute, (object) this.layer.Caption) + "\r\n";
            }
            else
            {
              FieldTreeNode dependency;
              nodesByName.TryGetValue(attribute, out dependency);
              // Down points from a field to the fields it reads, and Up2 points back from each of
              // those to the field that reads it.
              node.Down.Add(dependency);
              dependency.Up2.Add(node);
            }
          }
        }
        if (messages != null && missing != null && missing.Length > 0)
        {
          messages.AppendLine(string.Format(Localizer2.GetLocalizedString("9698"), (object) node.Field));
          messages.AppendLine(missing);
        }
      }
    }
  }

  /// <summary>
  /// Indexes nodes by name without regard to case. The first node with a given name is the one
  /// kept.
  /// </summary>
  private Dictionary<string, FieldTreeNode> IndexNodes(List<FieldTreeNode> fieldNodes)
  {
    Dictionary<string, FieldTreeNode> nodesByName = new Dictionary<string, FieldTreeNode>((IEqualityComparer<string>) StringComparer.InvariantCultureIgnoreCase);
    for (int index = 0; index < fieldNodes.Count; ++index)
    {
      if (!nodesByName.ContainsKey(fieldNodes[index].Name))
        nodesByName.Add(fieldNodes[index].Name, fieldNodes[index]);
    }
    return nodesByName;
  }

  /// <summary>
  /// Clears every mark and sets every level to -1 before a new traversal, so VisitNode treats each
  /// node as unvisited.
  /// </summary>
  internal void ResetNodes()
  {
    for (int index = 0; index < this.nodes.Count; ++index)
    {
      FieldTreeNode node = this.nodes[index];
      node.Marked = false;
      node.Index = -1;
    }
  }

  /// <summary>
  /// Finds expression cycles on a private copy of the graph, leaving the shared nodes untouched.
  /// Nodes with no dependents are pruned repeatedly, then nodes with no dependencies. What remains
  /// lies on or between cycles and is joined with " - ". For example, if A reads B, B reads A and D
  /// reads A, pruning removes D and keeps A and B, giving "A - B". The copy is built without a
  /// message buffer, so missing references are not reported twice.
  /// </summary>
  internal bool TryGetDependencyError(out string message)
  {
    bool hasCycle = false;
    message = (string) null;
    List<FieldTreeNode> fieldNodes = new List<FieldTreeNode>();
    this.BuildFieldNodes(fieldNodes, (StringBuilder) null);
    this.RemoveLeafNodes(fieldNodes);
    if (fieldNodes.Count > 0)
    {
      hasCycle = true;
      this.RemoveRootNodes(fieldNodes);
      for (int index = 0; index < fieldNodes.Count; ++index)
      {
        if (index == 0)
          message = fieldNodes[index].Name;
        else
          message = message + " - " + fieldNodes[index].Name;
      }
      message = "\t" + Localizer2.GetLocalizedString("800") + AppConstants.ColonSeparator() + message;
    }
    return hasCycle;
  }

  /// <summary>
  /// Removes the first node that reads no remaining field, unhooks it from the Down lists of its
  /// dependents, and recurses until no such node is left.
  /// </summary>
  private void RemoveRootNodes(List<FieldTreeNode> fieldNodes)
  {
    if (fieldNodes.Count == 0)
      return;
    int index1;
    for (index1 = 0; index1 < fieldNodes.Count && fieldNodes[index1].Down.Count != 0; ++index1)
      ;
    if (index1 >= fieldNodes.Count)
      return;
    FieldTreeNode node = fieldNodes[index1];
    fieldNodes.RemoveAt(index1);
    for (int index2 = 0; index2 < node.Up2.Count; ++index2)
    {
      int index3 = 0;
      for (; index3 < node.Up2[index2].Down.Count && (object) node.Up2[index2].Down[index3] != (object) node; ++index3)
        ;
      if (index3 < node.Up2[index2].Down.Count)
        node.Up2[index2].Down.RemoveAt(index3);
    }
    this.RemoveRootNodes(fieldNodes);
  }

  /// <summary>
  /// Removes the first node that no remaining field reads, unhooks it from the Up2 lists of the
  /// fields it read, and recurses until every remaining node has a dependent.
  /// </summary>
  private void RemoveLeafNodes(List<FieldTreeNode> fieldNodes)
  {
    if (fieldNodes.Count == 0)
      return;
    int index1;
    for (index1 = 0; index1 < fieldNodes.Count && fieldNodes[index1].Up2.Count != 0; ++index1)
      ;
    if (index1 >= fieldNodes.Count)
      return;
    FieldTreeNode node = fieldNodes[index1];
    fieldNodes.RemoveAt(index1);
    for (int index2 = 0; index2 < node.Down.Count; ++index2)
    {
      int index3 = 0;
      for (; index3 < node.Down[index2].Up2.Count && (object) node.Down[index2].Up2[index3] != (object) node; ++index3)
        ;
      if (index3 < node.Down[index2].Up2.Count)
        node.Down[index2].Up2.RemoveAt(index3);
    }
    this.RemoveLeafNodes(fieldNodes);
  }

  /// <summary>
  /// Resets a shape's attributes to their defaults. System-field defaults are applied first and
  /// user-field defaults second, and the expression fields are then recomputed from those values.
  /// It does nothing when the shape or its layer is null.
  /// </summary>
  internal void RefreshShape(TGIS_Shape shape, List<TField> expressionFields)
  {
    if (shape?.Layer == null)
      return;
    this.ApplySystemDefaults(shape);
    this.ApplyDefaults(shape, expressionFields);
  }

  /// <summary>
  /// Walks the user fields and drops any the layer no longer has. The index is stepped back after
  /// each removal so the next entry is not skipped. A numeric field with no default gets "0" stored
  /// as its default, and other types without one are left untouched. When no expression list is
  /// given, the cached ordered list for the layer is used.
  /// </summary>
  private void ApplyDefaults(TGIS_Shape shape, List<TField> expressionFields)
  {
    TGIS_LayerVector shapeLayer = shape.Layer;
    FormMain formMain = AppContext.MainForm;
    for (int index = 0; index < this.fieldList.Count; ++index)
    {
      string name = this.fieldList[index].Name;
      if (shapeLayer.FindFieldInternal(name) < 0)
      {
        this.fieldList.RemoveAt(index);
        --index;
      }
      else
      {
        if (this.fieldList[index].Default == null)
        {
          if (this.fieldList[index].FieldType != TGIS_FieldType.Float && this.fieldList[index].FieldType != TGIS_FieldType.Number)
            continue;
          this.fieldList[index].Default = "0";
        }
        formMain.SetShapeAttribute(shape, name, this.fieldList[index].Default, false, null, false);
      }
    }
    if (expressionFields == null)
      expressionFields = LayerFieldConfig.GetCachedFields(shape.Layer);
    ShapeExtensions.ApplyExpressionFields(shape, expressionFields);
  }

  /// <summary>
  /// For each non-deleted layer column that is a system field, writes the field's default when it
  /// has one. Otherwise it writes "0" to Number and Float columns and an empty string to String
  /// columns, and leaves other types as they are.
  /// </summary>
  private void ApplySystemDefaults(TGIS_Shape shape)
  {
    TGIS_LayerVector shapeLayer = shape.Layer;
    for (int index = 0; index < shapeLayer.Fields.Count; ++index)
    {
      TGIS_FieldInfo fieldInfo = shapeLayer.FieldInfo(index);
      if (!fieldInfo.Deleted && this.HasField(fieldInfo.Name))
      {
        TField tfield;
        // HasField has just confirmed the key in the same case-insensitive dictionary, so the
        // lookup here finds a field.
        this.systemFields.TryGetValue(fieldInfo.Name, out tfield);
        if (!string.IsNullOrEmpty(tfield.Default))
          shape.SetField(fieldInfo.Name, (object) tfield.Default);
        else if (fieldInfo.FieldType == TGIS_FieldType.Number || fieldInfo.FieldType == TGIS_FieldType.Float)
          shape.SetField(fieldInfo.Name, (object) "0");
        else if (fieldInfo.FieldType == TGIS_FieldType.String)
          shape.SetField(fieldInfo.Name, (object) "");
      }
    }
  }

  /// <summary>
  /// Empties the user-field list, creating it if it does not exist yet.
  /// </summary>
  internal void ClearFields()
  {
    if (this.fieldList == null)
      this.fieldList = new List<TField>();
    else
      this.fieldList.Clear();
  }

  /// <summary>
  /// Layers without a path load nothing. Layers of type PcswmmVectorLayer read their settings from
  /// their own storage. Other layers read an .ini file: ConfigName when it ends in ".ini" and
  /// exists, otherwise the layer path plus ".ini". Any exception is written to the console, and
  /// whatever was loaded before it is kept.
  /// </summary>
  private void LoadConfig()
  {
    try
    {
      if (this.layer == null || string.IsNullOrEmpty(this.layer.Path))
        return;
      if (this.layer is PcswmmVectorLayer vectorLayer)
      {
        vectorLayer.GetStorage().LoadFieldSettings(this, vectorLayer.Name);
      }
      else
      {
        string configName = this.layer.ConfigName;
        if (!configName.EndsWith(".ini", StringComparison.InvariantCultureIgnoreCase))
          configName = this.layer.Path + ".ini";
        if (!File.Exists(configName))
          configName = this.layer.Path + ".ini";
        if (!File.Exists(configName))
          return;
        string[] lines = this.ReadLines(configName);
        this.ParseIniLines(lines);
      }
    }
    catch (Exception ex)
    {
      Console.Write(ex.ToString());
    }
  }

  /// <summary>
  /// Reads every line with the application's default encoding, without byte-order-mark detection.
  /// </summary>
  private string[] ReadLines(string path)
  {
    List<string> stringList = new List<string>();
    using (StreamReader reader = new StreamReader(path, AppHelpers.DefaultEncoding(), false))
    {
      for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
        stringList.Add(line);
    }
    return stringList.ToArray();
  }

  /// <summary>
  /// Reads the settings line by line as a state machine. A header line sets the section, and each
  /// later line is handled according to that section. Lines before any header, or under an unknown
  /// header, are ignored. categoryOrder and fieldOrder are cleared first. The finally block merges
  /// field categories and removes duplicate order entries even when the input is null or empty and
  /// the method returns early.
  /// </summary>
  internal void ParseIniLines(string[] lines)
  {
    TExpressionFavorite expressionFavorite = (TExpressionFavorite) null;
    TField currentField = (TField) null;
    if (this.fieldList == null)
      this.fieldList = new List<TField>();
    this.categoryOrder.Clear();
    this.fieldOrder.Clear();
    try
    {
      if (lines == null || lines.Length == 0)
        return;
      this.section = -1;
      for (int index1 = 0; index1 < lines.Length; ++index1)
      {
        string line = lines[index1];
        if (!string.IsNullOrEmpty(line))
        {
          if (line.StartsWith("["))
          {
            if (line.StartsWith("[Fields"))
              this.section = 6;
            else if (line.StartsWith("[FieldType]"))
              this.section = 7;
            else if (line.StartsWith("[Field"))
            {
              this.section = 1;
              // Each [Field n] header drops the previous field, so property lines never carry over
              // into a section whose Name line selects nothing.
              currentField = (TField) null;
            }
            else if (line.StartsWith("[Category"))
              this.section = 2;
            else if (line.StartsWith("[Decimals]"))
              this.section = 3;
            else if (line.StartsWith("[Order]"))
              this.section = 4;
            else if (line.StartsWith("[Expression"))
            {
              this.section = 5;
              // Each [Expression n] header starts a new favorite. The lines that follow fill it
              // in.
              expressionFavorite = new TExpressionFavorite();
              expressionFavorite.SelectAttributeOnly = true;
              expressionFavorite.UseUnits = true;
            }
            else
              this.section = -1;
          }
          else if (this.section == 6)
            this.ParseFieldListLine(line);
          else if (this.section == 1)
          {
            // Selects the target only when the trimmed name is not a system field and a user field
            // of that name exists. [Field n] sections therefore never change system fields, and
            // their property lines are ignored when no target is selected.
            if (line.StartsWith("Name="))
            {
              string value = line.Substring("Name=".Length);
              if (!string.IsNullOrEmpty(value))
              {
                string name = value.Trim();
                if (!this.systemFields.ContainsKey(name))
                {
                  TField found = this.FindUserField(name);
                  if (found != null)
                    currentField = found;
                }
              }
            }
            else if (currentField != null)
              this.ParseFieldProperty(line, currentField);
          }
          else if (this.section == 2)
            this.ParseCategoryLine(line);
          else if (this.section == 3)
            this.ParseDecimalsLine(line);
          else if (this.section == 7)
            this.ParseFieldTypeLine(line);
          else if (this.section == 4)
          {
            // Keeps only names of existing user fields. The number after '=' is not used, so line
            // order decides the order.
            int length = line.IndexOf('=');
            if (length > 0)
            {
              string name = line.Substring(0, length);
              if (this.FindListField(name) != null)
                this.fieldOrder.Add(name);
            }
          }
          else if (this.section == 5)
          {
            // Attr links the favorite to a system or user field and sets data-entry type 2. The
            // favorite object stays current until the next header, so Units and Expression lines
            // after Attr still reach the field's expression.
            if (line.StartsWith("Attr="))
            {
              string attribute = line.Substring("Attr=".Length);
              expressionFavorite.Attribute = attribute;
              TField target = this.FindFieldAny(attribute);
              if (target != null)
              {
                target.Expression = expressionFavorite;
                target.DataEntryType = 2;
              }
            }
            else if (line.StartsWith("AttrUnits="))
            {
              int length = "AttrUnits=".Length;
              if (length < line.Length)
                expressionFavorite.AttrUnits = line.Substring(length);
            }
            else if (line.StartsWith("Units"))
            {
              // A line such as "Units=Depth m" is split at its first space into attribute "Depth"
              // and units "m". Lines without a space after the name are skipped, and an attribute
              // already listed keeps its first units.
              int length = line.IndexOf('=');
              if (length > 0)
              {
                string value = line.Substring(length + 1);
                int index2 = value.IndexOf(' ');
                if (index2 > 0)
                {
                  string attribute = value.Substring(0, index2);
                  string units;
                  if (index2 + 1 < value.Length)
                    units = value.Substring(index2 + 1);
                  else
                    units = string.Empty;
                  if (!expressionFavorite.AttrAndUnits.ContainsKey(attribute))
                    expressionFavorite.AttrAndUnits.Add(attribute, units);
                }
              }
            }
            else if (line.StartsWith("Expression"))
            {
              // Several Expression lines are joined with CR LF in file order, giving multi-line
              // text like the built-in favorites.
              int length = line.IndexOf('=');
              if (length > 0)
              {
                string expression = line.Substring(length + 1);
                if (expressionFavorite.Expression == null)
                  expressionFavorite.Expression = expression;
                else
                  expressionFavorite.Expression = expressionFavorite.Expression + "\r\n" + expression;
              }
            }
          }
        }
      }
    }
    finally
    {
      this.MergeMissingCategories();
      this.RemoveDuplicateOrder();
    }
  }

  /// <summary>
  /// Keeps the first occurrence of each non-empty name, comparing without case, so [A, b, a, B]
  /// becomes [A, b]. fieldOrder is replaced only when something was dropped.
  /// </summary>
  private void RemoveDuplicateOrder()
  {
    List<string> stringList = new List<string>();
    Dictionary<string, int> seen = new Dictionary<string, int>((IEqualityComparer<string>) StringComparer.OrdinalIgnoreCase);
    for (int index = 0; index < this.fieldOrder.Count; ++index)
    {
      if (!string.IsNullOrEmpty(this.fieldOrder[index]) && !seen.ContainsKey(this.fieldOrder[index]))
      {
        seen.Add(this.fieldOrder[index], index);
        stringList.Add(this.fieldOrder[index]);
      }
    }
    if (stringList.Count >= this.fieldOrder.Count)
      return;
    this.fieldOrder = stringList;
  }

  /// <summary>
  /// Creates a user field from a "name, type, width, decimals" line. Empty parts are removed before
  /// counting, so a line with a blank column has fewer than four parts and is ignored. Names
  /// already known as user or system fields are also ignored. A type that does not parse falls back
  /// to String, and width and decimals are read with ToIntOrZero.
  /// </summary>
  private void ParseFieldListLine(string line)
  {
    char[] chArray = new char[1]{ '\t' };
    string[] parts = line?.Split(chArray, StringSplitOptions.RemoveEmptyEntries);
    if (parts == null || parts.Length != 4 || this.FindUserField(parts[0]) != null || this.GetFieldFromDictionary(parts[0]) != null)
      return;
    TGIS_FieldInfo fieldInfo = new TGIS_FieldInfo();
    fieldInfo.Name = fieldInfo.NewName = parts[0];
    fieldInfo.FieldType = AppHelpers.ParseEnumOrDefault<TGIS_FieldType>(parts[1], TGIS_FieldType.String);
    fieldInfo.Width = fieldInfo.NewWidth = AppHelpers.ToIntOrZero(parts[2]);
    fieldInfo.Decimal = fieldInfo.NewDecimal = AppHelpers.ToIntOrZero(parts[3]);
    this.AddUserField(fieldInfo);
  }

  /// <summary>
  /// Applies one key=value line to the field, ignoring unknown keys. Units have "^2" and "^3"
  /// turned back into their symbols. A Lookup line replaces the existing choices and forces
  /// data-entry type 1, for example "Lookup=Low,,High" gives [Low, High]. A lookup line with no
  /// non-empty items leaves the current choices as they are.
  /// </summary>
  private void ParseFieldProperty(string line, TField field)
  {
    if (line.StartsWith("LongName="))
      field.LongName = line.Substring("LongName=".Length);
    else if (line.StartsWith("Units="))
    {
      string input = line.Substring("Units=".Length);
      if (input.IndexOf("^2") > 0)
        input = input.Replace("^2", FieldCatalog.SquaredSymbol());
      if (input.IndexOf("^3") > 0)
        input = input.Replace("^3", FieldCatalog.CubedSymbol());
      field.Units = input;
    }
    else if (line.StartsWith("Description="))
      field.Description = line.Substring("Description=".Length);
    else if (line.StartsWith("Category="))
      field.Category = line.Substring("Category=".Length);
    else if (line.StartsWith("Default="))
      field.Default = line.Substring("Default=".Length);
    else if (line.StartsWith("DataEntryType="))
    {
      field.DataEntryType = AppHelpers.ToIntOrZero(line.Substring("DataEntryType=".Length));
    }
    else
    {
      if (!line.StartsWith("Lookup="))
        return;
      line = line.Substring("Lookup=".Length);
      char[] chArray = new char[1]{ ',' };
      string[] strArray = line.Split(chArray, StringSplitOptions.RemoveEmptyEntries);
      if (strArray == null || strArray.Length == 0)
        return;
      field.Lookups.Clear();
      field.Lookups.AddRange((IEnumerable<string>) strArray);
      field.DataEntryType = 1;
    }
  }

  /// <summary>
  /// Reads "position=tabs,name" and appends the tab count as leading tabs to the name. For example,
  /// "3=2,Inflows" becomes "\t\tInflows". The position is ignored, so line order decides the order.
  /// Only the first comma splits, so a name may itself contain commas. A line without a value
  /// before that comma is dropped.
  /// </summary>
  private void ParseCategoryLine(string line)
  {
    line = line.TrimEnd();
    if (string.IsNullOrEmpty(line))
      return;
    int length = line.IndexOf('=');
    if (length <= 0)
      return;
    line = line.Substring(length + 1);
    int comma = line.IndexOf(',');
    if (comma <= 0)
      return;
    string indent = line.Substring(0, comma);
    int depth = AppHelpers.ToIntOrZero(indent);
    line = line.Substring(comma + 1);
    if (depth > 0)
    {
      indent = string.Empty;
      for (int index = 0; index < depth; ++index)
        indent += "\t";
      line = indent + line;
    }
    this.categoryOrder.Add(line);
  }

  /// <summary>
  /// Accepts digit counts from 0 to 9 and ignores other values. A value that does not convert is
  /// ignored, because the exception is swallowed. The name is looked up among system fields, then
  /// user fields, then the layer's columns through FormReplace.FindFieldInfo, which may adjust the
  /// name. A column found that way is added as a new user field.
  /// </summary>
  private void ParseDecimalsLine(string line)
  {
    int length = line.IndexOf('=');
    if (length <= 0)
      return;
    string name = line.Substring(0, length);
    line = line.Substring(length + 1);
    try
    {
      int digits = Convert.ToInt32(line);
      if (digits >= 0 && digits <= 9)
      {
        TField tfield = this.GetFieldFromDictionary(name);
        if (tfield == null)
          tfield = this.FindListField(name);
        if (tfield == null)
        {
          TGIS_FieldInfo fieldInfo = FormReplace.FindFieldInfo(this.layer, ref name);
          if (fieldInfo != null)
          {
            tfield = new TField(fieldInfo);
            this.AddFieldIfMissing(tfield);
          }
        }
        if (tfield == null)
          return;
        tfield.FracDigits = digits;
      }
    }
    catch
    {
    }
  }

  /// <summary>
  /// Compares trimmed long names without case and returns the first match, checking system fields
  /// before user fields.
  /// </summary>
  public TField FindFieldByLongName(string longName)
  {
    foreach (TField tfield in this.systemFields.Values)
    {
      if (AppHelpers.EqualsIgnoreCaseTrimmed(longName, tfield.LongName))
        return tfield;
    }
    int index = 0;
    while (index < this.fieldList.Count)
    {
      if (AppHelpers.EqualsIgnoreCaseTrimmed(longName, this.fieldList[index].LongName))
        return this.fieldList[index];
      ++index;
    }
    return (TField) null;
  }

  /// <summary>
  /// Checks the case-insensitive system dictionary first, then the user list, so a system field
  /// hides a user field of the same name.
  /// </summary>
  public TField FindFieldAny(string name)
  {
    return this.GetFieldFromDictionary(name) ?? this.FindListField(name);
  }

  /// <summary>
  /// Drops user fields that are not among the layer's non-deleted columns. The loop runs backwards
  /// so removals do not shift unvisited entries. Unlike LoadSystemFields, it leaves layerFieldInfos
  /// filled afterwards.
  /// </summary>
  internal void RemoveUnknownFields()
  {
    if (this.fieldList.Count == 0)
      return;
    this.LoadLayerFieldInfos();
    for (int index = this.fieldList.Count - 1; index >= 0; --index)
    {
      if (!this.layerFieldInfos.ContainsKey(this.fieldList[index].Name))
        this.fieldList.RemoveAt(index);
    }
  }

  /// <summary>
  /// Refills the map with the layer's non-deleted columns, keyed without regard to case. It stays
  /// empty when the layer has no field collection.
  /// </summary>
  private void LoadLayerFieldInfos()
  {
    if (this.layerFieldInfos == null)
      this.layerFieldInfos = new Dictionary<string, TGIS_FieldInfo>((IEqualityComparer<string>) StringComparer.InvariantCultureIgnoreCase);
    else
      this.layerFieldInfos.Clear();
    if (this.layer.Fields == null)
      return;
    for (int index = 0; index < this.layer.Fields.Count; ++index)
    {
      TGIS_FieldInfo fieldInfo = this.layer.FieldInfo(index);
      if (!fieldInfo.Deleted)
        this.layerFieldInfos.Add(fieldInfo.Name, fieldInfo);
    }
  }

  /// <summary>
  /// Claims layer columns as system fields from catalog definitions chosen by engine and layer
  /// kind. Each AddOrUpdateField call removes the column it matches from layerFieldInfos, so what
  /// is left at the end becomes user fields. Under IsEpanetEngine only known layer names get system
  /// fields. Under IsSwmmEngine, known layers use their shape type, and other layers are matched
  /// against the overlay, runoff and mesh modules.
  /// </summary>
  private void LoadSystemFields()
  {
    this.LoadLayerFieldInfos();
    this.EnsureResultFields();
    FormMain formMain = AppContext.MainForm;
    this.isSpecialLayer = formMain.IsKnownLayerName(this.layer.Name);
    int layerIndex = formMain.GetLayerNameIndex(this.layer.Name);
    this.SetLayerIndex(layerIndex);
    if (formMain.IsEpanetEngine())
    {
      if (this.GetIsSpecialLayer())
        this.AddEpanetFields();
    }
    else if (formMain.IsSwmmEngine())
    {
      if (this.isSpecialLayer)
      {
        // Known layers pick their definitions by default shape type. Layers of any other shape
        // type get node fields only when HasDefaultPointType reports a point layer.
        switch (this.layer.DefaultShapeType)
        {
          case TGIS_ShapeType.Point:
            this.AddNodeFields();
            break;
          case TGIS_ShapeType.Arc:
            this.AddLinkFields();
            break;
          case TGIS_ShapeType.Polygon:
            this.AddSubcatchmentFields();
            break;
          default:
            if (VectorLayerExtensions.HasDefaultPointType(this.layer))
            {
              this.AddNodeFields();
              break;
            }
            break;
        }
      }
      else if (AppHelpers.EqualsIgnoreCaseTrimmed(this.layer.Name, formMain.GetOverlayModule().LayerName))
        formMain.GetOverlayModule().RegisterFields(this, true);
      else if (formMain.GetOverlayModule().IsInputLayer(this.layer) || formMain.GetOverlayModule().IsOutputLayer(this.layer))
        formMain.GetOverlayModule().RegisterFields(this, false);
      else if (formMain.GetRunoffModule().IsSubcatchmentLayer(this.layer) || formMain.GetRunoffModule().IsSubcatchmentSelected(this.layer.Name))
      {
        RunoffOptions.CreateLayerFields(this);
        this.AddSummaryFields(RunoffOptions.TotalDefinitions(), AppConstants.ItemIndentText.Trim());
        this.AddResultFields(formMain.MapPanel.SubcatchmentResultFields, true);
      }
      else if (formMain.GetMeshBuilder().IsCellLayer(this.layer) || formMain.GetMeshBuilder().MatchesCellLayerName(this.layer.Name))
      {
        this.AddDefinedFields(MeshBuilder.NodeFields(), (string) null, false);
        this.AddDefinedFields(formMain.GetMeshBuilder().MeshCellFields, (string) null, false);
        this.AddResultFields(formMain.MapPanel.MeshResultFields, true);
      }
      else if (formMain.GetMeshBuilder().IsEnabled)
      {
        if (AppHelpers.EqualsIgnoreCaseTrimmed(this.layer.Name, formMain.GetMeshBuilder().LayerName))
        {
          // Both mesh branches build units text of the form " (units)" from the layer's coordinate
          // system. AddOrUpdateField later trims it and strips the enclosing parentheses.
          string units = string.Format(" ({0})", (object) formMain.GetUnitsForCs(this.layer.CS));
          MeshBuilder.SampleFields()[4].SetUnitsText(units);
          MeshBuilder.SampleFields()[2].SetUnitsText(units);
          MeshBuilder.SampleFields()[5].SetUnitsText(units);
          this.AddDefinedFields(MeshBuilder.SampleFields(), (string) null, false);
        }
        else if (AppHelpers.EqualsIgnoreCaseTrimmed(this.layer.Name, formMain.GetMeshBuilder().PointsLayerName))
        {
          string units = "(" + formMain.GetUnitsForCs(this.layer.CS) + ")";
          MeshBuilder.ReadOnlyFields()[2].SetUnitsText(" " + units);
          this.AddDefinedFields(MeshBuilder.ReadOnlyFields(), (string) null, false);
        }
        else if (AppHelpers.EqualsIgnoreCaseTrimmed(this.layer.Name, formMain.GetMeshBuilder().CustomLayerName))
        {
          this.AddDefinedFields(MeshBuilder.ReadOnlyFields(), (string) null, false);
        }
        else if (AppHelpers.EqualsIgnoreCaseTrimmed(this.layer.Name, formMain.GetMeshBuilder().ConduitLayerName))
        {
          this.AddDefinedFields(MeshBuilder.FlowFields(), (string) null, false);
        }
        else if (AppHelpers.EqualsIgnoreCaseTrimmed(this.layer.Name, formMain.GetMeshBuilder().NodeLayerName))
        {
          this.AddDefinedFields(MeshBuilder.HeadFields(), (string) null, false);
          this.AddDefinedFields(formMain.GetMeshBuilder().MeshNodeFields, (string) null, false);
        }
        else if (AppHelpers.EqualsIgnoreCaseTrimmed(this.layer.Name, formMain.GetMeshBuilder().GetObstructionLayerName()))
        {
          this.AddDefinedFields(MeshBuilder.OutletFields(), (string) null, false);
        }
        else if (AppHelpers.EqualsIgnoreCaseTrimmed(this.layer.Name, formMain.GetMeshBuilder().InflowLayerName))
        {
          this.AddDefinedFields(MeshBuilder.FlowSeriesFields(), (string) null, false);
        }
        else if (AppHelpers.EqualsIgnoreCaseTrimmed(this.layer.Name, formMain.GetMeshBuilder().ProfileLayerName))
        {
          this.AddDefinedFields(MeshBuilder.NameFields(), (string) null, false);
        }
        else if (AppHelpers.EqualsIgnoreCaseTrimmed(this.layer.Name, formMain.GetMeshBuilder().GetDownspoutsLayerName()))
        {
          this.AddDefinedFields(MeshBuilder.BuildingFields(), (string) null, false);
        }
      }
    }
    // Every column still unclaimed becomes a user field, unless one of that name already exists,
    // and the scratch map is emptied afterwards.
    foreach (TGIS_FieldInfo fieldInfo in this.layerFieldInfos.Values)
      this.GetOrAddField(fieldInfo);
    this.layerFieldInfos.Clear();
  }

  /// <summary>
  /// Rebuilds system fields into a new dictionary from current project state, then copies Units and
  /// Description onto the existing TField objects of the same name. The original dictionary is
  /// restored, so references to those objects stay valid. LoadSystemFields still has its other
  /// effects, such as refreshing the layer index, appending definition categories to categoryOrder
  /// and adding unknown columns as user fields.
  /// </summary>
  internal void ReloadFields()
  {
    Dictionary<string, TField> previousFields = this.systemFields;
    this.systemFields = new Dictionary<string, TField>((IEqualityComparer<string>) StringComparer.InvariantCultureIgnoreCase);
    this.LoadSystemFields();
    using (Dictionary<string, TField>.Enumerator enumerator = previousFields.GetEnumerator())
    {
      while (enumerator.MoveNext())
      {
        KeyValuePair<string, TField> current = enumerator.Current;
        TField tfield;
        if (this.systemFields.TryGetValue(current.Key, out tfield))
        {
          current.Value.Units = tfield.Units;
          current.Value.Description = tfield.Description;
        }
      }
    }
    this.systemFields.Clear();
    this.systemFields = previousFields;
  }

  /// <summary>
  /// Builds the map panel's result definitions once, when none exist yet, because later steps read
  /// them.
  /// </summary>
  private void EnsureResultFields()
  {
    FormMain formMain = AppContext.MainForm;
    if (formMain.MapPanel.NodeResultFields != null)
      return;
    formMain.MapPanel.BuildResultFields();
  }

  /// <summary>
  /// Creates or empties the four collections, so a configuration can be loaded again from a clean
  /// state.
  /// </summary>
  private void InitializeCollections()
  {
    if (this.systemFields == null)
      this.systemFields = new Dictionary<string, TField>((IEqualityComparer<string>) StringComparer.InvariantCultureIgnoreCase);
    else
      this.systemFields.Clear();
    if (this.fieldList == null)
      this.fieldList = new List<TField>();
    else
      this.fieldList.Clear();
    if (this.categoryOrder == null)
      this.categoryOrder = new List<string>();
    else
      this.categoryOrder.Clear();
    if (this.fieldOrder == null)
      this.fieldOrder = new List<string>();
    else
      this.fieldOrder.Clear();
  }

  /// <summary>
  /// Walks the catalog definitions for the layer type. An entry with the default edit style is a
  /// group header whose LongName becomes the category for the entries after it. Other entries are
  /// added only when the layer has that column, with units taken from the column for the project's
  /// unit system. Combo entries get choices by type and position and become data-entry type 1 only
  /// when at least one choice exists.
  /// </summary>
  private void AddEpanetFields()
  {
    FormMain formMain = AppContext.MainForm;
    int unitIndex = (int) formMain.GetEpanetProject().UnitSystem;
    int typeIndex = formMain.GetLayerTypeIndex(this.layer);
    FieldCatalog.FieldDefinition[] definitions = ProjectLayerSync.GetFieldDefinitions(typeIndex);
    string category = AppConstants.DeepIndentText;
    for (int index = 0; index < definitions.Length; ++index)
    {
      FieldCatalog.FieldDefinition definition = definitions[index];
      definition.Index = index;
      string name = definition.GetFieldName();
      if (definition.EditStyle == default (FieldCatalog.TEditStyle))
      {
        category = definition.LongName;
      }
      else
      {
        if (this.layerFieldInfos.ContainsKey(name))
        {
          string longName = definition.LongName;
          string units = definition.Units[unitIndex];
          string description = definition.Description + units;
          TField tfield = this.AddOrUpdateField(name, longName, description, units, category);
          tfield.DefDigits = definition.Digits;
          tfield.FracDigits = definition.Digits;
          if (definition.EditStyle == FieldCatalog.TEditStyle.esComboList || definition.EditStyle == FieldCatalog.TEditStyle.esComboEdit)
          {
            string[] choices = ModelConstants.GetChoicesForGroup(typeIndex, index);
            if (choices != null)
              tfield.Lookups.AddRange((IEnumerable<string>) choices);
            if (tfield.Lookups.Count > 0)
              tfield.DataEntryType = 1;
          }
        }
      }
    }
    if (formMain.IsLayerTypeEnabled(typeIndex))
    {
      this.AddAreaResultFields(PcswmmResultUpdater.UpdateNodeResults(typeIndex));
      // Passes false, so every matching result column is added instead of only the first.
      this.AddResultFields(formMain.MapPanel.NodeResultFields, false);
    }
    else
    {
      this.AddAreaResultFields(PcswmmResultUpdater.UpdateLinkResults(typeIndex));
      this.AddResultFields(formMain.MapPanel.LinkResultFields, false);
    }
  }

  /// <summary>
  /// A null category means DeepIndentText. A definition with its own Category switches the category
  /// for itself and for every entry after it, and appends it to categoryOrder. Fields are added
  /// whether or not the layer has the column. Lookups for SampleFields and OutletFields are chosen
  /// by position. Other combo definitions use their own Lookups when present.
  /// </summary>
  private void AddDefinedFields(
    FieldCatalog.FieldDefinition[] definitions,
    string category = null,
    bool isEventAnalysis = false)
  {
    if (definitions == null)
      return;
    int unitIndex = (int) AppContext.MainForm.GetProject().UnitSystem;
    if (category == null)
      category = AppConstants.DeepIndentText;
    for (int index = 0; index < definitions.Length; ++index)
    {
      FieldCatalog.FieldDefinition definition = definitions[index];
      string name = definition.Name;
      string longName = definition.LongName;
      string description = definition.Description;
      string units = definition.Units[unitIndex];
      if (definition.Category != null)
      {
        category = definition.Category;
        this.categoryOrder.Add(category);
      }
      TField tfield = this.AddOrUpdateField(name, longName, description, units, category);
      tfield.DefDigits = definition.Digits;
      tfield.FracDigits = definition.Digits;
      tfield.Default = definition.Default;
      tfield.IsEventAnalysis = isEventAnalysis;
      if (definition.IsResult())
        tfield.IsResults = true;
      if (definition.EditStyle == FieldCatalog.TEditStyle.esComboEdit || definition.EditStyle == FieldCatalog.TEditStyle.esComboList)
      {
        if (definitions == MeshBuilder.SampleFields())
        {
          if (index == 0)
          {
            tfield.Lookups.AddRange((IEnumerable<string>) MeshBuilder.LocalizedMeshTypes());
            tfield.DataEntryType = 1;
          }
          else if (index == 8)
          {
            tfield.Lookups.AddRange((IEnumerable<string>) FieldCatalog.PollutantUnitValues);
            tfield.DataEntryType = 1;
          }
        }
        else if (definitions == MeshBuilder.OutletFields())
        {
          if (index == 4)
          {
            tfield.Lookups.AddRange((IEnumerable<string>) MeshBuilder.OptionNames());
            tfield.DataEntryType = 1;
            tfield.AllowEditing = true;
          }
        }
        else if (definition.Lookups != null)
        {
          tfield.Lookups.AddRange((IEnumerable<string>) definition.Lookups);
          tfield.DataEntryType = 1;
        }
      }
    }
  }

  /// <summary>
  /// Adds link-layer fields the same way as the other catalog walks, with lookups chosen by layer
  /// index and position. Layer index 5 counts as the conduit layer. At its positions 9 and 10, the
  /// description is a format filled with the unit system name, and that name also becomes the units
  /// when none are set. Result, report and event-analysis groups are then appended.
  /// </summary>
  private void AddLinkFields()
  {
    FormMain formMain = AppContext.MainForm;
    int unitIndex = (int) formMain.GetProject().UnitSystem;
    int layerIndex = formMain.GetLayerNameIndex(this.layer.Name);
    string unitSystemName = formMain.GetProject().GetUnitSystemName();
    FieldCatalog.FieldDefinition[] definitions = ProjectLayerSync.GetFieldDefinitions(layerIndex);
    bool isConduitLayer = layerIndex == 5;
    string category = AppConstants.DeepIndentText;
    for (int index = 0; index < definitions.Length; ++index)
    {
      FieldCatalog.FieldDefinition definition = definitions[index];
      definition.Index = index;
      string name = definition.GetFieldName();
      if (this.layerFieldInfos.ContainsKey(name))
      {
        if (definition.EditStyle == default (FieldCatalog.TEditStyle))
        {
          category = definition.LongName;
        }
        else
        {
          string longName = definition.LongName;
          string units = definition.Units[unitIndex];
          string description = !isConduitLayer ? definition.Description + units : (index != 9 && index != 10 ? definition.Description + units : string.Format(definition.Description, (object) unitSystemName));
          TField tfield = this.AddOrUpdateField(name, longName, description, units, category);
          tfield.DefDigits = definition.Digits;
          tfield.FracDigits = definition.Digits;
          if (isConduitLayer && (index == 9 || index == 10) && string.IsNullOrEmpty(tfield.Units))
            tfield.Units = unitSystemName;
          if (definition.EditStyle == FieldCatalog.TEditStyle.esComboList || definition.EditStyle == FieldCatalog.TEditStyle.esComboEdit)
          {
            if (isConduitLayer)
            {
              if (index == 15)
                tfield.Lookups.AddRange((IEnumerable<string>) FieldCatalog.PollutantUnitValues);
              else if (index == 27)
                tfield.Lookups.AddRange((IEnumerable<string>) FieldCatalog.PollutantUnitValues);
            }
            else if (layerIndex == 6)
            {
              if (index == 6)
                tfield.Lookups.AddRange((IEnumerable<string>) FieldCatalog.PumpTypeNames);
            }
            else if (layerIndex == 7)
            {
              if (index == 11)
                tfield.Lookups.AddRange((IEnumerable<string>) FieldCatalog.PollutantUnitValues);
              else if (index == 5)
                tfield.Lookups.AddRange((IEnumerable<string>) FieldCatalog.OrificeTypeNames);
              else if (index == 6)
                tfield.Lookups.AddRange((IEnumerable<string>) FieldCatalog.OrificeShapeNames);
            }
            else if (layerIndex == 8)
            {
              if (index == 5)
                tfield.Lookups.AddRange((IEnumerable<string>) FieldCatalog.WeirTypeNames);
              else if (index == 11)
                tfield.Lookups.AddRange((IEnumerable<string>) FieldCatalog.PollutantUnitValues);
              else if (index == 14)
                tfield.Lookups.AddRange((IEnumerable<string>) FieldCatalog.PollutantUnitValues);
              else if (index == 17)
                tfield.Lookups.AddRange((IEnumerable<string>) FieldCatalog.RoadSurfaceNames);
            }
            else if (layerIndex == 9)
            {
              if (index == 6)
                tfield.Lookups.AddRange((IEnumerable<string>) FieldCatalog.PollutantUnitValues);
              else if (index == 7)
                tfield.Lookups.AddRange((IEnumerable<string>) FieldCatalog.OutletCurveTypeNames);
            }
            if (tfield.Lookups.Count > 0)
              tfield.DataEntryType = 1;
          }
        }
      }
    }
    // Event-analysis columns are added only when UpdateColumns reports that it produced them.
    if (formMain.ModelBridge.EventAnalysis.UpdateColumns((TGIS_Shape) null, AppConstants.PrintMenuTitle))
      this.AddDefinedFields(EventAnalysis2.GetColumnDefinitions(), EventAnalysis2.GetGroupName(), true);
    this.AddReportFields(SwmmReportImporter.GetColumnsForSection(layerIndex), SwmmReportImporter.GetLabelsForSection(layerIndex), SwmmReportImporter.GetUnitsForSection(layerIndex));
    if (isConduitLayer)
    {
      this.AddDefinedFields(FormInletUsage.GetInletProperties(), ProjectControl.ExportFolderLabel, false);
      this.AddReportFields(SwmmReportImporter.GetLinkFlowColumns(), SwmmReportImporter.GetLinkFlowLabels(), SwmmReportImporter.SurchargeUnits);
      this.AddReportFields(FlowRegimeFields.GetDefinitions(), FlowRegimeFields.GetLabels(), FlowRegimeFields.GetDefaultValues());
      this.AddSummaryFields(SpreadFields.GetDefinitions(), AppConstants.ItemIndentText.Trim());
    }
    if (layerIndex == 6)
      this.AddReportFields(SwmmReportImporter.GetPumpColumns(), SwmmReportImporter.GetPumpLabels(), SwmmReportImporter.GetPumpUnits());
    if (formMain.GetProject().Lists[26].Count > 0)
      this.AddReportFields(formMain.LayerSync.LidUsageFields, (string[]) null, formMain.LayerSync.PollutantLoadUnits);
    this.AddAreaResultFields(LayerAreaCalculator.GetFieldDefinitions(layerIndex));
    this.AddResultFields(formMain.MapPanel.LinkResultFields, true);
  }

  /// <summary>
  /// Raises the X and Y system fields to at least 6 decimal places. Fields that already have more
  /// keep their value, and a missing field is skipped.
  /// </summary>
  internal void EnforceXYDigits()
  {
    this.EnsureCoordinateDigits("X");
    this.EnsureCoordinateDigits("Y");
  }

  /// <summary>
  /// Adds node-layer fields from the catalog for columns the layer has. When the layer uses a
  /// geographic coordinate system, the entries at positions 1 and 2 are raised to at least 6
  /// decimals. It then always adds the ponded-area, rim-elevation and inflow fields, whether or not
  /// the layer has those columns. Extra node, storage, event, hydraulic, report and result groups
  /// follow.
  /// </summary>
  private void AddNodeFields()
  {
    FormMain formMain = AppContext.MainForm;
    int unitIndex = (int) formMain.GetProject().UnitSystem;
    int layerIndex = formMain.GetLayerNameIndex(this.layer.Name);
    string category = AppConstants.DeepIndentText;
    string lengthUnits = formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI ? AppConstants.ApplyLabel : AppConstants.CancelLabel;
    FieldCatalog.FieldDefinition[] definitions = ProjectLayerSync.GetFieldDefinitions(layerIndex);
    bool isGeographic = this.layer.CS != null && this.layer.CS is TGIS_CSGeographicCoordinateSystem;
    string name;
    string longName;
    string units;
    string description;
    TField tfield;
    for (int index = 0; index < definitions.Length; ++index)
    {
      FieldCatalog.FieldDefinition definition = definitions[index];
      name = definition.GetFieldName();
      if (this.layerFieldInfos.ContainsKey(name))
      {
        if (definition.EditStyle == default (FieldCatalog.TEditStyle))
        {
          category = definition.LongName;
        }
        else
        {
          longName = definition.LongName;
          units = definition.Units[unitIndex];
          description = definition.Description;
          if (layerIndex == 4)
          {
            if (index == 15 || index == 16 || index == 17)
              description += formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI ? AppConstants.ApplyLabel : AppConstants.CancelLabel;
          }
          else if (layerIndex == 3)
          {
            if (index == 16 || index == 14)
              units = lengthUnits;
          }
          if (!string.IsNullOrEmpty(units))
            description += units;
          tfield = this.AddOrUpdateField(name, longName, description, units, category);
          tfield.DefDigits = definition.Digits;
          tfield.FracDigits = definition.Digits;
          if (isGeographic && (index == 1 || index == 2) && tfield.FracDigits < 6)
            tfield.FracDigits = 6;
          if (definition.EditStyle == FieldCatalog.TEditStyle.esComboList || definition.EditStyle == FieldCatalog.TEditStyle.esComboEdit)
          {
            if (layerIndex == 2)
            {
              if (index == 8)
                tfield.Lookups.AddRange((IEnumerable<string>) FieldCatalog.PollutantUnitValues);
              else if (index == 10)
                tfield.Lookups.AddRange((IEnumerable<string>) FieldCatalog.NodeOptionNames);
            }
            else if (layerIndex == 4)
            {
              if (index == 14)
                tfield.Lookups.AddRange((IEnumerable<string>) FieldCatalog.StorageCurveTypeNames);
            }
            else if (layerIndex == 3 && index == 13)
              tfield.Lookups.AddRange((IEnumerable<string>) FieldCatalog.OutfallTypeNames);
            if (tfield.Lookups.Count > 0)
              tfield.DataEntryType = 1;
          }
        }
      }
    }
    FieldCatalog.FieldDefinition pondedField = FieldCatalog.PondedAreaField();
    units = pondedField.Units[unitIndex];
    longName = pondedField.LongName;
    // The layer's display label is lower-cased into the description format, and the units and a
    // period are appended. Layers other than index 2 also get a second localized line.
    description = string.Format(pondedField.Description, (object) AppConstants.DisplayLabels()[layerIndex].ToLower()) + units + ".";
    if (layerIndex != 2)
      description = description + "\r\n" + Localizer2.GetLocalizedString("2668");
    name = pondedField.Name;
    tfield = this.AddOrUpdateField(name, longName, description, units, category);
    tfield.DefDigits = 3;
    tfield.FracDigits = 3;
    // The rim elevation, which AssignDefaultExpressions computes from Depth or Depth from it.
    FieldCatalog.FieldDefinition rimField = FieldCatalog.GetRimElevationDefinition();
    units = rimField.Units[unitIndex];
    description = string.Format(rimField.Description, (object) AppConstants.DisplayLabels()[layerIndex].ToLower()) + units + ".";
    tfield = this.AddOrUpdateField(rimField.Name, rimField.LongName, description, units, category);
    tfield.DefDigits = rimField.Digits;
    tfield.FracDigits = rimField.Digits;
    definitions = FieldCatalog.NodeInflowFields();
    // Inflow fields start under group header 5. A header row inside the inflow definitions
    // switches the category for the rows after it.
    category = FieldCatalog.NodeGroupHeaders()[5].LongName;
    for (int index = 0; index < definitions.Length; ++index)
    {
      FieldCatalog.FieldDefinition definition = definitions[index];
      name = definition.GetFieldName();
      if (definition.EditStyle == default (FieldCatalog.TEditStyle))
      {
        category = definition.LongName;
      }
      else
      {
        longName = definition.LongName;
        units = definition.Units[unitIndex];
        if (index == 4 || index == 0)
          units = lengthUnits;
        description = definition.Description + units;
        tfield = this.AddOrUpdateField(name, longName, description, units, category);
        tfield.DefDigits = definition.Digits;
        tfield.FracDigits = definition.Digits;
      }
    }
    if (formMain.LayerSync.ExtraNodeFields != null)
    {
      units = (string) null;
      category = Localizer2.GetLocalizedString("347");
      for (int index = 0; index < formMain.LayerSync.ExtraNodeFields.Length; ++index)
      {
        FieldCatalog.FieldDefinition definition = formMain.LayerSync.ExtraNodeFields[index];
        name = definition.GetFieldName();
        longName = definition.LongName;
        description = definition.LongName;
        this.AddOrUpdateField(name, longName, description, units, category);
      }
    }
    if (layerIndex == 4)
    {
      definitions = FieldCatalog.StorageExtraFields();
      category = "\t\t" + FieldCatalog.StorageExtraCategory();
      for (int index = 0; index < definitions.Length; ++index)
      {
        FieldCatalog.FieldDefinition definition = definitions[index];
        name = definition.Name;
        longName = definition.LongName;
        units = definition.Units[unitIndex];
        description = definition.Description + units;
        tfield = this.AddOrUpdateField(name, longName, description, units, category);
        tfield.DefDigits = definition.Digits;
        tfield.FracDigits = definition.Digits;
      }
    }
    if (formMain.ModelBridge.EventAnalysis.UpdateColumns((TGIS_Shape) null, AppConstants.SaveMenuLabel))
      this.AddDefinedFields(EventAnalysis2.GetColumnDefinitions(), EventAnalysis2.GetGroupName(), true);
    this.AddSummaryFields(HydraulicFields.GetDefinitions(), AppConstants.ItemIndentText.Trim());
    if (layerIndex == 4)
      this.AddReportFields(StorageReportFormat.GetFieldDefinitions(), StorageReportFormat.GetHeaders(), StorageReportFormat.GetUnitLabels());
    if (layerIndex == 2)
    {
      this.AddReportFields(SwmmReportImporter.GetRunoffColumns(), SwmmReportImporter.GetRunoffLabels(), SwmmReportImporter.GetRunoffUnits());
      if (formMain.GetProject().Lists[26].Count > 0)
        this.AddReportFields(formMain.LayerSync.LidUsageFields, formMain.LayerSync.PollutantLoadLabels, formMain.LayerSync.PollutantLoadUnits);
    }
    this.AddAreaResultFields(LayerAreaCalculator.GetFieldDefinitions(layerIndex));
    this.AddResultFields(formMain.MapPanel.NodeResultFields, true);
  }

  /// <summary>
  /// Adds subcatchment fields for columns the layer has. Special names change the category
  /// variable: "aquifer", an entry whose LongName is the aquifer category, and names starting with
  /// LU_ or IB_. Because the variable is reused, the change also applies to the fields that follow
  /// until the next header row. From position 25 on, the category starts as ViewLabel.
  /// </summary>
  private void AddSubcatchmentFields()
  {
    FormMain formMain = AppContext.MainForm;
    int unitIndex = (int) formMain.GetProject().UnitSystem;
    bool isGeographic = this.layer.CS != null && this.layer.CS is TGIS_CSGeographicCoordinateSystem;
    string category = AppConstants.DeepIndentText;
    for (int index = 0; index < formMain.LayerSync.SubcatchmentFields.Length; ++index)
    {
      FieldCatalog.FieldDefinition definition = formMain.LayerSync.SubcatchmentFields[index];
      if (definition.EditStyle == default (FieldCatalog.TEditStyle))
      {
        category = definition.LongName;
      }
      else
      {
        if (index == 25)
          category = AppConstants.ViewLabel;
        string name = definition.GetFieldName();
        if (this.layerFieldInfos.ContainsKey(name))
        {
          if (AppHelpers.EqualsIgnoreCaseTrimmed(name, "aquifer"))
            category = FieldCatalog.AquiferCategory().Trim();
          if (AppHelpers.EqualsIgnoreCaseTrimmed(definition.LongName, FieldCatalog.AquiferCategory()))
            category = AppConstants.DeepIndentText;
          if (name.StartsWith("LU_", StringComparison.CurrentCultureIgnoreCase))
            category = FieldCatalog.LandUseCategory().Trim();
          if (name.StartsWith("IB_", StringComparison.CurrentCultureIgnoreCase))
            category = FieldCatalog.InitialBuildupCategory().Trim();
          string units = definition.Units[unitIndex];
          // The entries at positions 43 and 44 use their description as a format that receives the
          // units. All others append the units text to the description.
          string description = index != 43 && index != 44 ? definition.Description + units : string.Format(definition.Description, (object) units);
          if (index == 31)
            description = description + "\r\n" + Localizer2.GetLocalizedString("9041") + AppConstants.WordSpacing() + Localizer2.GetLocalizedString("150");
          string longName = definition.LongName;
          TField tfield = this.AddOrUpdateField(name, longName, description, units, category);
          tfield.DefDigits = definition.Digits;
          tfield.FracDigits = definition.Digits;
          if (isGeographic && (index == 1 || index == 2) && tfield.FracDigits < 6)
            tfield.FracDigits = 6;
          if (definition.EditStyle == FieldCatalog.TEditStyle.esComboEdit || definition.EditStyle == FieldCatalog.TEditStyle.esComboList)
          {
            if (index == 16)
              tfield.Lookups.AddRange((IEnumerable<string>) FieldCatalog.SubcatchmentOptionNames);
            else if (index == 50)
              tfield.Lookups.AddRange((IEnumerable<string>) FieldCatalog.PollutantUnitValues);
            if (tfield.Lookups.Count > 0)
              tfield.DataEntryType = 1;
          }
        }
      }
    }
    this.AddTagField();
    // The infiltration and seasonal-pattern fields are registered only when the network is loaded.
    if (FormMain.IsNetworkLoaded)
    {
      formMain.GetInfiltrationModule().RegisterFields(this);
      SeasonalPatterns.RegisterPatterns(this);
    }
    if (formMain.ModelBridge.EventAnalysis.UpdateColumns((TGIS_Shape) null, AppConstants.OpenMenuLabel))
      this.AddDefinedFields(EventAnalysis2.GetColumnDefinitions(), EventAnalysis2.GetGroupName(), true);
    this.AddReportFields(RunoffReportFormat.GetFieldDefinitions(), RunoffReportFormat.GetHeaders(), RunoffReportFormat.GetUnitLabels());
    if (formMain.GetProject().Lists[26].Count > 0)
      this.AddReportFields(formMain.LayerSync.LidUsageFields, formMain.LayerSync.PollutantLoadNames, formMain.LayerSync.PollutantLoadUnits);
    this.AddSummaryFields(GroundwaterFields.GetDefinitions(), AppConstants.ItemIndentText.Trim());
    this.AddResultFields(formMain.MapPanel.SubcatchmentResultFields, true);
  }

  /// <summary>
  /// Adds the tag field only when the layer has that column, with fixed choices as a combo list
  /// under the ViewLabel category.
  /// </summary>
  private void AddTagField()
  {
    if (!this.layerFieldInfos.ContainsKey(FieldCatalog.TagFieldDefinition.Name))
      return;
    TField tfield = this.AddOrUpdateField(FieldCatalog.TagFieldDefinition.Name, FieldCatalog.TagFieldDefinition.LongName, FieldCatalog.TagFieldDefinition.Description, string.Empty, AppConstants.ViewLabel);
    tfield.Lookups.AddRange((IEnumerable<string>) FieldCatalog.TagValues);
    tfield.DataEntryType = 1;
  }

  /// <summary>
  /// Adds result columns the layer has, with units formatted with the hydraulic time units. With
  /// firstOnly true, the loop stops after the first definition that matches a column, so at most
  /// one result field is added. Digits are raised to the definition's value but never lowered.
  /// </summary>
  private void AddResultFields(FieldCatalog.FieldDefinition[] definitions, bool firstOnly = true)
  {
    if (definitions == null)
      return;
    string category = AppConstants.ListIndentText.Trim();
    for (int index = 0; index < definitions.Length; ++index)
    {
      FieldCatalog.FieldDefinition definition = definitions[index];
      string name = definition.Name;
      if (this.layerFieldInfos.ContainsKey(name))
      {
        FormMain formMain = AppContext.MainForm;
        int layerNameIndex = formMain.GetLayerNameIndex(this.layer.Name);
        string suffix = " (" + formMain.HydraulicPanel.GetTimeUnits() + ")";
        string units = formMain.MapPanel.FormatResultUnits(definition.Units[(int) formMain.GetActiveProject().UnitSystem], suffix, index, layerNameIndex, definitions);
        string description = definition.Description + units;
        TField tfield = this.AddOrUpdateField(name, definition.LongName, description, units, category);
        tfield.IsResults = true;
        tfield.IsSystem = true;
        if (definition.Digits > tfield.FracDigits)
        {
          tfield.FracDigits = definition.Digits;
          tfield.DefDigits = definition.Digits;
        }
        if (firstOnly)
          break;
      }
    }
  }

  /// <summary>
  /// Adds every definition as a result field under the calculator's fallback category, whether or
  /// not the layer has the column, and marks each one with IsPCSWMMResults.
  /// </summary>
  private void AddAreaResultFields(FieldCatalog.FieldDefinition[] definitions)
  {
    if (definitions == null || definitions.Length == 0)
      return;
    string category = LayerAreaCalculator.GetFallbackName();
    for (int index = 0; index < definitions.Length; ++index)
    {
      FieldCatalog.FieldDefinition definition = definitions[index];
      string name = definition.GetFieldName();
      string units = definition.GetUnits(AppContext.MainForm.GetActiveProject().UnitSystem);
      TField tfield = this.AddOrUpdateField(name, definition.LongName, definition.Description, units, category);
      tfield.IsResults = true;
      tfield.IsPCSWMMResults = true;
      tfield.IsSystem = true;
      tfield.DefDigits = definition.Digits;
      tfield.FracDigits = definition.Digits;
    }
  }

  /// <summary>
  /// Adds report columns as result fields. Without a unit table, the units and description stay
  /// null. With one, the description comes from labels or from the definition's Title, and the
  /// units come from the table column for the project's unit system. Units are wrapped in
  /// parentheses here and unwrapped by AddOrUpdateField, so resolved units "h" are stored as "h"
  /// and empty units as "".
  /// </summary>
  private void AddReportFields(
    FieldCatalog.FieldDefinition[] definitions,
    string[] labels,
    string[,] unitTable)
  {
    if (definitions == null || definitions.Length == 0)
      return;
    bool isHydraulic = definitions == HydraulicFields.GetDefinitions();
    FormMain formMain = AppContext.MainForm;
    double version = SwmmVersions.ToVersionNumber(AppContext.MainForm.Settings.SwmmVersion);
    int unitIndex = (int) AppContext.MainForm.GetProject().UnitSystem;
    string descriptionFormat = Localizer2.GetLocalizedString("5873") + AppConstants.WordSpacing();
    string timeUnits = formMain.HydraulicPanel.GetTimeUnits();
    int layerNameIndex = formMain.GetLayerNameIndex(this.layer.Name);
    string category = AppConstants.ItemIndentText.Trim();
    for (int index = 0; index < definitions.Length; ++index)
    {
      FieldCatalog.FieldDefinition definition = definitions[index];
      string name = definition.GetFieldName();
      string longName = definition.LongName;
      string description;
      string units;
      if (unitTable != null)
      {
        description = labels == null ? string.Format(descriptionFormat, (object) definition.Title) : labels[index];
        string rawUnits = unitTable[index, unitIndex];
        string resolvedUnits = ProjectLayerSync.ResolveFieldName(rawUnits, timeUnits, index, layerNameIndex, definitions);
        // For the hydraulic definitions at position 16, when the version number exceeds 50018, the
        // units change by unit system. When the routing option equals the third routing model
        // name, the long name and description change as well.
        if (isHydraulic && index == 16 && version > 50018.0)
        {
          if (AppHelpers.EqualsIgnoreCaseTrimmed(formMain.GetProject().Options.Data[2], FieldCatalog.RoutingModelNames[2]))
          {
            description = Localizer2.GetLocalizedString("2675");
            longName = Localizer2.GetLocalizedString("2676");
            resolvedUnits = formMain.GetProject().UnitSystem != FieldCatalog.TUnitSystem.SI ? AppConstants.CancelLabel : AppConstants.ApplyLabel;
          }
          else
            resolvedUnits = formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI ? Localizer2.GetLocalizedString("2677") : Localizer2.GetLocalizedString("2678");
        }
        units = resolvedUnits == "" ? "" : "(" + resolvedUnits + ")";
      }
      else
      {
        units = (string) null;
        description = (string) null;
      }
      TField tfield = this.AddOrUpdateField(name, longName, description, units, category);
      tfield.IsResults = true;
      tfield.IsSystem = true;
      tfield.DefDigits = definition.Digits;
      tfield.FracDigits = definition.Digits;
    }
  }

  /// <summary>
  /// Works like AddReportFields but takes units from each definition itself, and a definition
  /// without units gets no units or description. The description falls back to the Title format
  /// only when the definition has none, and every field goes under the category passed in.
  /// </summary>
  private void AddSummaryFields(
    FieldCatalog.FieldDefinition[] definitions,
    string category)
  {
    if (definitions == null || definitions.Length == 0)
      return;
    bool isHydraulic = definitions == HydraulicFields.GetDefinitions();
    FormMain formMain = AppContext.MainForm;
    double version = SwmmVersions.ToVersionNumber(AppContext.MainForm.Settings.SwmmVersion);
    int unitIndex = (int) AppContext.MainForm.GetActiveProject().UnitSystem;
    string descriptionFormat = Localizer2.GetLocalizedString("5873") + AppConstants.WordSpacing();
    string timeUnits = formMain.HydraulicPanel.GetTimeUnits();
    int layerNameIndex = formMain.GetLayerNameIndex(this.layer.Name);
    for (int index = 0; index < definitions.Length; ++index)
    {
      FieldCatalog.FieldDefinition definition = definitions[index];
      string name = definition.GetFieldName();
      string longName = definition.LongName;
      string description;
      string units;
      if (definition.Units != null)
      {
        description = definition.Description == null ? string.Format(descriptionFormat, (object) definition.Title) : definition.Description;
        string rawUnits = definition.Units[unitIndex];
        string resolvedUnits = ProjectLayerSync.ResolveFieldName(rawUnits, timeUnits, index, layerNameIndex, definitions);
        if (isHydraulic && index == 16 && version > 50018.0)
        {
          if (AppHelpers.EqualsIgnoreCaseTrimmed(formMain.GetProject().Options.Data[2], FieldCatalog.RoutingModelNames[2]))
          {
            description = Localizer2.GetLocalizedString("2675");
            longName = Localizer2.GetLocalizedString("2676");
            resolvedUnits = formMain.GetProject().UnitSystem != FieldCatalog.TUnitSystem.SI ? AppConstants.CancelLabel : AppConstants.ApplyLabel;
          }
          else
            resolvedUnits = formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI ? Localizer2.GetLocalizedString("2677") : Localizer2.GetLocalizedString("2678");
        }
        units = string.IsNullOrEmpty(resolvedUnits) ? "" : "(" + resolvedUnits + ")";
      }
      else
      {
        units = (string) null;
        description = (string) null;
      }
      TField tfield = this.AddOrUpdateField(name, longName, description, units, category);
      tfield.IsResults = true;
      tfield.IsSystem = true;
      tfield.DefDigits = definition.Digits;
      tfield.FracDigits = definition.Digits;
    }
  }

  /// <summary>
  /// For each definition whose name matches a user field, sets that field's Name to the LongName
  /// and copies the description and the first units column, whatever the project's unit system.
  /// </summary>
  internal void RenameFields(FieldCatalog.FieldDefinition[] definitions)
  {
    for (int index = 0; index < definitions.Length; ++index)
    {
      TField tfield = this.FindUserField(definitions[index].Name);
      if (tfield != null)
      {
        tfield.Name = definitions[index].LongName;
        tfield.Description = definitions[index].Description;
        tfield.Units = definitions[index].Units[0];
      }
    }
  }

  /// <summary>
  /// Returns the existing system or user field of that name, compared without case, or adds a new
  /// one in category Other.
  /// </summary>
  internal TField GetOrAddField(TGIS_FieldInfo fieldInfo)
  {
    return (fieldInfo?.Name != null ? this.GetFieldFromDictionary(fieldInfo.Name) : (TField) null) ?? this.FindUserField(fieldInfo?.Name) ?? this.AddUserField(fieldInfo);
  }

  /// <summary>
  /// Creates a user field from the column info under the Other category and appends it to the user
  /// list, without checking for an existing name.
  /// </summary>
  private TField AddUserField(TGIS_FieldInfo fieldInfo)
  {
    TField tfield = new TField(fieldInfo);
    tfield.Category = LayerFieldConfig.OtherCategory;
    tfield.Name = fieldInfo.Name;
    tfield.NewName = fieldInfo.NewName;
    this.fieldList.Add(tfield);
    return tfield;
  }

  /// <summary>
  /// Finds a user field by trimmed name without regard to case, returning the first match or null.
  /// </summary>
  private TField FindUserField(string name)
  {
    int index = 0;
    while (index < this.fieldList.Count)
    {
      if (AppHelpers.EqualsIgnoreCaseTrimmed(name, this.fieldList[index].Name))
        return this.fieldList[index];
      ++index;
    }
    return (TField) null;
  }

  internal TField FindFieldByNameNoCase(string name)
  {
    int index = 0;
    while (index < this.fieldList.Count)
    {
      if (AppHelpers.EqualsIgnoreCaseTrimmed(name, this.fieldList[index].Name))
        return this.fieldList[index];
      ++index;
    }
    return (TField) null;
  }

  /// <summary>
  /// Adds the field unless a user field already has the same trimmed name without regard to case,
  /// in which case the list is left unchanged.
  /// </summary>
  internal void AddFieldIfMissing(TField field)
  {
    for (int index = 0; index < this.fieldList.Count; ++index)
    {
      if (AppHelpers.EqualsIgnoreCaseTrimmed(field.Name, this.fieldList[index].Name))
        return;
    }
    this.fieldList.Add(field);
  }

  /// <summary>
  /// Always builds a new TField marked as a system field. Its column info is taken, and removed
  /// from layerFieldInfos, when the layer has that name, and is null otherwise. An empty category
  /// becomes Other. Units are trimmed and one enclosing pair of parentheses is removed, so " (m) "
  /// becomes "m". The field is stored only when the name is new, so the first field added under a
  /// name is the one kept.
  /// </summary>
  internal TField AddOrUpdateField(
    string name,
    string longName,
    string description,
    string units,
    string category)
  {
    TGIS_FieldInfo fieldInfo;
    if (this.layerFieldInfos.ContainsKey(name))
    {
      this.layerFieldInfos.TryGetValue(name, out fieldInfo);
      this.layerFieldInfos.Remove(name);
    }
    else
      fieldInfo = (TGIS_FieldInfo) null;
    if (string.IsNullOrEmpty(category))
      category = LayerFieldConfig.OtherCategory;
    TField tfield = new TField(fieldInfo);
    tfield.Name = name;
    tfield.LongName = longName;
    tfield.Description = description;
    tfield.Category = category;
    tfield.IsSystem = true;
    if (units != null)
    {
      units = units.Trim();
      if (units.StartsWith("(") && units.EndsWith(")"))
        units = units.Substring(1, units.Length - 2);
    }
    tfield.Units = units;
    if (!this.systemFields.ContainsKey(name))
      this.systemFields.Add(name, tfield);
    return tfield;
  }

  /// <summary>
  /// Checks only system fields, ignoring case, and returns false for a null or empty name.
  /// </summary>
  internal bool HasField(string name)
  {
    if (string.IsNullOrEmpty(name))
      return false;
    return this.systemFields != null && this.systemFields.ContainsKey(name);
  }

  /// <summary>
  /// Checks only system-field categories, comparing trimmed text without case.
  /// </summary>
  internal bool HasCategory(string category)
  {
    if (string.IsNullOrEmpty(category))
      return false;
    if (this.systemFields != null)
    {
      foreach (TField tfield in this.systemFields.Values)
      {
        if (AppHelpers.EqualsIgnoreCaseTrimmed(tfield.Category, category))
          return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Returns a clone, taken from the system field or else the user field, so edits to the result do
  /// not touch the configuration. It returns null when neither exists.
  /// </summary>
  internal TField GetFieldOrDefault(string name)
  {
    TField tfield = this.GetFieldFromDictionary(name);
    return tfield == null ? this.FindListFieldCopy(name) : tfield.Clone();
  }

  /// <summary>
  /// Looks the name up in the case-insensitive system dictionary and returns null when the
  /// dictionary is missing or the name is unknown.
  /// </summary>
  internal TField GetFieldFromDictionary(string name)
  {
    if (this.systemFields == null || !this.systemFields.ContainsKey(name))
      return (TField) null;
    TField tfield;
    this.systemFields.TryGetValue(name, out tfield);
    return tfield;
  }

  internal TField FindListField(string name)
  {
    if (this.fieldList != null)
    {
      int index = 0;
      while (index < this.fieldList.Count)
      {
        if (AppHelpers.EqualsIgnoreCaseTrimmed(name, this.fieldList[index].Name))
          return this.fieldList[index];
        ++index;
      }
    }
    return (TField) null;
  }

  /// <summary>
  /// Removes only the first user field whose trimmed name matches without case.
  /// </summary>
  internal void RemoveListField(string name)
  {
    if (this.fieldList == null)
      return;
    int index = 0;
    while (index < this.fieldList.Count)
    {
      if (AppHelpers.EqualsIgnoreCaseTrimmed(name, this.fieldList[index].Name))
      {
        this.fieldList.RemoveAt(index);
        break;
      }
      ++index;
    }
  }

  internal TField FindListFieldCopy(string name)
  {
    if (this.fieldList != null)
    {
      int index = 0;
      while (index < this.fieldList.Count)
      {
        if (AppHelpers.EqualsIgnoreCaseTrimmed(name, this.fieldList[index].Name))
          return this.fieldList[index].Clone();
        ++index;
      }
    }
    return (TField) null;
  }

  /// <summary>
  /// For each user field that is Number or Float, has no expression and matches a table column,
  /// sets the column caption to the field's long name when it has one. It also maps the column name
  /// to the field's position in the user list. It does nothing for a null layer or an empty user
  /// list.
  /// </summary>
  public static void MapFieldIndices(
    TGIS_LayerVector vectorLayer,
    Dictionary<string, int> indexes)
  {
    if (vectorLayer == null)
      return;
    LayerFieldConfig config = VectorLayerExtensions.GetOrCreateLayerWrapper(vectorLayer);
    if (config.fieldList == null || config.fieldList.Count == 0)
      return;
    Dictionary<string, ColumnInfo2> columnInfos = GISTable.GetColumnInfos(vectorLayer);
    for (int index = 0; index < config.fieldList.Count; ++index)
    {
      TField tfield = config.fieldList[index];
      if (!tfield.IsExpression && (tfield.FieldType == TGIS_FieldType.Float || tfield.FieldType == TGIS_FieldType.Number) && columnInfos.ContainsKey(tfield.Name))
      {
        ColumnInfo2 columnInfo;
        columnInfos.TryGetValue(tfield.Name, out columnInfo);
        if (!string.IsNullOrEmpty(tfield.LongName))
          columnInfo.caption = tfield.LongName;
        indexes.Add(columnInfo.name, index);
      }
    }
  }

  /// <summary>
  /// System fields contribute only TextBox lines. User fields contribute TextBox or, failing that,
  /// Currency, so a field with both flags is written as TextBox.
  /// </summary>
  private List<string> GetFieldTypeLines()
  {
    List<string> stringList = new List<string>();
    foreach (TField tfield in this.systemFields.Values)
    {
      if (tfield.EditInViewer)
        stringList.Add(tfield.Name + "=TextBox");
    }
    for (int index = 0; index < this.fieldList.Count; ++index)
    {
      TField tfield = this.fieldList[index];
      if (tfield.EditInViewer)
        stringList.Add(tfield.Name + "=TextBox");
      else if (tfield.IsCurrency)
        stringList.Add(tfield.Name + "=Currency");
    }
    return stringList;
  }

  /// <summary>
  /// Raises the field's decimal places to 6 when lower. Fields already at 6 or more, and missing
  /// fields, are left alone.
  /// </summary>
  private void EnsureCoordinateDigits(string name)
  {
    TField tfield = this.GetFieldFromDictionary(name);
    if (tfield == null || tfield.FracDigits >= 6)
      return;
    tfield.FracDigits = 6;
  }
}
