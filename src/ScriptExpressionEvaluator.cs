/*
 * Turns a Python raster script into a computed raster through one IronPython engine.
 * ParseExpression must run first: ParseScript pulls out the single top-level expression, and
 * ValidateScript executes the rest of the script in a fresh scope kept in scriptScope.
 * BuildMaskLayer then loads the viewer's pixel layers, compiles the expression, and picks the
 * output extent and size from SnapMode. It builds a float output layer and runs the imports in
 * that same scope before handing everything to Execute2.
 */
using IronPython.Hosting;
using Microsoft.Scripting.Hosting;
using PCSWMM.GISUtils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TatukGIS.NDK;

// Token: 0x020000E8 RID: 232
public class ScriptExpressionEvaluator
{
	// Token: 0x04000523 RID: 1315
	private readonly ScriptEngine scriptEngine = IronPython.Hosting.Python.CreateEngine();

	// Token: 0x04000527 RID: 1319
	internal SnapModes SnapMode = SnapModes.SnapOnly;

	// Token: 0x0400052A RID: 1322
	internal readonly IList<string> Imports = new List<string>();

	// Token: 0x0400052F RID: 1327
	internal readonly IList<TGIS_LayerPixel> PixelLayers = new List<TGIS_LayerPixel>();

	// Token: 0x040004E6 RID: 1254
	private const string Indent = "    ";

	// Token: 0x040004E7 RID: 1255
	internal const string FunctionCallPattern = "\\w+\\(";

	// Token: 0x040004E8 RID: 1256
	internal const string DataFunctionCallPattern = "\\w+\\s*\\(\\s*DATA\\[\\d+?\\]\\s*(,\\s*\\d+\\s*(,\\s*(True|False)\\s*)?)?\\)";

	// Token: 0x040004E9 RID: 1257
	internal const string QuotedStringPattern = "\\\".+?\\\"(?:@\\d+)?";

	// Token: 0x040004EA RID: 1258
	internal const string AssignmentPattern = "[^=><!]=[^=]|={3,}|=\\s*$";

	// Token: 0x040004EB RID: 1259
	internal const string BitwiseOperatorPattern = "[&^|~]|<<|>>";

	// Token: 0x040004EC RID: 1260
	internal const string IsOperatorPattern = "\\Wis\\W|^is\\W|\\Wis$";

	// Token: 0x040004ED RID: 1261
	internal const string InOperatorPattern = "\\Win\\W|^in\\W|\\Win$";

	// Token: 0x040004EE RID: 1262
	internal const string DataToken = "DATA";

	// Token: 0x040004EF RID: 1263
	internal const string RelToken = "REL";

	// Token: 0x040004F0 RID: 1264
	internal const string MaskedToken = "MASKED";

	// Token: 0x040004F1 RID: 1265
	internal const string MaskToken = "Mask";

	// Token: 0x040004F2 RID: 1266
	internal const string IsNullToken = "IsNull";

	// Token: 0x040004F3 RID: 1267
	internal const string RcToken = "RC";

	// Token: 0x040004F4 RID: 1268
	internal const string NoDataToken = "NoData";

	// Token: 0x040004F7 RID: 1271
	internal static readonly char[] ParenChars = new char[]
	{
		'(',
		')'
	};

	// Token: 0x040004F8 RID: 1272
	internal static readonly char[] BracketChars = new char[]
	{
		'[',
		']'
	};

	// Token: 0x040004F9 RID: 1273
	internal static readonly string[] ArithmeticOperators = new string[]
	{
		"+",
		"-",
		"*",
		"/",
		"**",
		"%",
		"//"
	};

	// Token: 0x040004FA RID: 1274
	internal static readonly string[] ComparisonOperators = new string[]
	{
		"==",
		"!=",
		">",
		"<",
		">=",
		"<="
	};

	// Token: 0x040004FB RID: 1275
	internal static readonly string[] LogicalOperators = new string[]
	{
		"and",
		"or",
		"not"
	};

