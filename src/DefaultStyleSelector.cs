/*
 * Gallery of four columns by two rows that shows only the built-in styles from CreateDefaultStyles
 * and fills itself when constructed.
 */
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

internal class DefaultStyleSelector : FormStyleSelector
{
    public DefaultStyleSelector(NPopup popup, StyleInfo style)
        : base(null, popup, style, 4, 2)
    {
        FillGallery();
    }

    public override StyleInfo[] GetStyles()
    {
        return StyleSelectorForm.CreateDefaultStyles().ToArray();
    }
}
