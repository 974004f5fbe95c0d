using System.Diagnostics;
using System.Drawing;
using TatukGIS.NDK;

[DebuggerDisplay("{Text}: {Bounds}")]
internal class TextRun
{
    internal string Text;
    private RectangleF bounds = new RectangleF(0f, 0f, 0f, 0f);

    internal TGIS_Font Font { get; private set; }

    internal GisDrawingContext Context { get; private set; }

    internal float Width { get; private set; }

    internal float TextHeight { get; private set; }

    internal bool IsRule { get; private set; }

    internal bool IsNewLine { get; private set; }

    internal bool IsSpace { get; private set; }

    internal int Kind { get; private set; }

    public RectangleF Bounds
    {
        get { return bounds; }
    }

    internal float Descent { get; private set; }

    public TextRun(GisDrawingContext context, string text)
    {
        Kind = 0;
        Context = context;
        Font = new TGIS_Font();
        Font.Assign(Context.GetGisFont());

        if (text == "\r")
        {
            Text = "";
            TextHeight = Context.MeasureText("A").Height;
            bounds = new RectangleF(0f, 0f, 0f, TextHeight);
            IsNewLine = true;
            return;
        }

        if (text == "\u0001")
        {
            Text = "";
            bounds.X = 0f;
            bounds.Y = 3f;
            TextHeight = 3f;
            IsRule = true;
            // The early return leaves Kind at 0 for newline and rule runs.
            Context.MeasureLabel(this);
            return;
        }

        // This becomes a space but is not flagged IsSpace, because that test below checks the raw
        // input.
        if (text == "\u0002")
            Text = " ";
        else
            Text = text;

        IsRule = false;
        IsNewLine = false;
        IsSpace = false;
        Context.MeasureLabel(this);
        TextHeight = bounds.Height;

        if (text == " ")
        {
            IsSpace = true;
            // A real space gets a fixed width of one scaled unit, rounded: a scale result of 1.6
            // gives 2.
            Width = (int)(Context.ScaleValue(1f) + 0.5f);
            bounds.Width = Width;
        }
        else
        {
            IsSpace = false;
        }

        if ((Text?.Length ?? 0) > 0)
            Kind = HtmlLabelLayout.GetCharDirection(Text[0]);
    }

    internal void ResetBounds()
    {
        bounds = new RectangleF(0f, 0f, 0f, 0f);
    }

    internal void SetSize(SizeF size)
    {
        bounds = new RectangleF(bounds.X, bounds.Y, size.Width, size.Height);
    }

    internal void MeasureFont(Font font)
    {
        float cellDescent = font.FontFamily.GetCellDescent(FontStyle.Regular);
        // Descent is in the font's size unit. Size 10 with cell descent 434 and em height 2048
        // gives about 2.1.
        Descent = font.Size * cellDescent / font.FontFamily.GetEmHeight(FontStyle.Regular);
    }

    internal void SetBounds(RectangleF rect)
    {
        bounds = new RectangleF(rect.X, rect.Y, rect.Width, rect.Height);
    }

    /// <summary>
    /// Shifts only the position; the size stays the same.
    /// </summary>
    internal void Offset(float dx, float dy)
    {
        bounds.X += dx;
        bounds.Y += dy;
    }
}
