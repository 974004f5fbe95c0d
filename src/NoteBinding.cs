/*
 * Pairs a TObject target with its NoteItem, which starts unset.
 */
using PCSWMM;

internal class NoteBinding
{
	internal TObject Target;

	internal NoteItem Item;

	internal NoteBinding(TObject target)
	{
		Target = target;
		Item = null;
	}
}
