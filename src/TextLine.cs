/*
 * Gathers measured text runs into one line, tracking the line's width and its tallest run, and
 * paints them through each run's drawing context. AddRun orders runs by their Kind, using a
 * remembered insert position. Paint uses each run's own font, while PaintWithColor forces one
 * colour onto text and rules alike. OffsetRuns moves every run's bounds by OffsetX and OffsetY.
 */
using System;
using System.Drawing;
using System.Linq;
using TatukGIS.NDK;
using TatukGIS.RTL;

internal class TextLine
{
    /// <summary>
    /// Width rounds this accumulated float half up: 12.5 gives 13.
    /// </summary>
    private float width;
    internal float LineHeight;
    internal float TopOffset;
    internal float OffsetX;
    internal float OffsetY;
    internal TObjectList<TextRun> Runs;
    internal bool EndsWithBreak;
    /// <summary>
    /// Position where kind 0 and kind 2 runs are inserted when the last run is of another kind.
    /// Kind 1 and appended kind 0 runs set it; kind 2 runs leave it alone.
    /// </summary>
    private int insertIndex;

    public int Width
    {
        get { return (int)(width + 0.5f); }
    }

    public TextLine()
    {
        Runs = new TObjectList<TextRun>();
        TopOffset = 0f;
        EndsWithBreak = false;
        insertIndex = 0;
        width = 0f;
    }

    internal bool IsEmpty()
    {
        return Runs.Count == 0;
    }

    public void AddRun(TextRun run)
    {
        width += run.Bounds.Width;
        // Reflects only the most recently added run.
        EndsWithBreak = run.IsSpace;

        if (run.Kind == 1)
        {
            Runs.Add(run);
            insertIndex = Runs.Count - 1;
        }
        else if (run.Kind == 0)
        {
            if (Runs.Count == 0)
            {
                Runs.Add(run);
                insertIndex = Runs.Count - 1;
            }
            else if (Runs.Last().Kind != 1 && Runs.Last().Kind != 0)
            {
                // For example, adding kinds 0, 2, 2 as a, x, y: a is appended and the index
                // becomes 1, x follows a kind 0 run and is appended, and y follows a kind 2 run
                // and is inserted at 1, giving a, y, x.
                Runs.Insert(insertIndex, run);
            }
            else
            {
                Runs.Add(run);
                insertIndex = Runs.Count;
            }
        }
        else if (run.Kind == 2)
        {
            if (Runs.Count == 0)
            {
                Runs.Add(run);
            }
            else if (Runs.Last().Kind != 1 && Runs.Last().Kind != 0)
            {
                Runs.Insert(insertIndex, run);
            }
            else
            {
                Runs.Add(run);
            }
        }

        // Counts the run's height even when the run was not stored.
        LineHeight = Math.Max(LineHeight, run.Bounds.Height);

        // This is reached only when the run's Kind is outside 0 to 2, so nothing was stored and
        // width takes the run's Width.
        if (Runs.Count == 0)
            width = run.Width;
    }

    public void Paint(float left, float top, float indent, float lineWidth)
    {
        // A rule run moves top and left for every run drawn after it in this call.
        top += TopOffset;
        RectangleF rect = new RectangleF(left, top, lineWidth, LineHeight);
        float right = rect.Right;

        for (int i = 0; i < Runs.Count; i++)
        {
            TextRun run = Runs[i];
            run.Context.GetGisFont().Assign(run.Font);

            if (run.IsRule)
            {
                TGIS_Pen savedPen = new TGIS_Pen();
                savedPen.Assign(run.Context.GetGisPen());
                try
                {
                    run.Context.GetGisPen().Color = run.Font.Color;
                    // The pen width follows dpi: 192 dpi gives 2, and any dpi under 192 gives 1.
                    run.Context.GetGisPen().Width = (int)Math.Max(run.Context.dpi / 96f, 1f);
                    run.Context.GetGisPen().Style = TGIS_PenStyle.Solid;
                    top += run.Descent + 1f;
                    left -= run.Descent / 2f;
                    run.Context.DrawLine(left, top, left + lineWidth, top);
                }
                finally
                {
                    run.Context.GetGisPen().Assign(savedPen);
                }
            }
            else
            {
                // The rectangle runs from the run's offset to the line's right edge. With left 10,
                // indent 5, run X 20 and lineWidth 100, X is 35 and the width is 75.
                rect.X = left + indent + run.Bounds.X;
                rect.Width = right - rect.X;
                rect.Y = top + run.Descent;
                run.Context.DrawText(rect, run.Text);
            }
        }
    }

    public void PaintWithColor(float left, float top, float indent, float lineWidth, TGIS_Color color)
    {
        for (int i = 0; i < Runs.Count; i++)
        {
            TextRun run = Runs[i];

            if (run.IsRule)
            {
                TGIS_Pen savedPen = new TGIS_Pen();
                savedPen.Assign(run.Context.GetGisPen());
                try
                {
                    run.Context.GetGisPen().Color = color;
                    // The quotient is truncated before the lower limit of 1 applies.
                    run.Context.GetGisPen().Width = __Global.Max((int)(run.Context.dpi / 96f), 1);
                    run.Context.GetGisPen().Style = TGIS_PenStyle.Solid;
                    run.Context.DrawLine(left, top + TopOffset + 1f, left + lineWidth, top + TopOffset + 1f);
                }
                finally
                {
                    run.Context.GetGisPen().Assign(savedPen);
                }
            }
            else
            {
                run.Context.GetGisFont().Assign(run.Font);
                run.Context.GetGisFont().Color = color;
                // The right edge uses the line's rounded Width, not lineWidth.
                run.Context.DrawText(
                    __Global.RectF(left + indent + run.Bounds.X, top + TopOffset, left + indent + Width, top + TopOffset + LineHeight),
                    run.Text);
            }
        }
    }

    public bool CheckEmpty()
    {
        return IsEmpty();
    }

    public bool LastRunBreaks()
    {
        return EndsWithBreak;
    }

    internal void OffsetRuns()
    {
        for (int i = 0; i < Runs.Count; i++)
            Runs[i].Offset(OffsetX, OffsetY);
    }
}
