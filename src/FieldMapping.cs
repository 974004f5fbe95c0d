/*
 * Pairs a legacy field name with its replacement for the layer field migration, and also carries
 * cubic interpolation helpers that never touch those names. FillKernelWeights turns a fractional
 * sample position into three weights that sum to one through CubicKernel, and ThresholdWeightedSum
 * applies such weights to a run of values, filling gaps and out-of-range positions from the last
 * usable value.
 */
using System;
using System.Diagnostics;

[DebuggerDisplay("{OldName} - {NewName}")]
internal class FieldMapping
{
    internal string OldName;

    internal string NewName;

    internal FieldMapping(string oldName, string newName)
    {
        this.OldName = oldName;
        this.NewName = newName;
    }

    /// <summary>
    /// Writes one weight per index from start up to end (exclusive) into weights from slot 0, with
    /// 0 for indices below zero, then forces the weights to sum to 1, so weights needs at least
    /// three slots. Example: start 2, end 5, position 3.25 gives 0, 0.84375, 0.15625, and with end
    /// inside lastIndex slot 2 becomes 1 - 0 - 0.84375 = 0.15625.
    /// </summary>
    internal void FillKernelWeights(int start, int end, ref float[] weights, double position, int lastIndex)
    {
        int index = 0;
        for (int i = start; i < end; i++)
        {
            if (i < 0)
            {
                weights[index] = 0f;
            }
            else
            {
                weights[index] = this.CubicKernel((float)(position - (double)i));
            }
            index++;
        }
        // Past lastIndex the third weight is zeroed and slot 0 takes 1 minus slot 1.
        if (end <= lastIndex)
        {
            weights[2] = 1f - weights[0] - weights[1];
            return;
        }
        weights[2] = 0f;
        weights[0] = 1f - weights[1];
    }

    /// <summary>
    /// Returns 2|d|^3 - 3|d|^2 + 1 for |d| below 1 and 0 otherwise, so d = 0 gives 1 and d = 0.5 or
    /// -0.5 gives 0.5.
    /// </summary>
    internal float CubicKernel(float distance)
    {
        float value = (float)System.Math.Abs((double)distance);
        if (value < 1f)
        {
            value = (float)((2.0 * (double)value - 3.0) * (double)value * (double)value + 1.0);
        }
        else
        {
            value = 0f;
        }
        return value;
    }

    /// <summary>
    /// Sums weights[k] * value over indices first through last inclusive, taking weights in order
    /// from slot 0. Out-of-range indices and values not above zero reuse the last usable value; if
    /// that is unusable too, the result becomes zero, and a negative sum is also raised to zero.
    /// Example: values {2, 0, 4} with weights {0.2, 0.5, 0.3} give 0.4 + 1.0 + 1.2 = 2.6.
    /// </summary>
    internal float ThresholdWeightedSum(int first, int last, int lastIndex, float[] values, float[] weights)
    {
        float initial = 0f;
        float result = 0f;
        float threshold = initial;
        int weightIndex = 0;
        float sum = 0f;
        bool missing = false;
        int lastValid = (first > 0) ? first : 0;
        if (threshold <= 0f)
        {
            int i = first;
            int endExclusive = last + 1;
            while (i != endExclusive)
            {
                if (i < 0)
                {
                    if (values[lastValid] > threshold)
                    {
                        sum += weights[weightIndex] * values[lastValid];
                    }
                    else
                    {
                        missing = true;
                    }
                }
                else if (i > lastIndex)
                {
                    if (values[lastValid] > threshold)
                    {
                        sum += weights[weightIndex] * values[lastValid];
                    }
                    else
                    {
                        missing = true;
                    }
                }
                else if (values[i] > threshold)
                {
                    sum += weights[weightIndex] * values[i];
                    lastValid = i;
                }
                else if (values[lastValid] > threshold)
                {
                    sum += weights[weightIndex] * values[lastValid];
                }
                else
                {
                    missing = true;
                }
                weightIndex++;
                i++;
            }
        }
        else
        {
            int j = first;
            int endExclusive2 = last + 1;
            while (j != endExclusive2)
            {
                if (j < 0)
                {
                    if (values[lastValid] < threshold)
                    {
                        sum += weights[weightIndex] * values[lastValid];
                    }
                    else
                    {
                        missing = true;
                    }
                }
                else if (j > lastIndex)
                {
                    if (values[lastValid] < threshold)
                    {
                        sum += weights[weightIndex] * values[lastValid];
                    }
                    else
                    {
                        missing = true;
                    }
                }
                else if (values[j] < threshold)
                {
                    sum += weights[weightIndex] * values[j];
                    lastValid = j;
                }
                else if (values[lastValid] < threshold)
                {
                    sum += weights[weightIndex] * values[lastValid];
                }
                else
                {
                    missing = true;
                }
                weightIndex++;
                j++;
            }
        }
        if (missing)
        {
            sum = threshold;
        }
        else if (sum < result)
        {
            sum = result;
        }
        return sum;
    }
}