	// Token: 0x040004FC RID: 1276
	internal static readonly IDictionary<string, string> MathFunctionMap = new Dictionary<string, string>
	{
		{
			"Abs",
			"math.fabs"
		},
		{
			"ACos",
			"math.acos"
		},
		{
			"ACosH",
			"math.acosh"
		},
		{
			"ASin",
			"math.asin"
		},
		{
			"ASinH",
			"math.asinh"
		},
		{
			"ATan",
			"math.atan"
		},
		{
			"ATan2",
			"math.atan2"
		},
		{
			"ATanH",
			"math.atanh"
		},
		{
			"Ceil",
			"math.ceil"
		},
		{
			"Cos",
			"math.cos"
		},
		{
			"CosH",
			"math.cosh"
		},
		{
			"Exp",
			"math.exp"
		},
		{
			"Floor",
			"math.floor"
		},
		{
			"Int",
			"int"
		},
		{
			"Log",
			"math.log"
		},
		{
			"Log10",
			"math.log10"
		},
		{
			"Round",
			"round"
		},
		{
			"Pow",
			"math.pow"
		},
		{
			"Sin",
			"math.sin"
		},
		{
			"SinH",
			"math.sinh"
		},
		{
			"Sqrt",
			"math.sqrt"
		},
		{
			"Tan",
			"math.tan"
		},
		{
			"TanH",
			"math.tanh"
		},
		{
			"All",
			"all"
		},
		{
			"Any",
			"any"
		},
		{
			"Max",
			"max"
		},
		{
			"Min",
			"min"
		},
		{
			"Sum",
			"sum"
		}
	};

	// Token: 0x040004FD RID: 1277
	internal static readonly IDictionary<string, Type> FilterTypeMap = new Dictionary<string, Type>
	{
		{
			"Aspect",
			typeof(TGIS_DemOperationAspect)
		},
		{
			"Direction",
			typeof(FlowDirectionOperation)
		},
		{
			"FillPits",
			typeof(FillPitsOperation)
		},
		{
			"Roughness",
			typeof(TGIS_DemOperationRoughness)
		},
		{
			"Slope",
			typeof(SlopeOperation)
		},
		{
			"TPI",
			typeof(TGIS_DemOperationTPI)
		},
		{
			"Amean",
			typeof(TGIS_PixelFilterArithmeticMean)
		},
		{
			"Atmean",
			typeof(TGIS_PixelFilterAlphaTrimmedMean)
		},
		{
			"Chmean",
			typeof(TGIS_PixelFilterContraHarmonicMean)
		},
		{
			"FLMax",
			typeof(TGIS_PixelFilterMaximum)
		},
		{
			"FLMin",
			typeof(TGIS_PixelFilterMinimum)
		},
		{
			"FLSum",
			typeof(TGIS_PixelFilterSum)
		},
		{
			"Gmean",
			typeof(TGIS_PixelFilterGeometricMean)
		},
		{
			"Hmean",
			typeof(TGIS_PixelFilterHarmonicMean)
		},
		{
			"Major",
			typeof(TGIS_PixelFilterMajority)
		},
		{
			"Minor",
			typeof(TGIS_PixelFilterMinority)
		},
		{
			"Med",
			typeof(TGIS_PixelFilterMedian)
		},
		{
			"Wmean",
			typeof(TGIS_PixelFilterWeightedMean)
		},
		{
			"Wmed",
			typeof(TGIS_PixelFilterWeightedMedian)
		},
		{
			"Ypmean",
			typeof(TGIS_PixelFilterYpMean)
		}
	};

	// Token: 0x04000525 RID: 1317
	internal TGIS_LayerPixel SnapLayer;

	// Token: 0x04000526 RID: 1318
	internal TGIS_LayerVector MaskLayer;

	// Token: 0x04000528 RID: 1320
	internal bool ApplyMask;

	// Token: 0x04000529 RID: 1321
	internal double CellSize;

	// Token: 0x040004FE RID: 1278
	private ScriptScope scriptScope;

