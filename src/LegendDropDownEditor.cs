/*
 * A drop-down property editor for a legend: it rebuilds the legend's editor tree, shows its panel
 * under the property grid, and afterwards reports the legend's visible-item count as the property
 * value.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using PCSWMM.Print;

public class LegendDropDownEditor : UITypeEditor
{
    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
    {
        return UITypeEditorEditStyle.DropDown;
    }

    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
        IWindowsFormsEditorService service = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
        if(service != null && context.Instance is PCSWMM.Print.BaseLegend)
        {
            PCSWMM.Print.BaseLegend baseLegend = (PCSWMM.Print.BaseLegend)context.Instance;
            baseLegend.Editor.RebuildTree();
            service.DropDownControl(baseLegend.Editor.GetPanel());
            // The incoming value must be a boxed int. The count replaces it only when they differ:
            // 5 coming in with 3 items visible after editing returns 3.
            int num = (int)value;
            int num2 = baseLegend.CountVisibleItems();
            if(num != num2)
            {
                value = num2;
            }
        }
        return value;
    }

}
