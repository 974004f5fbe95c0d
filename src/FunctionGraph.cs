/*
 * Holds per-function chart settings (plotting method, value range, spacing, and a Y-axis scale
 * mode with its manual bounds) and moves them between the settings store, a ProEssentials chart
 * and other instances. Only the plotting method is persisted, under a registry key built from the
 * function name plus an optional subtitle. LoadPlottingMethod reads that key and writes the
 * current value back when nothing usable is stored. CaptureManualScale reads manual Y bounds from
 * the Pesgo axis whose label matches the display name. ApplyScale and ApplyInvertedScale push
 * ScaleType and those bounds onto a chart, and the inverted form mirrors them about zero.
 */
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using PCSWMM.Enums;
using System;

public class FunctionGraph
{
    private const string GraphStyleValue = "Graph Style";

    public string FunctionName;

    public string Subtitle;

    public SGraphPlottingMethod PlottingMethod;

    public float RangeMin;

    public float RangeMax;

    public float Spacing;

    public ScaleType ScaleType;

    public double ManualMin;

    public double ManualMax;

    /// <summary>
    /// Leaves RangeMin, RangeMax, Spacing and the manual bounds at zero.
    /// </summary>
    public FunctionGraph(string functionName, string subtitle)
    {
        FunctionName = functionName;
        Subtitle = subtitle;
        PlottingMethod = SGraphPlottingMethod.Line;
        ScaleType = ScaleType.Auto;
    }

    public FunctionGraph(string functionName, string subtitle, float rangeMin, float rangeMax)
    {
        FunctionName = functionName;
        Subtitle = subtitle;
        PlottingMethod = SGraphPlottingMethod.Line;
        RangeMin = rangeMin;
        RangeMax = rangeMax;
        Spacing = 0f;
        ScaleType = ScaleType.Auto;
    }

    /// <summary>
    /// The initializer re-applies Spacing and ScaleType, which the four-argument constructor resets
    /// to 0 and Auto, so the copy matches this instance field for field.
    /// </summary>
    public FunctionGraph Clone()
    {
        return new FunctionGraph(FunctionName, Subtitle, RangeMin, RangeMax)
        {
            PlottingMethod = PlottingMethod,
            ScaleType = ScaleType,
            ManualMax = ManualMax,
            ManualMin = ManualMin,
            Spacing = Spacing
        };
    }

    /// <summary>
    /// Copies only the plotting method and range; subtitle, spacing, scale type and manual bounds
    /// keep this instance's values.
    /// </summary>
    public void CopyFrom(FunctionGraph other)
    {
        PlottingMethod = other.PlottingMethod;
        RangeMin = other.RangeMin;
        RangeMax = other.RangeMax;
    }

    /// <summary>
    /// Builds the registry subkey: FunctionName "Flow" with Subtitle "Total" gives Functions\Flow
    /// (Total), and an empty subtitle gives Functions\Flow.
    /// </summary>
    private string GetSettingsEntry()
    {
        string text = "Functions\\" + FunctionName;
        if (!string.IsNullOrEmpty(Subtitle))
        {
            text = text + " (" + Subtitle + ")";
        }
        return text;
    }

    internal void LoadPlottingMethod()
    {
        string text = GetSettingsEntry();
        // Stays true unless a stored value parses. A null result skips parsing and an empty or
        // unknown name makes Enum.Parse throw; either way the current method is then saved, so the
        // entry exists next time.
        bool flag = true;
        try
        {
            text = AppHelpers.ReadRegistryString("Graph", text, GraphStyleValue, "");
            if (text != null)
            {
                PlottingMethod = (SGraphPlottingMethod)Enum.Parse(typeof(SGraphPlottingMethod), text);
                flag = false;
            }
        }
        catch
        {
        }
        if (flag)
        {
            SavePlottingMethod();
        }
    }

    internal void SavePlottingMethod()
    {
        // Without a function name no key is written, so such graphs keep their method only in
        // memory.
        if (!string.IsNullOrEmpty(FunctionName))
        {
            string entry = GetSettingsEntry();
            AppHelpers.WriteRegistryString("Graph", entry, GraphStyleValue, PlottingMethod.ToString());
        }
    }

    public string GetDisplayName()
    {
        string text = FunctionName;
        if (!string.IsNullOrEmpty(Subtitle))
        {
            text = text + " (" + Subtitle + ")";
        }
        return text;
    }

    public void CaptureManualScale(Pesgo pesgo)
    {
        if (pesgo == null)
        {
            return;
        }
        string text = GetDisplayName();
        int num = 0;
        // Tries axis indices up to the subset count, making each the working axis until its Y
        // label equals the display name. With no match it returns and the stored bounds are left
        // unchanged.
        while (true)
        {
            if (num < pesgo.PeData.Subsets)
            {
                pesgo.PeGrid.WorkingAxis = num;
                if (text == pesgo.PeString.YAxisLabel)
                {
                    break;
                }
                num++;
                continue;
            }
            return;
        }
        // Reads from the axis the loop left as working axis; only the maximum is rounded, to 8
        // decimals.
        ManualMin = pesgo.PeGrid.Configure.ManualMinY;
        ManualMax = Math.Round(pesgo.PeGrid.Configure.ManualMaxY, 8);
    }

    internal void ApplyScale(GraphImageCache chart)
    {
        // Auto and any other value turn manual Y scaling off; Max, Min and MinMax fix only the
        // bounds they name.
        switch (ScaleType)
        {
            case ScaleType.Max:
                chart.PeGrid.Configure.ManualScaleControlY = ManualScaleControl.Max;
                chart.PeGrid.Configure.ManualMaxY = ManualMax;
                break;
            case ScaleType.Min:
                chart.PeGrid.Configure.ManualScaleControlY = ManualScaleControl.Min;
                chart.PeGrid.Configure.ManualMinY = ManualMin;
                break;
            case ScaleType.MinMax:
                chart.PeGrid.Configure.ManualScaleControlY = ManualScaleControl.MinMax;
                chart.PeGrid.Configure.ManualMinY = ManualMin;
                chart.PeGrid.Configure.ManualMaxY = ManualMax;
                break;
            default:
                chart.PeGrid.Configure.ManualScaleControlY = ManualScaleControl.None;
                break;
        }
    }

    internal void ApplyInvertedScale(GraphImageCache chart)
    {
        // Negates and swaps the bounds for a flipped axis: MinMax with ManualMin 0 and ManualMax
        // 50 yields -50 to 0, and a fixed maximum becomes a fixed minimum.
        switch (ScaleType)
        {
            case ScaleType.Max:
                chart.PeGrid.Configure.ManualScaleControlY = ManualScaleControl.Min;
                chart.PeGrid.Configure.ManualMinY = -ManualMax;
                break;
            case ScaleType.Min:
                chart.PeGrid.Configure.ManualScaleControlY = ManualScaleControl.Max;
                chart.PeGrid.Configure.ManualMaxY = -ManualMin;
                break;
            case ScaleType.MinMax:
                chart.PeGrid.Configure.ManualScaleControlY = ManualScaleControl.MinMax;
                chart.PeGrid.Configure.ManualMinY = -ManualMax;
                chart.PeGrid.Configure.ManualMaxY = -ManualMin;
                break;
            default:
                chart.PeGrid.Configure.ManualScaleControlY = ManualScaleControl.None;
                break;
        }
    }
}
