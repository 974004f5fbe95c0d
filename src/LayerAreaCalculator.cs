/*
 * Accumulates, for each object downstream of each subcatchment, the total and impervious
 * subcatchment area draining to it. It then writes those sums, a flow per unit area and, for one
 * object type, a maximum spread width onto map layer shapes. RunAreaCalculation walks downstream
 * from each subcatchment, either in sequence or in parallel chunks of eight, and stores the sums
 * on the project objects; ApplyConservedAreas reads them back per shape, so it must run
 * afterwards. Field definitions are built lazily into static caches that InitializeTags clears,
 * and GetFieldDefinitions picks which ones a layer type gets for the active engine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PCSWMM;
using PCSWMM.LyrProp;
using TatukGIS.NDK;
using System.Threading;

internal class LayerAreaCalculator
{
    /// <summary>
    /// The static constructor only loads the localized names; the field caches start empty and are
    /// built on first use.
    /// </summary>
    static LayerAreaCalculator()
    {
        InitializeTags();
    }

    /// <summary>
    /// Instance methods use the project captured here, except the transect and street lookups,
    /// which ask the form for its project again.
    /// </summary>
    internal LayerAreaCalculator()
    {
        formMain = AppContext.MainForm;
        project = formMain.GetProject();
    }

    /// <summary>
    /// EPANET projects group these properties under a shared indent label; other engines use the
    /// localized category cached by InitializeTags.
    /// </summary>
    internal static string GetFallbackName()
    {
        FormMain formMain = AppContext.MainForm;
        if (formMain != null && formMain.IsEpanetEngine())
        {
            return AppConstants.ItemIndentText;
        }
        return categoryName;
    }
    /// <summary>
    /// Creates the cached definition on first call and keeps it until InitializeTags clears it, so
    /// its caption and description reflect the language active when it was built.
    /// </summary>
    private static FieldCatalog.FieldDefinition GetMaxSpreadField()
    {
        if (maxSpreadField == null)
        {
            maxSpreadField = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3506"), "MaxSpread");
            maxSpreadField.WithDescriptionText(Localizer2.GetLocalizedString("3512"));
            maxSpreadField.WithUnitSuffixes(AppConstants.CancelLabel, AppConstants.ApplyLabel);
        }
        return maxSpreadField;
    }

    internal static FieldCatalog.FieldDefinition GetTotalConservedAreaField()
    {
        if (totalAreaField == null)
        {
            totalAreaField = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9598"), "TotConArea");
            totalAreaField.WithDescriptionText(Localizer2.GetLocalizedString("9599"));
            totalAreaField.WithUnitSuffixes(Localizer2.GetLocalizedString("2962"), AppConstants.InvalidInputMessage);
        }
        return totalAreaField;
    }

    private static FieldCatalog.FieldDefinition GetImperviousAreaField()
    {
        if (imperviousAreaField == null)
        {
            imperviousAreaField = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9600"), "ImpConArea");
            imperviousAreaField.WithDescriptionText(Localizer2.GetLocalizedString("9601"));
            imperviousAreaField.WithUnitSuffixes(Localizer2.GetLocalizedString("2962"), AppConstants.InvalidInputMessage);
        }
        return imperviousAreaField;
    }

    /// <summary>
    /// Its units and description are not set here; GetFieldDefinitions rewrites them on each SWMM
    /// call for the current flow and area units.
    /// </summary>
    internal static FieldCatalog.FieldDefinition GetUnitFlowField()
    {
        if (unitFlowField == null)
        {
            unitFlowField = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9602"), "UnitFlow");
        }
        return unitFlowField;
    }

    /// <summary>
    /// Resets every calculator field of each shape to zero, then recomputes the layer's expression
    /// fields that depend on them. A type with no calculator fields returns at once.
    /// </summary>
    internal void ApplyDefaultFieldValues(TGIS_LayerVector layer, int typeIndex)
    {
        IList<string> list = this.GetFieldNames(typeIndex);
        if (list.Count == 0)
        {
            return;
        }
        List<TField> fieldList = LayerFieldConfig.GetFieldsByNames(layer, list.ToArray());
        List<long> uidList = AppHelpers.GetAllShapeIds(layer);
        for (int i = 0; i < uidList.Count; i++)
        {
            TGIS_Shape shapeByUID = layer.GetShape(uidList[i]);
            // Writes must target the shape returned by MakeEditable, so the variable is reassigned
            // before fields are set.
            shapeByUID = shapeByUID.MakeEditable();
            for (int j = 0; j < list.Count; j++)
            {
                shapeByUID.SetField(list[j], 0);
            }
            ShapeExtensions.ApplyExpressionFields(shapeByUID, fieldList);
        }
    }

    private IList<string> GetFieldNames(int typeIndex)
    {
        List<string> list = new List<string>();
        FieldCatalog.FieldDefinition[] varsFor = LayerAreaCalculator.GetFieldDefinitions(typeIndex);
        for (int i = 0; i < varsFor.Length; i++)
        {
            list.Add(varsFor[i].ShortName);
        }
        return list;
    }

    /// <summary>
    /// Resolves the type from the layer's name and returns the layer fields matching this
    /// calculator's field names, used to refresh expression fields after the values are written.
    /// </summary>
    private List<TField> Unused(TGIS_LayerVector layer)
    {
        int typeNumFromLyrName = this.formMain.GetLayerNameIndex(layer.Name);
        IList<string> fieldList = this.GetFieldNames(typeNumFromLyrName);
        return LayerFieldConfig.GetFieldsByNames(layer, fieldList.ToArray<string>());
    }

    /// <summary>
    /// Prepares and initializes project objects before the walk, and calls FinishItems even if the
    /// walk throws. More than 500 subcatchments switches to the parallel path.
    /// </summary>
    internal void RunAreaCalculation()
    {
        this.project.PrepareForRun();
        this.project.InitializeObjects();
        try
        {
            if (this.project.Lists[3].Count > 500)
            {
                this.RunInParallel();
            }
            else
            {
                this.RunSequential();
            }
        }
        finally
        {
            this.project.FinishItems();
        }
    }

    /// <summary>
    /// Each subcatchment gets a visit mark made of (index / 8, index % 8); for example, the ninth
    /// subcatchment (index 8) uses chunk 1, slot 0. A node reached along several downstream paths
    /// from one subcatchment gets that area once, while different subcatchments each add theirs.
    /// </summary>
    private void RunSequential()
    {
        int index = -1;
        int chunkCount = project.CountChunks(project.Lists[3].Count);
        ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("8833"), project.Lists[3].Count, false);
        foreach (TObject dictValue in project.Lists[3].Values)
        {
            index++;
            int chunk = index / 8;
            int slot = index % 8;
            SubcatchmentArea subcatchment = this.CreateArea(dictValue);
            // Subcatchments with zero or unparsable area add nothing and are not walked, but they
            // still advance the index and the progress count.
            if (subcatchment.area > 0.0)
            {
                Stack<TObject> nodeStack = subcatchment.GetObjectStack();
                while (nodeStack.Count > 0)
                {
                    TObject node = nodeStack.Pop();
                    // Sizes the node's mark storage to the chunk count before testing it, because
                    // nodes are first reached at different points in the walk.
                    node.EnsureVisitMarks(chunkCount);
                    if (!node.IsVisited(chunk, slot))
                    {
                        node.MarkVisited(chunk, slot);
                        node.AddDrainageArea(subcatchment);
                        // Pushes the node's downstream objects so the loop continues toward the
                        // outlet; a node already marked for this subcatchment ends that branch.
                        node.PushDownstream(nodeStack, false);
                    }
                }
            }
            progress.Increment(0);
        }
        progress.Finish();
    }

    /// <summary>
    /// Runs the chunk walks on a background task and keeps this thread in a poll loop, which every
    /// 200 ms forwards the number of finished chunks to the form until the task completes or
    /// faults.
    /// </summary>
    private void RunInParallel()
    {
        ParallelChunkWorker worker = new ParallelChunkWorker();
        worker.owner = this;
        worker.chunks = this.BuildChunks();
        worker.progressReporter = new ProgressCounter(Localizer2.GetLocalizedString("8833"), worker.chunks.Length, false);
        worker.nextChunkIndex = 0;
        // The chunk count doubles as the size of each node's visit-mark storage.
        worker.unitKind = worker.chunks.Length;
        Task taskPush = Task.Factory.StartNew(new Action(worker.RunParallel));

        int last_wl = 0;

        while (true)
        {
            if (worker.nextChunkIndex > last_wl)
            {
                formMain.SetRange(worker.nextChunkIndex, 1);
                last_wl = worker.nextChunkIndex;
            }
            if (taskPush.Status == TaskStatus.RanToCompletion || taskPush.Status == TaskStatus.Faulted)
                break;
            Thread.Sleep(200);
        }

        worker.progressReporter.Finish();
    }

    /// <summary>
    /// Walks one chunk's subcatchments the same way as the sequential path, using the chunk index
    /// and the position within the filtered list as the visit mark, so each chunk has its own range
    /// of marks. Exceptions are written to the console and swallowed; in that case onDone is not
    /// called and the chunk is not counted.
    /// </summary>
    private void ProcessChunk(List<SubcatchmentArea> chunk, int visitMark, int chunkIndex, System.Action onDone)
    {
        try
        {
            if (chunk != null)
            {
                for (int i = 0; i < chunk.Count; i++)
                {
                    Stack<TObject> stack = chunk[i].GetObjectStack();
                    while (stack.Count > 0)
                    {
                        TObject tobject = stack.Pop();
                        tobject.EnsureVisitMarks(visitMark);
                        if (!tobject.IsVisited(chunkIndex, i))
                        {
                            tobject.MarkVisited(chunkIndex, i);
                            tobject.AddDrainageArea(chunk[i]);
                            tobject.PushDownstream(stack, false);
                        }
                    }
                }
                // Releases the chunk's entries once walked; the list itself stays in the array.
                chunk.Clear();
                onDone();
            }
        }
        catch (Exception e)
        {
            Console.Write(e.Message);
        }
    }

    /// <summary>
    /// Groups subcatchments eight per chunk in list order and drops those without positive area, so
    /// a chunk may hold fewer than eight or none. Every chunk index that is reached gets a list,
    /// even an empty one.
    /// </summary>
    private List<SubcatchmentArea>[] BuildChunks()
    {
        List<SubcatchmentArea>[] chunks = new List<SubcatchmentArea>[this.project.CountChunks(this.project.Lists[3].Count)];
        int index = -1;
        foreach (TObject dictValue in project.Lists[3].Values)
        {
            index++;
            int chunk = index / 8;
            SubcatchmentArea item = this.CreateArea(dictValue);
            if (chunks[chunk] == null)
            {
                chunks[chunk] = new List<SubcatchmentArea>();
            }
            if (item.area > 0.0)
            {
                chunks[chunk].Add(item);
            }
        }
        return chunks;
    }

    /// <summary>
    /// Area comes from data column 7 and impervious percent from column 10, with unparsable values
    /// read as zero; for example, area 4.0 at 25 percent gives an impervious area of 1.0.
    /// </summary>
    private SubcatchmentArea CreateArea(TObject subcatchment)
    {
        SubcatchmentArea subcatchmentArea = new SubcatchmentArea(subcatchment)
        {
            id = subcatchment.ID,
            area = AppHelpers.ParseDoubleOrZero(subcatchment.Data[7])
        };
        double imperviousPercent = AppHelpers.ParseDoubleOrZero(subcatchment.Data[10]);
        subcatchmentArea.imperviousArea = subcatchmentArea.area * imperviousPercent / 100.0;
        return subcatchmentArea;
    }

    /// <summary>
    /// Writes each shape's accumulated conserved area, impervious area and unit flow, so it relies
    /// on RunAreaCalculation having filled the objects. Type 0 gets nothing, and type 5 first
    /// refreshes its spread values.
    /// </summary>
    internal void ApplyConservedAreas(TGIS_LayerVector layer, int typeIndex)
    {
        if (typeIndex == 0)
        {
            return;
        }
        if (typeIndex == 5)
        {
            this.UpdateMaxSpread(layer);
        }
        // Maps the layer type to the project list holding its objects, which are then looked up by
        // each shape's name.
        int part = this.formMain.AdjustTypeIndex(typeIndex);
        List<TField> list = this.Unused(layer);
        string conservedAreaField = LayerAreaCalculator.GetTotalConservedAreaField().ShortName;
        string imperviousAreaField = LayerAreaCalculator.GetImperviousAreaField().ShortName;
        string unitFlowField = LayerAreaCalculator.GetUnitFlowField().ShortName;
        string inflowField = this.GetInflowFieldName(typeIndex);
        List<long> shapeIds = AppHelpers.GetAllShapeIds(layer);
        ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("3556"), AppConstants.ObjectTypeNames[typeIndex]), shapeIds.Count, false);
        for (int i = 0; i < shapeIds.Count; i++)
        {
            TGIS_Shape shape = layer.GetShape(shapeIds[i]);
            shape = shape.MakeEditable();
            string key = ShapeExtensions.GetName(shape);
            TObject tobject = this.FindObject(part, key);
            double conservedArea = 0.0;
            double imperviousArea = 0.0;
            double unitFlow = 0.0;
            // Shapes with no matching object get zero written for all three values.
            if (tobject != null)
            {
                tobject.GetDrainageArea(out conservedArea, out imperviousArea);
                if (conservedArea > 0.0)
                {
                    // Unit flow is the inflow result divided by conserved area; for example,
                    // inflow 2.0 over area 4.0 gives 0.5. A zero area leaves it at zero instead of
                    // dividing.
                    unitFlow = AppHelpers.ToDoubleOrZero(shape.GetField(inflowField));
                    unitFlow /= conservedArea;
                }
            }
            formMain.SetShapeAttribute(shape, conservedAreaField, conservedArea, false, null, false);
            formMain.SetShapeAttribute(shape, imperviousAreaField, imperviousArea, false, null, false);
            formMain.SetShapeAttribute(shape, unitFlowField, unitFlow, false, null, false);
            ShapeExtensions.ApplyExpressionFields(shape, list);
            progress.Increment(0);
        }
        progress.Finish();
    }

    /// <summary>
    /// Enabled layer types read inflow from the hydraulic result fields; other types read it from
    /// the first node inflow column of the imported report.
    /// </summary>
    private string GetInflowFieldName(int typeIndex)
    {
        if (this.formMain.IsLayerTypeEnabled(typeIndex))
        {
            return HydraulicFields.GetDefinitions()[6].GetLayerFieldName();
        }
        return SwmmReportImporter.GetNodeInflowColumns()[0].GetLayerFieldName();
    }
    /// <summary>
    /// Returns null when the key is absent.
    /// </summary>
    private TObject FindObject(int listIndex, string key)
    {
        TObject result = null;
        if (this.project.Lists[listIndex].ContainsKey(key))
        {
            this.project.Lists[listIndex].TryGetValue(key, out result);
        }
        return result;
    }

    /// <summary>
    /// Acts only for SWMM projects with a non-null layer; in other cases, and on any exception, the
    /// spread fields are left as they were. Irregular sections get a transect top width from the
    /// depth result, street sections get a street width, and all other sections get zero.
    /// </summary>
    private void UpdateMaxSpread(TGIS_LayerVector layer)
    {
        try
        {
            if (this.formMain.IsSwmmEngine() && this.formMain.GetProject() != null && layer != null)
            {
                string irregularName = "IRREGULAR".ToLower();
                string streetName = "STREET".ToLower();
                List<long> shapeIds = AppHelpers.GetAllShapeIds(layer);
                string depthField = SwmmReportImporter.GetNodeInflowColumns()[4].ShortName;
                string spreadField = LayerAreaCalculator.GetMaxSpreadField().ShortName;
                List<TField> spreadFields = LayerFieldConfig.GetFieldsByAttribute(layer, spreadField);
                ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("9761"), shapeIds.Count, false);
                for (int i = 0; i < shapeIds.Count; i++)
                {
                    TGIS_Shape shape = layer.GetShape(shapeIds[i]);
                    shape = shape.MakeEditable();
                    // Section names are compared lowercased and trimmed; a missing value yields
                    // null and falls through to zero spread.
                    string xsection = AppHelpers.GetShapeFieldString(shape, "XSection")?.ToLower().Trim();
                    double spread = 0.0;
                    if (xsection == irregularName)
                    {
                        // Zero or negative depth skips the transect lookup and leaves spread at
                        // zero.
                        double x = Convert.ToDouble(shape.GetField(depthField));
                        if (x > 0.0)
                        {
                            string transectName = AppHelpers.GetShapeFieldString(shape, "Transect");
                            spread = LayerAreaCalculator.GetTransectWidth(transectName, x);
                        }
                    }
                    else if (xsection == streetName)
                    {
                        spread = this.GetStreetWidth(shape);
                    }
                    this.formMain.SetShapeAttribute(shape, spreadField, spread, false, spreadFields, false);
                    progress.Increment(0);
                }
                progress.Finish();
                return;
            }
        }
        catch (Exception e)
        {
            Console.Write(e.ToString());
        }
    }

    /// <summary>
    /// Reads the spread field and, when it is positive, looks up the street named on the conduit
    /// and doubles the value unless that street is a half street; for example, 3.5 becomes 7.0. A
    /// missing street keeps the single value.
    /// </summary>
    private double GetStreetWidth(TGIS_Shape shape)
    {
        string fieldName = SpreadFields.GetDefinitions()[0].GetLayerFieldName();
        double num = AppHelpers.ToDoubleOrZero(shape.GetField(fieldName));
        if (num > 0.0)
        {
            fieldName = AppHelpers.GetShapeFieldString(shape, FieldCatalog.ConduitFields()[26].GetLayerFieldName());
            TStreet street = this.formMain.GetProject().FindStreet(fieldName);
            if (street != null && !street.IsHalfStreet)
            {
                num *= 2.0;
            }
        }
        return num;
    }

    /// <summary>
    /// Computes the transect's top width at a water level placed depthRatio of the way from its
    /// lowest to its highest elevation. Returns 0 for a missing or empty transect or for a level at
    /// or below the lowest point, and the full station span at or above the highest. Ydata must
    /// have at least as many entries as Xdata.
    /// </summary>
    private static double GetTransectWidth(string transectName, double depthRatio)
    {
        double result = 0.0;
        TTransect transect = AppContext.MainForm.GetProject().FindTransect(transectName);
        if (transect != null && transect.Xdata != null && transect.Xdata.Count != 0)
        {
            // Despite their names, minValue ends as the highest elevation and maxValue as the
            // lowest.
            double minValue = 0.0;
            double maxValue = 0.0;
            List<TGIS_Point> profile = new List<TGIS_Point>();
            for (int i = 0; i < transect.Xdata.Count; i++)
            {
                double x = Convert.ToDouble(transect.Xdata[i]);
                double elevation = Convert.ToDouble(transect.Ydata[i]);
                if (i == 0)
                {
                    minValue = elevation;
                    maxValue = elevation;
                }
                else
                {
                    if (elevation > minValue)
                    {
                        minValue = elevation;
                    }
                    if (elevation < maxValue)
                    {
                        maxValue = elevation;
                    }
                }
                profile.Add(new TGIS_Point(x, elevation));
            }
            // For example, elevations 10, 2, 10 at stations 0, 5, 10 with ratio 0.5 give a level
            // of (10 - 2) * 0.5 + 2 = 6.
            double waterLevel = (minValue - maxValue) * depthRatio + maxValue;
            if (waterLevel <= maxValue)
            {
                return 0.0;
            }
            if (waterLevel >= minValue)
            {
                return profile[profile.Count - 1].X - profile[0].X;
            }
            // Closes the profile into a polygon by adding points at the highest elevation above
            // the first and last stations.
            double x2 = profile[0].X;
            profile.Insert(0, new TGIS_Point(x2, minValue));
            double firstStation = x2;
            x2 = profile[profile.Count - 1].X;
            profile.Add(new TGIS_Point(x2, minValue));
            double lastStation = x2;
            TGIS_ShapePolygon polygon = new TGIS_ShapePolygon();
            polygon.Reset();
            polygon.Lock(TGIS_Lock.Extent);
            polygon.AddPart();
            for (int j = 0; j < profile.Count; j++)
            {
                polygon.AddPoint(profile[j]);
            }
            polygon.Unlock();
            TGIS_Shape waterLine = new TGIS_ShapeArc();
            waterLine.Reset();
            waterLine.Lock(TGIS_Lock.Extent);
            waterLine.AddPart();
            // Extends the water line a tenth of the station span past each end so it fully crosses
            // the polygon; in the example it runs from -1 to 11.
            double overhang = (lastStation - firstStation) / 10.0;
            waterLine.AddPoint(new TGIS_Point(firstStation - overhang, waterLevel));
            waterLine.AddPoint(new TGIS_Point(lastStation + overhang, waterLevel));
            waterLine.Unlock();
            // The clipped line's length is the top width; in the example the sides cross level 6
            // at stations 2.5 and 7.5, giving 5.
            waterLine = waterLine.Intersection(polygon, true);
            if (waterLine != null)
            {
                result = waterLine.Length();
            }
            return result;
        }
        return result;
    }

    /// <summary>
    /// Removes entries keyed by each definition's caption and ignores those not present.
    /// </summary>
    internal static void RemoveFieldKeys(int typeIndex, Dictionary<string, string> fields)
    {
        FieldCatalog.FieldDefinition[] array = LayerAreaCalculator.GetFieldDefinitions(typeIndex);
        for (int i = 0; i < array.Length; i++)
        {
            if (fields.ContainsKey(array[i].CaptionText))
            {
                fields.Remove(array[i].CaptionText);
            }
        }
    }

    internal static void AddFieldKeys(int typeIndex, Dictionary<string, string> fields, Dictionary<string, int> fieldIndices)
    {
        foreach (FieldCatalog.FieldDefinition definition in LayerAreaCalculator.GetFieldDefinitions(typeIndex))
        {
            definition.AddToLookups(fields, fieldIndices);
        }
    }

    /// <summary>
    /// Adds a property item for each calculator field that the shape's layer type has and fieldKeys
    /// still lists, removing that key from fieldKeys. Units come from the definition's suffix at
    /// the project's unit system index.
    /// </summary>
    internal void AddCustomProperties(CustomProperty customProperty, TGIS_Shape shape, Dictionary<string, int> fieldKeys, LayerFieldConfig fieldConfig)
    {
        Type type = typeof(float);
        int typenum;
        if (formMain.IsEpanetEngine())
        {
            typenum = (int)formMain.GetEpanetProject().UnitSystem;
        } else
        {
            typenum = (int)project.UnitSystem;
        }
        int typeNumFromLyrName = this.formMain.GetLayerNameIndex(shape.Layer.Name);
        FieldCatalog.FieldDefinition[] varsFor = LayerAreaCalculator.GetFieldDefinitions(typeNumFromLyrName);
        string text = LayerAreaCalculator.GetFallbackName();
        fieldConfig.ResolveCategory(ref text);
        for (int i = 0; i < varsFor.Length; i++)
        {
            FieldCatalog.FieldDefinition definition = varsFor[i];
            string key = definition.GetLayerFieldName();
            if (fieldKeys.ContainsKey(key))
            {
                fieldKeys.Remove(key);
                // Under EPANET, link result columns appear only when marked visible; all other
                // definitions always appear.
                if (!formMain.IsEpanetEngine() || (varsFor != PcswmmResultUpdater.GetLinkColumns()) || PcswmmVectorLayer.IsFieldVisible(typeNumFromLyrName, i))
                {
                    string fieldValue = AppHelpers.GetShapeFieldString(shape, key);
                    string units = definition.Suffixes[typenum];
                    // Bare units are wrapped, so "ha" becomes " (ha)"; text that already ends in a
                    // closing parenthesis, such as the unit flow suffix, is kept as is.
                    if (!String.IsNullOrEmpty(units) && units[units.Length - 1] != ')')
                    {
                        units = " (" + units + ")";
                    }
                    CustomPropertyItem item = new CustomPropertyItem(definition.CaptionText + units, key, type, text, definition.DescriptionText + units, fieldValue, true);
                    customProperty.Properties.Add(item);
                }
            }
        }
    }

    /// <summary>
    /// SWMM returns a new list: max spread for type 5, plus the three area fields for enabled or
    /// extended types. EPANET returns node or link result definitions, and any other case gives an
    /// empty array. Each SWMM call rewrites the shared unit flow field's units and description, so
    /// the latest call wins.
    /// </summary>
    internal static FieldCatalog.FieldDefinition[] GetFieldDefinitions(int typeIndex)
    {
        List<FieldCatalog.FieldDefinition> list = new List<FieldCatalog.FieldDefinition>();
        FormMain formMain = AppContext.MainForm;
        if (formMain.IsSwmmEngine())
        {
            bool flag = formMain.IsLayerTypeEnabled(typeIndex);
            if (typeIndex == 5)
            {
                list.Add(LayerAreaCalculator.GetMaxSpreadField());
            }
            if (flag || formMain.IsLayerTypeExtended(typeIndex))
            {
                list.Add(LayerAreaCalculator.GetTotalConservedAreaField());
                list.Add(LayerAreaCalculator.GetImperviousAreaField());
                list.Add(LayerAreaCalculator.GetUnitFlowField());
                string text = formMain.HydraulicPanel.method_138();
                // Unit flow units combine the panel's flow unit text with the conserved area unit
                // as " (flow/area)".
                LayerAreaCalculator.GetUnitFlowField().WithSameUnits(" (" + text + "/" + LayerAreaCalculator.GetTotalConservedAreaField().GetUnitName(formMain.GetProject().UnitSystem) + ")");
                if (flag)
                {
                    LayerAreaCalculator.GetUnitFlowField().WithDescriptionText(LayerAreaCalculator.defaultUnitFlowName);
                }
                else
                {
                    LayerAreaCalculator.GetUnitFlowField().WithDescriptionText(LayerAreaCalculator.alternateUnitFlowName);
                }
            }
        }
        else if (formMain.IsEpanetEngine())
        {
            if (formMain.IsLayerTypeEnabled(typeIndex))
            {
                return PcswmmResultUpdater.UpdateNodeResults(typeIndex);
            }
            if (formMain.IsLayerTypeExtended(typeIndex))
            {
                return PcswmmResultUpdater.UpdateLinkResults(typeIndex);
            }
        }
        return list.ToArray();
    }

    /// <summary>
    /// Clearing the caches makes each getter rebuild its definition from the current localized
    /// text; the three names are reloaded at once.
    /// </summary>
    public static void InitializeTags()
    {
        LayerAreaCalculator.maxSpreadField = null;
        LayerAreaCalculator.totalAreaField = null;
        LayerAreaCalculator.imperviousAreaField = null;
        LayerAreaCalculator.unitFlowField = null;
        LayerAreaCalculator.categoryName = Localizer2.GetLocalizedString("9595");
        LayerAreaCalculator.alternateUnitFlowName = Localizer2.GetLocalizedString("9596");
        LayerAreaCalculator.defaultUnitFlowName = Localizer2.GetLocalizedString("9597");
    }

    private PCSWMM.TProject project;
    private FormMain formMain;
    static private string alternateUnitFlowName;
    static private string defaultUnitFlowName;
    static private string categoryName;
    static private FieldCatalog.FieldDefinition maxSpreadField;
    static private FieldCatalog.FieldDefinition totalAreaField;
    static private FieldCatalog.FieldDefinition imperviousAreaField;
    static private FieldCatalog.FieldDefinition unitFlowField;

    /// <summary>
    /// Holds the chunk state shared between the polling thread and the Parallel.For workers.
    /// </summary>
    private sealed class ParallelChunkWorker
    {
        public void ReportChunkDone()
        {
            // Finished chunks are counted under a lock so that concurrent completions are not
            // lost.
            lock (this.progressReporter)
            {
                this.nextChunkIndex++;
            }
        }

        public void RunParallel()
        {
            // Makes one ProcessChunkIndex call per chunk, with at most one per processor at a
            // time; the delegate is created once and cached.
            Parallel.For(0, this.chunks.Length, new ParallelOptions
            {
                MaxDegreeOfParallelism = Environment.ProcessorCount
            }, this.chunkAction ?? (this.chunkAction = new Action<int>(this.ProcessChunkIndex)));
        }

        public void ProcessChunkIndex(int chunkIndex)
        {
            this.owner.ProcessChunk(this.chunks[chunkIndex], this.unitKind, chunkIndex, new Action(this.ReportChunkDone));
        }

        public ProgressCounter progressReporter;

        /// <summary>
        /// Counts finished chunks despite its name; the polling loop reads it.
        /// </summary>
        public int nextChunkIndex;

        public List<SubcatchmentArea>[] chunks;

        public LayerAreaCalculator owner;

        public int unitKind;

        public Action<int> chunkAction;
    }
}
