/*
 * Property-grid editor that opens a modal FormControl dialog for the CtrlRules column.
 * ShowFieldPicker presets the dialog with the current vector layer's type index and, when exactly
 * one shape is selected, that shape's Name. On OK it returns the shape's CtrlRules value.
 * EditValue pushes a non-null result into the grid item through its LayerFieldDescriptor.
 */
using System.Windows.Forms;
using PCSWMM;
using TatukGIS.NDK;

internal class FieldPickerEditor : System.Drawing.Design.UITypeEditor
{
    // Methods
    public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
    {
        return System.Drawing.Design.UITypeEditorEditStyle.Modal;
    }


    /// <summary>
    /// Always opens the picker and returns its result, or the original value on cancel. Any failure while
    /// writing back to the descriptor is ignored.
    /// </summary>
    public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, System.IServiceProvider provider, object value)
    {
        object picked = ShowFieldPicker();
        // A null result, because there is no current vector layer or the dialog was not accepted,
        // keeps the grid's value unchanged.
        if (picked == null)
        {
            return value;
        }
        value = picked;
        try
        {
            CustomProperty.LayerFieldDescriptor descriptor = context.PropertyDescriptor as CustomProperty.LayerFieldDescriptor;
            if (descriptor != null)
            {
                // Writing through the descriptor's item keeps the CustomPropertyItem in step with
                // the value handed back to the grid.
                descriptor.GetItem().SetCurrentValue(value);
            }
        }
        catch
        {
        }
        return value;
    }

    internal static string ShowFieldPicker()
    {
        string result = null;
        FormMain formMain = AppContext.MainForm;
        TGIS_LayerVector layerVector = formMain.GetCurrentLayer() as TGIS_LayerVector;
        if (layerVector != null)
        {
            var formControl = new FormControl(true);
            formControl.initialType = formMain.GetLayerNameIndex(layerVector.Name);
            TGIS_Shape selectedShape;
            // The initial name is preset only when TryGetSingleSelectedShape finds exactly one
            // selected shape.
            if (AppHelpers.TryGetSingleSelectedShape(layerVector, out selectedShape))
            {
                selectedShape = selectedShape.MakeEditable();
                formControl.initialName = AppHelpers.GetShapeFieldString(selectedShape, "Name");
            }
            if (formControl.ShowDialog() == DialogResult.OK)
            {
                // The value is read after the dialog closes, so it reflects any change the dialog
                // made to the CtrlRules field.
                result = AppHelpers.GetShapeFieldString(selectedShape, ControlRulesProperty.GetControlRulesItem().ShortName);
            }
            formControl.Dispose();
        }
        return result;
    }
}
