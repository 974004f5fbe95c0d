/*
 * Holds one table column's caption and sample text, and measures both with the given fonts to get
 * the column's width and header height.
 */
using PdfSharp.Drawing;
using System;
using System.Data;

internal class ColumnLayout
{
    internal int Index { get; }

    internal string Caption { get; }

    internal double Height { get; private set; }

    internal string Text { get; set; }

    internal XRect Bounds { get; set; }

    internal ColumnLayout(DataColumn column, int index)
    {
        Index = index;
        Text = string.Empty;
        Height = 0.0;
        // Each space becomes a line break, so a caption of several words stacks one word per line.
        Caption = column.Caption.Replace(" ", "\r\n");
    }

    /// <summary>
    /// Call this before reading Bounds or Height. Width is the wider of the text and the caption,
    /// plus padding, and height is the caption height plus padding; e.g. text 30 wide, caption 45
    /// wide and padding 4 give a width of 49.
    /// </summary>
    internal void MeasureLayout(XGraphics graphics, XFont captionFont, XFont textFont, int padding)
    {
        XSize xSize = graphics.MeasureString(Text, textFont);
        Bounds = new XRect(0.0, 0.0, xSize.Width, xSize.Height);
        xSize = graphics.MeasureString(Caption, captionFont);
        Height = xSize.Height + (double)padding;
        if (xSize.Width > Bounds.Width)
        {
            Bounds = new XRect(0.0, 0.0, xSize.Width, xSize.Height);
        }
        Bounds = new XRect(0.0, 0.0, Bounds.Width + (double)padding, Height);
    }

    public override string ToString()
    {
        return Caption;
    }
}
