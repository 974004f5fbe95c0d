using System.Collections.Generic;
using Gigasoft.ProEssentials.Enums;

/// <summary>
/// Other names under which callers reach the graph style set.
/// </summary>
public partial class GraphStyleSet
{
    public ref GraphPropertiesState selection => ref Properties;

    public ref GraphPropertiesState Titles => ref Properties;

    public ref GraphPropertiesState Settings => ref Properties;

    // The key's two parts are the function name and its units (the subtitle).
    public FunctionGraph FindGraph(string functionName, string subtitle) => GetGraphStyle(functionName, subtitle);
}