	/// <summary>
	/// Returns the script's one expression, or null with error set; any exception becomes the error
	/// message. On success the ref script holds only the remaining lines, which have already run in
	/// scriptScope, and BuildMaskLayer needs that scope.
	/// </summary>
	internal RasterExpression2 ParseExpression(ref string script, out string error)
	{
		try
		{
			RasterExpression2 expression = ParseScript(script, out error);
			if (expression == null)
			{
				return null;
			}
			// The expression's text is removed so the leftover defs, assignments and imports run
			// alone. ValidateScript treats any value they produce as a second expression.
			script = script.Replace(expression.GetExpression(), "");
			if (ValidateScript(script, out error) && expression.ValidateExpression(out error))
			{
				return expression;
			}
			return null;
		}
		catch (Exception ex)
		{
			error = ex.Message;
			return null;
		}
	}

	internal bool ValidateScript(string script, out string error)
	{
		// Every call replaces the shared scope, dropping names from earlier runs; BuildMaskLayer
		// later executes in the scope left here.
		scriptScope = scriptEngine.CreateScope();
		try
		{
			object result = scriptEngine.Execute(script, scriptScope);
			// A non-null result from Execute is reported as an extra expression; null means the
			// script ran cleanly.
			error = result == null ? null : "Script cannot contain multiple expressions.";
		}
		catch (Exception ex)
		{
			error = "<Python>: " + ex.Message;
		}
		return error == null;
	}

	/// <summary>
	/// Rebuilds PixelLayers from the main viewer's items, keeping only pixel layers whose path is
	/// non-empty.
	/// </summary>
	internal void LoadPixelLayers(FormMain formMain)
	{
		PixelLayers.Clear();
		foreach (TGIS_Layer layer in formMain.tgis_ViewerWnd_0.Items)
		{
			if (string.IsNullOrEmpty(layer.Path))
			{
				continue;
			}
			TGIS_LayerPixel pixelLayer = layer as TGIS_LayerPixel;
			if (pixelLayer != null)
			{
				PixelLayers.Add(pixelLayer);
			}
		}
	}

	/// <summary>
	/// Compiles and runs the expression, returning Execute2's raster or null with error. errorLine
	/// and errorDetail are filled only when compilation fails.
	/// </summary>
	internal TGIS_LayerPixel BuildMaskLayer(RasterExpression2 expression, out string error, out int errorLine, out string errorDetail)
	{
		errorLine = 0;
		errorDetail = null;
		if (MaskLayer == null && expression.ContainsMask())
		{
			error = "Must select a masking layer when using Mask function.";
			return null;
		}
		expression.BuildMaskCondition(MaskLayer, CellSize);
		LoadPixelLayers(AppContext.MainForm);
		// The expression holds the same list that LoadPixelLayers clears and refills on each call.
		expression.rasters = PixelLayers;
		if (!expression.Compile2(out error, out errorLine, out errorDetail))
		{
			return null;
		}
		int width;
		int height;
		// snapLayer stays SnapLayer except in None mode, and its CS is used for the output in
		// every mode.
		TGIS_LayerPixel snapLayer = SnapLayer;
		TGIS_Extent extent = TGIS_Utils.GisNoWorld();
		switch (SnapMode)
		{
			// None uses the common band layer's extent and pixel size unchanged, without snapping.
			// A null layer returns null with the error set by FindCommonBand.
			case SnapModes.None:
				snapLayer = expression.FindCommonBand(MaskLayer, out error)?.Layer;
				if (snapLayer == null)
				{
					return null;
				}
				extent = snapLayer.Extent;
				width = snapLayer.BitWidth;
				height = snapLayer.BitHeight;
				break;
			case SnapModes.SnapOnly:
				extent = SnapLayer.Extent;
				SnapExtent(snapLayer, ref extent, out width, out height);
				break;
			// Union and Intersection merge SnapLayer's extent with the extents the expression
			// gathers, then round up to whole cells of SnapLayer.
			case SnapModes.Union:
				extent = expression.GetUnionExtent(SnapLayer.Extent);
				SnapExtent(snapLayer, ref extent, out width, out height);
				break;
			case SnapModes.Intersection:
				extent = expression.GetCommonExtent(SnapLayer.Extent);
				SnapExtent(snapLayer, ref extent, out width, out height);
				break;
			default:
				throw new Exception("Invalid snap mode: " + SnapMode.ToString());
		}
		TGIS_LayerPixel output = new TGIS_LayerFLT();
		output.Build(true, snapLayer.CS, extent, width, height);
		// Runs a single import line; with Imports holding "numpy" the text is "import math; import
		// numpy; ", so math is always imported first.
		scriptEngine.Execute(Imports.Aggregate("import math; ", (current, module) => current + "import " + module + "; "), scriptScope);
		PixelRaster raster = new PixelRaster(output, true, 0);
		expression.PrepareModes(raster, MaskLayer, ApplyMask, CellSize);
		return expression.Execute2(SnapMode, raster, scriptEngine, scriptScope, out error);
	}

