/*
 * Paints the combo box and its drop-down list. A list item under the mouse in a HoverComboBoxList
 * gets a vertical highlight gradient. The button arrow is shrunk to suit the owner's height. A
 * SeparatorListItem draws its line unless it is the item currently selected.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

public class ComboBoxRendererWithArrow : NComboBoxRenderer {
    private HoverComboBoxList hoverList;
    private NComboBox comboBox;

    public ComboBoxRendererWithArrow(NComboBoxList list, NComboBox owner) : base(list) {
        comboBox = owner;
        if (list is HoverComboBoxList hoverComboBoxList) {
            hoverList = hoverComboBoxList;
        }
    }

    public override void DrawItemBackground(Graphics graphics, NListBoxItem item) {
        if (hoverList != null && item.Index == hoverList.hoverIndex) {
            Color color = m_Palette.HighlightLight;
            Color color2 = m_Palette.HighlightDark;
            NUIRenderer.Fill(graphics, m_FillRect, 90f, color, color2, m_Palette.BlendStyle,
                RoundingStyle.Rectangle);
        } else {
            base.DrawItemBackground(graphics, item);
        }
    }

    protected override void DrawButtonArrow(Graphics graphics, Rectangle rectangle) {
        AdjustArrowRect(comboBox, ref rectangle);
        base.DrawButtonArrow(graphics, rectangle);
    }

    /// <summary>
    /// Shrinks the arrow rectangle evenly on all sides. The target size is a third of the control
    /// height, rounded up to even, plus 12. For example, Height 21 gives 7, which becomes 8; a 40
    /// px wide rectangle then gives (40 - 12 - 8) / 2 = 10, so it is inflated by -10 to 20 px wide.
    /// A zero or negative inset, or a null control, leaves it unchanged.
    /// </summary>
    internal static void AdjustArrowRect(Control control, ref Rectangle rectangle) {
        if (control != null) {
            int num = control.Height / 3;
            if (num % 2 > 0) {
                num++;
            }

            num = (rectangle.Width - 12 - num) / 2;
            if (num > 0) {
                rectangle.Inflate(-num, -num);
            }
        }
    }

    public override void DrawItem(Graphics graphics, NListBoxItem item) {
        base.DrawItem(graphics, item);
        if (item is SeparatorListItem separatorItem && comboBox.SelectedIndex != item.Index) {
            separatorItem.DrawSeparator(graphics);
        }
    }
}
