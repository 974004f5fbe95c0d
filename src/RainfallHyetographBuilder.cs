/*
 * Turns a ten-value rainfall series into a cumulative curve sampled every 0.1 hour, with its
 * second half mirroring the first. Disaggregate stores the input, normalizes it by its last value
 * and derives halfFractions. The fitting methods and BuildCurve read that shared state, so
 * Normalize and ComputeHalfFractions must run first. BuildCurve joins three fitted parabolas and a
 * few interpolated points, then reflects them about 0.5. The returned fractions run from 0 to 1 at
 * evenly spaced times.
 */
using System;
using System.Collections.Generic;
using PCSWMM;

public class RainfallHyetographBuilder
{
    private const int IndexOne = 1;

    private const int IndexTwo = 2;

    private const int IndexThree = 3;

    /// <summary>
    /// Set by Disaggregate and read by Normalize and FitThirdSegment, which both take its last
    /// value as the total.
    /// </summary>
    private TimeSeriesType rawRainfall;

    private const int IndexFive = 5;

    private const int IndexSix = 6;

    private const int IndexSeven = 7;

    private const int IndexEight = 8;

    private double[] normalizedDepths;

    /// <summary>
    /// Ten entries: entry k is 0.5 minus half of normalizedDepths[9-k] for k up to 8, and the last
    /// entry is 0.5. Because the final normalized depth is 1, entry 0 is 0.
    /// </summary>
    private double[] halfFractions;

    public TimeSeriesType Disaggregate(TimeSeriesType rainfall)
    {
        // Exactly ten values are required because later steps index halfFractions up to 8 and read
        // Value[5] directly.
        if (rainfall.Value == null || rainfall.Value.Length != 10)
        {
            throw new Exception("Invalid raw rainfall.");
        }

        this.rawRainfall = rainfall;
        this.Normalize();
        this.ComputeHalfFractions();
        List<double> list = this.BuildCurve();
        // Times start 5 minutes before the first input time and advance 6 minutes per curve point.
        List<DateTime> dateTimes = this.BuildTimes(rainfall.Time[0].AddMinutes(-5.0), 0.1, list.Count);
        TimeSeriesType result = new TimeSeriesType();
        result.SetData(dateTimes, this.ToFloatList(list), true);
        return result;
    }

    private void Normalize()
    {
        this.normalizedDepths = new double[this.rawRainfall.Value.Length];
        double num = this.rawRainfall.Value[this.rawRainfall.Value.Length - 1];
        for (int i = 0; i < this.normalizedDepths.Length; i++)
        {
            this.normalizedDepths[i] = this.rawRainfall.Value[i] / num;
        }
    }

    private void ComputeHalfFractions()
    {
        List<double> list = new List<double>();
        for (int i = this.normalizedDepths.Length - 1; i > 0; i--)
        {
            // Example: a normalized depth of 0.9 gives 0.05.
            double item = 0.5 - this.normalizedDepths[i] / 2.0;
            list.Add(item);
        }
        list.Add(0.5);
        this.halfFractions = list.ToArray();
    }

    private List<float> ToFloatList(List<double> values)
    {
        List<float> list = new List<float>();
        for (int i = 0; i < values.Count; i++)
        {
            list.Add((float)values[i]);
        }
        return list;
    }

    private List<double> BuildCurve()
    {
        double value;
        const double step = 0.1;
        List<double> list = new List<double>();
        this.FitFirstSegment(out double a, out double c);
        // The shared hour variable carries on between the three loops, covering hours 0 to 9, then
        // up to 10.5, then up to 11.5. Each new fit meets the previous one in value at 9 and 10.5.
        double hour = 0.0;
        for (; hour <= 9.0; hour += step)
        {
            value = a * hour * hour + c * hour;
            list.Add(value);
        }
        this.FitSecondSegment(out double a2, out double c2);
        for (; hour <= 10.5; hour += step)
        {
            value = a2 * hour * hour + c2 * hour;
            list.Add(value);
        }
        this.FitThirdSegment(out double a3, out double c3, out double e);
        for (; hour <= 11.5; hour += step)
        {
            value = a3 * hour * hour + c3 * hour + e;
            list.Add(value);
        }
        // Slope over the last 0.1-hour step of segment three, used to place two points between
        // halfFractions[5] and [6].
        value = (list[list.Count - 1] - list[list.Count - 2]) / 0.1;
        this.ComputePeakFractions(value, out double firstFraction, out double secondFraction);
        value = this.halfFractions[5] + firstFraction * (this.halfFractions[6] - this.halfFractions[5]);
        list.Add(value);
        value = this.halfFractions[5] + secondFraction * (this.halfFractions[6] - this.halfFractions[5]);
        list.Add(value);
        value = this.halfFractions[6] + 0.4 * (this.halfFractions[7] - this.halfFractions[6]);
        list.Add(value);
        value = this.halfFractions[7] + 0.6 * (this.halfFractions[8] - this.halfFractions[7]);
        list.Add(value);
        // index is taken before the centre point is added, so the mirror loop reflects every
        // earlier point but not the centre.
        int index = list.Count - 1;
        value = 1.0 - value - (this.normalizedDepths[0] + (this.normalizedDepths[1] - this.normalizedDepths[0]) / 5.0);
        list.Add(value);
        while (index >= 0)
        {
            // Each mirrored point is 1 minus its partner, so the leading 0 becomes a final 1.
            list.Add(1.0 - list[index]);
            index--;
        }
        return list;
    }

