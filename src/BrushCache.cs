/*
 * Maps numeric values to native GDI+ brush handles and colours along a layer style's colour ramp,
 * caching one entry per distinct value. Build must run first: it stores the style and alpha,
 * clears both dictionaries, and seeds them with the ramp's end colours, the middle colour when the
 * style is zoned, and a default. GetBrush and GetColor then fold or range-check a value and look
 * it up. On a miss they make the colour through CreateColor, which interpolates with Interpolate,
 * and cache it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;

/// <summary>
/// Caches native brushes and colours for values of a layer style's colour ramp.
/// </summary>
internal class BrushCache
{
    /// <summary>
    /// Keyed by the value looked up, and two-range styles use only the keys 0 and 1. GetBrush reads
    /// and writes it under a lock on this dictionary.
    /// </summary>
    private Dictionary<double, HandleRef> brushes;
    /// <summary>
    /// Returned by GetBrush for values outside the ramp; made from the style's DefaultColor, which
    /// keeps its own alpha instead of this cache's.
    /// </summary>
    private HandleRef defaultBrush;
    private Dictionary<double, Color> colors;
    private Color defaultColor;
    /// <summary>
    /// Set only by Build; GetBrush, GetColor and CreateColor read it, so they need Build to have
    /// run first.
    /// </summary>
    private LayerStyle style;
    /// <summary>
    /// Alpha applied to every colour built here, except the default and colours the style returns
    /// itself; Color.FromArgb needs it within 0–255.
    /// </summary>
    private int alpha;

    internal int BrushCount()
    {
        return brushes.Count;
    }

    internal int ColorCount()
    {
        return colors.Count;
    }

    internal BrushCache()
    {
        brushes = new Dictionary<double, HandleRef>();
        colors = new Dictionary<double, Color>();
    }

    internal void Clear()
    {
        brushes.Clear();
        colors.Clear();
    }

    /// <summary>
    /// Rebuilds both caches from scratch, so call it again whenever the style or alpha changes,
    /// since cached entries keep their old colours.
    /// </summary>
    internal void Build(int alpha, LayerStyle style, bool flag)
    {
        this.style = style;
        this.alpha = alpha;
        brushes.Clear();
        colors.Clear();
        // Runs before any of the style's colours, limits or flags are read below.
        style.BuildParams(alpha, flag);
        HandleRef brush;
        Color color;
        if (style.IsTwoRange)
        {
            color = Color.FromArgb(alpha, style.StartColor.R, style.StartColor.G, style.StartColor.B);
            brush = CellOverlayPanel.GetBrushHandle(new SolidBrush(color));
            // Two-range styles only need two brushes: key 0 for values below Scale and key 1 for
            // the rest, matching how GetBrush folds its input.
            brushes.Add(0d, brush);
            colors.Add(0d, color);
            color = Color.FromArgb(alpha, style.EndColor.R, style.EndColor.G, style.EndColor.B);
            brush = CellOverlayPanel.GetBrushHandle(new SolidBrush(color));
            brushes.Add(1d, brush);
            colors.Add(1d, color);
        }
        else
        {
            color = Color.FromArgb(alpha, style.StartColor.R, style.StartColor.G, style.StartColor.B);
            brush = CellOverlayPanel.GetBrushHandle(new SolidBrush(color));
            // The ramp starts at GetMaxValue with StartColor and ends at GetMinValue with
            // EndColor.
            brushes.Add(style.GetMaxValue(), brush);
            colors.Add(style.GetMaxValue(), color);
            // The check stops Add from throwing when both limits are equal; in that case the start
            // colour is kept.
            if (!brushes.ContainsKey(style.GetMinValue()))
            {
                color = Color.FromArgb(alpha, style.EndColor.R, style.EndColor.G, style.EndColor.B);
                brush = CellOverlayPanel.GetBrushHandle(new SolidBrush(color));
                brushes.Add(style.GetMinValue(), brush);
                colors.Add(style.GetMinValue(), color);
            }
            if (style.IsZoned)
            {
                double middle;
                // The midpoint becomes the style's Scale, which CreateColor uses to split the
                // ramp: limits 0 and 10 give 5.
                style.Scale = middle = (style.GetMinValue() + style.GetMaxValue()) / 2d;
                if (!brushes.ContainsKey(middle))
                {
                    color = Color.FromArgb(alpha, style.MidColor.R, style.MidColor.G, style.MidColor.B);
                    brush = CellOverlayPanel.GetBrushHandle(new SolidBrush(color));
                    brushes.Add(middle, brush);
                    colors.Add(middle, color);
                }
            }
        }
        SolidBrush fallbackBrush = new SolidBrush(style.DefaultColor);
        defaultColor = style.DefaultColor;
        defaultBrush = CellOverlayPanel.GetBrushHandle(fallbackBrush);
    }

    /// <summary>
    /// Two-range values fold to key 0 or 1, and other values outside the range get defaultBrush.
    /// Anything else is looked up and, on a miss, made with CreateColor and cached.
    /// </summary>
    internal HandleRef GetBrush(double value)
    {
        if (style.IsTwoRange)
        {
            if (value < style.Scale)
            {
                value = 0d;
            }
            else
            {
                value = 1d;
            }
        }
        else
        {
            // Values below GetMaxValue or above GetMinValue fall outside the ramp and take the
            // default.
            if (value < style.GetMaxValue())
            {
                return defaultBrush;
            }
            if (value > style.GetMinValue())
            {
                return defaultBrush;
            }
        }
        HandleRef brush;
        // The lock stops concurrent callers from corrupting the dictionary while it grows.
        lock (brushes)
        {
            if (!brushes.ContainsKey(value))
            {
                brush = CellOverlayPanel.GetBrushHandle(new SolidBrush(CreateColor(value)));
                // If Add throws, the error is dropped and the new brush is still returned,
                // uncached.
                try
                {
                    brushes.Add(value, brush);
                }
                catch
                {
                }
                return brush;
            }
            brushes.TryGetValue(value, out brush);
        }
        return brush;
    }

    /// <summary>
    /// Mirrors GetBrush for colours, with its own lock and the same folding and range rules.
    /// </summary>
    internal Color GetColor(double value)
    {
        if (style.IsTwoRange)
        {
            if (value < style.Scale)
            {
                value = 0d;
            }
            else
            {
                value = 1d;
            }
        }
        else
        {
            if (value < style.GetMaxValue())
            {
                return defaultColor;
            }
            if (value > style.GetMinValue())
            {
                return defaultColor;
            }
        }
        Color color;
        lock (colors)
        {
            if (!colors.ContainsKey(value))
            {
                color = CreateColor(value);
                try
                {
                    colors.Add(value, color);
                }
                catch
                {
                }
                return color;
            }
            colors.TryGetValue(value, out color);
        }
        return color;
    }

    private Color CreateColor(double value)
    {
        // When the style renders its own colours, its GetColor result is used as is, without this
        // cache's alpha.
        if (style.GetRendering())
        {
            return style.GetColor(value);
        }
        Color color;
        if (style.IsTwoRange)
        {
            if (value < style.Scale)
            {
                color = Color.FromArgb(alpha, style.StartColor.R, style.StartColor.G, style.StartColor.B);
            }
            else
            {
                color = Color.FromArgb(alpha, style.EndColor.R, style.EndColor.G, style.EndColor.B);
            }
        }
        else if (style.IsZoned)
        {
            // Zoned ramps blend in two halves: from StartColor at GetMaxValue to MidColor at
            // Scale, then from MidColor to EndColor at GetMinValue.
            if (value < style.Scale)
            {
                color = Interpolate(value, style.GetMaxValue(), style.Scale, style.StartColor, style.MidColor);
            }
            else
            {
                color = Interpolate(value, style.Scale, style.GetMinValue(), style.MidColor, style.EndColor);
            }
        }
        else
        {
            color = Interpolate(value, style.GetMaxValue(), style.GetMinValue(), style.StartColor, style.EndColor);
        }
        return color;
    }

    /// <summary>
    /// Blends each channel linearly. With from 0, to 10, value 5, fromColor red 0 and toColor red
    /// 200, ratio is 0.5 and red becomes 100. Values past either end push ratio outside 0–1, so
    /// each channel is clamped to 0–255.
    /// </summary>
    private Color Interpolate(double value, double from, double to, Color fromColor, Color toColor)
    {
        double ratio = (value - from) / (to - from);
        int red = (int)(fromColor.R + Math.Round((toColor.R - fromColor.R) * ratio, 0));
        int green = (int)(fromColor.G + Math.Round((toColor.G - fromColor.G) * ratio, 0));
        int blue = (int)(fromColor.B + Math.Round((toColor.B - fromColor.B) * ratio, 0));
        if (red < 0)
        {
            red = 0;
        }
        else if (red > 255)
        {
            red = 255;
        }
        if (green < 0)
        {
            green = 0;
        }
        else if (green > 255)
        {
            green = 255;
        }
        if (blue < 0)
        {
            blue = 0;
        }
        else if (blue > 255)
        {
            blue = 255;
        }
        return Color.FromArgb(alpha, red, green, blue);
    }
}
