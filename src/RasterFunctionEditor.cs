/*
 * Builds Scintilla editors for raster calculator expressions, with keyword highlighting,
 * completion lists of function names or quoted pixel layer names, and call tips from a help table.
 * CreateEditor fills the shared completion list on first use, attaches static handlers, then
 * styles the control. Typed characters flow through OnCharAdded into ShowCallTip or
 * ShowAutoComplete. OnAutoCCompleted and OnAutoCCancelled end a quote completion, and a click
 * inside quotes reopens the layer list. All editors share the static fields, so
 * quoteCompletionLength and lastBracePosition hold state for whichever editor last raised an
 * event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PCSWMM.Scripts;
using ScintillaNET;

internal static class RasterFunctionEditor
{
	/// <summary>
	/// Value stored against each keyword by AddKeywords; BuildKeywordList passes on only the
	/// dictionary keys, so this value does not reach the completion list.
	/// </summary>
	internal const int KeywordStyle = 8;

	/// <summary>
	/// The three keyword strings are split on spaces by AddKeywords; Outside appears in both
	/// function lists and is added once because AddKeywords skips keys already present.
	/// </summary>
	private const string OperatorKeywords = "and fabs not or";

	private const string FunctionKeywords1 = "Abs ACos ACosH All Any Amean ASin ASinH Aspect ATan ATan2 ATanH Atmean Ceil Chmean Cos CosH Direction Exp FillPits FLMax FLMin FLSum Floor Gmean Hmean Inside Outside Int Intersect IsNull";

	private const string FunctionKeywords2 = "Log Log10 Major Mask Max Med Min Minor NoData Outside Pow Roughness Round Sin SinH Slope Sqrt Sum Tan TanH TPI Wmean Wmed Ypmean";

	private const string SingleArgDescription = "a raster layer name, a number, or another function (user-defined or existing).";

	private const string ListArgDescription = "a list of raster layer names, numbers, or functions (user-defined or existing).";

	private const string FocalArgDescription = "\r\nx: raster layer name\r\nn: an odd integer (optional, default 3)\r\ncheck_block_cells: a boolean flag (optional, default False). \r\n\tWhen True, check block cells location against the spatial function and do not use them if failed; \r\n\tWhen False, do not check and use all block cells even if some failed the spatial function.";

	/// <summary>
	/// Completion list of operator and function names. It stays null until the first CreateEditor
	/// call builds it, and after that every editor shares it.
	/// </summary>
	private static string autoCompleteList;

	/// <summary>
	/// Call-tip text per function name, looked up case-insensitively so abs finds the Abs entry.
	/// Keywords with no entry, such as Inside or IsNull, show no call tip, and
	/// DumpUndocumentedKeywords lists evaluator names missing here.
	/// </summary>
	private static readonly IDictionary<string, string> FunctionHelp = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
	{
		{
			"All",
			"All(x)\r\nReturn 1 if all items in x are True, otherwise return 0.\r\nx: a list of raster layer names, numbers, or functions (user-defined or existing)."
		},
		{
			"Any",
			"Any(x)\r\nReturn 1 if at least one item in x is True, otherwise return 0.\r\nx: a list of raster layer names, numbers, or functions (user-defined or existing)."
		},
		{
			"Max",
			"Max(x)\r\nReturn the maximum of all items in x.\r\nx: a list of raster layer names, numbers, or functions (user-defined or existing)."
		},
		{
			"Min",
			"Min(x)\r\nReturn the minimum of all items in x.\r\nx: a list of raster layer names, numbers, or functions (user-defined or existing)."
		},
		{
			"Sum",
			"Sum(x)\r\nReturn the sum of all items in x.\r\nx: a list of raster layer names, numbers, or functions (user-defined or existing)."
		},
		{
			"Abs",
			"Abs(x)\r\nReturn the absolute value of x.\r\nx: a raster layer name, a number, or another function (user-defined or existing)."
		},
		{
			"ACos",
			"ACos(x)\r\nReturn the arc cosine of x, in radians.\r\nx: a raster layer name, a number, or another function (user-defined or existing)."
		},
		{
			"ACosH",
			"ACosH(x)\r\nReturn the inverse hyperbolic cosine of x.\r\nx: a raster layer name, a number, or another function (user-defined or existing)."
		},
		{
			"ASin",
			"ASin(x)\r\nReturn the arc sine of x, in radians.\r\nx: a raster layer name, a number, or another function (user-defined or existing)."
		},
		{
			"ASinH",
			"ASinH(x)\r\nReturn the inverse hyperbolic sine of x.\r\nx: a raster layer name, a number, or another function (user-defined or existing)."
		},
		{
			"ATan",
			"ATan(x)\r\nReturn the arc tangent of x, in radians.\r\nx: a raster layer name, a number, or another function (user-defined or existing)."
		},
		{
			"ATan2",
			"ATan2(y, x)\r\nReturn the arc tangent of y/x, in radians.\r\nx, y: a raster layer name, a number, or another function (user-defined or existing)."
		},
		{
			"ATanH",
			"ATanH(x)\r\nReturn the inverse hyperbolic tangent of x.\r\nx: a raster layer name, a number, or another function (user-defined or existing)."
		},
		{
			"Ceil",
			"Ceil(x)\r\nReturn the ceiling of x as a float, the smallest integer value greater than or equal to x.\r\nx: a raster layer name, a number, or another function (user-defined or existing)."
		},
		{
			"Cos",
			"Cos(x)\r\nReturn the cosine of x radians.\r\nx: a raster layer name, a number, or another function (user-defined or existing)."
		},
		{
			"CosH",
			"CosH(x)\r\nReturn the hyperbolic cosine of x.\r\nx: a raster layer name, a number, or another function (user-defined or existing)."
		},
		{
			"Exp",
			"Exp(x)\r\nReturn e raised to the power x.\r\nx: a raster layer name, a number, or another function (user-defined or existing)."
		},
		{
			"fabs",
			"fabs(x)\r\nReturn the absolute value of x.\r\nx: a raster layer name, a number, or another function (user-defined or existing)."
		},
		{
			"Floor",
			"Floor(x)\r\nReturn the floor of x as a float, the largest integer value less than or equal to x.\r\nx: a raster layer name, a number, or another function (user-defined or existing)."
		},
		{
			"Int",
			"Int(x)\r\nReturn the integer of x.\r\nx: a raster layer name, a number, or another function (user-defined or existing)."
		},
		{
			"Log",
			"Log(x[, base])\r\nWith one argument, return the natural logarithm of x (to base e).\r\nWith two arguments, return the logarithm of x to the given base, calculated as log(x)/log(base).\r\nx: a raster layer name, a number, or another function (user-defined or existing)."
		},
		{
			"Log10",
			"Log10(x)\r\nReturn the base-10 logarithm of x. This is usually more accurate than log(x, 10).\r\nx: a raster layer name, a number, or another function (user-defined or existing)."
		},
		{
			"Pow",
			"Pow(x, y)\r\nReturn x raised to the power y.\r\nx, y: a raster layer name, a number, or another function (user-defined or existing)."
		},
		{
			"Round",
			"Round(x, n)\r\nReturn a number that is a rounded version of x, with the number of n decimals.\r\nx: a raster layer name, a number, or another function (user-defined or existing).\r\nn: an integer."
		},
		{
			"Sin",
			"Sin(x)\r\nReturn the sine of x radians.\r\nx: a raster layer name, a number, or another function (user-defined or existing)."
		},
		{
			"SinH",
			"SinH(x)\r\nReturn the hyperbolic sine of x.\r\nx: a raster layer name, a number, or another function (user-defined or existing)."
		},
		{
			"Sqrt",
			"Sqrt(x)\r\nReturn the square root of x.\r\nx: a raster layer name, a number, or another function (user-defined or existing)."
		},
		{
			"Tan",
			"Tan(x)\r\nReturn the tangent of x radians.\r\nx: a raster layer name, a number, or another function (user-defined or existing)."
		},
		{
			"TanH",
			"TanH(x)\r\nReturn the hyperbolic tangent of x.\r\nx: a raster layer name, a number, or another function (user-defined or existing)."
		},
		{
			"Amean",
			"Amean(x[, n][,check_block_cells])\r\nReturn a raster with each cell value equal to the arithmetic mean of the surrounding n by n cells in raster layer x.\r\nx: raster layer name\r\nn: an odd integer (optional, default 3)\r\ncheck_block_cells: a boolean flag (optional, default False). \r\n\tWhen True, check block cells location against the spatial function and do not use them if failed; \r\n\tWhen False, do not check and use all block cells even if some failed the spatial function."
		},
		{
			"Atmean",
			"Atmean(x[, n][,check_block_cells])\r\nReturn a raster with each cell value equal to the arithmetic trimmed mean of the surrounding n by n cells in raster layer x.\r\nx: raster layer name\r\nn: an odd integer (optional, default 3)\r\ncheck_block_cells: a boolean flag (optional, default False). \r\n\tWhen True, check block cells location against the spatial function and do not use them if failed; \r\n\tWhen False, do not check and use all block cells even if some failed the spatial function."
		},
		{
			"Chmean",
			"Chmean(x[, n][,check_block_cells])\r\nReturn a raster with each cell value equal to the contra-harmonic mean of the surrounding n by n cells in raster layer x.\r\nx: raster layer name\r\nn: an odd integer (optional, default 3)\r\ncheck_block_cells: a boolean flag (optional, default False). \r\n\tWhen True, check block cells location against the spatial function and do not use them if failed; \r\n\tWhen False, do not check and use all block cells even if some failed the spatial function."
		},
		{
			"Gmean",
			"Gmean(x[, n][,check_block_cells])\r\nReturn a raster with each cell value equal to the geometric mean of the surrounding n by n cells in raster layer x.\r\nx: raster layer name\r\nn: an odd integer (optional, default 3)\r\ncheck_block_cells: a boolean flag (optional, default False). \r\n\tWhen True, check block cells location against the spatial function and do not use them if failed; \r\n\tWhen False, do not check and use all block cells even if some failed the spatial function."
		},
		{
			"FLMax",
			"FLMax(x[, n][,check_block_cells])\r\nReturn a raster with each cell value equal to the maximum of the surrounding n by n cells in raster layer x.\r\nx: raster layer name\r\nn: an odd integer (optional, default 3)\r\ncheck_block_cells: a boolean flag (optional, default False). \r\n\tWhen True, check block cells location against the spatial function and do not use them if failed; \r\n\tWhen False, do not check and use all block cells even if some failed the spatial function."
		},
		{
			"FLMin",
			"FLMin(x[, n][,check_block_cells])\r\nReturn a raster with each cell value equal to the minimum of the surrounding n by n cells in raster layer x.\r\nx: raster layer name\r\nn: an odd integer (optional, default 3)\r\ncheck_block_cells: a boolean flag (optional, default False). \r\n\tWhen True, check block cells location against the spatial function and do not use them if failed; \r\n\tWhen False, do not check and use all block cells even if some failed the spatial function."
		},
		{
			"FLSum",
			"FLSum(x[, n][,check_block_cells])\r\nReturn a raster with each cell value equal to the sum of the surrounding n by n cells in raster layer x.\r\nx: raster layer name\r\nn: an odd integer (optional, default 3)\r\ncheck_block_cells: a boolean flag (optional, default False). \r\n\tWhen True, check block cells location against the spatial function and do not use them if failed; \r\n\tWhen False, do not check and use all block cells even if some failed the spatial function."
		},
		{
			"Hmean",
			"Hmean(x[, n][,check_block_cells])\r\nReturn a raster with each cell value equal to the harmonic mean of the surrounding n by n cells in raster layer x.\r\nx: raster layer name\r\nn: an odd integer (optional, default 3)\r\ncheck_block_cells: a boolean flag (optional, default False). \r\n\tWhen True, check block cells location against the spatial function and do not use them if failed; \r\n\tWhen False, do not check and use all block cells even if some failed the spatial function."
		},
		{
			"Major",
			"Major(x[, n][,check_block_cells])\r\nReturn a raster with each cell value equal to the majority of the surrounding n by n cells in raster layer x.\r\nx: raster layer name\r\nn: an odd integer (optional, default 3)\r\ncheck_block_cells: a boolean flag (optional, default False). \r\n\tWhen True, check block cells location against the spatial function and do not use them if failed; \r\n\tWhen False, do not check and use all block cells even if some failed the spatial function."
		},
		{
			"Med",
			"Med(x[, n][,check_block_cells])\r\nReturn a raster with each cell value equal to the median of the surrounding n by n cells in raster layer x.\r\nx: raster layer name\r\nn: an odd integer (optional, default 3)\r\ncheck_block_cells: a boolean flag (optional, default False). \r\n\tWhen True, check block cells location against the spatial function and do not use them if failed; \r\n\tWhen False, do not check and use all block cells even if some failed the spatial function."
		},
		{
			"Minor",
			"Minor(x[, n][,check_block_cells])\r\nReturn a raster with each cell value equal to the minority of the surrounding n by n cells in raster layer x.\r\nx: raster layer name\r\nn: an odd integer (optional, default 3)\r\ncheck_block_cells: a boolean flag (optional, default False). \r\n\tWhen True, check block cells location against the spatial function and do not use them if failed; \r\n\tWhen False, do not check and use all block cells even if some failed the spatial function."
		},
		{
			"Wmean",
			"Wmean(x[, n][,check_block_cells])\r\nReturn a raster with each cell value equal to the weighted mean of the surrounding n by n cells in raster layer x.\r\nx: raster layer name\r\nn: an odd integer (optional, default 3)\r\ncheck_block_cells: a boolean flag (optional, default False). \r\n\tWhen True, check block cells location against the spatial function and do not use them if failed; \r\n\tWhen False, do not check and use all block cells even if some failed the spatial function."
		},
		{
			"Wmed",
			"Wmed(x[, n][,check_block_cells])\r\nReturn a raster with each cell value equal to the weighted median of the surrounding n by n cells in raster layer x.\r\nx: raster layer name\r\nn: an odd integer (optional, default 3)\r\ncheck_block_cells: a boolean flag (optional, default False). \r\n\tWhen True, check block cells location against the spatial function and do not use them if failed; \r\n\tWhen False, do not check and use all block cells even if some failed the spatial function."
		},
		{
			"Ypmean",
			"Ypmean(x[, n][,check_block_cells])\r\nReturn a raster with each cell value equal to the Yp mean of the surrounding n by n cells in raster layer x.\r\nx: raster layer name\r\nn: an odd integer (optional, default 3)\r\ncheck_block_cells: a boolean flag (optional, default False). \r\n\tWhen True, check block cells location against the spatial function and do not use them if failed; \r\n\tWhen False, do not check and use all block cells even if some failed the spatial function."
		},
		{
			"Aspect",
			"Aspect(x)\r\nReturn a raster with each cell value equal to the aspect at cell in raster layer x."
		},
		{
			"Roughness",
			"Roughness(x)\r\nReturn a raster with each cell value equal to the roughness at cell in raster layer x."
		},
		{
			"TPI",
			"TPI(x)\r\nReturn a raster with each cell value equal to the topographic position index (TPI) at cell in raster layer x."
		},
		{
			"Direction",
			"Direction(x)\r\nReturn a raster with each cell value equal to the direction at cell in raster layer x."
		},
		{
			"FillPits",
			"FillPits(x)\r\nReturn a raster with all cell pits filled in raster layer x."
		},
		{
			"Slope",
			"Slope(x)\r\nReturn a raster with each cell value equal to the slope at cell in raster layer x."
		},
		{
			"Mask",
			"Mask(expr1, pexpr2)\r\nMask function, if mask condition is true, return the value of expr1; otherwise, return the value of expr2."
		}
	};

	/// <summary>
	/// Length of the text from an opening quote to the caret while a quoted layer-name list is
	/// open; 0 means none is open. It is set to 1 when a quote is typed, updated on each later
	/// character, and reset to 0 when the list is completed, cancelled or not shown.
	/// </summary>
	private static int quoteCompletionLength;

	/// <summary>
	/// Last brace position, kept between UpdateUI events and passed by reference to
	/// ScriptEditorHelper.MatchBraces.
	/// </summary>
	private static int lastBracePosition;

	/// <summary>
	/// Collects every name in the evaluator's math function and filter maps that has no
	/// FunctionHelp entry, each preceded by a line break, and writes them to the console; with none
	/// missing it writes an empty line.
	/// </summary>
	internal static void DumpUndocumentedKeywords()
	{
		string text = string.Empty;
		foreach (string text2 in ScriptExpressionEvaluator.MathFunctionMap.Keys)
		{
			bool flag = !RasterFunctionEditor.FunctionHelp.ContainsKey(text2);
			if (flag)
			{
				text = text + "\r\n" + text2;
			}
		}
		foreach (string text3 in ScriptExpressionEvaluator.FilterTypeMap.Keys)
		{
			bool flag2 = !RasterFunctionEditor.FunctionHelp.ContainsKey(text3);
			if (flag2)
			{
				text = text + "\r\n" + text3;
			}
		}
		Console.WriteLine(text);
	}

	internal static Scintilla CreateEditor(string fontName)
	{
		// The keyword list is built once and reused by every later editor.
		bool flag = RasterFunctionEditor.autoCompleteList == null;
		if (flag)
		{
			RasterFunctionEditor.BuildKeywordList();
		}
		// The ';' separator matches the separator used for both completion lists, so layer names
		// containing spaces stay single entries.
		Scintilla scintilla = new Scintilla
		{
			Lexer = Lexer.Python,
			AutoCSeparator = ';'
		};
		// Each handler delegate is created on first use and cached in HandlerCache, so every
		// editor subscribes the same static instances; the handlers act on the sender, so one
		// delegate serves all editors.
		EventHandler<UpdateUIEventArgs> eventHandler;
		if ((eventHandler = RasterFunctionEditor.HandlerCache.UpdateUiHandler) == null)
		{
			eventHandler = new EventHandler<UpdateUIEventArgs>(RasterFunctionEditor.OnUpdateUi);
			RasterFunctionEditor.HandlerCache.UpdateUiHandler = eventHandler;
		}
		scintilla.UpdateUI += eventHandler;
		EventHandler<CharAddedEventArgs> eventHandler2;
		if ((eventHandler2 = RasterFunctionEditor.HandlerCache.CharAddedHandler) == null)
		{
			eventHandler2 = new EventHandler<CharAddedEventArgs>(RasterFunctionEditor.OnCharAdded);
			RasterFunctionEditor.HandlerCache.CharAddedHandler = eventHandler2;
		}
		scintilla.CharAdded += eventHandler2;
		KeyEventHandler keyEventHandler;
		if ((keyEventHandler = RasterFunctionEditor.HandlerCache.KeyDownHandler) == null)
		{
			keyEventHandler = new KeyEventHandler(RasterFunctionEditor.OnKeyDown);
			RasterFunctionEditor.HandlerCache.KeyDownHandler = keyEventHandler;
		}
		scintilla.KeyDown += keyEventHandler;
		EventHandler<AutoCSelectionEventArgs> eventHandler3;
		if ((eventHandler3 = RasterFunctionEditor.HandlerCache.AutoCCompletedHandler) == null)
		{
			eventHandler3 = new EventHandler<AutoCSelectionEventArgs>(RasterFunctionEditor.OnAutoCCompleted);
			RasterFunctionEditor.HandlerCache.AutoCCompletedHandler = eventHandler3;
		}
		scintilla.AutoCCompleted += eventHandler3;
		EventHandler<EventArgs> eventHandler4;
		if ((eventHandler4 = RasterFunctionEditor.HandlerCache.AutoCCancelledHandler) == null)
		{
			eventHandler4 = new EventHandler<EventArgs>(RasterFunctionEditor.OnAutoCCancelled);
			RasterFunctionEditor.HandlerCache.AutoCCancelledHandler = eventHandler4;
		}
		scintilla.AutoCCancelled += eventHandler4;
		MouseEventHandler mouseEventHandler;
		if ((mouseEventHandler = RasterFunctionEditor.HandlerCache.MouseClickHandler) == null)
		{
			mouseEventHandler = new MouseEventHandler(RasterFunctionEditor.OnMouseClick);
			RasterFunctionEditor.HandlerCache.MouseClickHandler = mouseEventHandler;
		}
		scintilla.MouseClick += mouseEventHandler;
		RasterFunctionEditor.ConfigureEditor(scintilla, fontName);
		return scintilla;
	}

	/// <summary>
	/// Gathers operator and function names into a case-insensitive dictionary, which drops repeats
	/// differing only in case, and passes its keys with ';' to ScriptEditorHelper.GetKeyword, whose
	/// result becomes the completion list.
	/// </summary>
	private static void BuildKeywordList()
	{
		Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		RasterFunctionEditor.AddKeywords(RasterFunctionEditor.OperatorKeywords, dictionary);
		RasterFunctionEditor.AddKeywords(RasterFunctionEditor.FunctionKeywords1, dictionary);
		RasterFunctionEditor.AddKeywords(RasterFunctionEditor.FunctionKeywords2, dictionary);
		RasterFunctionEditor.autoCompleteList = ScriptEditorHelper.GetKeyword(";", dictionary.Keys);
	}

	/// <summary>
	/// Splits on spaces, dropping empty entries from doubled spaces, and adds each word not already
	/// present with KeywordStyle as its value.
	/// </summary>
	private static void AddKeywords(string keywords, Dictionary<string, int> target)
	{
		string[] array = keywords.Split(new char[]
		{
			' '
		}, StringSplitOptions.RemoveEmptyEntries);
		foreach (string text in array)
		{
			bool flag = !target.ContainsKey(text);
			if (flag)
			{
				target.Add(text, RasterFunctionEditor.KeywordStyle);
			}
		}
	}

	/// <summary>
	/// Shows help for the function before the caret. The last word is parsed into keywords, the
	/// last keyword without its brace is looked up, and a tip appears at the caret only when help
	/// text exists; with no keywords or no entry nothing happens.
	/// </summary>
	internal static void ShowCallTip(Scintilla editor)
	{
		string[] keywords = PythonParser.GetKeywords(ScriptEditorHelper.GetLastWord(editor), true);
		string text = null;
		bool flag = keywords.Length != 0;
		if (flag)
		{
			text = RasterFunctionEditor.GetCallTip(keywords);
		}
		bool flag2 = !string.IsNullOrEmpty(text);
		if (flag2)
		{
			editor.CallTipShow(editor.CurrentPosition, text);
		}
	}

	private static string GetCallTip(string[] keywords)
	{
		// Only the last keyword is used; ShowCallTip calls this only for a non-empty array.
		string keywordWithoutBrace = ScriptEditorHelper.GetKeywordWithoutBrace(keywords[keywords.Length - 1]);
		string result;
		// TryGetValue leaves result null for a name with no entry, which ShowCallTip treats as no
		// tip.
		RasterFunctionEditor.FunctionHelp.TryGetValue(keywordWithoutBrace, out result);
		return result;
	}

	/// <summary>
	/// Finds the text between the double quotes around position in the line. Returns false when
	/// position is past the line end, when an even number of quotes lies at or before it, or when
	/// no closing quote follows. On success, start is the index after the opening quote and end is
	/// the index of the closing quote.
	/// </summary>
	private static bool FindQuotedRange(string lineText, int position, out int start, out int end)
	{
		bool flag = false;
		bool flag2 = false;
		end = 0;
		start = 0;
		int num = 0;
		// Counts quotes up to and including position; an odd count means position is inside a
		// quoted span or on its opening quote.
		for (int i = 0; i <= position; i++)
		{
			bool flag3 = i >= lineText.Length;
			if (flag3)
			{
				return false;
			}
			bool flag4 = lineText[i] == '"';
			if (flag4)
			{
				num++;
			}
		}
		bool flag5 = num % 2 == 0;
		bool result;
		if (flag5)
		{
			result = false;
		}
		else
		{
			start = position;
			// An odd count guarantees a quote at or before position, so the backward scan stops on
			// it and moves start one past it.
			while (!flag && start >= 0)
			{
				bool flag6 = lineText[start] == '"';
				if (flag6)
				{
					flag = true;
					start++;
				}
				else
				{
					start--;
				}
			}
			// Example: in A("dem") with position 4, one quote precedes it, start goes back to
			// index 2 and becomes 3, and end scans from 5 and stops at the quote at 6, giving
			// start 3 and end 6.
			end = position + 1;
			while (!flag2 && end < lineText.Length)
			{
				bool flag7 = lineText[end] == '"';
				if (flag7)
				{
					flag2 = true;
				}
				else
				{
					end++;
				}
			}
			result = (flag && flag2);
		}
		return result;
	}

	/// <summary>
	/// Opens a completion list for the typed character. A typed quote starts a quoted layer-name
	/// list with a one-character prefix, and while one is open each further character recomputes
	/// the prefix. Otherwise the keyword list is offered when the word before the caret parses to
	/// no keyword, or to one keyword and the character is not '.'.
	/// </summary>
	private static void ShowAutoComplete(Scintilla editor, char typedChar)
	{
		bool flag = '.'.Equals(typedChar);
		string[] keywords = PythonParser.GetKeywords(ScriptEditorHelper.GetLastWord(editor), true);
		// Default prefix length; both quote branches replace it with their own count.
		int num = ScriptEditorHelper.NumCharacterEntered(editor);
		string text = null;
		bool flag2 = '"'.Equals(typedChar);
		if (flag2)
		{
			int num2 = 1;
			RasterFunctionEditor.quoteCompletionLength = 1;
			num = num2;
			text = RasterFunctionEditor.GetQuotedLayerNames(";");
		}
		else
		{
			bool flag3 = RasterFunctionEditor.quoteCompletionLength > 0;
			if (flag3)
			{
				// The prefix runs from the opening quote to the caret, so deleted characters shorten
				// it. The prefix is counted here because the word helper does not count the quote.
				Line quoteLine = editor.Lines[editor.CurrentLine];
				int caretOffset = editor.CurrentPosition - quoteLine.Position;
				// Example: in x = "ab with the caret at offset 7, the last quote before the caret
				// is at 4, so the prefix is 3, covering the quote and ab.
				int quoteOffset = caretOffset > 0 ? quoteLine.Text.LastIndexOf('"', caretOffset - 1) : -1;
				// With no quote before the caret, the previous length grows by one.
				num = (RasterFunctionEditor.quoteCompletionLength = quoteOffset >= 0 ? caretOffset - quoteOffset : RasterFunctionEditor.quoteCompletionLength + 1);
				text = RasterFunctionEditor.GetQuotedLayerNames(";");
			}
			else
			{
				bool flag4 = keywords.Length == 0 || (keywords.Length == 1 && !flag);
				if (flag4)
				{
					text = RasterFunctionEditor.autoCompleteList;
				}
			}
		}
		// A list opens only with non-empty text, a positive prefix and a character other than '.';
		// any other outcome ends quote mode so the next character is handled as normal text. An
		// empty layer list therefore opens nothing.
		bool flag5 = text != null && text.Length > 0 && num > 0 && !flag;
		if (flag5)
		{
			editor.AutoCShow(num, text);
		}
		else
		{
			RasterFunctionEditor.quoteCompletionLength = 0;
		}
	}

	/// <summary>
	/// Sorts the pixel layer names, wraps each in double quotes and joins them with separator; with
	/// no layers the result is empty, which ShowAutoComplete treats as nothing to show.
	/// </summary>
	private static string GetQuotedLayerNames(string separator = ";")
	{
		List<string> list = FormRasterCalculator.GetPixelLayerNames();
		list.Sort();
		for (int i = 0; i < list.Count; i++)
		{
			list[i] = "\"" + list[i] + "\"";
		}
		return string.Join(separator, list);
	}

	/// <summary>
	/// Hides every margin so only the text area shows, and registers the same keywords as the
	/// completion list in keyword set 0 for the lexer's highlighting.
	/// </summary>
	private static void ConfigureEditor(Scintilla editor, string fontName)
	{
		editor.ExtraAscent = LayoutHelpers.ControlGap / 2;
		ScriptEditorHelper.SetEditorStyle(editor, fontName, 10, false);
		editor.Styles[3].ForeColor = System.Drawing.Color.DarkRed;
		foreach (Margin margin in editor.Margins)
		{
			margin.Width = 0;
		}
		editor.Indicators[8].Style = IndicatorStyle.StraightBox;
		editor.Indicators[8].Under = true;
		editor.Indicators[8].ForeColor = System.Drawing.Color.Tomato;
		editor.Indicators[8].OutlineAlpha = 50;
		editor.Indicators[8].Alpha = 128;
		editor.SetKeywords(0, "and fabs not or Abs ACos ACosH All Any Amean ASin ASinH Aspect ATan ATan2 ATanH Atmean Ceil Chmean Cos CosH Direction Exp FillPits FLMax FLMin FLSum Floor Gmean Hmean Inside Outside Int Intersect IsNull Log Log10 Major Mask Max Med Min Minor NoData Outside Pow Roughness Round Sin SinH Slope Sqrt Sum Tan TanH TPI Wmean Wmed Ypmean");
	}

	/// <summary>
	/// A click inside a quoted span reopens the layer-name list there. The click point becomes a
	/// document position, then a line offset for FindQuotedRange, and the span bounds are turned
	/// back into document positions. The caret moves just after the opening quote, the list opens
	/// as if a quote had been typed, and the quoted text is selected; blank lines are skipped.
	/// </summary>
	private static void OnMouseClick(object sender, MouseEventArgs e)
	{
		Scintilla scintilla = sender as Scintilla;
		bool flag = scintilla != null;
		if (flag)
		{
			int num = scintilla.CharPositionFromPoint(e.X, e.Y);
			Line line = scintilla.Lines[scintilla.LineFromPosition(num)];
			bool flag2 = string.IsNullOrWhiteSpace(line.Text);
			if (!flag2)
			{
				int num2 = num - line.Position;
				int num3;
				int num4;
				bool flag3 = RasterFunctionEditor.FindQuotedRange(line.Text, num2, out num3, out num4);
				if (flag3)
				{
					num3 += line.Position;
					num4 += line.Position;
					scintilla.GotoPosition(num3);
					RasterFunctionEditor.ShowAutoComplete(scintilla, '"');
					scintilla.SetSelection(num4, num3);
				}
			}
		}
	}

	/// <summary>
	/// Ends quote mode, then either clears out text after a quoted name or shows the call tip for a
	/// chosen function. For a quoted name, old text left after the inserted name is deleted up to
	/// and including its closing quote. Example: inserting "elev" at offset 0 of "elev"dem") gives
	/// offset 6, the next quote at 9 and none after it, so the 4 characters dem and the quote are
	/// removed, leaving "elev").
	/// </summary>
	private static void OnAutoCCompleted(object sender, AutoCSelectionEventArgs e)
	{
		RasterFunctionEditor.quoteCompletionLength = 0;
		Scintilla scintilla = sender as Scintilla;
		bool flag = scintilla != null;
		if (flag)
		{
			try
			{
				bool flag2 = e.Text.StartsWith("\"") && e.Text.EndsWith("\"");
				if (flag2)
				{
					Line line = scintilla.Lines[scintilla.LineFromPosition(e.Position)];
					int num = e.Position + e.Text.Length - line.Position;
					int num2 = line.Text.IndexOf('"', num);
					int num3 = line.Text.IndexOf('"', num2 + 1);
					// Deletes when two more quotes follow, or when the next quote is the last one
					// on the line.
					bool flag3 = num2 < num3 || (num2 > num3 && num3 < 0);
					if (flag3)
					{
						num2 -= num;
						num += line.Position;
						scintilla.DeleteRange(num, num2 + 1);
					}
				}
				else
				{
					RasterFunctionEditor.ShowCallTip(scintilla);
				}
			}
			catch
			{
			}
		}
	}

	private static void OnAutoCCancelled(object sender, EventArgs e)
	{
		RasterFunctionEditor.quoteCompletionLength = 0;
	}

	/// <summary>
	/// Routes each typed character. With a call tip open, a quote opens the layer list, ')' or a
	/// newline closes the tip, and other characters get their matching pair inserted. Otherwise an
	/// open list is accepted when '.', '(', '[' or space is typed and that character is added after
	/// the accepted entry; then '(' shows a call tip and any other character goes to
	/// ShowAutoComplete. Quotes never go through InsertMatchedChars.
	/// </summary>
	private static void OnCharAdded(object sender, CharAddedEventArgs e)
	{
		Scintilla scintilla = sender as Scintilla;
		bool flag = scintilla != null;
		if (flag)
		{
			try
			{
				char c = (char)e.Char;
				bool flag2 = scintilla.CallTipActive;
				if (flag2)
				{
					bool flag3 = '"'.Equals(c);
					if (flag3)
					{
						RasterFunctionEditor.ShowAutoComplete(scintilla, c);
					}
					else
					{
						bool flag4 = ")\n".Contains(c);
						if (flag4)
						{
							scintilla.CallTipCancel();
						}
						ScriptEditorHelper.InsertMatchedChars(scintilla, e);
					}
				}
				else
				{
					bool flag5 = scintilla.AutoCActive && ".([ ".Contains(c);
					if (flag5)
					{
						scintilla.AutoCComplete();
						scintilla.AddText(new string(c, 1));
					}
					bool flag6 = !'"'.Equals(c);
					if (flag6)
					{
						ScriptEditorHelper.InsertMatchedChars(scintilla, e);
					}
					bool flag7 = '('.Equals(c);
					if (flag7)
					{
						RasterFunctionEditor.ShowCallTip(scintilla);
					}
					else
					{
						RasterFunctionEditor.ShowAutoComplete(scintilla, c);
					}
				}
			}
			catch
			{
			}
		}
	}

	/// <summary>
	/// Key handling is passed to FormScripts.HandleDeleteBackKey; exceptions are swallowed so a key
	/// press never throws out of the editor.
	/// </summary>
	private static void OnKeyDown(object sender, KeyEventArgs e)
	{
		try
		{
			Scintilla scintilla = sender as Scintilla;
			bool flag = scintilla != null;
			if (flag)
			{
				FormScripts.HandleDeleteBackKey(scintilla, e);
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Runs brace matching on every UI update, keeping the last brace position in the shared static
	/// field.
	/// </summary>
	private static void OnUpdateUi(object sender, UpdateUIEventArgs e)
	{
		try
		{
			Scintilla scintilla = sender as Scintilla;
			bool flag = scintilla != null;
			if (flag)
			{
				ScriptEditorHelper.MatchBraces(scintilla, ref RasterFunctionEditor.lastBracePosition);
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Holds one delegate instance per handler, so CreateEditor creates each handler only once.
	/// </summary>
	private static class HandlerCache
	{
		public static EventHandler<UpdateUIEventArgs> UpdateUiHandler;

		public static EventHandler<CharAddedEventArgs> CharAddedHandler;

		public static KeyEventHandler KeyDownHandler;

		public static EventHandler<AutoCSelectionEventArgs> AutoCCompletedHandler;

		public static EventHandler<EventArgs> AutoCCancelledHandler;

		public static MouseEventHandler MouseClickHandler;
	}
}
