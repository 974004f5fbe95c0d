/*
 * Holds the current graph properties and caches one FunctionGraph per function name and subtitle,
 * and one LocationStyle per location key. Entries are created and persisted the first time they
 * are asked for. Lookups read stored settings from the registry and write defaults back when none
 * are found, so later sessions see the same styles. Reset empties both caches but keeps Properties
 * and the default line and point types.
 */
using Gigasoft.ProEssentials.Enums;
using System;
using System.Collections.Generic;
using System.Drawing;

public partial class GraphStyleSet
{
    internal const string LocationsSection = "Locations";

    public GraphPropertiesState Properties;

    public List<FunctionGraph> GraphStyles;

    public Dictionary<string, LocationStyle> LocationStyles;

    public LineType DefaultLineType;

    public PointType DefaultPointType;

    public GraphStyleSet()
    {
        GraphStyles = new List<FunctionGraph>();
        // Keys compare case-insensitively, so location names differing only in case share a style.
        LocationStyles = new Dictionary<string, LocationStyle>(StringComparer.InvariantCultureIgnoreCase);
        DefaultLineType = LineType.ExtraThickSolid;
        DefaultPointType = PointType.DotSolid;
        Properties = default(GraphPropertiesState);
    }

    internal void Reset()
    {
        GraphStyles.Clear();
        LocationStyles.Clear();
    }

    /// <summary>
    /// An exact name and subtitle match wins. Failing that, a graph with the same name is replaced
    /// in the list by one for the new subtitle that inherits its method and range and is saved at
    /// once. Otherwise a new graph is added, starting as Step for the erosion function before any
    /// stored method overrides it. An empty name gives an uncached default graph.
    /// </summary>
    public FunctionGraph GetGraphStyle(string functionName, string subtitle)
    {
        if (string.IsNullOrEmpty(functionName))
        {
            return new FunctionGraph(functionName, subtitle);
        }
        for (int i = 0; i < GraphStyles.Count; i++)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(GraphStyles[i].FunctionName, functionName) && AppHelpers.EqualsIgnoreCaseTrimmed(GraphStyles[i].Subtitle, subtitle))
            {
                return GraphStyles[i];
            }
        }
        for (int i = 0; i < GraphStyles.Count; i++)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(GraphStyles[i].FunctionName, functionName))
            {
                FunctionGraph graph = new FunctionGraph(functionName, subtitle);
                graph.PlottingMethod = GraphStyles[i].PlottingMethod;
                graph.RangeMin = GraphStyles[i].RangeMin;
                graph.RangeMax = GraphStyles[i].RangeMax;
                GraphStyles[i] = graph;
                graph.SavePlottingMethod();
                return GraphStyles[i];
            }
        }
        FunctionGraph newGraph = new FunctionGraph(functionName, subtitle);
        if (functionName == ErosionLabels.GetFunctionName())
        {
            newGraph.PlottingMethod = SGraphPlottingMethod.Step;
        }
        newGraph.LoadPlottingMethod();
        GraphStyles.Add(newGraph);
        return newGraph;
    }

    /// <summary>
    /// An empty key yields an uncached default style; any other key is loaded once and then served
    /// from the cache.
    /// </summary>
    internal LocationStyle GetLocationStyle(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return new LocationStyle();
        }
        if (LocationStyles.ContainsKey(key))
        {
            LocationStyles.TryGetValue(key, out LocationStyle value);
            return value;
        }
        LocationStyle style = new LocationStyle();
        style.Key = key;
        LoadLocationStyle(style);
        LocationStyles.Add(key, style);
        return style;
    }

    private void LoadLocationStyle(LocationStyle style)
    {
        int num;
        try
        {
            if (!string.IsNullOrEmpty(style.Key))
            {
                string text = AppHelpers.ReadRegistryString("Graph", LocationsSection, style.Key, "");
                // Expects "argb,LineType,PointType", such as "-16776961,ThinSolid,Dot". The first
                // comma must follow at least one character, and a second comma must come after it.
                if (!string.IsNullOrEmpty(text) && (num = text.IndexOf(",")) > 0)
                {
                    int num2 = text.IndexOf(",", num + 1);
                    if (num2 > num)
                    {
                        style.Color = Color.FromArgb(Convert.ToInt32(text.Substring(0, num)));
                        string value = text.Substring(num + 1, num2 - num - 1);
                        style.LineType = (LineType)Enum.Parse(typeof(LineType), value);
                        value = text.Substring(num2 + 1);
                        style.PointType = (PointType)Enum.Parse(typeof(PointType), value);
                        return;
                    }
                }
            }
        }
        catch
        {
        }
        // Reached when nothing is stored, the text is malformed or parsing throws. The style then
        // takes the next palette color and the default types, and is saved so the same look
        // returns next time.
        style.Color = AppHelpers.NextPaletteColor();
        style.LineType = DefaultLineType;
        style.PointType = DefaultPointType;
        style.SaveStyle();
    }
}