    private void FitFirstSegment(out double a, out double c)
    {
        double num = this.halfFractions[1];
        double num2 = this.halfFractions[2];
        // These coefficients make a·h² + c·h pass through halfFractions[1] at hour 6 and
        // halfFractions[2] at hour 9.
        double num3 = (2.0 / 3.0 * num2 - num) / 18.0;
        double num4 = (num - 36.0 * num3) / 6.0;
        double num5;
        double num6;
        // If c would be negative, a parabola through the origin and halfFractions[2] at hour 9 is
        // used instead.
        if (num4 < 0.0)
        {
            num5 = num2 / 81.0;
            num6 = 0.0;
        }
        else
        {
            num5 = num3;
            num6 = num4;
        }
        // 18a + c is the slope at hour 9. If it is negative, this fallback still gives
        // halfFractions[2] at hour 9, since 81a + 9c = 4.5c, and gives zero slope there.
        if (18.0 * num5 + num6 < 0.0)
        {
            c = num2 / 4.5;
            a = -1.0 * c / 18.0;
            return;
        }
        c = num6;
        a = num5;
    }

    private void FitSecondSegment(out double a, out double c)
    {
        double num = this.halfFractions[2];
        double num2 = this.halfFractions[3];
        // Passes through halfFractions[2] at hour 9 and halfFractions[3] at hour 10.5.
        a = (6.0 / 7.0 * num2 - num) / 13.5;
        c = (num - 81.0 * a) / 9.0;
    }

    private void FitThirdSegment(out double a, out double c, out double e)
    {
        double num = this.rawRainfall.Value[this.rawRainfall.Value.Length - 1];
        double num2 = 2.0 * num * (0.5 - (3.0 * this.halfFractions[5] + this.halfFractions[3]) / 4.0) + 0.01;
        double num3 = 2.0 * num * (0.5 - (this.halfFractions[5] + 3.0 * this.halfFractions[3]) / 4.0) + 0.01;
        // Value[5] is clamped between the two bounds, and the lower bound wins if they cross.
        double num4 = Math.Max(num2, Math.Min(this.rawRainfall.Value[5], num3));
        // The parabola meets halfFractions[3] at hour 10.5 and halfFractions[5] at hour 11.5. At
        // hour 11 it takes 0.5 minus half of the clamped value over the total.
        a = 2.0 * (this.halfFractions[5] - 2.0 * (0.5 - 0.5 * num4 / num) + this.halfFractions[3]);
        c = this.halfFractions[5] - this.halfFractions[3] - 22.0 * a;
        e = 0.5 - 0.5 * num4 / num - 121.0 * a - 11.0 * c;
    }

    private void ComputePeakFractions(double slope, out double firstFraction, out double secondFraction)
    {
        // Both fractions fall as the slope rises and are capped, so a slope of 0 yields the caps
        // 0.399 and 0.799.
        firstFraction = Math.Min(-0.867 * slope + 0.4337, 0.399);
        secondFraction = Math.Min(-0.4917 * slope + 0.8182, 0.799);
    }

    private List<DateTime> BuildTimes(DateTime start, double stepHours, int count)
    {
        List<DateTime> list = new List<DateTime>();
        for (int i = 0; i < count; i++)
        {
            list.Add(start);
            start = start.AddHours(stepHours);
        }
        return list;
    }
}
