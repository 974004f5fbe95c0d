/*
 * Scores a computed series against a desired one. ToSamplePairs pairs the Value arrays of two time
 * series by index, and each metric then reduces that pair array to a single float rounded by
 * AppHelpers.RoundToDefaultPrecision. In the degenerate cases each method checks for, such as an
 * empty array, a zero total, zero variance or a zero desired value, the result is -999999, the
 * same number as MissingValue. The first five metrics also catch any exception and return that
 * number. Median serves MedianAbsoluteRelativeError.
 */
using System;

public static class SeriesPairMetrics
{
    /// <summary>
    /// This is the sentinel for a metric that cannot be computed; the -999999f literals in the
    /// methods below equal it.
    /// </summary>
    public const int MissingValue = -999999;
    /// <summary>
    /// The length comes from desired alone, so computed must hold at least as many values or
    /// indexing throws.
    /// </summary>
    public static SeriesValuePair[] ToSamplePairs(this PCSWMM.TimeSeriesType desired, PCSWMM.TimeSeriesType computed)
    {
        SeriesValuePair[] result = new SeriesValuePair[desired.Value.Length];
        for (int i = 0; i < desired.Value.Length; i++)
        {
            result[i].Desired = desired.Value[i];
            result[i].Computed = computed.Value[i];
        }
        return result;
    }

    /// <summary>
    /// The result is the square root of the summed squared differences, times 100, divided by the
    /// sum of the desired values. For example, desired {2, 4} and computed {1, 4} give
    /// sqrt(1)*100/6 ≈ 16.67 before rounding.
    /// </summary>
    public static float PercentRootErrorOfSum(this SeriesValuePair[] pairs)
    {
        try
        {
            double num = 0.0;
            for (int i = 0; i < pairs.Length; i++)
            {
                double num2 = pairs[i].Desired - pairs[i].Computed;
                num += num2 * num2;
            }

            num = Math.Sqrt(num);
            double num3 = 0.0;
            for (int i = 0; i < pairs.Length; i++)
            {
                num3 += pairs[i].Desired;
            }

            float result;
            // A zero desired sum, which includes an empty array, would divide by zero, so the
            // sentinel is returned instead.
            if (num3 == 0.0)
            {
                result = -999999f;
            }
            else
            {
                result = (float)AppHelpers.RoundToDefaultPrecision(num * 100.0 / num3);
            }
            return result;
        }
        catch
        {
            return -999999f;
        }
    }

    /// <summary>
    /// The result is 1 minus the squared error divided by the desired values' squared spread about
    /// their mean. For example, desired {1, 3} (mean 2, spread 2) and computed {2, 3} (error 1)
    /// give 0.5. A perfect match gives 1.
    /// </summary>
    public static float NashSutcliffe(this SeriesValuePair[] pairs)
    {
        try
        {
            double num = 0.0;
            for (int i = 0; i < pairs.Length; i++)
            {
                num += pairs[i].Desired;
            }

            double num2 = num / (double)pairs.Length;
            double num3 = 0.0;
            for (int i = 0; i < pairs.Length; i++)
            {
                double num4 = pairs[i].Desired - num2;
                num3 += num4 * num4;
            }

            double num5 = 0.0;
            for (int i = 0; i < pairs.Length; i++)
            {
                double num6 = pairs[i].Desired - pairs[i].Computed;
                num5 += num6 * num6;
            }

            float result;
            // The spread is zero when every desired value is equal or the array is empty. In that
            // case the division is skipped.
            if (num3 == 0.0)
            {
                result = -999999f;
            }
            else
            {
                result = (float)AppHelpers.RoundToDefaultPrecision(1.0 - num5 / num3);
            }
            return result;
        }
        catch
        {
            return -999999f;
        }
    }

    /// <summary>
    /// The result is the covariance of the two series divided by the square root of the product of
    /// their squared spreads. For example, desired {1, 2, 3} with computed {2, 4, 6} gives 1.
    /// </summary>
    public static float PearsonCorrelation(this SeriesValuePair[] pairs)
    {
        try
        {
            double num = 0.0;
            for (int i = 0; i < pairs.Length; i++)
            {
                num += pairs[i].Desired;
            }

            double num2 = num / (double)pairs.Length;
            double num3 = 0.0;
            for (int i = 0; i < pairs.Length; i++)
            {
                double num4 = pairs[i].Desired - num2;
                num3 += num4 * num4;
            }

            num = 0.0;
            for (int i = 0; i < pairs.Length; i++)
            {
                num += pairs[i].Computed;
            }

            double num5 = num / (double)pairs.Length;
            double num6 = 0.0;
            for (int i = 0; i < pairs.Length; i++)
            {
                double num4 = pairs[i].Computed - num5;
                num6 += num4 * num4;
            }

            num = 0.0;
            for (int i = 0; i < pairs.Length; i++)
            {
                num += (pairs[i].Desired - num2) * (pairs[i].Computed - num5);
            }

            double num7 = Math.Sqrt(num3 * num6);
            float result;
            // The denominator is zero when either series is constant or the array is empty.
            if (num7 == 0.0)
            {
                result = -999999f;
            }
            else
            {
                num7 = num / num7;
                result = (float)AppHelpers.RoundToDefaultPrecision(num7);
            }
            return result;
        }
        catch
        {
            return -999999f;
        }
    }

