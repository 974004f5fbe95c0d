internal partial class GClass301
{
	// The folder FormFixPOI offers first for relinking documents; null until a source sets it.
	internal string LastDocumentFolder;
}
