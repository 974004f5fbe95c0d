internal partial class GClass301
{
	// Puts the source settings back to their start values when the project closes.
	internal void LoadDefaultSettings()
	{
		LastDocumentFolder = null;
	}
}
