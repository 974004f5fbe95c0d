/*
 * Drives rainfall grids from time series tied to a polygon layer, one series per shape ID.
 * Validate checks that the layer's ID values and the rainfall function's locations form the same
 * set; only under Apply, which raises the applying flag, does it go on to load every series into
 * per-frame arrays and rebuild the tables. SetTitle validates without loading. Once loaded,
 * TryGetValues serves a frame by its time key, ApplyRainfallValues writes a frame into the shapes,
 * and ExportRange returns frame rows for a time window.
 */
using PCSWMM;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using TatukGIS.NDK;

internal class TimeseriesGridLayer : ImportFormatBase
{
    /// <summary>
    /// Key format shared by timeIndex and the frames table's name column; keys passed to
    /// TryGetValues must be written in this form.
    /// </summary>
    private const string TimeFormat = "yyyy-MM-dd HH:mm:ss";
    private DataTable framesTable;
    private DataTable summaryTable;
    private FunctionType rainfallFunction;
    private Dictionary<string, int> timeIndex;
    /// <summary>
    /// Indexed as gridValues[frame][shape], with shapes in shapeUids order; maxValues[frame] holds
    /// that frame's largest value.
    /// </summary>
    private float[][] gridValues;
    private float[] maxValues;
    private long[] shapeUids;
    private bool applying;

    internal override void SetTitle(string value)
    {
        if (base.GetTitle() == value)
        {
            return;
        }
        if (this.Validate(value))
        {
            base.SetTitle(value);
        }
    }

    public override float[] TryGetValues(string key, out float maxValue)
    {
        // An unknown key leaves i at 0, so the first frame is returned; timeIndex stays null until
        // Apply has loaded data.
        this.timeIndex.TryGetValue(key, out int i);
        maxValue = this.maxValues[i];
        return this.gridValues[i];
    }

    internal override void ApplyRainfallValues(TGIS_LayerVector layer, float[] values)
    {
        for (int i = 0; i < values.Length; i++)
        {
            // values[i] belongs to shapeUids[i], the shape order captured when the grid was
            // loaded.
            layer.GetShape(this.shapeUids[i]).MakeEditable().SetField("Rainfall", values[i]);
        }
    }

    public override string GetVersion() => "Timeseries Grid";

    internal DataTable GetSummaryTable() => this.summaryTable;

    internal void Apply()
    {
        try
        {
            // The finally block lowers the flag even if Validate throws, so a later SetTitle only
            // validates.
            this.applying = true;
            this.Validate(this.GetTitle());
        }
        finally
        {
            this.applying = false;
        }
    }

