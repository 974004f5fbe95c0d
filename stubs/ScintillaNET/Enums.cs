// Stand-in for the ScintillaNET enumerations: only the values the program names, numbered as in
// Scintilla.
using System;

namespace ScintillaNET
{
	public enum Lexer
	{
		Container = 0,
		Python = 2,
		BlitzBasic = 66
	}

	[Flags]
	public enum AutomaticFold
	{
		None = 0,
		Show = 1,
		Click = 2,
		Change = 4
	}

	public enum FoldAction
	{
		Contract = 0,
		Expand = 1,
		Toggle = 2
	}

	[Flags]
	public enum FoldLevelFlags
	{
		None = 0,
		White = 0x1000,
		Header = 0x2000
	}

	public enum IndentView
	{
		None = 0,
		Real = 1,
		LookForward = 2,
		LookBoth = 3
	}

	public enum WhitespaceMode
	{
		Invisible = 0,
		VisibleAlways = 1,
		VisibleAfterIndent = 2
	}

	public enum MarginType
	{
		Symbol = 0,
		Number = 1,
		Back = 2
	}

	public enum MarkerSymbol
	{
		Minus = 7,
		Background = 22,
		VLine = 9,
		LCorner = 10,
		BoxPlus = 12,
		BoxPlusConnected = 13,
		BoxMinus = 14,
		BoxMinusConnected = 15,
		TCorner = 11,
		RgbaImage = 30
	}

	public enum IndicatorStyle
	{
		StraightBox = 8,
		TextFore = 17
	}

	public enum StyleCase
	{
		Mixed = 0,
		Upper = 1,
		Lower = 2
	}

	[Flags]
	public enum SearchFlags
	{
		None = 0,
		WholeWord = 2,
		MatchCase = 4,
		WordStart = 0x00100000,
		Regex = 0x00200000
	}

	[Flags]
	public enum UpdateChange
	{
		Content = 1,
		Selection = 2
	}
}
