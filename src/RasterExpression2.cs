/*
 * Evaluates a user-written raster algebra expression cell by cell, turning it into a Python-style
 * lambda that runs in a hosted script engine. Set the expression text through a constructor or
 * LoadFromFile, and check it with ValidateExpression. BuildMaskCondition must run before Compile2,
 * because Compile2 expands Mask calls with the condition text. Compile2 rewrites quoted layer
 * references into DATA[n], RC calls into REL[n] and IsNull calls into NoData comparisons, filling
 * the raster, offset and null-sensitivity tables. PrepareModes then fills the per-cell phase grid,
 * and Execute2 applies filters, optionally resamples every raster onto the output grid, and
 * evaluates the lambda for each column in parallel into the output band.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Scripting.Hosting;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

internal class RasterExpression2
{
    /// <summary>
    /// One RC() reference: the key of a raster in dataRasters and the offsets subtracted from the
    /// current column and row. For example, RC(DATA[0], 1, 0) at column 10 reads column 9 of raster
    /// 0.
    /// </summary>
    private struct BandReference
    {
        internal int BandIndex;
        internal int OffsetX;
        internal int OffsetY;
    }

    private string expression = string.Empty;

    /// <summary>
    /// Rewritten script text. Null means "not compiled": SetExpression and every failed Compile2
    /// step set it to null, and Execute2 refuses to run while it is null.
    /// </summary>
    private string compiledExpression = string.Empty;

    /// <summary>
    /// Keyed by the n in DATA[n]. Compile2 adds keys from 0 upward, and Execute2 appends filter
    /// results at key Count, so keys stay contiguous and arrays sized Count can be indexed by them.
    /// </summary>
    private Dictionary<int, PixelRaster> dataRasters = new Dictionary<int, PixelRaster>();

    /// <summary>
    /// True means a NoData cell in that raster makes the whole output cell NoData. IsNull() sets it
    /// to false so the expression receives the raw NoData value and can test it.
    /// </summary>
    private Dictionary<int, bool> nullSensitive = new Dictionary<int, bool>();

    /// <summary>
    /// Entry i backs the script's REL[i]. Compile2 clears and refills it.
    /// </summary>
    private List<BandReference> relativeReferences = new List<BandReference>();

    /// <summary>
    /// Per-cell class from PixelRaster.ClassifyAgainstVector, indexed [column, row]. Each cell's
    /// value is passed to the lambda as MASKED.
    /// </summary>
    private PhaseKind[,] phases;

    private string label;
    internal IList<TGIS_LayerPixel> rasters;

    /// <summary>
    /// Python condition text inserted into every expanded Mask call. It stays empty until
    /// BuildMaskCondition sets it.
    /// </summary>
    private string maskCondition = string.Empty;

    internal string GetLabel() => label;

    private void SetLabel(string value) => label = value;

    /// <summary>
    /// A case-insensitive substring test, so any identifier containing "Mask" also counts.
    /// </summary>
    public bool ContainsMask() => (expression != null && expression.IndexOf("Mask", StringComparison.OrdinalIgnoreCase) >= 0) || (compiledExpression != null && compiledExpression.IndexOf("Mask", StringComparison.OrdinalIgnoreCase) >= 0);

    internal string GetExpression() => expression;

    /// <summary>
    /// Resets compiledExpression to null so Execute2 refuses to run until Compile2 runs again, and
    /// drops the compiled raster table. A null value throws on Trim.
    /// </summary>
    private void SetExpression(string value)
    {
        expression = value.Trim();
        compiledExpression = null;
        dataRasters.Clear();
    }

    internal RasterExpression2()
        : this(string.Empty, string.Empty)
    { }

    internal RasterExpression2(string expressionText)
        : this(expressionText, string.Empty)
    { }

    internal RasterExpression2(string expressionText, string labelText)
    {
        SetLabel(labelText);
        SetExpression(expressionText);
    }

    public override string ToString() => GetLabel();

    /// <summary>
    /// Does nothing when the file is missing. The label is set from the file name before reading,
    /// so it changes even if reading then fails, and an empty file keeps the previous expression.
    /// Errors are shown in a dialog, not thrown.
    /// </summary>
    internal void LoadFromFile(string path)
    {
        if (!File.Exists(path))
            return;
        try
        {
            SetLabel(Path.GetFileNameWithoutExtension(path));
            StringBuilder sb = new StringBuilder();
            using (var sr = new StreamReader(path, AppHelpers.DefaultEncoding(), false))
            {
                string line = null;
                while ((line = sr.ReadLine()) != null)
                    sb.AppendLine(line);
            }
            if (sb.Length > 0)
                SetExpression(sb.ToString().TrimEnd());
        }
        catch (Exception x)
        {
            AppHelpers.ShowErrorDialog(x, null);
        }
    }

    /// <summary>
    /// Overwrites the file with the expression text followed by a newline. LoadFromFile trims that
    /// newline away again.
    /// </summary>
    internal void SaveToFile(string path)
    {
        try
        {
            using (var sw = new StreamWriter(path, false, AppHelpers.DefaultEncoding()))
                sw.WriteLine(GetExpression());
        }
        catch (Exception x)
        {
            AppHelpers.ShowErrorDialog(x, null);
        }
    }

    internal void Rename(string name) => SetLabel(name);

    /// <summary>
    /// Folds the given extent with each compiled raster's extent through GisMaxExtent. With no
    /// compiled rasters it returns the input unchanged, so it is only meaningful after Compile2.
    /// </summary>
    internal TGIS_Extent GetUnionExtent(TGIS_Extent extent) => dataRasters.Values.Select(raster => raster.Extent).Aggregate(
        extent, 
        new Func<TGIS_Extent, TGIS_Extent, TGIS_Extent>(TGIS_Utils.GisMaxExtent)
        );

    /// <summary>
    /// Same fold using GisCommonExtent, narrowing the given extent to the area shared with every
    /// compiled raster.
    /// </summary>
    internal TGIS_Extent GetCommonExtent(TGIS_Extent extent) => dataRasters.Values.Select(raster => raster.Extent).Aggregate(extent, new Func<TGIS_Extent, TGIS_Extent, TGIS_Extent>(TGIS_Utils.GisCommonExtent));

    /// <summary>
    /// Purely textual checks that reject Python operators this evaluator does not support. They
    /// return the first failure found in error and true when none apply.
    /// </summary>
    internal bool ValidateExpression(out string error)
    {
        error = null;
        if (GetExpression().Length == 0)
        {
            error = "Expression cannot be empty.";
            return false;
        }
        if (Regex.IsMatch(GetExpression(), @"[&^|~]|<<|>>"))
        {
            error = "Expression cannot include bitwise operations.";
            return false;
        }
        // Needs a non-word character or a string edge on both sides, so " is " matches but
        // "IsNull" or "this" do not. The match is case-sensitive.
        if (Regex.IsMatch(GetExpression(), @"\Wis\W|^is\W|\Wis$"))
        {
            error = "Expression cannot include identity operations ('is', 'is not').";
            return false;
        }
        if (Regex.IsMatch(GetExpression(), @"\Win\W|^in\W|\Win$"))
        {
            error = "Expression cannot include membership operations ('in', 'not in').";
            return false;
        }
        // Only the counts are compared, not their order. For example, "((a)" gives a balance of 1
        // and reports too many '('.
        int parenBalance = CountBalance('(', ')');
        if (parenBalance != 0)
        {
            error = "Unbalanced expression; too " + ((parenBalance > 0) ? "many '('" : "many ')'");
            return false;
        }
        int bracketBalance = CountBalance('[', ']');
        if (bracketBalance != 0)
        {
            error = "Unbalanced expression; too " + ((bracketBalance > 0) ? "many '['" : "many ']'");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Uses the first compiled raster as the reference and checks that the mask and every other
    /// raster match it. It needs a non-empty dataRasters, which a successful Compile2 guarantees,
    /// and ValidateMatch supplies the error text on mismatch.
    /// </summary>
    internal PixelRaster FindCommonBand(TGIS_LayerVector maskLayer, out string error)
    {
        error = null;
        PixelRaster first = dataRasters.First().Value;
        TGIS_CSCoordinateSystem cs = first.CS;
        if (maskLayer != null && maskLayer.CS != cs)
        {
            error = "Mask coordinate system does not match source CS";
            return null;
        }
        foreach (PixelRaster v in dataRasters.Values.Skip(1))
        {
            if (!first.ValidateMatch(v, out error))
                return null;
        }
        return first;
    }

    /// <summary>
    /// Bounds are strict, so NaN and values at or beyond the float range are rejected. Execute2
    /// writes NoData for those.
    /// </summary>
    private bool IsValidFloat(double value) => !Double.IsNaN(value) && value < (double)float.MaxValue && value > (double)float.MinValue;

    /// <summary>
    /// Ordinal, case-sensitive comparison against the layer name.
    /// </summary>
    private Func<TGIS_LayerPixel, bool> MatchesName(string name) => (layer) => name.Equals(layer.Name);

    /// <summary>
    /// Case-insensitive lookup in ScriptExpressionEvaluator.MathFunctionMap.
    /// </summary>
    private Func<KeyValuePair<string, string>, bool> MatchesKey(string key) => (pair) => key.Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase);

    /// <summary>
    /// Case-insensitive lookup in ScriptExpressionEvaluator.FilterTypeMap.
    /// </summary>
    private Func<KeyValuePair<string, Type>, bool> MatchesTypeKey(string key) => (pair) => key.Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase);

    /// <summary>
    /// Returns opening minus closing characters. Positive means unclosed openers.
    /// </summary>
    private int CountBalance(char openChar, char closeChar)
    {
        int openCount = 0;
        int closeCount = 0;
        string text = GetExpression();
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (c == openChar)
                openCount++;
            else if (c == closeChar)
                closeCount++;
        }
        return openCount - closeCount;
    }

    /// <summary>
    /// Looks only at the first case-insensitive "Mask". It counts as a call only when optional
    /// spaces or tabs and then '(' follow. For "Mask (a)", start is 0 and argumentStart is 6. If
    /// that first occurrence is not a call, both outputs stay -1.
    /// </summary>
    private void FindMaskCall(string text, out int start, out int argumentStart)
    {
        argumentStart = -1;
        start = -1;
        int num = text.IndexOf("Mask", StringComparison.CurrentCultureIgnoreCase);
        if (num >= 0)
        {
            int i;
            for (i = num + "Mask".Length; i < text.Length; i++)
            {
                if (text[i] != ' ' && text[i] != '\t')
                    break;
            }
            if (i < text.Length && text[i] == '(')
            {
                start = num;
                argumentStart = i + 1;
            }
        }
    }

    /// <summary>
    /// Rewrites one Mask(a, b) call into a Python conditional, expands masks nested in its
    /// arguments, then recurses on the whole text until no Mask call is left.
    /// </summary>
    internal void ExpandMasks(ref string text)
    {
        // Depth starts at 1 because the opening '(' is already consumed. The loop leaves end one
        // past the matching ')'.
        int num = 1;
        FindMaskCall(text, out int start, out int end);
        if (start < 0)
            return;
        while (num > 0)
        {
            if (end >= text.Length)
                break;
            switch (text[end])
            {
                case '(':
                    num++;
                    break;
                case ')':
                    num--;
                    break;
            }
            end++;
        }
        string call = text.Substring(start, end - start);
        string[] array = new string[] { "", "" };
        num = 0;
        int index = 0;
        // Starts after the four letters of "Mask". ')' lowers the depth before the copy check and
        // '(' raises it after, so the outer parentheses are never copied. A comma at depth 1 moves
        // on to the second argument. For "Mask(A, B)", the pieces are "A" and " B".
        for (int i = 4; i < call.Length; i++)
        {
            if (call[i] == ')')
                num--;
            if (num == 1 && call[i] == ',')
                index++;
            else if (num > 0)
                array[index] += call[i].ToString();
            if (call[i] == '(')
                num++;
        }
        if (num != 0)
            throw new Exception("Unbalanced mask function.");
        ExpandMasks(ref array[0]);
        ExpandMasks(ref array[1]);
        // With no second argument, cells outside the mask give None (no data).
        string replacement = "((" + array[0].Trim() + ") if " + maskCondition + " else (" + (array[1].Trim().Length > 0 ? array[1].Trim() : "None") + "))";
        // Replace swaps every identical copy of the call at once. The recursive call then finds
        // the next different one.
        text = text.Replace(call, replacement);
        ExpandMasks(ref text);
    }

    /// <summary>
    /// A null layer leaves the current condition unchanged. The condition must be set before
    /// Compile2, because ExpandMasks copies it into the compiled text.
    /// </summary>
    internal void BuildMaskCondition(TGIS_LayerVector maskLayer, double buffer)
    {
        if (maskLayer == null)
            return;
        // PixelRaster.ClassifyPoint classes a cell inside a polygon 1 and one on an arc 2.
        if (maskLayer.DefaultShapeType == TGIS_ShapeType.Polygon && buffer == 0.0)
            maskCondition = string.Format("{0}=={1}", "MASKED", 1);
        else
            maskCondition = string.Format("{0}>={1}", "MASKED", 1);
    }

    /// <summary>
    /// Renders the viewer's current contents over the target extent into a new FLT grid layer with
    /// the target's width, using the layer format's first sub-format and 96 dpi.
    /// </summary>
    private TGIS_LayerPixel ExportToRaster(TGIS_ViewerWnd viewer, PixelRaster target)
    {
        TGIS_Extent extent = target.Extent;
        TGIS_LayerPixel layer = new TGIS_LayerFLT();
        TGIS_LayerPixelSubFormat subFormat = layer.Capabilities[0];
        layer.Build(null, true, viewer.CS, extent, target.Width, 0, subFormat);
        new TGIS_PixelExportManager(layer).ExportFrom(viewer, new TGIS_ViewerBmp(), extent, 96);
        return layer;
    }

    /// <summary>
    /// Reopens the layer from its file when one exists, so the viewer holds its own instance;
    /// otherwise it adds the source object itself. Closing first leaves this layer alone in the
    /// viewer. The layer gets its own CS back while the viewer takes the output CS, so the export
    /// is reprojected onto the output grid.
    /// </summary>
    private void LoadIntoViewer(TGIS_ViewerWnd viewer, TGIS_LayerPixel source, TGIS_CSCoordinateSystem viewerCS)
    {
        TGIS_Layer tGIS_Layer;
        string path = source.Path;
        TGIS_CSCoordinateSystem cS = source.CS;
        if (path != null && File.Exists(path))
            tGIS_Layer = TGIS_Utils.GisCreateLayer(Path.GetFileNameWithoutExtension(path), path);
        else
            tGIS_Layer = source;
        viewer.Close();
        viewer.Add(tGIS_Layer);
        // Works on the instance the viewer holds after Add, found by name.
        tGIS_Layer = VectorLayerExtensions.FindLayerByName(viewer, tGIS_Layer.Name);
        tGIS_Layer.CS = cS;
        if (!tGIS_Layer.Active)
            tGIS_Layer.Active = true;
        viewer.CS = viewerCS;
        viewer.FullExtent();
        ViewerExtensions.InvalidateMapSafe(viewer);
    }

    /// <summary>
    /// Handles matches from last to first, so each match index stays valid while the text is cut
    /// back and the result is built by prepending. For "a(b(" with pattern \w+\(, "b(" at index 2
    /// is replaced before "a(" at index 0.
    /// </summary>
    private string ReplaceMatches(string text, string pattern, Func<string, string> replacer)
    {
        List<Match> list = SortMatchesDescending(Regex.Matches(text, pattern));
        if (list == null || list.Count == 0)
            return text;
        StringBuilder stringBuilder = new StringBuilder();
        for (int i = 0; i < list.Count; i++)
        {
            string value = replacer(list[i].Value);
            stringBuilder.Insert(0, text.Substring(list[i].Index + list[i].Length));
            stringBuilder.Insert(0, value);
            text = text.Substring(0, list[i].Index);
        }
        stringBuilder.Insert(0, text);
        text = stringBuilder.ToString();
        return text;
    }

    /// <summary>
    /// Returns null for no matches. Otherwise it returns the matches sorted by Index descending,
    /// using a pairwise swap sort.
    /// </summary>
    private List<Match> SortMatchesDescending(MatchCollection matches)
    {
        if (matches == null || matches.Count == 0)
            return null;
        List<Match> list = new List<Match>();
        foreach (Match match in matches)
            list.Add(match);
        for (int i = 0; i < list.Count - 1; i++)
        {
            for (int j = i + 1; j < list.Count; j++)
            {
                if (list[j].Index > list[i].Index)
                {
                    Match match2 = list[j];
                    list[j] = list[i];
                    list[i] = match2;
                }
            }
        }
        return list;
    }

    /// <summary>
    /// The order matters. Masks are expanded first so quoted references inside Mask arguments are
    /// also converted. Function names are mapped next, then quoted layers become DATA[n], and RC
    /// and IsNull are rewritten last because they must already see DATA[n]. rasterCount gets the
    /// number of distinct layer references, and lastLayerName gets the last one found.
    /// </summary>
    internal bool Compile2(out string error, out int rasterCount, out string lastLayerName)
    {
        rasterCount = 0;
        lastLayerName = null;
        if (rasters == null)
        {
            error = "Must load Rasters before calling Compile()";
            return false;
        }
        // Expects the rewritten form RC(DATA[n], x, y) with signed integer offsets.
        string rcPattern = @"RC\(\s*DATA\[\d+\]\s*,\s*-?\d+\s*,\s*-?\d+\s*\)";
        string isNullPattern = @"IsNull\(DATA\[\d+\]\)";
        compiledExpression = GetExpression();
        relativeReferences.Clear();
        ExpandMasks(ref compiledExpression);
        // Every word directly followed by '(' goes through MapFunctionName.
        compiledExpression = ReplaceMatches(compiledExpression, @"\w+\(", new Func<string, string>(MapFunctionName));
        int num = 0;
        // Matches a quoted layer name, optionally followed by @band. The lazy quantifier turns "a"
        // + "b" into two matches rather than one.
        IEnumerator enumerator = Regex.Matches(compiledExpression, "\\\".+?\\\"(?:@\\d+)?").GetEnumerator();
        {
            while (enumerator.MoveNext())
            {
                Match match = (Match)enumerator.Current;
                string layerPath = match.Value;
                // The matches come from the text before any replacement. Replace already swaps
                // every copy of a reference, so a later identical match is skipped, and each
                // distinct reference gets exactly one DATA index.
                if (!compiledExpression.Contains(layerPath))
                    continue;
                layerPath = AppHelpers.StripQuotes(layerPath);
                int band = 0;
                // For "\"dem\"@2", the layer name is dem and band is 2. Without an @, band stays 0
                // and no range check is made.
                int index = layerPath.IndexOf('@');
                if (index > 0)
                {
                    band = int.Parse(layerPath.Substring(index + 1));
                    layerPath = layerPath.Substring(0, index);
                }
                // SingleOrDefault throws if two loaded rasters share the name.
                TGIS_LayerPixel tGIS_LayerPixel = rasters.SingleOrDefault<TGIS_LayerPixel>(MatchesName(layerPath));
                if (tGIS_LayerPixel == null)
                {
                    error = "Raster not found: " + match.Value;
                    compiledExpression = null;
                    return false;
                }
                if (index > 0 && (band < 1 || band > tGIS_LayerPixel.BandsCount))
                {
                    error = "Invalid band argument: " + match.Value + "; band out of bounds";
                    compiledExpression = null;
                    return false;
                }
                dataRasters[num] = new PixelRaster(tGIS_LayerPixel, false, band);
                nullSensitive[num] = true;
                lastLayerName = AppHelpers.StripQuotes(match.Value);
                compiledExpression = compiledExpression.Replace(match.Value, string.Format("{0}[{1}]", "DATA", num++));
            }
        }
        rasterCount = num;
        enumerator = Regex.Matches(compiledExpression, rcPattern).GetEnumerator();
        {
            while (enumerator.MoveNext())
            {
                Match match2 = (Match)enumerator.Current;
                // Takes the DATA index from the second piece of the bracket split and the x and y
                // offsets from the remainder.
                string[] array = match2.Value.Split(ScriptExpressionEvaluator.BracketChars);
                if (!int.TryParse(array[1], out int result) || !dataRasters.TryGetValue(result, out PixelRaster raster))
                {
                    error = match2.Value + " is not a valid RC() call.";
                    compiledExpression = null;
                    return false;
                }
                // Splitting the remainder on commas and ')' must leave exactly two pieces.
                // int.TryParse accepts the surrounding whitespace.
                string[] array2 = array[2].Split(",)".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (array2.Length != 2)
                {
                    error = "RC() requires 2 arguments.";
                    compiledExpression = null;
                    return false;
                }
                if (!int.TryParse(array2[0], out int result2))
                {
                    error = array2[0].Trim() + " is invalid 'x' parameter.";
                    compiledExpression = null;
                    return false;
                }
                if (!int.TryParse(array2[1], out int result3))
                {
                    error = array2[1].Trim() + " is invalid 'y' parameter.";
                    compiledExpression = null;
                    return false;
                }
                // The REL index equals the list count before Add, so REL[i] lines up with
                // relativeReferences[i].
                compiledExpression = compiledExpression.Replace(match2.Value, string.Format("{0}[{1}]", "REL", relativeReferences.Count));
                relativeReferences.Add(new BandReference
                {
                    BandIndex = result,
                    OffsetX = result2,
                    OffsetY = result3
                });
            }
        }
        enumerator = Regex.Matches(compiledExpression, isNullPattern).GetEnumerator();
        {
            while (enumerator.MoveNext())
            {
                Match match3 = (Match)enumerator.Current;
                if (!int.TryParse(match3.Value.Split(ScriptExpressionEvaluator.BracketChars)[1], out int result) || !dataRasters.TryGetValue(result, out PixelRaster raster))
                {
                    error = match3.Value + " is not a valid IsNull() call.";
                    compiledExpression = null;
                    return false;
                }
                // For a raster whose NoData is -9999, IsNull(DATA[0]) becomes "(DATA[0] ==
                // -9999)". Clearing null sensitivity lets that NoData value reach the expression,
                // so the comparison can be true.
                compiledExpression = compiledExpression.Replace(match3.Value, string.Format(CultureInfo.InvariantCulture, "({0}[{1}] == {2})", "DATA", result, raster.NoData));
                nullSensitive[result] = false;
            }
        }
        // An expression with no quoted layer reference cannot be evaluated.
        if (!dataRasters.Any())
        {
            error = "Expression must contain at least one raster.";
            compiledExpression = null;
            return false;
        }
        error = string.Empty;
        return true;
    }

    /// <summary>
    /// Must run before Execute2, because Execute2 indexes phases for every output cell and passes
    /// phases to filters.
    /// </summary>
    internal void PrepareModes(PixelRaster band, TGIS_LayerVector maskLayer, bool inside, double buffer)
    {
        phases = band.ClassifyAgainstVector(maskLayer, inside, buffer);
    }

    /// <summary>
    /// band is the output raster and defines the grid. The result is band.Layer, or null with error
    /// set when preconditions, a filter argument or the trial evaluation fail.
    /// </summary>
    internal TGIS_LayerPixel Execute2(PCSWMM.GISUtils.SnapModes snapMode, PixelRaster band, ScriptEngine scriptEngine, ScriptScope scriptScope, out string error)
    {
        TGIS_LayerPixel tGIS_LayerPixel = null;
        if (rasters == null)
        {
            error = "Must load Rasters before calling Execute()";
            return tGIS_LayerPixel;
        }
        if (compiledExpression == null)
        {
            error = "Must compile expression before calling Execute()";
            return tGIS_LayerPixel;
        }
        if (TGIS_Utils.GisIsEmptyExtent(band.Extent))
        {
            error = "Empty output extent.";
            return tGIS_LayerPixel;
        }
        error = string.Empty;
        // Counts finished columns. The polling loop below reads it to drive progress.
        int completedRows = 0;
        Action progressAction = () => completedRows++;
        int errorCount = 0;
        object errorLock = new object();
        ParallelOptions parallelOptions = new ParallelOptions
        {
            MaxDegreeOfParallelism = Environment.ProcessorCount
        };
        // Substitutes the output band's NoData value, in invariant format, for every literal
        // "NoData" in the text.
        compiledExpression = compiledExpression.Replace("NoData", band.NoData.ToString(CultureInfo.InvariantCulture));
        // Matches a mapped filter call on one raster: name(DATA[n]), optionally followed by an
        // integer block size and a True/False flag.
        IEnumerator enumerator = Regex.Matches(compiledExpression, "\\w+\\s*\\(\\s*DATA\\[\\d+?\\]\\s*(,\\s*\\d+\\s*(,\\s*(True|False)\\s*)?)?\\)").GetEnumerator();
        {
            while (enumerator.MoveNext())
            {
                Match match = (Match)enumerator.Current;
                // For "F(DATA[0], 5, True)", this yields "F", "DATA[0]", " 5" and " True".
                string[] array = match.Value.Split(",()".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                Type type = ScriptExpressionEvaluator.FilterTypeMap.SingleOrDefault<KeyValuePair<string, Type>>(MatchesTypeKey(array[0])).Value;
                // Names not in FilterTypeMap stay in the text for the script engine to handle.
                if (type == null)
                    continue;
                int num = ParseDataIndex(array[1]);
                // The block size defaults to 3. int.Parse throws on a non-numeric size, and even
                // sizes are rejected.
                int num2 = 3;
                if (array.Length > 2)
                {
                    num2 = int.Parse(array[2]);
                    if (num2 % 2 == 0)
                    {
                        error = array[0] + "(): BlockSize must be odd interger.";
                        return null;
                    }
                }
                PhaseKind mode = PhaseKind.Option0;
                if (array.Length > 3 && array[3].Trim() == "True")
                    mode = PhaseKind.Option1;
                object obj = Activator.CreateInstance(type, new object[0]);
                // The new result goes in at the next free key, keeping the keys contiguous.
                int count = dataRasters.Count;
                if (obj is TGIS_PixelFilterAbstract pixelFilter)
                {
                    // BlockSize is set through a private property, by reflection.
                    AppHelpers.SetPrivatePropertyValue(pixelFilter, "BlockSize", pixelFilter.GetType(), num2);
                    dataRasters[count] = dataRasters[num].ApplyWithThreshold(new PixelFilterOperation(pixelFilter), mode, phases);
                    nullSensitive[count] = true;
                }
                else if (obj is TGIS_DemOperation demOperation)
                {
                    if (array.Length > 2)
                        throw new Exception(array[0] + "() does not accept a block size argument.");
                    DemGenerationOperation demGeneration = new DemGenerationOperation(demOperation);
                    dataRasters[count] = demGeneration.CreateTempRaster(dataRasters[num].Layer);
                    nullSensitive[count] = true;
                    demGeneration.Apply();
                }
                else
                {
                    if (!(obj is RasterOperation operation))
                        throw new Exception("FATAL: Unrecognized filter/op type: " + array[0] + "()");
                    if (array.Length > 2)
                        throw new Exception(array[0] + "() does not accept a block size argument.");
                    dataRasters[count] = operation.CreateTempRaster(dataRasters[num].Layer);
                    nullSensitive[count] = true;
                    operation.Apply();
                }
                // The call is replaced by a plain reference to the new raster, so the lambda just
                // reads its cells.
                compiledExpression = compiledExpression.Replace(match.Value, string.Format("{0}[{1}]", "DATA", count));
            }
        }
        // Only rasters the final text references are locked. The row loop skips unlocked ones, so,
        // for example, a filter's input that is no longer referenced is never read.
        foreach (KeyValuePair<int, PixelRaster> keyValuePair in dataRasters)
        {
            if (compiledExpression.Contains(string.Format("{0}[{1}]", "DATA", keyValuePair.Key)))
                keyValuePair.Value.AcquireLock();
        }
        // A nonzero snap mode resamples every raster onto the output grid by rendering it through
        // an off-screen viewer. IsNull comparisons are rewritten to each resampled raster's NoData
        // value.
        if (snapMode != 0)
        {
            Dictionary<int, PixelRaster> dictionary = new Dictionary<int, PixelRaster>();
            using (TGIS_ViewerWnd tGIS_ViewerWnd = new TGIS_ViewerWnd())
            {
                foreach (KeyValuePair<int, PixelRaster> keyValuePair2 in dataRasters)
                {
                    PixelRaster source = dataRasters[keyValuePair2.Key];
                    LoadIntoViewer(tGIS_ViewerWnd, source.Layer, band.CS);
                    TGIS_LayerPixel exported = ExportToRaster(tGIS_ViewerWnd, band);
                    dictionary[keyValuePair2.Key] = new PixelRaster(exported, false, source.pixelLockMode);
                    string oldValue = string.Format(CultureInfo.InvariantCulture, "({0}[{1}] == {2})", "DATA", keyValuePair2.Key, source.NoData);
                    string newValue = string.Format(CultureInfo.InvariantCulture, "({0}[{1}] == {2})", "DATA", keyValuePair2.Key, dictionary[keyValuePair2.Key].NoData);
                    compiledExpression = compiledExpression.Replace(oldValue, newValue);
                }
            }
            foreach (KeyValuePair<int, PixelRaster> t in dictionary)
            {
                // Each original raster's lock is released before its resampled replacement takes
                // the key and is locked.
                if (dataRasters[t.Key].IsLocked)
                    dataRasters[t.Key].ReleaseLock();
                dataRasters[t.Key] = t.Value;
                dataRasters[t.Key].AcquireLock();
            }
        }
        // Defines the expression as a lambda over DATA (cell values by key), REL (offset reads)
        // and MASKED (the cell's phase).
        string script = "exp_as_func = eval('lambda DATA, REL, MASKED: " + compiledExpression.Trim() + "')";
        scriptEngine.Execute(script, scriptScope);
        dynamic compiledFunction = scriptScope.GetVariable("exp_as_func");
        ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("1193") + "...", band.Right, false);
        // Trial calls with all zeros and MASKED 0 and 1 catch script errors before the long run.
        // If those fail, perhaps on a division by zero, a retry with all ones follows, and only a
        // second failure is reported, after the locks are released.
        double[] testData = new double[dataRasters.Count];
        double[] testRel = new double[relativeReferences.Count];
        try
        {
            compiledFunction(testData, testRel, 0);
            compiledFunction(testData, testRel, 1);
        }
        catch
        {
            for (int i = 0; i < testData.Length; i++)
                testData[i] = 1f;

            for (int j = 0; j < testRel.Length; j++)
                testRel[j] = 1f;

            try
            {
                compiledFunction(testData, testRel, 0);
                compiledFunction(testData, testRel, 1);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                foreach (PixelRaster locked in dataRasters.Values)
                    locked.ReleaseLock();
                progress.Finish();
                return null;
            }
        }
        // Despite the names, these are the column bounds Left and Right. The parallel loop runs
        // over columns, and each worker sweeps rows Top to Bottom.
        int firstRow = band.Left;
        int lastRow = band.Right;
        band.AcquireLock();
        Action<int> processRow = column =>
        {
            // Per-column buffers, so parallel workers never share the arrays passed to the script.
            double[] data = new double[dataRasters.Count];
            double[] rel = new double[relativeReferences.Count];
            for (int row = band.Top; row <= band.Bottom; row++)
            {
                bool isNoData = false;
                foreach (KeyValuePair<int, PixelRaster> entry in dataRasters)
                {
                    if (entry.Value.IsLocked)
                    {
                        float cell = entry.Value[column, row];
                        // A NoData cell in a null-sensitive raster marks the output cell as
                        // NoData, and the value is not copied.
                        if (cell == entry.Value.NoData && nullSensitive[entry.Key])
                            isNoData = true;
                        else
                            data[entry.Key] = cell;
                    }
                }
                for (int i = 0; i < relativeReferences.Count; i++)
                {
                    BandReference reference = relativeReferences[i];
                    PixelRaster source = dataRasters[reference.BandIndex];
                    // Offsets are subtracted from the current cell, and reads outside the source
                    // raster make the cell NoData.
                    int x = column - reference.OffsetX;
                    int y = row - reference.OffsetY;
                    if (x >= 0 && x < source.Width && y >= 0 && y < source.Height)
                    {
                        float cell = source[x, y];
                        if (cell == source.NoData && nullSensitive[reference.BandIndex])
                            isNoData = true;
                        else
                            rel[i] = cell;
                    }
                    else
                        isNoData = true;
                }
                if (isNoData)
                {
                    band[column, row] = band.NoData;
                }
                else
                {
                    try
                    {
                        // The cell's phase is passed as MASKED, as an int, so expanded Mask
                        // conditions compare against it.
                        object result = compiledFunction(data, rel, (int)phases[column, row]);
                        // The script result is converted as follows: NaN floats and doubles
                        // outside the float range become NoData, bools become 1 or 0, None becomes
                        // NoData, and any other type throws into the catch below.
                        if (result is float)
                        {
                            float value = (float)result;
                            band[column, row] = float.IsNaN(value) ? band.NoData : value;
                        }
                        else if (result is double)
                        {
                            double value = (double)result;
                            band[column, row] = IsValidFloat(value) ? (float)value : band.NoData;
                        }
                        else if (result is int)
                        {
                            band[column, row] = (int)result;
                        }
                        else if (result is System.Numerics.BigInteger)
                        {
                            band[column, row] = (float)(System.Numerics.BigInteger)result;
                        }
                        else if (result is bool)
                        {
                            band[column, row] = (bool)result ? 1 : 0;
                        }
                        else
                        {
                            if (result != null)
                                throw new Exception(string.Format("Unrecognized expr. return type: {0}", result.GetType()));
                            band[column, row] = band.NoData;
                        }
                    }
                    catch
                    {
                        // A failing cell does not abort the run. It is counted under the lock and
                        // set to NoData.
                        lock (errorLock)
                            errorCount++;
                        band[column, row] = band.NoData;
                    }
                }
            }
            // Runs once per finished column.
            progressAction();
        };
        // Parallel.For's upper bound is exclusive, hence the +1. It runs on a task so this thread
        // can poll and report progress.
        Task task = Task.Run(() => Parallel.For(firstRow, lastRow + 1, parallelOptions, processRow));
        int num3 = 0;
        while (true)
        {
            // Polls every 200 ms. The inner loop runs at most once per poll, so progress advances
            // by one step per poll in which any column finished.
            if (task.Status == TaskStatus.RanToCompletion)
                break;
            // If the parallel run faults, every column is processed again sequentially on this
            // thread, with a new counter stepping once per column.
            if (task.Status == TaskStatus.Faulted)
            {
                progressAction = new Action(new ProgressCounter(Localizer2.GetLocalizedString("1193") + "2...", lastRow, false).Step);
                for (int j = firstRow; j <= lastRow; j++)
                    processRow(j);
                break;
            }
            Thread.Sleep(200);
            while (completedRows > num3)
            {
                progress.Increment(1);
                num3 = completedRows;
            }
        }
        // Reloads the written band before releasing the locks on the output and input rasters.
        band.Reload();
        band.ReleaseLock();
        foreach (PixelRaster raster in dataRasters.Values)
            raster.ReleaseLock();
        if (errorCount > 0)
            FormMessage.ShowTextWithIcon(string.Format("Encountered {0} value errors.\n", errorCount) + "Cells where value errors occurred have been set to NODATA.", MessageBoxIcon.Asterisk);
        progress.Finish();
        return band.Layer;
    }

    /// <summary>
    /// Returns the number between the first '[' and the next ']'. For "DATA[12]" it returns 12. A
    /// missing bracket makes Substring or int.Parse throw.
    /// </summary>
    private int ParseDataIndex(string text)
    {
        int num = text.IndexOf('[');
        num++;
        int count = text.IndexOf(']', num) - num;
        text = text.Substring(num, count);
        return int.Parse(text);
    }

    /// <summary>
    /// Strips trailing ParenChars, looks the name up case-insensitively, and returns the mapped
    /// name with "(" added back. Unknown names come back unchanged.
    /// </summary>
    private string MapFunctionName(string text)
    {
        string value = text.TrimEnd(ScriptExpressionEvaluator.ParenChars);
        string mapped = ScriptExpressionEvaluator.MathFunctionMap.SingleOrDefault<KeyValuePair<string, string>>(MatchesKey(value)).Value;
        if (mapped != null)
            return mapped + "(";
        return text;
    }
}