    internal bool Validate(string layerName)
    {
        string idField;
        FunctionType functionType = null;
        string message = layerName + AppConstants.ColonSeparator() + string.Format(Localizer2.GetLocalizedString("5453"), "Grid") + "\r\n\r\n";
        try
        {
            TGIS_LayerVector tGIS_LayerVector = this.radarData.FindVectorLayer(layerName);
            if (tGIS_LayerVector != null && tGIS_LayerVector.DefaultShapeType == TGIS_ShapeType.Polygon && this.IsValidLayer(tGIS_LayerVector))
            {
                if (!RadarDataManager.TryFindIdField(tGIS_LayerVector, out idField))
                {
                    FormMessage.ShowTextWithIcon(message + string.Format(Localizer2.GetLocalizedString("2647"), tGIS_LayerVector.Name), MessageBoxIcon.Hand);
                    return false;
                }
                // Only this map's keys are used below, compared against the function's location
                // keys.
                Dictionary<string, int> dictionary = VectorLayerExtensions.BuildValueCounts(tGIS_LayerVector, idField);
                FileType fileType = AppContext.MainForm.FindFileTypeByLayer(tGIS_LayerVector);
                if (fileType != null)
                {
                    for (int i = 0; i < fileType.Fns.Count; i++)
                    {
                        if (fileType.Fns[i].IsRainfall)
                        {
                            functionType = fileType.Fns[i];
                            break;
                        }
                    }
                }
                if (functionType == null)
                {
                    FormMessage.ShowTextWithIcon(message + Localizer2.GetLocalizedString("5180"), MessageBoxIcon.Hand);
                    return false;
                }
                Dictionary<string, int> dictionary2 = functionType.BuildIdIndex();
                if (dictionary2 != null && dictionary2.Count != 0 && dictionary != null)
                {
                    // Equal counts plus an empty remainder after removing every function key means
                    // the two key sets match. For layer keys A, B, C and function keys A, B, D the
                    // counts agree, but C remains and the layer is rejected.
                    if (dictionary.Count != dictionary2.Count)
                    {
                        FormMessage.ShowTextWithIcon(message + Localizer2.GetLocalizedString("5180"), MessageBoxIcon.Hand);
                        return false;
                    }
                    foreach (string key in dictionary2.Keys)
                    {
                        dictionary.Remove(key);
                    }
                    if (dictionary.Count > 0)
                    {
                        FormMessage.ShowTextWithIcon(message + Localizer2.GetLocalizedString("5180"), MessageBoxIcon.Hand);
                        return false;
                    }
                    // Data load only while Apply is running; a plain validation leaves the current
                    // grid as it is.
                    if (this.applying)
                    {
                        this.LoadGridValues(tGIS_LayerVector, functionType, idField);
                    }
                    return true;
                }
                FormMessage.ShowTextWithIcon(message + Localizer2.GetLocalizedString("5180"), MessageBoxIcon.Hand);
                return false;
            }
            FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
            return false;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        return false;
    }

    private void LoadGridValues(TGIS_LayerVector layer, FunctionType function, string idField)
    {
        this.rainfallFunction = function;
        List<long> shapeIds = AppHelpers.GetAllShapeIds(layer);
        Dictionary<string, int> idIndex = function.BuildIdIndex();
        this.gridValues = null;
        this.shapeUids = shapeIds.ToArray();
        if (this.timeIndex == null)
        {
            this.timeIndex = new Dictionary<string, int>();
        }
        else
        {
            this.timeIndex.Clear();
        }
        // Every location is loaded, but the frame arrays are sized from the first location's time
        // count and keyed by its times.
        for (int i = 0; i < function.Locations.Count; i++)
        {
            TimeSeriesType timeSeriesType = function.Locations[i];
            if (!timeSeriesType.IsLoaded)
            {
                timeSeriesType.EnsureLoaded();
            }
            if (this.gridValues == null)
            {
                this.gridValues = new float[timeSeriesType.Time.Length][];
                this.maxValues = new float[timeSeriesType.Time.Length];
                for (int j = 0; j < timeSeriesType.Time.Length; j++)
                {
                    this.timeIndex.Add(timeSeriesType.Time[j].ToString("yyyy-MM-dd HH:mm:ss"), j);
                    this.gridValues[j] = new float[shapeIds.Count];
                }
            }
        }
        for (int k = 0; k < shapeIds.Count; k++)
        {
            string text = AppHelpers.GetShapeFieldString(layer.GetShape(shapeIds[k]).MakeEditable(), idField);
            // A key not found leaves locationIndex at 0, so the first location's values are read.
            idIndex.TryGetValue(text, out int locationIndex);
            TimeSeriesType timeSeriesType2 = function.Locations[locationIndex];
            for (int l = 0; l < timeSeriesType2.Time.Length; l++)
            {
                this.gridValues[l][k] = timeSeriesType2.Value[l];
                // The first shape seeds each frame's maximum, so negative values are handled; for
                // values 2, 5, 3 across three shapes the frame maximum ends at 5.
                if (k == 0 || timeSeriesType2.Value[l] > this.maxValues[l])
                {
                    this.maxValues[l] = timeSeriesType2.Value[l];
                }
            }
        }
        this.BuildTables();
    }

    private void BuildTables()
    {
        // Tables are created once and only their rows are cleared on later loads, so the same
        // DataTable objects stay in use.
        if (this.framesTable == null)
        {
            this.framesTable = new DataTable();
            this.framesTable.Columns.Add("name", typeof(string));
            this.framesTable.Columns.Add("time", typeof(DateTime));
            this.framesTable.Columns.Add("maxRainfall", typeof(float));
            this.framesTable.Columns.Add("data", typeof(byte[]));
            this.summaryTable = new DataTable();
            this.summaryTable.Columns.Add("time", typeof(DateTime));
            this.summaryTable.Columns.Add("maxRainfall", typeof(float));
        }
        else
        {
            this.framesTable.Rows.Clear();
            this.summaryTable.Rows.Clear();
        }
        object[] array = new object[this.framesTable.Columns.Count];
        object[] array2 = new object[this.summaryTable.Columns.Count];
        // Rows are added in time order, so a row's index equals its frame index, which ExportRange
        // depends on.
        DateTime[] time = this.rainfallFunction.Locations[0].Time;
        for (int i = 0; i < time.Length; i++)
        {
            array[0] = time[i].ToString("yyyy-MM-dd HH:mm:ss");
            array[1] = time[i];
            array[2] = this.maxValues[i];
            array[3] = GridHelper.ToByteArray(this.gridValues[i]);
            // Rows.Add copies the array's values into a new row, so the same buffers serve every
            // frame.
            this.framesTable.Rows.Add(array);
            array2[0] = time[i];
            array2[1] = this.maxValues[i];
            this.summaryTable.Rows.Add(array2);
        }
    }

    internal DataTable ExportRange(DateTime start, DateTime end)
    {
        if (this.framesTable != null && this.rainfallFunction != null)
        {
            TimeSeriesType series = this.rainfallFunction.Locations[0];
            int lastIndex = series.Time.Length - 1;
            // The range is trimmed only when both bounds lie strictly inside the series; if either
            // bound reaches or passes an end, the full frames table itself is returned.
            if (!(end >= series.Time[lastIndex]) && !(start <= series.Time[0]))
            {
                int startIndex = series.FindIndex(start);
                int endIndex = series.FindIndex(end);
                // Rows startIndex through endIndex inclusive go into a clone with the same
                // columns; indices 2 and 5 give four rows. Any other index pair gives null.
                if (startIndex >= 0 && endIndex > startIndex)
                {
                    DataTable result = this.framesTable.Clone();
                    for (int i = startIndex; i <= endIndex; i++)
                    {
                        result.ImportRow(this.framesTable.Rows[i]);
                    }
                    return result;
                }
                return null;
            }
            return this.framesTable;
        }
        // Null until Apply has loaded a rainfall function.
        return null;
    }
}
