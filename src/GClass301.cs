/// <summary>
/// The source settings AnalysisState keeps as Options and FormMain hands out through
/// GetSourceSettings. No file reads or sets any of its members.
/// </summary>
internal partial class GClass301
{
}
