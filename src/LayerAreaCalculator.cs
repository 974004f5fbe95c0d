using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PCSWMM;
using PCSWMM.LyrProp;
using TatukGIS.NDK;
using System.Threading;

/// <summary>
/// Computes conserved (upstream subcatchment) total and impervious area, unit flow and max spread
/// for layer shapes, and supplies the field definitions those attributes use.
/// </summary>
internal class LayerAreaCalculator
{
    /// <summary>
    /// Field definitions are built lazily from the localized names cached here; InitializeTags
    /// clears them so they are rebuilt with current strings.
    /// </summary>
    static LayerAreaCalculator()
    {
        InitializeTags();
    }

    internal LayerAreaCalculator()
    {
        formMain = AppContext.MainForm;
        project = formMain.GetProject();
    }

    /// <summary>
    /// Under the EPANET engine the property category uses a different label than the localized one
    /// cached by InitializeTags.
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
    private static FieldCatalog.FieldDefinition GetMaxSpreadField()
    {
        if (maxSpreadField == null)
        {
            maxSpreadField = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3506"), "MaxSpread");
            maxSpreadField.method_9(Localizer2.GetLocalizedString("3512"));
            maxSpreadField.method_12(AppConstants.CancelLabel, AppConstants.ApplyLabel);
        }
        return maxSpreadField;
    }

    internal static FieldCatalog.FieldDefinition GetTotalConservedAreaField()
    {
        if (totalAreaField == null)
        {
            totalAreaField = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9598"), "TotConArea");
            totalAreaField.method_9(Localizer2.GetLocalizedString("9599"));
            totalAreaField.method_12(Localizer2.GetLocalizedString("2962"), AppConstants.InvalidInputMessage);
        }
        return totalAreaField;
    }

    private static FieldCatalog.FieldDefinition GetImperviousAreaField()
    {
        if (imperviousAreaField == null)
        {
            imperviousAreaField = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9600"), "ImpConArea");
            imperviousAreaField.method_9(Localizer2.GetLocalizedString("9601"));
            imperviousAreaField.method_12(Localizer2.GetLocalizedString("2962"), AppConstants.InvalidInputMessage);
        }
        return imperviousAreaField;
    }

    internal static FieldCatalog.FieldDefinition GetUnitFlowField()
    {
        if (unitFlowField == null)
        {
            unitFlowField = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9602"), "UnitFlow");
        }
        return unitFlowField;
    }

