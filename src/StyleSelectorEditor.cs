/*
 * Drop-down property editor that edits a label style through an embedded StyleSelectorForm and
 * stores the key of the chosen style.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

public class StyleSelectorEditor : UITypeEditor
{
    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
    {
        return UITypeEditorEditStyle.DropDown;
    }

    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
        if (provider.GetService(typeof(IWindowsFormsEditorService)) is IWindowsFormsEditorService windowsFormsEditorService)
        {
            // The current value is parsed as a label index to preselect a style, and the form gets
            // no popup, no explicit style, link mode and the current profile's properties.
            ProfileRenderer.TryParseLabelIndex(value?.ToString(), out int result);
            StyleSelectorForm selectorForm = new StyleSelectorForm(windowsFormsEditorService, null, null, result, false, AppContext.MainForm.HydraulicPanel.GetCurrentProfile()?.GetProfile());
            selectorForm.TopLevel = false;
            selectorForm.Width -= 8;
            selectorForm.Height -= 4;
            windowsFormsEditorService.DropDownControl(selectorForm);
            // DropDownControl returns once the drop-down closes, and no selected style gives null.
            value = selectorForm.SelectedStyle?.key;
        }
        return value;
    }
}
