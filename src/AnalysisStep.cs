/*
 * Plain record of zone name, SQL, filter and fill color, defaulting red.
 */
using System.Drawing;

internal class AnalysisStep
{
    internal AnalysisStep()
    {
        this.FillColor = Color.Red;
    }

    public string ZoneName;

    public string Sql;

    public string Filter;

    public Color FillColor;
}
