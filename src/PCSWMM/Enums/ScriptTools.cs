/*
 * Two tool identifiers; FireFlow is zero and CurveAnalyzer one.
 */
namespace PCSWMM.Enums
{
    internal enum ScriptTools
    {
        FireFlow,
        CurveAnalyzer,
    }
}