    /// <summary>
    /// The calculation is the same as PearsonCorrelation, but the correlation is squared before
    /// rounding. The sign is therefore lost, so perfectly opposite series also score 1.
    /// </summary>
    public static float CoefficientOfDetermination(this SeriesValuePair[] pairs)
    {
        try
        {
            double num = 0.0;
            for (int i = 0; i < pairs.Length; i++)
            {
                num += pairs[i].Desired;
            }

            double num2 = num / (double)pairs.Length;
            double num3 = 0.0;
            for (int i = 0; i < pairs.Length; i++)
            {
                double num4 = pairs[i].Desired - num2;
                num3 += num4 * num4;
            }

            num = 0.0;
            for (int i = 0; i < pairs.Length; i++)
            {
                num += pairs[i].Computed;
            }

            double num5 = num / (double)pairs.Length;
            double num6 = 0.0;
            for (int i = 0; i < pairs.Length; i++)
            {
                double num4 = pairs[i].Computed - num5;
                num6 += num4 * num4;
            }

            num = 0.0;
            for (int i = 0; i < pairs.Length; i++)
            {
                num += (pairs[i].Desired - num2) * (pairs[i].Computed - num5);
            }

            double num7 = Math.Sqrt(num3 * num6);
            float result;
            if (num7 == 0.0)
            {
                result = -999999f;
            }
            else
            {
                num7 = num / num7;
                result = (float)AppHelpers.RoundToDefaultPrecision(num7 * num7);
            }
            return result;
        }
        catch
        {
            return -999999f;
        }
    }

    /// <summary>
    /// The result is the square root of the mean squared difference. For example, differences {3,
    /// 4} give sqrt(25/2) ≈ 3.536.
    /// </summary>
    public static float RootMeanSquaredError(this SeriesValuePair[] pairs)
    {
        try
        {
            double num = 0.0;
            for (int i = 0; i < pairs.Length; i++)
            {
                double num2 = (pairs[i].Desired - pairs[i].Computed) * (pairs[i].Desired - pairs[i].Computed);
                num += num2;
            }

            int num3 = pairs.Length;
            float result;
            if (num3 == 0)
            {
                result = -999999f;
            }
            else
            {
                result = (float)AppHelpers.RoundToDefaultPrecision(Math.Sqrt(num / (double)num3));
            }
            return result;
        }
        catch
        {
            return -999999f;
        }
    }

    /// <summary>
    /// The result is the summed squared difference, rounded without taking a square root. An empty
    /// array gives 0, and there is no sentinel case.
    /// </summary>
    public static float EuclideanDistance(this SeriesValuePair[] pairs)
    {
        double num = 0.0;
        for (int i = 0; i < pairs.Length; i++)
        {
            double num2 = (pairs[i].Desired - pairs[i].Computed) * (pairs[i].Desired - pairs[i].Computed);
            num += num2;
        }

        return (float)AppHelpers.RoundToDefaultPrecision(num);
    }

    /// <summary>
    /// Each difference is divided by its desired value before squaring. For example, desired 2 and
    /// computed 1 contribute 0.25. The first zero desired value stops the loop and yields the
    /// sentinel.
    /// </summary>
    public static float SumRelativeSquaredError(this SeriesValuePair[] pairs)
    {
        double num = 0.0;
        bool flag = true;
        for (int i = 0; i < pairs.Length; i++)
        {
            if (pairs[i].Desired == 0f)
            {
                flag = false;
                break;
            }

            double num2 = (pairs[i].Desired - pairs[i].Computed) / pairs[i].Desired;
            num2 *= num2;
            num += num2;
        }

        float result;
        if (flag)
        {
            result = (float)AppHelpers.RoundToDefaultPrecision(num);
        }
        else
        {
            result = -999999f;
        }
        return result;
    }

