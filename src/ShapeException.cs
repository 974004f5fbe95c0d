/*
 * Exception that carries the shape it concerns, readable back through GetShape.
 */
using System;
using TatukGIS.NDK;

public class ShapeException : Exception
{
    private TGIS_Shape shape;

    internal TGIS_Shape GetShape()
    {
        return shape;
    }

    private void SetShape(TGIS_Shape value)
    {
        shape = value;
    }

    public ShapeException(TGIS_Shape value)
    {
        SetShape(value);
    }
}
