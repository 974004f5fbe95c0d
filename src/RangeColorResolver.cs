/*
 * Maps a numeric value to a color from a vector section's render settings, which hold a primary
 * and an extended range, each with start and end colors and a zone count. ComputeRangeColor
 * normalizes both ranges and tests whether the value falls inside them within a small relative
 * tolerance. It then picks a range, optionally moves to a log10 scale, and hands off to
 * InterpolateColor for a linear blend. Every other outcome returns the render's default color.
 */
using System;
using System.Drawing;
using TatukGIS.NDK;
using TatukGIS.RTL;

internal class RangeColorResolver
{
    internal static Color ComputeRangeColor(TGIS_ParamsSectionVector section, double value, int alpha)
    {
        bool outOfRange = false;
        TGIS_ParamsRender render = section.Render;
        Color colorDefault = ConversionExtensions.ToDrawingColor(render.ColorDefault);
        // The tolerance scales with the widest span: a primary range of 0..100 gives 1E-10, so
        // values a hair past either end still count as inside.
        double tolerance = 0.0;
        double minValue;
        double maxValue;
        // The ends are swapped when given in reverse, so minValue never exceeds maxValue in the
        // comparisons below.
        if (render.MinVal < render.MaxVal)
        {
            minValue = render.MinVal;
            maxValue = render.MaxVal;
            tolerance = Math.Max(tolerance, (maxValue - minValue) / 1E+12);
        }
        else
        {
            maxValue = render.MinVal;
            minValue = render.MaxVal;
            tolerance = Math.Max(tolerance, (maxValue - minValue) / 1E+12);
        }
        double minValueEx;
        double maxValueEx;
        if (render.MinValEx < render.MaxValEx)
        {
            minValueEx = render.MinValEx;
            maxValueEx = render.MaxValEx;
            tolerance = Math.Max(tolerance, (maxValueEx - minValueEx) / 1E+15);
        }
        else
        {
            maxValueEx = render.MinValEx;
            minValueEx = render.MaxValEx;
            tolerance = Math.Max(tolerance, (maxValueEx - minValueEx) / 1E+15);
        }
        if (minValue > maxValue)
        {
            outOfRange = true;
        }
        else if (minValueEx > maxValueEx)
        {
            outOfRange = true;
        }
        // Without a render expression no range coloring is attempted and the default color is
        // returned.
        if (!string.IsNullOrEmpty(render.Expression))
        {
            try
            {
                double lowerBound;
                double upperBound;
                // The overall window is the primary range when its zone count is nonzero,
                // otherwise the extended range. It is widened to cover both ranges when the
                // extended zone count is nonzero.
                if (render.Zones != 0)
                {
                    lowerBound = minValue;
                    upperBound = maxValue;
                }
                else
                {
                    lowerBound = minValueEx;
                    upperBound = maxValueEx;
                }
                if (render.ZonesEx != 0)
                {
                    lowerBound = Math.Min(lowerBound, minValueEx);
                    upperBound = Math.Max(upperBound, maxValueEx);
                }
                double current = value;
                if (current < lowerBound)
                {
                    outOfRange = true;
                }
                if (!outOfRange && IsAtLeast(current, lowerBound, tolerance) && IsAtMost(current, upperBound, tolerance))
                {
                    bool useExRange;
                    double sign;
                    int zones;
                    // A value inside the primary range always uses it, even when its zone count is
                    // zero, which then yields the default color. Any other value uses the extended
                    // range, even one lying in a gap between the two ranges.
                    if (IsAtMost(minValue, current, tolerance) && IsAtMost(current, maxValue, tolerance))
                    {
                        // sign is 1 only when both ends are positive and -1 otherwise, so an
                        // all-negative range such as -100..-10 can still be log-scaled, giving
                        // bounds 2 and 1.
                        if (maxValue > 0.0 && minValue > 0.0)
                        {
                            sign = 1.0;
                        }
                        else
                        {
                            sign = -1.0;
                        }
                        zones = render.Zones;
                        useExRange = false;
                        // A negative zone count selects a log10 scale. When the ends differ in
                        // sign, both bounds become the same huge value, and equal bounds make
                        // InterpolateColor return the default color.
                        if (zones < 0)
                        {
                            if (maxValue * sign > 0.0 && minValue * sign > 0.0)
                            {
                                lowerBound = __Global.Log10(minValue * sign);
                                upperBound = __Global.Log10(maxValue * sign);
                            }
                            else
                            {
                                lowerBound = 1.7E+308;
                                upperBound = 1.7E+308;
                            }
                        }
                        else
                        {
                            lowerBound = minValue;
                            upperBound = maxValue;
                        }
                    }
                    else
                    {
                        if (maxValueEx > 0.0 && minValueEx > 0.0)
                        {
                            sign = 1.0;
                        }
                        else
                        {
                            sign = -1.0;
                        }
                        zones = render.ZonesEx;
                        useExRange = true;
                        if (zones < 0)
                        {
                            if (maxValueEx * sign > 0.0 && minValueEx * sign > 0.0)
                            {
                                lowerBound = __Global.Log10(minValueEx * sign);
                                upperBound = __Global.Log10(maxValueEx * sign);
                            }
                            else
                            {
                                lowerBound = 1.7E+308;
                                upperBound = 1.7E+308;
                            }
                        }
                        else
                        {
                            lowerBound = minValueEx;
                            upperBound = maxValueEx;
                        }
                    }
                    // Only the sign of the zone count is used: zero keeps the default color, and
                    // the blend is continuous instead of stepped into bands.
                    if (zones != 0)
                    {
                        try
                        {
                            if (zones < 0)
                            {
                                if (current * sign > 0.0)
                                {
                                    current = __Global.Log10(current * sign);
                                }
                                else
                                {
                                    // A value on the wrong side of zero for the log scale becomes
                                    // -307, far outside any bound, so each channel ends up clamped
                                    // at one end of the color ramp.
                                    current = -307.0;
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // If the log step throws, the value falls back to the lower bound,
                            // which yields the start color.
                            current = lowerBound;
                        }
                        colorDefault = RangeColorResolver.InterpolateColor(current, useExRange, render, upperBound, lowerBound, alpha);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        return colorDefault;
    }

    private static bool IsAtMost(double value, double limit, double tolerance)
    {
        return limit > value - tolerance;
    }

    private static bool IsAtLeast(double value, double limit, double tolerance)
    {
        return value > limit - tolerance;
    }

    /// <summary>
    /// Blends each channel linearly from the start color at minValue to the end color at maxValue,
    /// then rounds and clamps to 0..255. Example: range 0..100 with red going from 0 to 200 and
    /// value 25 gives red 50. Value 15 against an extended range 20..30 with the same reds gives
    /// -100, which is clamped to 0.
    /// </summary>
    private static Color InterpolateColor(double value, bool useExRange, TGIS_ParamsRender render, double maxValue, double minValue, int alpha)
    {
        int startR;
        int startG;
        int startB;
        int endR;
        int endG;
        int endB;
        if (!useExRange)
        {
            startR = (int)render.StartColor.R;
            startG = (int)render.StartColor.G;
            startB = (int)render.StartColor.B;
            endR = (int)render.EndColor.R;
            endG = (int)render.EndColor.G;
            endB = (int)render.EndColor.B;
        }
        else
        {
            startR = (int)render.StartColorEx.R;
            startG = (int)render.StartColorEx.G;
            startB = (int)render.StartColorEx.B;
            endR = (int)render.EndColorEx.R;
            endG = (int)render.EndColorEx.G;
            endB = (int)render.EndColorEx.B;
        }
        Color result;
        if (maxValue != minValue)
        {
            int blue = (int)(Math.Round((value - minValue) * (double)(endB - startB) / (maxValue - minValue)) + (double)startB);
            int green = (int)(Math.Round((value - minValue) * (double)(endG - startG) / (maxValue - minValue)) + (double)startG);
            int red = (int)(Math.Round((value - minValue) * (double)(endR - startR) / (maxValue - minValue)) + (double)startR);
            if (blue > 255)
            {
                blue = 255;
            }
            if (blue < 0)
            {
                blue = 0;
            }
            if (green > 255)
            {
                green = 255;
            }
            if (green < 0)
            {
                green = 0;
            }
            if (red > 255)
            {
                red = 255;
            }
            if (red < 0)
            {
                red = 0;
            }
            // Color.FromArgb throws for an alpha outside 0..255; the caller's catch then leaves
            // the default color in place.
            result = Color.FromArgb(alpha, red, green, blue);
        }
        else
        {
            // Equal bounds cannot be interpolated, so the default color is returned without the
            // requested alpha.
            result = ConversionExtensions.ToDrawingColor(render.ColorDefault);
        }
        return result;
    }
}
