using PCSWMM;
using PCSWMM.EPANET;
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using TatukGIS.NDK;

/// <summary>
/// This class handles updating the attribute values for the network layers from the active time series results,
/// so that the attribute values of nodes and links follow the selected time step.
/// </summary>
internal class LayerFieldWriter
{
    private FormMain formMain;
    private FileType fileType;
    private int timeIndex;
    private Dictionary<string, int>[] locationIndices;
    private LayerFieldWriter()
    {
        formMain = AppContext.MainForm;
    }
    /// <summary>
    /// Writes the default result fields of every network layer.
    /// </summary>
    public static void ProcessLayers()
    {
        var differentialMapping = new LayerFieldWriter();
        for (var i = 0; i < ModelConstants.ObjectGroupNames.Length; i++)
        {
            differentialMapping.UpdateLayerRamp(ModelConstants.ObjectGroupNames[i]);
        }
    }
    private void UpdateLayerRamp(string layerName)
    {
        try
        {
            // get the network layer
            var fl = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(layerName);
            var table = LayerUtils.GetFieldIndexMap(fl);
            // Any failure here, including a layer that is not a vector layer, is swallowed so the
            // other layers still get processed.
            ChartFieldWriter.ExportVectorLayerToXML(fl, table, SelectFieldSpecs(formMain.GetLayerNameIndex(layerName)));
        }
        catch
        {
        }
    }
    /// <summary>
    /// Gets an arrayed collection of default fields based on whether the layer is a node or a link layer.
    /// </summary>
    /// <param name="netWorkType">The index of the network layer.</param>
    /// <returns>The default fields, or null when the layer is neither a node nor a link layer.</returns>
    internal static FieldCatalog.FieldDefinition[] SelectFieldSpecs(int netWorkType)
    {
        FieldCatalog.FieldDefinition[] result;

        // Node layers are checked first; a layer that is neither returns null and callers skip it.
        if (AppContext.MainForm.IsLayerTypeEnabled(netWorkType))
        { // nodes
            result = ModelConstants.TimeSeriesDemandList();
        }
        else if (AppContext.MainForm.IsLayerTypeExtended(netWorkType))
        { // links
            result = ModelConstants.TimeSeriesColumnList();
        }
        else
        {
            result = null;
        }

        return result;
    }
    /// <summary>
    /// Reloads each function type of the file when it is the active results file.
    /// </summary>
    /// <param name="fileType"></param>
    internal static void ReindexFunctions(FileType fileType)
    {
        try
        {
            if (fileType != null && AppContext.MainForm.gclass1_0 != null)
            {
                // Functions are reloaded only when this file is the one currently open as results,
                // compared case-insensitively and trimmed.
                if (AppHelpers.EqualsIgnoreCaseTrimmed(fileType.FilePath, AppContext.MainForm.gclass1_0.string_110))
                {
                    for (var i = 0; i < fileType.Fns.Count; i++)
                    {
                        var functionType = fileType.Fns[i];
                        // Load receives the function's position, so the order of Fns matters.
                        functionType.Load(i);
                    }
                }
            }
        }
        catch
        {
        }
    }
    #region Calculation updating
    /// <summary>
    /// Updates the attribute values of the network layers using the user specified time.
    /// </summary>
    /// <param name="i">Time index</param>
    internal static void WriteTimeStep(int i)
    {
        var differentialMapping = new LayerFieldWriter();
        if (!differentialMapping.PrepareTimeStep(i))
        {
            return;
        }

        for (var j = 0; j < ModelConstants.ObjectGroupNames.Length; j++)
        {
            differentialMapping.UpdateLayer(ModelConstants.ObjectGroupNames[j]);
        }
    }
    private bool PrepareTimeStep(int index)
    {
        fileType = formMain.GetContext().GetSelectedFile();
        timeIndex = index;

        // is it a loaded timeseries project
        if (fileType == null || fileType.Fns == null || fileType.Fns.Count == 0)
            return false;

        // methods for the current project
        locationIndices = new Dictionary<string, int>[fileType.Fns.Count];
        for (var i = 0; i < fileType.Fns.Count; i++)
        {
            // Each function gets its own id-to-location map, built once per time step, so every
            // shape lookup in UpdateLayer is a dictionary hit instead of a search.
            locationIndices[i] = fileType.Fns[i].BuildIdIndex();
        }

        // alert the user of the current date
        if (fileType.TimeArray != null && index >= 0 && index < fileType.TimeArray.Length)
        {
            formMain.gclass1_0.SetTimestamp(fileType.TimeArray[index]);
            return true;
        }

        return false;
    }
    private void UpdateLayer(string layerName)
    {
        try
        {
            // sets a global network layer via 'layerName'
            var vectorLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(layerName);
            // Node layers (enabled type) match functions by one category label and link layers by
            // the other; this must agree with the node/link split in SelectFieldSpecs.
            var useOutflows = formMain.IsLayerTypeEnabled(formMain.GetLayerNameIndex(layerName));

            // we need to grab the position in the arrayed timeseries that are of type FunctionType
            var nets = SelectFieldSpecs(formMain.GetLayerNameIndex(layerName));
            if (vectorLayer != null && nets != null)
            {
                // create a collection of our custom list for vector layers
                var cLists = CreateBindings(vectorLayer, nets, useOutflows ? AppConstants.SaveMenuLabel : AppConstants.PrintMenuTitle);

                // add a list of available fields
                var fields = LayerFieldConfig.GetFieldsByGroups(vectorLayer, nets);

                // start editing the vectors
                var ltgid = AppHelpers.GetAllShapeIds(vectorLayer);
                for (var i = 0; i < ltgid.Count; i++)
                {
                    // edit each shape in the network layer
                    var shp = vectorLayer.GetShape(ltgid[i]);
                    // Shapes are made editable before any SetField so the written values stick to
                    // the layer.
                    shp = shp.MakeEditable();
                    var address = ShapeExtensions.GetName(shp);

                    // update shape based on every cList "attribute" on the non-null cLists
                    foreach (var cList in cLists)
                    {
                        // Bindings are never null as built in CreateBindings, but the null check
                        // keeps a missing slot from stopping the remaining fields of this shape.
                        cList?.SetFieldValue(shp, address, timeIndex);
                    }

                    // save edits
                    ShapeExtensions.ApplyExpressionFields(shp, fields);
                }
            }
        }
        catch (Exception e)
        {
            // A failure in one layer is only written to the console, so the remaining layers are
            // still updated.
            Console.Write(AppHelpers.GetExceptionDetails(e));
        }
    }
    private FieldBinding2[] CreateBindings(TGIS_LayerVector vectorLayer, FieldCatalog.FieldDefinition[] allFields, string netType)
    {
        var array = new FieldBinding2[allFields.Length];

        // get each attribute to update by index on the vectorLayer
        for (var i = 0; i < array.Length; i++)
        {
            array[i] = new FieldBinding2 { FieldName = allFields[i].ShortName, LayerField = PCSWMM.LyrProp.TField.FindField(vectorLayer, allFields[i].ShortName) };

            int index;
            bool useAbs;
            // A field with no matching function keeps a binding with null Function, which GetValue
            // turns into 0 rather than leaving the attribute untouched.
            if (!TryFindFunction(allFields[i], netType, out index, out useAbs))
            {
                continue;
            }

            // set this referential information (index will be time step)
            array[i].Function = fileType.Fns[index];
            // Function and LocationIndex must share the same index so the id lookup points into
            // the same function's Locations array.
            array[i].LocationIndex = locationIndices[index];
            array[i].Absolute = useAbs; // will use absolute value
        }

        return array;
    }
    private bool TryFindFunction(FieldCatalog.FieldDefinition item, string netWorkType, out int index, out bool useAbs)
    {
        useAbs = item.IsAbsoluteValue();

        index = -1; // can't be found.
        var value = item.CaptionText;
        if (useAbs)
        {
            // The definition's string_0 is treated as wrapped when method_0 is true: one leading
            // and one trailing character are dropped, so with a 5-character "f(x)y" form only the
            // middle remains; a string shorter than 2 characters throws here.
            value = value.Substring(1, value.Length - 2); // remove the abs function
        }

        for (var i = 0; i < fileType.Fns.Count; i++)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(fileType.Fns[i].Type, value) &&
                AppHelpers.EqualsIgnoreCaseTrimmed(fileType.Fns[i].Category, netWorkType))
            {
                // The first function matching both type and category wins; later duplicates are
                // ignored.
                index = i;
                return true;
            }
        }

        return false;
    }
    #endregion
}
internal class FieldBinding2
{
    internal string FieldName; // attribute name in the vectors
    internal PCSWMM.LyrProp.TField LayerField;
    internal PCSWMM.FunctionType Function;
    internal Dictionary<string, int> LocationIndex;
    internal bool Absolute;
    internal void SetFieldValue(TGIS_Shape shp, string name, int timeStep)
    {
        var val = GetValue(name, timeStep);
        shp.SetField(FieldName, val);
    }
    private double GetValue(string name, int timeStep)
    {
        var value = 0d;
        if (Function == null || LocationIndex == null)
        {
            return value;
        }

        if (LocationIndex.TryGetValue(name, out var location))
        {
            // get the timeseries loc.
            var timeSeriesType = Function.Locations[location];

            // make sure something is there
            if (timeSeriesType.Value != null && timeStep < timeSeriesType.Value.Length)
            {
                if (LayerField != null && LayerField.IsNumeric)
                {
                    // Numeric layer fields are rounded to their own decimal places, e.g. 3.14159
                    // with 2 digits is stored as 3.14.
                    value = Math.Round((double)timeSeriesType.Value[timeStep], LayerField.FracDigits);
                }
                else
                {
                    value = timeSeriesType.Value[timeStep];
                }
            }

        }

        // Absolute is applied after rounding and also to the 0 fallback, so missing data still
        // writes 0.
        if (Absolute)
        {
            value = Math.Abs(value);
        }

        return value;
    }

}

