public partial class RadarDataManager
{
	// Only cleared by the resets (ResetToDefaults, StopAndReset); no code reads them, so their
	// type is not known and they are kept as plain references.
	private object plotSettings;

	private object currentProject;
}
