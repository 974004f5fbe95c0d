public sealed partial class FileRegistry
{
	// Selects the project's output file before its results are read.
	internal void Prepare() => UpdateSelectedIndex();
}
