/*
 * Lets a property grid pick an icon from a drop-down form, and paints the chosen icon's picture
 * beside the value. The form runs in a multiple mode when the edited object is a SequenceMarker or
 * a selection made up of them. That mode also gets a different size trim.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;

namespace PCSWMM.GUI.Components
{
  public class IconSelectorEditor: UITypeEditor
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
        bool modeForMultiple = false;
        IconEntry currentIcon = (IconEntry) value;
        // Multiple mode requires every element of a multi-object selection to be a SequenceMarker.
        // An empty array leaves it true, because the loop never runs.
        if (context.Instance is SequenceMarker)
          modeForMultiple = true;
        else if (context.Instance is Array)
        {
          modeForMultiple = true;
          foreach (object obj in (Array) context.Instance)
          {
            if (!(obj is SequenceMarker))
            {
              modeForMultiple = false;
              break;
            }
          }
        }
        FormIconSelector formIconSelector = new FormIconSelector(service, null, currentIcon, modeForMultiple);
        formIconSelector.TopLevel = false;
        if (modeForMultiple)
        {
          formIconSelector.Width -= 8;
          formIconSelector.Height -= 6;
        }
        else
        {
          formIconSelector.Width -= 6;
          formIconSelector.Height -= 12;
        }
        service.DropDownControl((Control) formIconSelector);
        // Unlike FrameStyleEditor, this always replaces the value with the form's SelectedIcon,
        // even when nothing changed.
        value = (object) formIconSelector.SelectedIcon;
      }
      return value;
    }

    public override bool GetPaintValueSupported(ITypeDescriptorContext context)
    {
      return true;
    }

    public override void PaintValue(PaintValueEventArgs e)
    {
      if (e.Value != null && e.Value is IconEntry)
      {
        Image image = ((IconEntry) e.Value).Picture;
        if (image != null)
        {
          Rectangle bounds = e.Bounds;
          // A wide cell is narrowed to a centered square so the icon is not stretched. For
          // example, bounds 20×16 at left 0 become 16×16 at left 2.
          if (bounds.Width > bounds.Height)
            bounds = new Rectangle(bounds.Left + (bounds.Width - bounds.Height) / 2, bounds.Top, bounds.Height, bounds.Height);
          // This rectangle covers the whole image and is passed as the source rectangle, so the
          // full picture is scaled into bounds.
          Rectangle destRect = new Rectangle(0, 0, image.Width, image.Height);
          e.Graphics.DrawImage(image, bounds, destRect, GraphicsUnit.Pixel);
        }
      }
      else
        base.PaintValue(e);
    }
  }
}