    /// <summary>
    /// Zeroes every field this calculator owns on each shape, then re-evaluates expression fields
    /// that may depend on them; does nothing when the type has no such fields.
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
            list.Add(varsFor[i].string_1);
        }
        return list;
    }

    private List<TField> Unused(TGIS_LayerVector layer)
    {
        int typeNumFromLyrName = this.formMain.GetLayerNameIndex(layer.Name);
        IList<string> fieldList = this.GetFieldNames(typeNumFromLyrName);
        return LayerFieldConfig.GetFieldsByNames(layer, fieldList.ToArray<string>());
    }

    /// <summary>
    /// The project is prepared and its objects initialized before traversal, and FinishItems runs
    /// even if the traversal throws.
    /// </summary>
    internal void RunAreaCalculation()
    {
        this.project.PrepareForRun();
        this.project.InitializeObjects();
        try
        {
            // Only networks with more than 500 subcatchments are split into chunks and run on
            // multiple threads.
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
    /// Subcatchments are numbered in enumeration order and grouped eight per chunk; for example the
    /// 19th (index 18) gets chunk 2, slot 2.
    /// </summary>
    private void RunSequential()
    {
        int num = -1;
        int chunkCount = project.CountChunks(project.Lists[3].Count);
        ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("8833"), project.Lists[3].Count, false);
        foreach (TObject dictValue in project.Lists[3].Values)
        {
            num++;
            int num2 = num / 8;
            int num3 = num % 8;
            SubcatchmentArea subcatchment = this.CreateArea(dictValue);
            // Subcatchments with zero or unparsable area contribute nothing, so their downstream
            // walk is skipped.
            if (subcatchment.area > 0.0)
            {
                // Depth-first walk from the subcatchment's outlet objects through everything
                // downstream.
                Stack<TObject> nodeStack = subcatchment.GetObjectStack();
                while (nodeStack.Count > 0)
                {
                    TObject node = nodeStack.Pop();
                    node.method_4(chunkCount);
                    // The (chunk, slot) mark makes each object receive a given subcatchment's area
                    // once, even where flow paths split and rejoin.
                    if (!node.method_6(num2, num3))
                    {
                        node.method_5(num2, num3);
                        node.method_11(subcatchment);
                        node.method_16(nodeStack, false);
                    }
                }
            }
            progress.Increment(0);
        }
        progress.Finish();
    }

    /// <summary>
    /// The worker runs on a background task while this thread polls every 200 ms to report how many
    /// chunks have finished.
    /// </summary>
    private void RunInParallel()
    {
        ParallelChunkWorker worker = new ParallelChunkWorker();
        worker.owner = this;
        worker.chunks = this.BuildChunks();
        worker.progressReporter = new ProgressCounter(Localizer2.GetLocalizedString("8833"), worker.chunks.Length, false);
        worker.nextChunkIndex = 0;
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
            // A cancelled task is not tested here, so this loop only ends on completion or fault.
            if (taskPush.Status == TaskStatus.RanToCompletion || taskPush.Status == TaskStatus.Faulted)
                break;
            Thread.Sleep(200);
        }

        worker.progressReporter.Finish();
    }

    /// <summary>
    /// Same traversal as RunSequential, with the chunk index and the position within the chunk
    /// forming the visit mark; the chunk is cleared afterwards to release its items.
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
                        tobject.method_4(visitMark);
                        if (!tobject.method_6(chunkIndex, i))
                        {
                            tobject.method_5(chunkIndex, i);
                            tobject.method_11(chunk[i]);
                            tobject.method_16(stack, false);
                        }
                    }
                }
                chunk.Clear();
                onDone();
            }
        }
        catch (Exception e)
        {
            // An exception aborts the rest of this chunk and skips onDone, so the progress count
            // stays behind.
            Console.Write(e.Message);
        }
    }

    /// <summary>
    /// Uses the same eight-per-chunk grouping as RunSequential; a chunk slot is created even when
    /// all its subcatchments have zero area, so ProcessChunk only meets null when none was created.
    /// </summary>
    private List<SubcatchmentArea>[] BuildChunks()
    {
        List<SubcatchmentArea>[] list = new List<SubcatchmentArea>[this.project.CountChunks(this.project.Lists[3].Count)];
        int num = -1;
        foreach (TObject dictValue in project.Lists[3].Values)
        {
            num++;
            int num2 = num / 8;
            SubcatchmentArea item = this.CreateArea(dictValue);
            if (list[num2] == null)
            {
                list[num2] = new List<SubcatchmentArea>();
            }
            if (item.area > 0.0)
            {
                list[num2].Add(item);
            }
        }
        return list;
    }

    private SubcatchmentArea CreateArea(TObject subcatchment)
    {
        SubcatchmentArea @class = new SubcatchmentArea(subcatchment)
        {
            id = subcatchment.ID,
            area = AppHelpers.ParseDoubleOrZero(subcatchment.Data[7])
        };
        // The second value is a percentage; an area of 12 with 40 gives an impervious area of 4.8.
        double num = AppHelpers.ParseDoubleOrZero(subcatchment.Data[10]);
        @class.imperviousArea = @class.area * num / 100.0;
        return @class;
    }

    /// <summary>
    /// Type 0 gets no conserved-area fields; type 5 also gets its max spread updated first.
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
        int part = this.formMain.AdjustTypeIndex(typeIndex);
        List<TField> list = this.Unused(layer);
        string text = LayerAreaCalculator.GetTotalConservedAreaField().string_1;
        string text2 = LayerAreaCalculator.GetImperviousAreaField().string_1;
        string text3 = LayerAreaCalculator.GetUnitFlowField().string_1;
        string inflowField = this.GetInflowFieldName(typeIndex);
        List<long> list2 = AppHelpers.GetAllShapeIds(layer);
        ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("3556"), AppConstants.ObjectTypeNames[typeIndex]), list2.Count, false);
        for (int i = 0; i < list2.Count; i++)
        {
            TGIS_Shape tgis_Shape = layer.GetShape(list2[i]);
            tgis_Shape = tgis_Shape.MakeEditable();
            string key = ShapeExtensions.GetName(tgis_Shape);
            TObject tobject = this.FindObject(part, key);
            double num = 0.0;
            double num2 = 0.0;
            double num3 = 0.0;
            if (tobject != null)
            {
                tobject.method_12(out num, out num2);
                // Unit flow is inflow divided by total conserved area, left at 0 when there is no
                // area to avoid dividing by zero; for example 3.0 inflow over 1.5 area gives 2.0.
                if (num > 0.0)
                {
                    num3 = AppHelpers.ToDoubleOrZero(tgis_Shape.GetField(inflowField));
                    num3 /= num;
                }
            }
            // Shapes with no matching object still have all three attributes written, as zero.
            formMain.SetShapeAttribute(tgis_Shape, text, num, false, null, false);
            formMain.SetShapeAttribute(tgis_Shape, text2, num2, false, null, false);
            formMain.SetShapeAttribute(tgis_Shape, text3, num3, false, null, false);
            ShapeExtensions.ApplyExpressionFields(tgis_Shape, list);
            progress.Increment(0);
        }
        progress.Finish();
    }

    private string GetInflowFieldName(int typeIndex)
    {
        if (this.formMain.IsLayerTypeEnabled(typeIndex))
        {
            return HydraulicFields.GetDefinitions()[6].method_7();
        }
        return SwmmReportImporter.GetNodeInflowColumns()[0].method_7();
    }
    /// <summary>
    /// A missing key yields null rather than an exception.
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
    /// Only IRREGULAR and STREET cross-sections get a spread width; every other shape has its
    /// spread set to 0. Any exception stops the loop and leaves later shapes unchanged.
    /// </summary>
    private void UpdateMaxSpread(TGIS_LayerVector layer)
    {
        try
        {
            if (this.formMain.IsSwmmEngine() && this.formMain.GetProject() != null && layer != null)
            {
                string text = "IRREGULAR".ToLower();
                string text2 = "STREET".ToLower();
                List<long> list = AppHelpers.GetAllShapeIds(layer);
                string text3 = SwmmReportImporter.GetNodeInflowColumns()[4].string_1;
                string spreadField = LayerAreaCalculator.GetMaxSpreadField().string_1;
                List<TField> list2 = LayerFieldConfig.GetFieldsByAttribute(layer, spreadField);
                ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("9761"), list.Count, false);
                for (int i = 0; i < list.Count; i++)
                {
                    TGIS_Shape tgis_Shape = layer.GetShape(list[i]);
                    tgis_Shape = tgis_Shape.MakeEditable();
                    string text4 = AppHelpers.GetShapeFieldString(tgis_Shape, "XSection")?.ToLower().Trim();
                    double num = 0.0;
                    if (text4 == text)
                    {
                        // This value is treated as a depth ratio by GetTransectWidth; zero or
                        // negative values leave the width at 0.
                        double x = Convert.ToDouble(tgis_Shape.GetField(text3));
                        if (x > 0.0)
                        {
                            string transectName = AppHelpers.GetShapeFieldString(tgis_Shape, "Transect");
                            num = LayerAreaCalculator.GetTransectWidth(transectName, x);
                        }
                    }
                    else if (text4 == text2)
                    {
                        num = this.GetStreetWidth(tgis_Shape);
                    }
                    this.formMain.SetShapeAttribute(tgis_Shape, spreadField, num, false, list2, false);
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
    /// A positive stored width is doubled unless the named street is a half street; an unknown
    /// street leaves it unchanged.
    /// </summary>
    private double GetStreetWidth(TGIS_Shape shape)
    {
        string fieldName = SpreadFields.GetDefinitions()[0].method_7();
        double num = AppHelpers.ToDoubleOrZero(shape.GetField(fieldName));
        if (num > 0.0)
        {
            fieldName = AppHelpers.GetShapeFieldString(shape, FieldCatalog.smethod_47()[26].method_7());
            TStreet street = this.formMain.GetProject().FindStreet(fieldName);
            if (street != null && !street.IsHalfStreet)
            {
                num *= 2.0;
            }
        }
        return num;
    }

    /// <summary>
    /// Water surface width across the transect at the given fraction of its height range, measured
    /// by intersecting a horizontal line with the section polygon.
    /// </summary>
    private static double GetTransectWidth(string transectName, double depthRatio)
    {
        double result = 0.0;
        TTransect transect = AppContext.MainForm.GetProject().FindTransect(transectName);
        if (transect != null && transect.Xdata != null && transect.Xdata.Count != 0)
        {
            double minValue = 0.0;
            double maxValue = 0.0;
            List<TGIS_Point> list = new List<TGIS_Point>();
            for (int i = 0; i < transect.Xdata.Count; i++)
            {
                double x = Convert.ToDouble(transect.Xdata[i]);
                double num = Convert.ToDouble(transect.Ydata[i]);
                if (i == 0)
                {
                    minValue = num;
                    maxValue = num;
                }
                else
                {
                    // Despite their names, minValue ends as the highest elevation and maxValue as
                    // the lowest.
                    if (num > minValue)
                    {
                        minValue = num;
                    }
                    if (num < maxValue)
                    {
                        maxValue = num;
                    }
                }
                list.Add(new TGIS_Point(x, num));
            }
            // Water level interpolated between lowest and highest points; with lowest 10, highest
            // 14 and ratio 0.5 the level is 12.
            double num2 = (minValue - maxValue) * depthRatio + maxValue;
            if (num2 <= maxValue)
            {
                return 0.0;
            }
            // At or above the top the whole section is wet, so the width is the span between the
            // first and last stations.
            if (num2 >= minValue)
            {
                return list[list.Count - 1].X - list[0].X;
            }
            // Closing the profile at the top elevation at both ends makes a polygon the water line
            // can be clipped against.
            double x2 = list[0].X;
            list.Insert(0, new TGIS_Point(x2, minValue));
            double num3 = x2;
            x2 = list[list.Count - 1].X;
            list.Add(new TGIS_Point(x2, minValue));
            double num4 = x2;
            TGIS_ShapePolygon tgis_ShapePolygon = new TGIS_ShapePolygon();
            tgis_ShapePolygon.Reset();
            tgis_ShapePolygon.Lock(TGIS_Lock.Extent);
            tgis_ShapePolygon.AddPart();
            for (int j = 0; j < list.Count; j++)
            {
                tgis_ShapePolygon.AddPoint(list[j]);
            }
            tgis_ShapePolygon.Unlock();
            TGIS_Shape tgis_ShapeArc = new TGIS_ShapeArc();
            tgis_ShapeArc.Reset();
            tgis_ShapeArc.Lock(TGIS_Lock.Extent);
            tgis_ShapeArc.AddPart();
            // The line is extended a tenth of the span beyond each end so it fully crosses the
            // polygon.
            double num5 = (num4 - num3) / 10.0;
            tgis_ShapeArc.AddPoint(new TGIS_Point(num3 - num5, num2));
            tgis_ShapeArc.AddPoint(new TGIS_Point(num4 + num5, num2));
            tgis_ShapeArc.Unlock();
            // Intersection can yield several wet segments; Length sums them.
            tgis_ShapeArc = tgis_ShapeArc.Intersection(tgis_ShapePolygon, true);
            if (tgis_ShapeArc != null)
            {
                result = tgis_ShapeArc.Length();
            }
            return result;
        }
        return result;
    }

    internal static void RemoveFieldKeys(int typeIndex, Dictionary<string, string> fields)
    {
        FieldCatalog.FieldDefinition[] array = LayerAreaCalculator.GetFieldDefinitions(typeIndex);
        for (int i = 0; i < array.Length; i++)
        {
            if (fields.ContainsKey(array[i].string_0))
            {
                fields.Remove(array[i].string_0);
            }
        }
    }

    internal static void AddFieldKeys(int typeIndex, Dictionary<string, string> fields, Dictionary<string, int> fieldIndices)
    {
        foreach (FieldCatalog.FieldDefinition @class in LayerAreaCalculator.GetFieldDefinitions(typeIndex))
        {
            @class.method_19(fields, fieldIndices);
        }
    }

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
            FieldCatalog.FieldDefinition gclass = varsFor[i];
            string key = gclass.method_7();
            if (fieldKeys.ContainsKey(key))
            {
                fieldKeys.Remove(key);
                // Under EPANET, link columns are shown only when marked visible for this layer
                // type; other cases always show them.
                if (!formMain.IsEpanetEngine() || (varsFor != PcswmmResultUpdater.GetLinkColumns()) || PcswmmVectorLayer.IsFieldVisible(typeNumFromLyrName, i))
                {
                    string text2 = AppHelpers.GetShapeFieldString(shape, key);
                    string text3 = gclass.string_5[typenum];
                    // Units are wrapped in parentheses unless the unit text already ends with one.
                    if (!String.IsNullOrEmpty(text3) && text3[text3.Length - 1] != ')')
                    {
                        text3 = " (" + text3 + ")";
                    }
                    CustomPropertyItem item = new CustomPropertyItem(gclass.string_0 + text3, key, type, text, gclass.string_4 + text3, text2, true);
                    customProperty.Properties.Add(item);
                }
            }
        }
    }

    /// <summary>
    /// Called for every layer type; it also rewrites the unit-flow field's units and label for the
    /// current project, so they track the unit system and node/link type.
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
                LayerAreaCalculator.GetUnitFlowField().method_13(" (" + text + "/" + LayerAreaCalculator.GetTotalConservedAreaField().method_15(formMain.GetProject().UnitSystem) + ")");
                if (flag)
                {
                    LayerAreaCalculator.GetUnitFlowField().method_9(LayerAreaCalculator.defaultUnitFlowName);
                }
                else
                {
                    LayerAreaCalculator.GetUnitFlowField().method_9(LayerAreaCalculator.alternateUnitFlowName);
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

    private sealed class ParallelChunkWorker
    {
        public void ReportChunkDone()
        {
            lock (this.progressReporter)
            {
                // Locks on the progress reporter because parallel chunks finish concurrently, and
                // ++ alone is not atomic.
                this.nextChunkIndex++;
            }
        }

        public void RunParallel()
        {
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

        public int nextChunkIndex;

        public List<SubcatchmentArea>[] chunks;

        public LayerAreaCalculator owner;

        /// <summary>
        /// Receives the chunk count and is passed to method_4 as the visit mark, matching what
        /// RunSequential passes.
        /// </summary>
        public int unitKind;

        public Action<int> chunkAction;
    }
}
