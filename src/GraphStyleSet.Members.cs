using System.Collections.Generic;
using Gigasoft.ProEssentials.Enums;

/// <summary>
/// Other names under which callers reach the graph style set.
/// </summary>
public partial class GraphStyleSet
{
    public ref GraphPropertiesState gstruct2_0 => ref Properties;

    public ref GraphPropertiesState selection => ref Properties;

    public ref GraphPropertiesState Titles => ref Properties;

    public List<FunctionGraph> list_0 => GraphStyles;

    public Dictionary<string, LocationStyle> dictionary_0 => LocationStyles;

    public LineType lineType_0 => DefaultLineType;

    public PointType pointType_0 => DefaultPointType;

    internal void method_0() => Reset();

    public FunctionGraph method_1(string functionName, string subtitle) => GetGraphStyle(functionName, subtitle);

    internal LocationStyle method_2(string key) => GetLocationStyle(key);

    public ref GraphPropertiesState Settings => ref Properties;

    // The key's two parts are the function name and its units (the subtitle).
    public FunctionGraph FindGraph(string functionName, string subtitle) => GetGraphStyle(functionName, subtitle);
}
