using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using PCSWMM;

/// <summary>
/// "..." button editor of the culvert code rows: opens the culvert dialog on the row's code, and
/// the chosen code becomes the value when the dialog is closed with OK.
/// </summary>
public class GClass4 : UITypeEditor
{
	public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
	{
		return UITypeEditorEditStyle.Modal;
	}

	public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
	{
		using (FormCulvert formCulvert = new FormCulvert(AppContext.MainForm))
		{
			formCulvert.selectedType = value?.ToString();
			if (formCulvert.ShowDialog() == DialogResult.OK)
			{
				value = formCulvert.selectedType;
			}
		}
		return value;
	}
}
