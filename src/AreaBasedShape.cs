/*
 * Splits a target polygon into parts by the area it shares with overlapping source shapes, and
 * then builds a combined time series from those parts. It overrides the length-based base class,
 * so validity, each part's fraction and normalization all use area instead of length.
 * BuildSeriesText first links each part to a series by its name. It then sums, for each time step,
 * the parts' values weighted by their Share, and writes one tab-separated line per step.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TatukGIS.NDK;

public class AreaBasedShape : ShapeSplit
{
    public override bool IsValid()
    {
        // A zero-area shape is invalid; ComputeFraction divides by ShapeArea, so it must be
        // positive.
        return this.ShapeArea > 0.0;
    }

    internal AreaBasedShape(TGIS_Shape shape, string nameField) : base(shape, nameField)
    {
        // Area is measured once here, after the base constructor has already set Uid, Name and
        // Length.
        this.ShapeArea = shape.Area();
    }

    protected override double ComputeFraction(AreaPart part, TGIS_Shape piece)
    {
        // The piece area is kept on the part for Normalize. The fraction is rounded to 6 places: a
        // piece of 25 in a shape of 300 gives 0.083333.
        part.Area = piece.Area();
        return Math.Round(part.Area / this.ShapeArea, 6);
    }

    internal override void Normalize()
    {
        // Shares become part area over the summed part area, not over ShapeArea. If parts cover 80
        // of 100 units, a 40-unit part gets 0.5 instead of 0.4. When the total is zero, shares are
        // left as they were.
        double num = 0.0;
        for (int i = 0; i < this.Parts.Count; i++)
        {
            num += this.Parts[i].Area;
        }
        if (num > 0.0)
        {
            for (int j = 0; j < this.Parts.Count; j++)
            {
                this.Parts[j].Share = this.Parts[j].Area / num;
            }
        }
    }

    private int LinkTimeSeries(Dictionary<string, int> indexByName, global::PCSWMM.FunctionType function)
    {
        // Returns the longest linked series length, so BuildSeriesText runs enough steps for every
        // part; parts whose name is not in indexByName keep whatever TimeSeries they already had.
        int num = 0;
        for (int i = 0; i < this.Parts.Count; i++)
        {
            int index;
            if (indexByName.ContainsKey(this.Parts[i].Name) && indexByName.TryGetValue(this.Parts[i].Name, out index))
            {
                this.Parts[i].TimeSeries = function.Locations[index];
                if (this.Parts[i].TimeSeries.Value.Length > num)
                {
                    num = this.Parts[i].TimeSeries.Value.Length;
                }
            }
        }
        return num;
    }

    private double WeightedValueAt(int step, out DateTime time)
    {
        double num = 0.0;
        // With no part having data at this step, time stays at the current clock; otherwise it is
        // the time of the last contributing part. Shares 0.6 and 0.4 with values 10 and 5 give
        // 8.0, rounded to 3 places.
        time = DateTime.Now;
        for (int i = 0; i < this.Parts.Count; i++)
        {
            if (this.Parts[i].TimeSeries != null && step < this.Parts[i].TimeSeries.Value.Length)
            {
                time = this.Parts[i].TimeSeries.Time[step];
                num += this.Parts[i].TimeSeries.Value[step] * this.Parts[i].Share;
            }
        }
        num = Math.Round(num, 3);
        return num;
    }

    internal string BuildSeriesText(Dictionary<string, int> indexByName, global::PCSWMM.FunctionType function)
    {
        int num = this.LinkTimeSeries(indexByName, function);
        StringBuilder stringBuilder = new StringBuilder();
        for (int i = 0; i < num; i++)
        {
            DateTime dateTime;
            double num2 = this.WeightedValueAt(i, out dateTime);
            // Each line holds the name, year, month, day, hour, minute and value, tab-separated,
            // with numbers formatted by ToString under the current culture.
            string text = this.Name + "\t";
            text = string.Concat(new string[]
            {
                text,
                dateTime.Year.ToString(),
                "\t",
                dateTime.Month.ToString(),
                "\t",
                dateTime.Day.ToString(),
                "\t",
                dateTime.Hour.ToString(),
                "\t",
                dateTime.Minute.ToString(),
                "\t",
                num2.ToString()
            });
            stringBuilder.AppendLine(text);
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Denominator for every part's fraction, set in the constructor.
    /// </summary>
    public double ShapeArea;

    public double Ratio;

    public TGIS_Point Centroid;

    public List<double> Samples;

    public List<double> Levels;
}
