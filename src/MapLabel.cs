/*
 * Holds a label's text and map point, with slots for shape ids, row, column and tag; ToString
 * returns the text.
 */
using TatukGIS.NDK;

internal class MapLabel
{
    internal string Text;
    internal TGIS_Point Location;
    internal long FirstShapeId;
    internal long LastShapeId;
    internal int Row;
    internal int Column;
    internal string Tag;

    internal MapLabel(string text, TGIS_Point location)
    {
        Text = text;
        Location = location;
        // Row, Column and FirstShapeId start at -1, while LastShapeId keeps its default of 0.
        this.FirstShapeId = (long)(this.Row = this.Column = -1);
    }

    public override string ToString()
    {
        return Text;
    }
}
