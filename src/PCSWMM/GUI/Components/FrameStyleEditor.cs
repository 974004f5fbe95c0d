/*
 * Shows a frame style picker as a property-grid drop-down and passes it a preview image taken from
 * the object being edited.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;

using PCSWMM.Enums;
using PCSWMM.Print;

namespace PCSWMM.GUI.Components
{
  public class FrameStyleEditor: UITypeEditor
  {
    public override UITypeEditorEditStyle GetEditStyle(
      ITypeDescriptorContext context)
    {
      return UITypeEditorEditStyle.DropDown;
    }

    public override object EditValue(
      ITypeDescriptorContext context,
      IServiceProvider provider,
      object value)
    {
      IWindowsFormsEditorService service = provider.GetService(typeof (IWindowsFormsEditorService)) as IWindowsFormsEditorService;
      if (service != null)
      {
        Image image = (Image) null;
        TFrameStyle tframeStyle = TFrameStyle.None;
        // A null value is treated as TFrameStyle.None.
        if (value != null)
          tframeStyle = (TFrameStyle) value;
        // TImage, PrintableMap, GraphObject and ProfileObject instances supply a preview image.
        // Any other instance leaves the image null.
        if (context.Instance is TImage instance2)
          image = instance2.Image;
        else if (context.Instance is PrintableMap instance3)
          image = instance3.GetCachedImage();
        else if (context.Instance is GraphObject instance4)
          image = instance4.GetGraphImage();
        else if (context.Instance is ProfileObject instance5)
          image = instance5.GetPreviewImage();
        FormFrameStyle formFrameStyle = new FormFrameStyle(service, null, tframeStyle, image);
        // TopLevel must be false so the form can be hosted inside the drop-down as a child
        // control.
        formFrameStyle.TopLevel = false;
        service.DropDownControl((Control) formFrameStyle);
        // The value is replaced only when the chosen style differs, so closing the drop-down
        // without a change returns the original object.
        if (tframeStyle != formFrameStyle.SelectedStyle)
          value = (object) formFrameStyle.SelectedStyle;
      }
      return value;
    }
  }
}
