// Stand-in for the TatukGIS engine: the global helper functions of TatukGIS.NDK and TatukGIS.RTL
// under one name in the global namespace. Files that import both namespaces name "__Global"
// alone; a type of the global namespace is found before the imported ones, so the name is not
// ambiguous there, and it offers the functions of both. Only what the program calls.
using TatukGIS.NDK;

/// <summary>
/// Forwards each call, with its arguments unchanged, to the same-named static member of
/// TatukGIS.RTL.__Global (string, number, variant and drawing helpers) or of TatukGIS.NDK.__Global
/// (extents, coordinate-system units, resources, labels), and returns that member's result. The two
/// constants copy NDK values at compile time. The class holds no state and adds no checks, so null,
/// empty or out-of-range input fares exactly as it does in the member it calls.
/// </summary>
public static class __Global
{
	public static bool CharInSet(char c, RemObjects.Elements.System.Set<char> set)
	{
		return TatukGIS.RTL.__Global.CharInSet(c, set);
	}

	public static int CompareText(string a, string b)
	{
		return TatukGIS.RTL.__Global.CompareText(a, b);
	}

	public static string Copy(string text, int index, int count)
	{
		return TatukGIS.RTL.__Global.Copy(text, index, count);
	}

	public static string DotFloatToStr(double value)
	{
		return TatukGIS.RTL.__Global.DotFloatToStr(value);
	}

	public static double DotStrToFloat(string text)
	{
		return TatukGIS.RTL.__Global.DotStrToFloat(text);
	}

	public static string FloatToStr(double value)
	{
		return TatukGIS.RTL.__Global.FloatToStr(value);
	}

	public static string Format(string format, object[] args)
	{
		return TatukGIS.RTL.__Global.Format(format, args);
	}

	public static string Format(string format, string a, string b, string c, string d)
	{
		return TatukGIS.RTL.__Global.Format(format, a, b, c, d);
	}

	public static void FreeObjectNotNil(object value)
	{
		TatukGIS.RTL.__Global.FreeObjectNotNil(value);
	}

	public static bool IsStringEmpty(string text)
	{
		return TatukGIS.RTL.__Global.IsStringEmpty(text);
	}

	public static double Log10(double value)
	{
		return TatukGIS.RTL.__Global.Log10(value);
	}

	public static char LowCase(char c)
	{
		return TatukGIS.RTL.__Global.LowCase(c);
	}

	public static char UpCase(char c)
	{
		return TatukGIS.RTL.__Global.UpCase(c);
	}

	public static string UpperCase(string text)
	{
		return TatukGIS.RTL.__Global.UpperCase(text);
	}

	public static int Max(int a, int b)
	{
		return TatukGIS.RTL.__Global.Max(a, b);
	}

	public static long Max(long a, long b)
	{
		return TatukGIS.RTL.__Global.Max(a, b);
	}

	public static double Max(double a, double b)
	{
		return TatukGIS.RTL.__Global.Max(a, b);
	}

	public static int MulDiv(int number, int numerator, int denominator)
	{
		return TatukGIS.RTL.__Global.MulDiv(number, numerator, denominator);
	}

	public static System.Drawing.Point Point(int x, int y)
	{
		return TatukGIS.RTL.__Global.Point(x, y);
	}

	public static int Pos(string sub, string text)
	{
		return TatukGIS.RTL.__Global.Pos(sub, text);
	}

	public static System.Drawing.Rectangle Rect(int left, int top, int right, int bottom)
	{
		return TatukGIS.RTL.__Global.Rect(left, top, right, bottom);
	}

	public static System.Drawing.RectangleF RectF(float left, float top, float right, float bottom)
	{
		return TatukGIS.RTL.__Global.RectF(left, top, right, bottom);
	}

	public static long RoundS(double value)
	{
		return TatukGIS.RTL.__Global.RoundS(value);
	}

	public static long TruncS(double value)
	{
		return TatukGIS.RTL.__Global.TruncS(value);
	}

	public static bool SameValue(double a, double b, double epsilon)
	{
		return TatukGIS.RTL.__Global.SameValue(a, b, epsilon);
	}

	public static void SetLengthStr(ref string text, int length)
	{
		TatukGIS.RTL.__Global.SetLengthStr(ref text, length);
	}

	public static int StrToInt(string text)
	{
		return TatukGIS.RTL.__Global.StrToInt(text);
	}

	public static string Trim(string text)
	{
		return TatukGIS.RTL.__Global.Trim(text);
	}

	public static object Unassigned()
	{
		return TatukGIS.RTL.__Global.Unassigned();
	}

	public static bool VarIsEmpty(object value)
	{
		return TatukGIS.RTL.__Global.VarIsEmpty(value);
	}

	public static bool VarIsNull(object value)
	{
		return TatukGIS.RTL.__Global.VarIsNull(value);
	}

	public static string VarToString(object value)
	{
		return TatukGIS.RTL.__Global.VarToString(value);
	}

	public static System.Drawing.Color WinFormsColor(TatukGIS.NDK.TGIS_Color color)
	{
		return TatukGIS.RTL.__Global.WinFormsColor(color);
	}

	public static System.Drawing.Text.FontCollection FontCollection => TatukGIS.RTL.__Global.FontCollection;

	public static TGIS_CSUnitsList CSUnitsList()
	{
		return TatukGIS.NDK.__Global.CSUnitsList();
	}

	public static string _rsrc(int id)
	{
		return TatukGIS.NDK.__Global._rsrc(id);
	}

	public static TGIS_Extent GisExtent(double xmin, double ymin, double xmax, double ymax)
	{
		return TatukGIS.NDK.__Global.GisExtent(xmin, ymin, xmax, ymax);
	}

	public static TGIS_Extent GisMaxExtent(TGIS_Extent a, TGIS_Extent b)
	{
		return TatukGIS.NDK.__Global.GisMaxExtent(a, b);
	}

	public static bool GisContainExtent(TGIS_Extent a, TGIS_Extent b)
	{
		return TatukGIS.NDK.__Global.GisContainExtent(a, b);
	}

	public static bool GisIsSameExtent(TGIS_Extent a, TGIS_Extent b)
	{
		return TatukGIS.NDK.__Global.GisIsSameExtent(a, b);
	}

	public static bool GisIsValidExtent(TGIS_Extent e)
	{
		return TatukGIS.NDK.__Global.GisIsValidExtent(e);
	}

	public static bool GisIsMetricSystem()
	{
		return TatukGIS.NDK.__Global.GisIsMetricSystem();
	}

	public static string GisExpandLabel(string text, TGIS_Shape shape)
	{
		return TatukGIS.NDK.__Global.GisExpandLabel(text, shape);
	}

	public const int GIS_RS_BUSY_SAVE = TatukGIS.NDK.__Global.GIS_RS_BUSY_SAVE;

	public const int GIS_RS_ERR_SERVER_ERROR = TatukGIS.NDK.__Global.GIS_RS_ERR_SERVER_ERROR;
}
