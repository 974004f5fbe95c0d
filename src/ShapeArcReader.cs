/*
 * Conduit link variant built only from a TGIS_ShapeArc. The constructor sets priority and shape id
 * to -1 and loads the arc geometry. Every override reports no parts, points, caption or shape,
 * ignores index and shape assignment, and keeps the label hidden.
 */
using System.Runtime.CompilerServices;
using TatukGIS.NDK;

public class ShapeArcReader : ConduitLink
{
    internal ShapeArcReader(TGIS_ShapeArc shapeArc)
    {
        this.Priority = -1;
        this.ShapeId = -1L;
        this.ResetGeometry(shapeArc);
    }

    internal override void SetIndex(long index)
    {
    }

    internal override bool HasParts()
    {
        return false;
    }

    internal override bool HasPoints()
    {
        return false;
    }

    internal override bool IsClosed()
    {
        return false;
    }

    internal override string GetCaption()
    {
        return null;
    }

    internal override bool TryGetShape(out TGIS_Shape shape)
    {
        shape = null;
        return false;
    }

    internal override void SetShape(TGIS_Shape shape)
    {
    }

    [SpecialName]
    internal override bool IsLabelHidden()
    {
        return true;
    }
}
