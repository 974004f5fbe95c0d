/*
 * Tool identifiers numbered 0 to 15 in declaration order; Unknown is last, so
 * default(GraphToolsTypes) is EditTimeseries, not Unknown.
 */
namespace PCSWMM.Enums
{
    internal enum GraphToolsTypes
    {
        EditTimeseries,
        EventAnalysis,
        TimePatternCreator,
        ScatterPlots,
        RainfallDisaggregation,
        Duration,
        FrequencyAnalysis,
        ObjectiveFn,
        ErrorFn,
        StorageFn,
        Derive,
        Audit,
        CreateTS,
        Data,
        IDF,
        Unknown
    }
}
