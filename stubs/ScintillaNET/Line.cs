// Stand-in for the ScintillaNET lines: a line of the editor's text, by index, ending after its
// line break. Only what the program calls.
using System.Collections;
using System.Collections.Generic;

namespace ScintillaNET
{
	public class Line
	{
		private readonly Scintilla scintilla;

		internal Line(Scintilla scintilla, int index)
		{
			this.scintilla = scintilla;
			Index = index;
		}

		public int Index { get; }

		/// <summary>Start of the line.</summary>
		public int Position => scintilla.LineStart(Index);

		/// <summary>Start of the next line: just past this line's break.</summary>
		public int EndPosition => scintilla.LineEnd(Index);

		/// <summary>Length with the line break.</summary>
		public int Length => EndPosition - Position;

		/// <summary>Text with the line break.</summary>
		public string Text => scintilla.GetTextRange(Position, Length);

		/// <summary>No lexer computes fold levels here, so no line is a fold header.</summary>
		public FoldLevelFlags FoldLevelFlags => FoldLevelFlags.None;

		/// <summary>Nothing is folded.</summary>
		public bool Expanded => true;

		public void MarkerAdd(int marker)
		{
			scintilla.SetLineMarkers(Index, scintilla.GetLineMarkers(Index) | (1u << marker));
		}

		/// <summary>Removes the marker, or all markers for -1.</summary>
		public void MarkerDelete(int marker)
		{
			scintilla.SetLineMarkers(Index, marker < 0 ? 0u : scintilla.GetLineMarkers(Index) & ~(1u << marker));
		}

		/// <summary>The markers of the line, one bit each.</summary>
		public uint MarkerGet()
		{
			return scintilla.GetLineMarkers(Index);
		}

		/// <summary>Puts the caret at the start of the line and scrolls it into view.</summary>
		public void Goto()
		{
			scintilla.GotoPosition(Position);
		}
	}

	public class LineCollection : IEnumerable<Line>
	{
		private readonly Scintilla scintilla;

		internal LineCollection(Scintilla scintilla)
		{
			this.scintilla = scintilla;
		}

		public int Count => scintilla.LineCount;

		public Line this[int index] => new Line(scintilla, System.Math.Max(0, System.Math.Min(index, Count - 1)));

		public IEnumerator<Line> GetEnumerator()
		{
			int count = Count;
			for (int i = 0; i < count; i++)
			{
				yield return new Line(scintilla, i);
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