    /// <summary>
    /// Each term is sqrt(d²/n) = |d|/√n. For example, with n=4 and differences {2, -2, 0, 0}, the
    /// terms are 1, 1, 0 and 0, for a total of 2.
    /// </summary>
    public static float SumScaledRootError(this SeriesValuePair[] pairs)
    {
        int num = pairs.Length;
        float result;
        if (num > 0)
        {
            double num2 = 0.0;
            for (int i = 0; i < pairs.Length; i++)
            {
                double num3 = (double)(pairs[i].Desired - pairs[i].Computed);
                num3 = num3 * num3 / (double)num;
                num2 += Math.Sqrt(num3);
            }

            result = (float)AppHelpers.RoundToDefaultPrecision(num2);
        }
        else
        {
            result = -999999f;
        }
        return result;
    }

    /// <summary>
    /// This uses the same formula as RootMeanSquaredError, but guards the empty case with a length
    /// check instead of try/catch.
    /// </summary>
    public static float RootMeanSquareDifference(this SeriesValuePair[] pairs)
    {
        int num = pairs.Length;
        float result;
        if (num > 0)
        {
            double num2 = 0.0;
            for (int i = 0; i < pairs.Length; i++)
            {
                double num3 = pairs[i].Desired - pairs[i].Computed;
                num2 += num3 * num3;
            }

            num2 = Math.Sqrt(num2 / (double)num);
            result = (float)AppHelpers.RoundToDefaultPrecision(num2);
        }
        else
        {
            result = -999999f;
        }
        return result;
    }

    /// <summary>
    /// The root mean square difference is divided by the mean desired value. For example, desired
    /// {2, 4} and computed {1, 5} give sqrt(2/2)/3 ≈ 0.333.
    /// </summary>
    public static float RootMeanSquareToMean(this SeriesValuePair[] pairs)
    {
        int num = pairs.Length;
        float result;
        if (num > 0)
        {
            double num2 = 0.0;
            for (int i = 0; i < pairs.Length; i++)
            {
                num2 += (double)pairs[i].Desired;
            }

            double num3 = num2 / (double)num;
            num2 = 0.0;
            for (int i = 0; i < pairs.Length; i++)
            {
                // The squared difference is computed in float precision, and only the running sum
                // is held as a double.
                float num4 = pairs[i].Desired - pairs[i].Computed;
                num2 += num4 * num4;
            }

            num2 = Math.Sqrt(num2 / (double)num);
            result = (float)AppHelpers.RoundToDefaultPrecision(num2 / num3);
        }
        else
        {
            result = -999999f;
        }
        return result;
    }

    /// <summary>
    /// The result averages |desired - computed| / desired. For example, desired {2, 4} and computed
    /// {1, 5} give (0.5 + 0.25)/2 = 0.375. Any zero desired value returns the sentinel at once.
    /// </summary>
    public static float MeanAbsoluteRelativeError(this SeriesValuePair[] pairs)
    {
        int num = pairs.Length;
        float result;
        if (num > 0)
        {
            double num2 = 0.0;
            for (int i = 0; i < pairs.Length; i++)
            {
                if (pairs[i].Desired == 0f)
                {
                    return -999999f;
                }

                double num3 = pairs[i].Desired - pairs[i].Computed;
                num2 += Math.Abs(num3) / (double)pairs[i].Desired;
            }

            num2 /= (double)num;
            result = (float)AppHelpers.RoundToDefaultPrecision(num2);
        }
        else
        {
            result = -999999f;
        }
        return result;
    }

    /// <summary>
    /// This builds one relative error per pair with the same zero-desired rule as the mean version,
    /// then takes their middle value.
    /// </summary>
    public static float MedianAbsoluteRelativeError(this SeriesValuePair[] pairs)
    {
        float result;
        if (pairs.Length > 0)
        {
            float[] array = new float[pairs.Length];
            for (int i = 0; i < pairs.Length; i++)
            {
                if (pairs[i].Desired == 0f)
                {
                    return -999999f;
                }

                array[i] = Math.Abs(pairs[i].Desired - pairs[i].Computed) / pairs[i].Desired;
            }

            result = (float)AppHelpers.RoundToDefaultPrecision(SeriesPairMetrics.Median(array));
        }
        else
        {
            result = -999999f;
        }
        return result;
    }

    /// <summary>
    /// The caller's array is sorted in place, and it must not be empty. For example, {3, 1, 2, 4}
    /// sorts to {1, 2, 3, 4}. The middle index 2 gives 3, and because the length is even it is
    /// averaged with index 1, giving 2.5.
    /// </summary>
    public static float Median(float[] values)
    {
        Array.Sort<float>(values);
        int num = values.Length / 2;
        float num2 = values[num];
        if (values.Length % 2 == 0)
        {
            num--;
            num2 = (num2 + values[num]) / 2f;
        }

        return num2;
    }
}