	/// <summary>
	/// The cell size is the layer's extent width divided by its pixel width, and it is used for
	/// both axes. The extent grows to whole cells while XMin and YMax stay fixed. Example: width
	/// 100 over 50 pixels gives cell size 2; an extent 15 wide gives ceil(7.5) = 8 columns and XMax
	/// = XMin + 16.
	/// </summary>
	private void SnapExtent(TGIS_LayerPixel layer, ref TGIS_Extent extent, out int width, out int height)
	{
		double cellSize = ExtentExtensions.Width(layer.Extent) / layer.BitWidth;
		width = (int)Math.Ceiling(ExtentExtensions.Width(extent) / cellSize);
		height = (int)Math.Ceiling(ExtentExtensions.Height(extent) / cellSize);
		extent.XMax = extent.XMin + width * cellSize;
		extent.YMin = extent.YMax - height * cellSize;
	}

	/// <summary>
	/// Reads further lines until the counts of raw '(' and ')' characters match, including any
	/// inside strings. Example: "Max(DATA[0]," counts 1 open and 0 close, so the next line
	/// "DATA[1])" is appended and the counts reach 1 and 1. Square brackets are not counted.
	/// </summary>
	internal static RasterExpression2 ReadBalancedExpression(StringReader reader, string firstLine, out string error)
	{
		error = string.Empty;
		StringBuilder builder = new StringBuilder();
		int openCount = firstLine.Count(c => c == '(');
		int closeCount = firstLine.Count(c => c == ')');
		if (closeCount > openCount)
		{
			error = "Unbalanced expression; too many ')'";
			return null;
		}
		builder.AppendLine(firstLine);
		while (openCount > closeCount)
		{
			string line = reader.ReadLine();
			if (line == null)
			{
				error = "Unbalanced expression; too many '('";
				return null;
			}
			openCount += line.Count(c => c == '(');
			closeCount += line.Count(c => c == ')');
			builder.AppendLine(line);
		}
		return new RasterExpression2(builder.ToString());
	}

	/// <summary>
	/// Returns the only top-level line that is not blank, a comment, an assignment, an import, a
	/// def or an indented def body, extended across lines by ReadBalancedExpression. Zero or two
	/// such expressions give null with an error.
	/// </summary>
	internal static RasterExpression2 ParseScript(string script, out string error)
	{
		error = string.Empty;
		RasterExpression2 expression = null;
		using (StringReader reader = new StringReader(script))
		{
			bool inFunction = false;
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				// A def body lasts only while the lines keep the four-space indent; the first
				// unindented non-blank line closes it, and tab-indented bodies are not recognised.
				inFunction = inFunction && (line.StartsWith(Indent) || string.IsNullOrWhiteSpace(line));
				// AssignmentPattern matches a lone '=' outside ==, <=, >= and !=, three or more
				// '=' in a row, or a trailing '='. So "x = 1" is skipped but "a == b" is not, and
				// any lone '=' on a line, even inside a call, skips the whole line.
				if (string.IsNullOrWhiteSpace(line) || line.StartsWith("#") || Regex.IsMatch(line, AssignmentPattern) || line.StartsWith("import ") || line.StartsWith("from "))
				{
					continue;
				}
				if (line.StartsWith("def "))
				{
					inFunction = true;
				}
				else if (!inFunction)
				{
					if (expression != null)
					{
						error = "Script may not contain multiple expressions.";
						return null;
					}
					// This reads from the same reader, so the outer loop resumes after the last
					// line the expression used.
					expression = ReadBalancedExpression(reader, line, out error);
					if (expression == null)
					{
						return null;
					}
				}
			}
		}
		if (expression == null)
		{
			error = "Script must contain an expression.";
		}
		return expression;
	}
}
