/*
 * Draws a square three-by-three grid of toggle cells, one for each label position, and lets a
 * click switch a cell on or off. A click edits the position flags of the attached parameter
 * section with bitwise OR or AND-NOT and mirrors that in the cell's Checked state. It then folds
 * the checked cells into the control's own position value, repaints and raises the
 * position-changed event. SetParamsSection must be called before painting or clicking does
 * anything, since both return early while no section is attached. Cell rectangles are computed
 * only on a size change, and mouse moves track the hovered cell so the grid repaints when it
 * changes.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using TatukGIS.NDK;
using System.Drawing;

public partial class LabelPositionPicker : UserControl
{
    /// <summary>
    /// Parameter section whose label position the grid edits; it stays null until SetParamsSection,
    /// and painting and clicks do nothing while it is null.
    /// </summary>
    TGIS_ParamsSectionVector m_ParamsSection;
    /// <summary>
    /// Position rebuilt by UpdatePosition from the checked cells and read through GetLabelPosition.
    /// </summary>
    TGIS_LabelPosition m_Position;
    /// <summary>
    /// Subscriber list for the position-changed event, swapped atomically by the add and remove
    /// methods.
    /// </summary>
    PositionChangedHandler m_PositionChanged;

    /// <summary>
    /// Nine cells in row-major order, top row first, each pairing a rectangle with one position
    /// flag.
    /// </summary>
    LabelCell[] m_Alignment;
    /// <summary>
    /// Index of the cell under the mouse, or -1 when there is none, so mouse moves repaint only
    /// when it changes.
    /// </summary>
    int hot_pos = -1;

    internal TGIS_ParamsSectionVector GetParamsSection()
    {
        return m_ParamsSection;
    }

    internal void SetParamsSection(TGIS_ParamsSectionVector value)
    {
        m_ParamsSection = value;

        // A cell is checked only if every bit of its flag is set in the section's position.
        for (int i = 0; i < m_Alignment.Length; i++)
            m_Alignment[i].Checked = ((m_ParamsSection.Labels.Position & m_Alignment[i].Align) == m_Alignment[i].Align);

        Invalidate();
    }

    public TGIS_LabelPosition GetLabelPosition()
    {
        return m_Position;
    }

    private void SetLabelPosition(TGIS_LabelPosition value)
    {
        m_Position = value;
    }

    public void AddPositionChanged(PositionChangedHandler handler)
    {
        // Adds without a lock: the combined list is stored only if the field still holds the list
        // it was built from, otherwise the loop retries with the newer list.
        PositionChangedHandler current = m_PositionChanged;
        PositionChangedHandler expected;
        do
        {
            expected = current;
            PositionChangedHandler combined = (PositionChangedHandler)Delegate.Combine(expected, handler);
            current = Interlocked.CompareExchange(ref m_PositionChanged, combined, expected);
        } while (current != expected);
    }

    public void RemovePositionChanged(PositionChangedHandler handler)
    {
        // Same compare-and-swap retry as AddPositionChanged, storing the list with the handler
        // removed.
        PositionChangedHandler current = m_PositionChanged;
        PositionChangedHandler expected;
        do
        {
            expected = current;
            PositionChangedHandler remaining = (PositionChangedHandler)Delegate.Remove(expected, handler);
            current = Interlocked.CompareExchange(ref m_PositionChanged, remaining, expected);
        } while (current != expected);
    }

    protected virtual void OnPositionChanged(EventArgs e)
    {
        // Reads the field once so a concurrent removal cannot null it between the check and the
        // call.
        PositionChangedHandler handler = m_PositionChanged;
        if (handler != null)
            handler(this, e);
    }

    public LabelPositionPicker()
        : base()
    {
        m_Alignment = new LabelCell[9];
        for (int i = 0; i < m_Alignment.Length; i++)
            m_Alignment[i] = new LabelCell();

        // This order fixes each cell's place in the layout from OnSizeChanged: index / 3 is the
        // row and index % 3 the column.
        m_Alignment[0].Align = TGIS_LabelPosition.UpLeft;
        m_Alignment[1].Align = TGIS_LabelPosition.UpCenter;
        m_Alignment[2].Align = TGIS_LabelPosition.UpRight;

        m_Alignment[3].Align = TGIS_LabelPosition.MiddleLeft;
        m_Alignment[4].Align = TGIS_LabelPosition.MiddleCenter;
        m_Alignment[5].Align = TGIS_LabelPosition.MiddleRight;

        m_Alignment[6].Align = TGIS_LabelPosition.DownLeft;
        m_Alignment[7].Align = TGIS_LabelPosition.DownCenter;
        m_Alignment[8].Align = TGIS_LabelPosition.DownRight;

        InitializeComponent();

        // Double-buffered user painting with resize redraw avoids flicker and repaints the grid
        // whenever the size changes.
        SetStyle(ControlStyles.DoubleBuffer, true);
        SetStyle(ControlStyles.UserPaint, true);
        SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
        SetStyle(ControlStyles.ResizeRedraw, true);

        SetStyle(ControlStyles.SupportsTransparentBackColor, true);
    }

    protected override void OnSizeChanged(EventArgs e)
    {
        const int gap = 3;
        base.OnSizeChanged(e);

        // Keeps the control square so that rows get the same cell size as columns.
        if (Height != Width)
            Height = Width;

        int size, start;

        // For a client width of 100, size = 99 / 3 - 3 = 30, so the columns start at x = 1, 34 and
        // 67 and the last one ends at 97.
        size = (ClientSize.Width - 1) / 3 - gap;

        start = 1;

        int x = start;
        int y = 1;

        m_Alignment[0].Bounds = new Rectangle(1, 1, size, size);

        x = 1 + size + gap;
        m_Alignment[1].Bounds = new Rectangle(x, 1, size, size);

        x = x + size + gap;
        m_Alignment[2].Bounds = new Rectangle(x, 1, size, size);

        x = 1;
        // Rows step down by size + gap in the same way as the columns step across.
        y = 1 + size + gap;
        m_Alignment[3].Bounds = new Rectangle(1, y, size, size);

        x = 1 + size + gap;
        m_Alignment[4].Bounds = new Rectangle(x, y, size, size);

        x = x + size + gap;
        m_Alignment[5].Bounds = new Rectangle(x, y, size, size);

        x = 1;
        y = y + size + gap;
        m_Alignment[6].Bounds = new Rectangle(1, y, size, size);

        x = 1 + size + gap;
        m_Alignment[7].Bounds = new Rectangle(x, y, size, size);

        x = x + size + gap;
        m_Alignment[8].Bounds = new Rectangle(x, y, size, size);

    }

    protected override void OnMouseEnter(EventArgs e)
    {
        base.OnMouseEnter(e);
        // Repaints on enter and leave because the hover highlight is drawn from the live cursor
        // position.
        Invalidate();
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);
        Invalidate();
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);

        int i;

        // Finds the first cell that contains the pointer; i ends equal to the array length when
        // the pointer is over a gap or outside the grid.
        for (i = 0; i < m_Alignment.Length; i++)
        {
            if (m_Alignment[i].Bounds.Contains(e.Location))
                break;
        }

        if (i == m_Alignment.Length)
        {
            if (hot_pos >= 0)
                Invalidate();

            hot_pos = -1;
            return;
        }

        if (hot_pos != i)
            Invalidate();

        hot_pos = i;
    }

    protected override void OnPaint(PaintEventArgs pevent)
    {
        Rectangle rect;
        SolidBrush b;

        // One pen and one brush are reused for all nine cells, changing only their colour and dash
        // style.
        Pen pen = new Pen(Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlBorder);

        base.OnPaint(pevent);
        Graphics g = pevent.Graphics;

        if (m_ParamsSection == null)
            return;

        if (Parent != null)
            g.Clear(Parent.BackColor);

        // Hover is judged from the current cursor position in client coordinates, not from
        // hot_pos.
        Point loc = Control.MousePosition;
        loc = PointToClient(loc);

        b = new SolidBrush(Nevron.UI.WinForm.Controls.NUIManager.Palette.Highlight);
        Color cButton = Color.White;
        Color cBtnSel = Nevron.UI.WinForm.Controls.NUIManager.Palette.CheckedDark;

        for (int i = 0; i < m_Alignment.Length; i++)
        {
            if (m_Alignment[i].Checked)
                b.Color = cBtnSel;
            else
                b.Color = cButton;
            g.FillRectangle(b, m_Alignment[i].Bounds);

            // The hovered cell gets an inner rectangle 2 pixels in from each side, filled dark and
            // outlined with dots; the dash style is reset so the outer border stays solid.
            if (m_Alignment[i].Bounds.Contains(loc))
            {
                rect = m_Alignment[i].Bounds;
                rect.Inflate(-2, -2);
                b.Color = Nevron.UI.WinForm.Controls.NUIManager.Palette.HighlightDark;
                g.FillRectangle(b, rect);

                pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                g.DrawRectangle(pen, rect);
                pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            }
            g.DrawRectangle(pen, m_Alignment[i].Bounds);
        }

        pen.Dispose();
        b.Dispose();
    }

    protected override void OnMouseClick(MouseEventArgs e)
    {
        base.OnMouseClick(e);


        // Clicks are ignored while the control is disabled or no section is attached.
        if ((m_ParamsSection != null) && (Enabled == true))
        {
            try
            {
                int prev_hot_pos;

                // Same hit test as OnMouseMove; a click in a gap leaves the index at 9 and changes
                // nothing.
                for (prev_hot_pos = 0; prev_hot_pos < m_Alignment.Length; prev_hot_pos++)
                {
                    if (m_Alignment[prev_hot_pos].Bounds.Contains(e.Location))
                        break;
                }

                if (prev_hot_pos < m_Alignment.Length)
                {
                    if (m_Alignment[prev_hot_pos].Checked == false)
                    {
                        // Checking ORs the cell's flag into the section's position, or assigns the
                        // flag outright when the position is None.
                        if (m_ParamsSection.Labels.Position == TGIS_LabelPosition.None)
                            m_ParamsSection.Labels.Position = m_Alignment[prev_hot_pos].Align;
                        else
                            m_ParamsSection.Labels.Position = m_ParamsSection.Labels.Position | m_Alignment[prev_hot_pos].Align;

                        m_Alignment[prev_hot_pos].Checked = true;
                    }
                    else
                    {
                        // Unchecking clears the flag with AND-NOT, or sets None when this flag was
                        // the whole value.
                        if (m_ParamsSection.Labels.Position == m_Alignment[prev_hot_pos].Align)
                            m_ParamsSection.Labels.Position = TGIS_LabelPosition.None;
                        else
                            m_ParamsSection.Labels.Position = m_ParamsSection.Labels.Position & ~(m_Alignment[prev_hot_pos].Align);

                        m_Alignment[prev_hot_pos].Checked = false;
                    }

                    // Section and cell state are updated before the local position, the repaint
                    // and the event, so handlers see the new values.
                    UpdatePosition();

                    Invalidate();

                    OnPositionChanged(e);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the update or from event handlers is reported in an error
                // dialog rather than propagated.
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }
    }

    /// <summary>
    /// Folds the nine cells into m_Position one by one, starting from its current value: checked
    /// cells OR their flag in, and unchecked ones AND it out or reset it to None when their flag
    /// equals the whole value.
    /// </summary>
    private void UpdatePosition()
    {
        for (int i = 0; i < m_Alignment.Length; i++)
        {
            if (m_Alignment[i].Checked)
            {
                if (GetLabelPosition() == TGIS_LabelPosition.None)
                    SetLabelPosition(m_Alignment[i].Align);
                else
                    SetLabelPosition(GetLabelPosition() | m_Alignment[i].Align);
            }
            else
            {
                if (GetLabelPosition() == m_Alignment[i].Align)
                    SetLabelPosition(TGIS_LabelPosition.None);
                else
                    SetLabelPosition(GetLabelPosition() & ~(m_Alignment[i].Align));
            }
        }
    }

    /// <summary>
    /// Subscribers receive the picker as sender and the click's event args.
    /// </summary>
    public delegate void PositionChangedHandler(object sender, EventArgs e);

}

/// <summary>
/// One grid cell: its hit and paint rectangle, the position flag it toggles, and whether that flag
/// is on.
/// </summary>
internal class LabelCell
{
    internal Rectangle Bounds;
    internal TGIS_LabelPosition Align;
    internal bool Checked;

}
