/*
 * Holds one mesh cell's name and area, read from a shape's JunName and Area fields. Its inflow
 * starts as area times a rate factor and is raised later as rain is routed to it.
 */
using TatukGIS.NDK;

internal class Downspout
{
    private readonly string name;

    private readonly double area;

    private double inflow;

    internal string Name
    {
        get
        {
            return name;
        }
    }

    internal double Area
    {
        get
        {
            return area;
        }
    }

    internal double Inflow
    {
        get
        {
            return inflow;
        }
        set
        {
            inflow = value;
        }
    }

    internal Downspout(TGIS_Shape shape, double rateFactor)
    {
        name = AppHelpers.GetShapeFieldString(shape, "JunName");
        area = AppHelpers.GetShapeFieldDouble(shape, "Area");
        Inflow = Area * rateFactor;
    }
}
