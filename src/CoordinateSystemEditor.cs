/*
 * Property-grid editor with a modal edit style. It calls the map panel's method_91 with true and
 * returns the coordinate system from that call when it succeeds, otherwise the incoming value
 * unchanged.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.ComponentModel;
using System.Drawing.Design;
using TatukGIS.NDK;

public class CoordinateSystemEditor : UITypeEditor
{
	public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
	{
		return UITypeEditorEditStyle.Modal;
	}

	public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
	{
		if (AppContext.MainForm.MapPanel.method_91(true, out TGIS_CSCoordinateSystem coordinateSystem))
		{
			value = coordinateSystem;
		}
		return value;
	}
}
