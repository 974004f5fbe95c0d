/*
 * A drop-down property-grid editor for PrintFontSetting that lists Large, Medium and Small in a
 * gallery and applies the one clicked. The panel's Tag first carries the editor service so the
 * click handler can close the drop-down. The handler then swaps in the chosen size, which
 * EditValue reads once DropDownControl returns. With several print objects selected, the painted
 * value is read from, and the chosen size applied to, every object in the array.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using System.Drawing.Design;
using PCSWMM.Print;
using PCSWMM.Enums;
using Nevron.GraphicsCore;
using System.ComponentModel;

public class PrintFontSizeEditor : UITypeEditor
{
    /// <summary>
    /// Set by GetPaintValueSupported and read by PaintValue. It stays null until
    /// GetPaintValueSupported runs with a print-object array.
    /// </summary>
    private PCSWMM.Print.TPrintObject[] printObjects;

    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
    {
        return UITypeEditorEditStyle.DropDown;
    }

    public override bool GetPaintValueSupported(ITypeDescriptorContext context)
    {
        if(context.Instance is PCSWMM.Print.TPrintObject[])
        {
            this.printObjects = (PCSWMM.Print.TPrintObject[])context.Instance;
            return this.printObjects != null && this.printObjects.Length > 1;
        }
        return base.GetPaintValueSupported(context);
    }

    public override void PaintValue(PaintValueEventArgs e)
    {
        // Draws the shared size's enum name only when all selected objects agree; Medium, Medium,
        // Small draws nothing. The text starts 3 pixels to the right of the paint box's width.
        if(this.printObjects != null && this.printObjects.Length > 1)
        {
            PCSWMM.Enums.TFontSize fontSize = this.printObjects[0].FontStyle.GetFontSize();
            bool flag = true;
            for(int i = 1; i < this.printObjects.Length; i++)
            {
                if(fontSize != this.printObjects[i].FontStyle.GetFontSize())
                {
                    flag = false;
                    break;
                }
            }
            if(flag)
            {
                e.Graphics.DrawString(fontSize.ToString(), SystemFonts.DefaultFont, Brushes.Black, (float)(e.Bounds.Width + 3), 0f);
            }
        }
        else
        {
            base.PaintValue(e);
        }
    }

    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
        IWindowsFormsEditorService service = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
        if(service != null)
        {
            NGalleryItem selectedItem = null;
            // A null value is handled below as a multi-selection, and no item is preselected for
            // it.
            PrintFontSetting currentSetting = (PrintFontSetting)value;
            NGalleryPanel control = new NGalleryPanel();
            control.Size = new Size(100, 0x58);
            control.ShadowInfo.Draw = false;
            control.StrokeInfo.Draw = false;
            control.FillInfo.Draw = false;
            control.ItemLayout = GalleryPanelLayout.Vertical;
            // Labels and sizes pair by index, so both arrays must keep the same order.
            string[] strArray = new string[] { Localizer2.GetLocalizedString("1011"), Localizer2.GetLocalizedString("1692"), Localizer2.GetLocalizedString("1012") };
            PCSWMM.Enums.TFontSize[] utilityFontSizeArray = new PCSWMM.Enums.TFontSize[] { PCSWMM.Enums.TFontSize.Large, PCSWMM.Enums.TFontSize.Medium, PCSWMM.Enums.TFontSize.Small };
            for(int i = 0; i < strArray.Length; i++)
            {
                NGalleryItem item = new NGalleryItem();
                NLabelElement label = item.Label;
                label.Tag = utilityFontSizeArray[i];
                label.Suspend();
                label.Text = strArray[i];
                label.Animatable = false;
                label.Resume(false);
                control.Items.Add(item);
                if(currentSetting != null && utilityFontSizeArray[i] == currentSetting.GetFontSize())
                {
                    selectedItem = item;
                }
            }
            // The service stays on Tag until a click replaces it with the chosen size.
            control.Tag = service;
            control.ItemClick += new NGalleryItemEventHandler(this.OnGalleryItemClick);
            control.ItemSize = new NSize(0x120, 0x1c);
            control.ShowFocusRect = false;
            control.SelectionMode = GalleryPanelSelectionMode.One;
            if(selectedItem != null)
            {
                selectedItem.Selected = true;
            }
            // Blocks until the drop-down closes. If it closes without a click, Tag still holds the
            // service, the check below fails and value is returned unchanged.
            service.DropDownControl(control);
            if(control.Tag is PCSWMM.Enums.TFontSize)
            {
                PCSWMM.Enums.TFontSize fontSize = (PCSWMM.Enums.TFontSize)control.Tag;
                if(currentSetting == null)
                {
                    PCSWMM.Print.TPrintObject[] selectedObjects = context.Instance as PCSWMM.Print.TPrintObject[];
                    if(selectedObjects != null && selectedObjects.Length > 0)
                    {
                        // Every selected object is set while refresh is suspended on the first
                        // object's canvas. Refresh resumes in finally even if a set throws, and
                        // value itself stays null.
                        try
                        {
                            selectedObjects[0].Canvas.SuspendRefresh();
                            for(int j = 0; j < selectedObjects.Length; j++)
                            {
                                selectedObjects[j].FontStyle.SetFontSize(fontSize);
                            }
                        }
                        finally
                        {
                            selectedObjects[0].Canvas.ResumeRefresh();
                        }
                    }
                }
                else if(fontSize != currentSetting.GetFontSize())
                {
                    // Picking the current size returns the original value; any other size returns
                    // a new instance.
                    PrintFontSetting newSetting = currentSetting.CloneWithFontSize(fontSize);
                    // The clone's class already matches the current font, so this call applies the
                    // chosen size's font to the shared print object whenever the two differ.
                    newSetting.SetFontSize((PCSWMM.Enums.TFontSize)control.Tag);
                    value = newSetting;
                }
            }
        }
        return value;
    }

    /// <summary>
    /// Stores the clicked label's size on the panel before closing, so EditValue finds it once
    /// DropDownControl returns.
    /// </summary>
    private void OnGalleryItemClick(object sender, NGalleryItemEventArgs e)
    {
        Control control = (NGalleryPanel)sender;
        IWindowsFormsEditorService tag = (IWindowsFormsEditorService)control.Tag;
        control.Tag = e.Item.Label.Tag;
        tag.CloseDropDown();
    }

}
