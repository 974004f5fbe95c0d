// Stand-in for the ScintillaNET event arguments: only the members the program reads.
using System;

namespace ScintillaNET
{
	public class CharAddedEventArgs : EventArgs
	{
		public CharAddedEventArgs(int ch)
		{
			Char = ch;
		}

		/// <summary>The character typed, as its code.</summary>
		public int Char { get; }
	}

	public class UpdateUIEventArgs : EventArgs
	{
		public UpdateUIEventArgs(UpdateChange change)
		{
			Change = change;
		}

		public UpdateChange Change { get; }
	}

	public class AutoCSelectionEventArgs : EventArgs
	{
		public AutoCSelectionEventArgs(int position, string text)
		{
			Position = position;
			Text = text;
		}

		/// <summary>Where the completed word starts.</summary>
		public int Position { get; }

		public string Text { get; }
	}

	public class MarginClickEventArgs : EventArgs
	{
		public MarginClickEventArgs(int position, int margin)
		{
			Position = position;
			Margin = margin;
		}

		/// <summary>Start of the line beside the clicked margin.</summary>
		public int Position { get; }

		public int Margin { get; }
	}

	public class ModificationEventArgs : EventArgs
	{
		public ModificationEventArgs(int position, string text)
		{
			Position = position;
			Text = text;
		}

		public int Position { get; }

		/// <summary>The text inserted or deleted.</summary>
		public string Text { get; }
	}

	public class DwellEventArgs : EventArgs
	{
		public DwellEventArgs(int position)
		{
			Position = position;
		}

		/// <summary>Position nearest the mouse, or -1 away from the text.</summary>
		public int Position { get; }
	}
}
