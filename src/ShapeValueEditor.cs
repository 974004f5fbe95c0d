/*
 * A property-grid editor that opens a modal simple-controls dialog. If exactly one shape is
 * selected on the current vector layer, its name is pre-filled. When the dialog is accepted, the
 * new value is read back from that shape's rule field.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;

internal class ShapeValueEditor : UITypeEditor
{
	public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
	{
		return UITypeEditorEditStyle.Modal;
	}

	public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
	{
		// A null result, from cancelling or an error, leaves the property value unchanged.
		string selected = GetSelectedShapeValue();
		if (selected != null)
		{
			value = selected;
		}
		return value;
	}

	internal static string GetSelectedShapeValue()
	{
		string result = null;
		try
		{
			FormMain formMain = AppContext.MainForm;
			TatukGIS.NDK.TGIS_LayerVector layer = formMain.GetCurrentLayer() as TatukGIS.NDK.TGIS_LayerVector;
			// Nothing happens unless the current layer is a vector layer.
			if (layer != null)
			{
				FormSimpleControl formSimpleControl = formMain.GetEpanetProject().CreateSimpleControlsForm();
				if (AppHelpers.TryGetSingleSelectedShape(layer, out var shape))
				{
					shape = shape.MakeEditable();
					formSimpleControl.InsertObjectName(ShapeExtensions.GetName(shape));
				}
				formMain.GetEpanetProject().EditSimpleControls(formSimpleControl, out var accepted);
				formSimpleControl = null;
				if (accepted)
				{
					result = AppHelpers.GetShapeFieldString(shape, SimpleRuleManager.GetRuleInfo().ShortName);
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		return result;
	}
}
