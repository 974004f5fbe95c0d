/*
 * Holds the contour level settings for a raster-to-contour run and turns them into an array of
 * contour values. The interval mode picks one of three sources: a fixed step, a count of
 * intervals, or a typed list of values. The step and the count are applied either over a range
 * stored by SetValueRange or over a pixel layer returned by the layer provider. TryValidate checks
 * the setting that the current mode needs and then recomputes Intervals, which ValuesText also
 * reads back.
 */
using System;
using PCSWMM.Scripts;

internal class ContourSettings
{
    private string valuesText;

    private double minimumValue;

    private double maximumValue;

    private double intervalSize = 1.0;

    private int numberOfIntervals = 5;

    private double[] intervals;

    private string intervalMode = "IntervalSize";

    /// <summary>
    /// The default provider reports success with no layer, so the ForSize and ForCount
    /// recalculations use the stored minimum and maximum, which stay 0 until SetValueRange is
    /// called.
    /// </summary>
    internal LayerPixelDelegate layerPixelProvider = NoLayerPixel;

    public double IntervalSize
    {
        get
        {
            return intervalSize;
        }
        set
        {
            intervalSize = value;
        }
    }

    public int NumberOfIntervals
    {
        get
        {
            return numberOfIntervals;
        }
        set
        {
            numberOfIntervals = value;
        }
    }

    public string ValuesText
    {
        get
        {
            // Once Intervals holds values, they take precedence over the stored text, so after
            // parsing the getter returns the parsed list joined with a comma and a space.
            if (Intervals != null && Intervals.Length != 0)
            {
                return string.Join(", ", Intervals);
            }
            return valuesText;
        }
        set
        {
            // Comparing against the getter rather than the field means that assigning the text
            // already shown does nothing. A null or empty value is stored but does not clear
            // Intervals, so the getter keeps returning the previous list while that list is
            // non-empty.
            if (ValuesText != value)
            {
                valuesText = value;
                if (!string.IsNullOrEmpty(valuesText))
                {
                    Intervals = FormContours.ParseValueList(valuesText).ToArray();
                }
            }
        }
    }

    public double[] Intervals
    {
        get
        {
            return intervals;
        }
        set
        {
            intervals = value;
        }
    }

    public string IntervalMode
    {
        get
        {
            return intervalMode;
        }
        set
        {
            // Validation runs before assignment, so the field only changes after ValidateBasedOn
            // returns.
            PyRasterToContour.ValidateBasedOn(value);
            intervalMode = value;
        }
    }

    private static bool NoLayerPixel(bool fallback, out TatukGIS.NDK.TGIS_LayerPixel layer)
    {
        layer = null;
        return true;
    }

    internal void RecalculateIntervalsForSize(double size)
    {
        // When the provider returns false, Intervals is left as it was; a null layer falls back to
        // the stored value range.
        if (layerPixelProvider(fallback: false, out var layer))
        {
            if (layer == null)
            {
                Intervals = PyRasterToContour.CalculateIntervals(minimumValue, maximumValue, size);
            }
            else
            {
                Intervals = PyRasterToContour.CalculateIntervals(layer, size);
            }
        }
    }

    internal void RecalculateIntervalsForCount(int count)
    {
        if (layerPixelProvider(fallback: false, out var layer))
        {
            if (layer == null)
            {
                Intervals = PyRasterToContour.CalculateIntervals(minimumValue, maximumValue, count);
            }
            else
            {
                Intervals = PyRasterToContour.CalculateIntervals(layer, count);
            }
        }
    }

    internal void SetValueRange(double minimum, double maximum)
    {
        minimumValue = minimum;
        maximumValue = maximum;
    }

    /// <summary>
    /// Unlike the ForSize and ForCount methods, this always uses the stored range and never the
    /// layer provider. Any other mode, or Values mode with empty text, leaves Intervals unchanged.
    /// </summary>
    internal void RecalculateIntervals()
    {
        if (IntervalMode == "IntervalSize")
        {
            Intervals = PyRasterToContour.CalculateIntervals(minimumValue, maximumValue, IntervalSize);
        }
        else if (IntervalMode == "NumberOfIntervals")
        {
            Intervals = PyRasterToContour.CalculateIntervals(minimumValue, maximumValue, NumberOfIntervals);
        }
        else if (IntervalMode == "Values" && !string.IsNullOrEmpty(ValuesText))
        {
            Intervals = FormContours.ParseValueList(ValuesText).ToArray();
        }
    }

    internal bool TryValidate(Action<string> reportError)
    {
        PyRasterToContour.ValidateBasedOn(IntervalMode);
        switch (IntervalMode)
        {
            case "IntervalSize":
                // For example, an IntervalSize of 0 reports "IntervalSize = 0: " followed by the
                // localized message, and returns false before any recalculation.
                if (IntervalSize <= 0.0)
                {
                    reportError("IntervalSize = " + IntervalSize + ": " + Localizer2.GetLocalizedString("4792"));
                    return false;
                }
                break;
            case "NumberOfIntervals":
                if (NumberOfIntervals <= 0)
                {
                    reportError("NumberOfIntervals = " + NumberOfIntervals + ": " + Localizer2.GetLocalizedString("4792"));
                    return false;
                }
                break;
            case "Values":
                // Values mode checks the already parsed array, not the text. RecalculateIntervals
                // below then reparses ValuesText, which at that point returns the joined
                // Intervals.
                if (Intervals == null || Intervals.Length == 0)
                {
                    reportError(Localizer2.GetLocalizedString("1801"));
                    return false;
                }
                break;
        }
        RecalculateIntervals();
        return true;
    }

    internal delegate bool LayerPixelDelegate(bool fallback, out TatukGIS.NDK.TGIS_LayerPixel layer);
}