/// <summary>
/// Provides a modal "Edit Demand" editor for the selected junction node.
/// </summary>
public class DemandEditor : UITypeEditor
{
    /// <summary>
    /// Returns Modal when called for the value type.
    /// </summary>
    /// <param name="context">IServiceProvider</param>
    /// <returns>The EditStyle</returns>
    public override UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
    {
        return UITypeEditorEditStyle.Modal;
    }
    /// <summary>
    /// Provides a modal control to edit demand/pattern. Only sets the value when DialogResult.OK.
    /// </summary>
    /// <param name="context">IServiceProvider</param>
    /// <param name="provider">IWindowsFormsEditorService</param>
    /// <param name="value">The value to set the property to</param>
    /// <returns>value</returns>
    public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
        EditDemand(ref value);
        return value;
    }
    private void EditDemand(ref object value)
    {
        if (TryGetSelectedJunction(out TJunc junction))
        {
            var enDemand = new FormENDemand(junction);
            if (enDemand.ShowDialog() == DialogResult.OK)
            {
                // The value is replaced only on OK; cancel returns the original value to the
                // property grid.
                value = enDemand.ResultText;
            }

            // The dialog is disposed whatever the result, since ShowDialog does not dispose modal
            // forms.
            enDemand.Dispose();
        }
    }
    private bool TryGetSelectedJunction(out TJunc junction)
    {
        junction = null;
        var fine = AppContext.MainForm;
        // Index 0 of the object group names is used as the junction layer.
        var getLand = (TGIS_LayerVector)fine.tgis_ViewerWnd_0.Get(ModelConstants.ObjectGroupNames[0]); // en junctions
        var selected = AppHelpers.GetSelectedShapeIds(getLand);
        // The dialog opens only for exactly one selected junction; none or several leave the
        // property value unchanged.
        if (selected.Count == 1)
        {
            var address = ShapeExtensions.GetName(getLand.GetShape(selected[0]).MakeEditable());
            junction = fine.GetEpanetProject().FindJunction(address);
            return junction != null;
        }
        return false;
    }
}
