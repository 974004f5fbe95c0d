/*
 * Holds one overlap of a target shape with a source shape: its source uid, name, measured size,
 * share of the target, and linked time series.
 */
using System.Windows.Forms;

public class AreaPart
{
    public override string ToString()
    {
        return string.Format("Area = {0}: {1}%", this.Area, this.Share);
    }

    public string Name;

    public long Code;

    public long ShapeUid;

    public double Area;

    public double Length;

    public double Share;

    public float Weight;

    public object Tag;

    internal global::PCSWMM.TimeSeriesType TimeSeries;
}
