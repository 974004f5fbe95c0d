/*
 * Fits a curve to a series of values by random search. The values are turned into log10 values,
 * and each candidate parameter set is scored against a model evaluated over the PeriodAnalysis
 * durations, starting at its selected index. SearchParameters varies three parameters and
 * SearchParametersSimple varies two. Each samples 5000 candidates per round for 200 rounds around
 * the current best, with Best picking each round's winner and Validate deciding whether to keep
 * it. The showLabels flag on the shared PeriodAnalysis sets the direction of every comparison:
 * R-squared is maximized when it is set, and the sum of squared error is minimized when it is not.
 */
using System;
using System.Linq;

class CurveParameterSearch
{
    private PeriodAnalysis mGoodnessOf;
    internal CurveParameterSearch(PeriodAnalysis goodnessOf)
    {
        mGoodnessOf = goodnessOf;
    }

    /// <summary>
    /// Fits log10(a) - c*log10(d + b) and returns {a, b, c, score}, where d is the duration in
    /// minutes, or in hours when time is true. Random uses the seed from
    /// AppHelpers.GetTodayTicks(), so calls that get the same tick value draw the same samples.
    /// </summary>
    internal double[] SearchParameters(double[] y, bool time)
    {
        double[] y2, x;
        double obj;
        double[] ipars, jpars, kpars, errors;
        double error;
        int m, n;
        int Iterations = 5000;
        Random rnd = new Random(AppHelpers.GetTodayTicks());
        y2 = Y2(y);
        x = new double[y2.Length];
        // Returns null before any search when MatchesDurationCount rejects the log values.
        if (!mGoodnessOf.MatchesDurationCount(y2)) return null;

        //Average all perfect guesses
        double a = Math.Max(y[0] * 20, 0.1);
        // Starting guesses: a is twenty times the first value but at least 0.1, so y[0] = 2 gives
        // 40 and y[0] = 0.001 gives 0.1. b starts at the analysis duration and c at 0.8.
        double b = mGoodnessOf.GetDuration(time);
        double c = 0.8;

        // The starting score is the worst for the chosen measure, and round 0 replaces it
        // regardless.
        if (mGoodnessOf.showLabels) obj = 0;
        else obj = double.MaxValue;

        ipars = new double[Iterations];
        jpars = new double[Iterations];
        kpars = new double[Iterations];
        errors = new double[Iterations];

        for (int counter = 0; counter < 200; ++counter)
        {
            //Evaluate guesses
            for (m = 0; m < Iterations; ++m)
            {
                // Each candidate is drawn uniformly within half the tolerance on either side of
                // the current center: with a = 40 and a tolerance of 0.2, samples fall between 36
                // and 44.
                ipars[m] = a + a * (rnd.NextDouble() - 0.5) * mGoodnessOf.tolerance;
                jpars[m] = b + b * (rnd.NextDouble() - 0.5) * mGoodnessOf.tolerance;
                kpars[m] = c + c * (rnd.NextDouble() - 0.5) * mGoodnessOf.tolerance;

                n = mGoodnessOf.GetSelectedIndex();
                // x[0] lines up with the duration at the selected index. For example, with time
                // true, a = 40, b = 0.25, c = 0.8 and 30 minutes: log10(40) - 0.8*log10(0.5 +
                // 0.25) ≈ 1.602 + 0.100 = 1.702.
                for (; n < mGoodnessOf.durationMinutes.Length; ++n)
                {
                    if (time) x[n - mGoodnessOf.GetSelectedIndex()] = Math.Log10(ipars[m]) - kpars[m] * Math.Log10(mGoodnessOf.durationMinutes[n] / 60.0 + jpars[m]);
                    else x[n - mGoodnessOf.GetSelectedIndex()] = Math.Log10(ipars[m]) - kpars[m] * Math.Log10(mGoodnessOf.durationMinutes[n] + jpars[m]);
                }
                if (mGoodnessOf.showLabels) errors[m] = FormEventDurationAnalysis.ComputeRSquared(y2, x);
                else errors[m] = FormEventDurationAnalysis.ComputeSumSquaredError(y2, x);
            }
            //Get best values
            Best(errors, out error, out n);
            // After the first round, a new best is taken only if it beats the kept score;
            // round 0 takes its best without a comparison.
            if (counter > 0)
            {
                // obj still holds the kept score from earlier rounds and is updated only after all
                // three checks, so the parameters either all move or all stay.
                Validate(ipars, error, obj, n, ref a);
                Validate(jpars, error, obj, n, ref b);
                Validate(kpars, error, obj, n, ref c);
            }
            else
            {
                a = ipars[n];
                b = jpars[n];
                c = kpars[n];
            }
            //Store
            if (counter == 0 || (mGoodnessOf.showLabels ? error > obj : error < obj)) obj = error;
        }
        return new double[] { a, b, c, obj };
    }
    /// <summary>
    /// Runs the same search with two parameters and no duration offset, fitting log10(a) -
    /// b*log10(d). The result is {a, 0, b, score}, so the exponent sits in the third slot as it
    /// does in SearchParameters.
    /// </summary>
    internal double[] SearchParametersSimple(double[] y, bool time)
    {
        double[] y2, x;
        double obj;
        double[] ipars, jpars, errors;
        double error;
        int m, n;
        int Iterations = 5000;
        Random rnd = new Random(AppHelpers.GetTodayTicks());
        y2 = Y2(y);
        x = new double[y2.Length];
        if (!mGoodnessOf.MatchesDurationCount(y2)) return null;

        //Average all perfect guesses
        double a = Math.Max(y[0] * 20, 0.1);
        double b = 0.8;

        if (mGoodnessOf.showLabels) obj = 0;
        else obj = double.MaxValue;

        ipars = new double[Iterations];
        jpars = new double[Iterations];
        errors = new double[Iterations];

        for (int counter = 0; counter < 200; ++counter)
        {
            //Evaluate guesses
            for (m = 0; m < Iterations; ++m)
            {
                ipars[m] = a + a * (rnd.NextDouble() - 0.5) * mGoodnessOf.tolerance;
                jpars[m] = b + b * (rnd.NextDouble() - 0.5) * mGoodnessOf.tolerance;

                n = mGoodnessOf.GetSelectedIndex();
                for (; n < mGoodnessOf.durationMinutes.Length; ++n)
                {
                    if (time) x[n - mGoodnessOf.GetSelectedIndex()] = Math.Log10(ipars[m]) - jpars[m] * Math.Log10(mGoodnessOf.durationMinutes[n] / 60.0);
                    else x[n - mGoodnessOf.GetSelectedIndex()] = Math.Log10(ipars[m]) - jpars[m] * Math.Log10(mGoodnessOf.durationMinutes[n]);
                }
                if (mGoodnessOf.showLabels) errors[m] = FormEventDurationAnalysis.ComputeRSquared(y2, x);
                else errors[m] = FormEventDurationAnalysis.ComputeSumSquaredError(y2, x);
            }
            //Get best values
            Best(errors, out error, out n);
            if (counter > 0)
            {
                Validate(ipars, error, obj, n, ref a);
                Validate(jpars, error, obj, n, ref b);
            }
            else
            {
                a = ipars[n];
                b = jpars[n];
            }
            //Store
            if (counter == 0 || (mGoodnessOf.showLabels ? error > obj : error < obj)) obj = error;
        }
        return new double[] { a, 0, b, obj };
    }
    /// <summary>
    /// Copies pars[n] into par only when error strictly beats obj in the active direction; a tie
    /// keeps the old value.
    /// </summary>
    private void Validate(double[] pars, double error, double obj, int n, ref double par)
    {
        if (mGoodnessOf.showLabels)
        {
            if (error > obj) par = pars[n];
        }
        else
        {
            if (error < obj) par = pars[n];
        }
    }
    /// <summary>
    /// Returns the largest score when showLabels is set and the smallest otherwise. Comparisons are
    /// strict, so among equal scores the earliest index wins.
    /// </summary>
    private void Best(double[] errors, out double error, out int n)
    {
        error = errors[0];
        n = 0;
        for (int i = 1; i < errors.Length; ++i)
        {
            if (mGoodnessOf.showLabels)
            {
                if (errors[i] > error)
                {
                    n = i;
                    error = errors[i];
                }
            }
            else
            {
                if (errors[i] < error)
                {
                    n = i;
                    error = errors[i];
                }
            }
        }
    }
    /// <summary>
    /// Zeros map to 0 instead of negative infinity, which is the same as the log of a value of 1.
    /// </summary>
    private double[] Y2(double[] y)
    {
        var y2 = new double[y.Length];
        for (int m = 0; m < y.Length; m++)
        {
            if (y[m] == 0) y2[m] = 0;
            else y2[m] = Math.Log10(y[m]);
        }
        return y2;
    }
}
