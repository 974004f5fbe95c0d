/*
 * A note gallery item tied to a TObject target and the TNotes collection the note belongs to. It
 * draws the target's name beside the base header, writes the whole collection back to the target's
 * UserNotes, and can remove its own note from that collection.
 */
using System.Drawing;
using System.Text;
using PCSWMM;

internal class NoteItem : NoteItemBase
{
	private TObject target;

	private TNotes notes;

	/// <summary>
	/// Starts false and is not changed by this class.
	/// </summary>
	internal bool Modified;

	[System.Runtime.CompilerServices.SpecialName]
	internal TObject GetTarget()
	{
		return target;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetTarget(TObject value)
	{
		target = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal TNotes GetNotes()
	{
		return notes;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetNotes(TNotes value)
	{
		notes = value;
	}

	internal NoteItem(TNote note)
		: base(note)
	{
		Modified = false;
	}

	protected override void DrawNoteText(Graphics graphics, SolidBrush brush, Font font, Rectangle rect)
	{
		base.DrawNoteText(graphics, brush, font, rect);
		string text;
		// A null target or empty name falls back to localized string 8883.
		if (target == null)
		{
			text = null;
		}
		else
		{
			text = target.GetDisplayName();
		}
		if (string.IsNullOrEmpty(text))
		{
			text = Localizer2.GetLocalizedString("8883");
		}
		StringFormat stringFormat = new StringFormat();
		stringFormat.Alignment = StringAlignment.Near;
		// Near/Far places the name bottom-left, while the base draws the header bottom-right in
		// the same rectangle.
		stringFormat.LineAlignment = StringAlignment.Far;
		graphics.DrawString(text, font, brush, rect, stringFormat);
	}

	/// <summary>
	/// Rebuilds UserNotes from every note in list order via AppendTo, replacing the old text; does
	/// nothing without a target.
	/// </summary>
	internal void SaveNotes()
	{
		if (GetTarget() == null)
		{
			return;
		}
		StringBuilder builder = new StringBuilder();
		for (int i = 0; i < GetNotes().NoteList.Count; i++)
		{
			GetNotes().NoteList[i].AppendTo(builder);
		}
		GetTarget().UserNotes = builder.ToString();
	}

	internal bool RemoveNote()
	{
		if (GetNotes() != null && GetNote() != null)
		{
			for (int i = 0; i < GetNotes().NoteList.Count; i++)
			{
				TNote entry = GetNotes().NoteList[i];
				// Matches by Contents, Author and CreateDate values rather than by reference, and
				// removes only the first match; false when there is no collection, no note or no
				// match.
				if (GetNote().Contents == entry.Contents && GetNote().Author == entry.Author && GetNote().CreateDate == entry.CreateDate)
				{
					GetNotes().NoteList.RemoveAt(i);
					return true;
				}
			}
			return false;
		}
		return false;
	}
}
