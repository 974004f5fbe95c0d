/*
 * Loads comma-separated files of cell id and value into a polygon layer whose shapes carry an
 * integer ID field. LoadLookup fills two maps on the main form's RadarManager, feature ID to
 * McGillRecord and array index to feature ID, giving indices 0, 1, 2 in shape order. TryGetValues
 * sizes its array from that map and puts each value at its record's index, and ApplyRainfallValues
 * copies the array into each shape's Rainfall field, so LoadLookup must run before the first read.
 * Timestamps come from fixed positions in the file name, not the file contents.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using TatukGIS.NDK;

internal class McGillGridLayer : ImportFormatBase
{
    public override float[] TryGetValues(string fileName, out float maxValue)
    {
        string text;
        int cellId;
        float value;
        char[] separator = new char[]
        {
            ','
        };
        FormMain formMain = AppContext.MainForm;
        maxValue = 0f;
        // Indexed by each cell's record index from LoadLookup; cells absent from the file stay
        // 0.
        float[] values = new float[formMain.RadarManager.TimeseriesById.Count];
        using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
        {
            using (StreamReader streamReader = new StreamReader(fileStream))
            {
                // The first line is a header and is discarded; each later line needs at least an
                // id and a value, parsed with the current culture, or the exception propagates to
                // the caller.
                text = streamReader.ReadLine();
                text = streamReader.ReadLine();
                while (text != null)
                {
                    string[] parts = text.Split(separator);
                    cellId = Convert.ToInt32(parts[0]);
                    value = Convert.ToSingle(parts[1]);
                    // Zero, negative and unknown-id rows are skipped, leaving that slot at 0;
                    // maxValue stays 0 when nothing positive is read.
                    if (value > 0f && formMain.RadarManager.TimeseriesById.ContainsKey(cellId))
                    {
                        formMain.RadarManager.TimeseriesById.TryGetValue(cellId, out McGillRecord record);
                        values[record.Index] = value;
                        if (value > maxValue)
                        {
                            maxValue = value;
                        }
                    }
                    text = streamReader.ReadLine();
                }
            }
        }
        return values;
    }

    internal override void ApplyRainfallValues(TGIS_LayerVector layer, float[] values)
    {
        // Builds the lookup on demand when the maps have not been created yet.
        if (this.radarData.TimeseriesById == null)
        {
            this.LoadLookup();
        }
        foreach (McGillRecord record in this.radarData.TimeseriesById.Values)
        {
            layer.GetShape(record.ShapeUid).MakeEditable().SetField("Rainfall", values[record.Index]);
        }
    }

    public override bool TryGetTimestamp(string fileName, out DateTime dateTime)
    {
        dateTime = default(DateTime);
        try
        {
            // Needs at least 21 characters: year at offsets 8 to 11, month 12 to 13, day 14 to 15,
            // hour 17 to 18 and minute 19 to 20; offset 16 is skipped and seconds are always zero.
            if (fileName != null && fileName.Length >= 21)
            {
                int year = Convert.ToInt32(fileName.Substring(8, 4));
                int month = Convert.ToInt32(fileName.Substring(12, 2));
                int day = Convert.ToInt32(fileName.Substring(14, 2));
                int hour = Convert.ToInt32(fileName.Substring(17, 2));
                int minute = Convert.ToInt32(fileName.Substring(19, 2));
                dateTime = new DateTime(year, month, day, hour, minute, 0);
                return true;
            }
            return false;
        }
        catch
        {
        }
        return false;
    }

    public override string GetVersion() => "McGill Grid";

    /// <summary>
    /// Returns true only when the layer has shapes and every ID is unique; otherwise reasons go to
    /// the message buffer and the result is false.
    /// </summary>
    internal bool LoadLookup()
    {
        FormMain mainForm = AppContext.MainForm;
        string text = null;
        try
        {
            FormMain.ResetMessageBuffer();
            // Reused maps are cleared so no entries from an earlier layer survive the rebuild.
            if (mainForm.RadarManager.TimeseriesById == null)
            {
                mainForm.RadarManager.TimeseriesById = new Dictionary<long, McGillRecord>();
            }
            else
            {
                mainForm.RadarManager.TimeseriesById.Clear();
            }
            if (mainForm.RadarManager.GridIndexMap == null)
            {
                mainForm.RadarManager.GridIndexMap = new Dictionary<int, int>();
            }
            else
            {
                mainForm.RadarManager.GridIndexMap.Clear();
            }
            TGIS_LayerVector tGIS_LayerVector = mainForm.GisViewer.Get(mainForm.RadarManager.ProductFileName) as TGIS_LayerVector;
            if (tGIS_LayerVector != null && tGIS_LayerVector.DefaultShapeType == TGIS_ShapeType.Polygon && this.IsValidLayer(tGIS_LayerVector))
            {
                List<long> list = AppHelpers.GetAllShapeIds(tGIS_LayerVector);
                for (int i = 0; i < list.Count; i++)
                {
                    TGIS_Shape shape = tGIS_LayerVector.GetShape(list[i]);
                    int id = Convert.ToInt32(shape.GetField("ID"));
                    // A repeated ID keeps its first record; the first duplicate writes a header
                    // line and turns text into a per-ID format line, which also makes the final
                    // result false. For IDs 7, 3, 7 the maps get 7 at index 0 and 3 at index 1,
                    // and 7 is reported.
                    if (mainForm.RadarManager.TimeseriesById.ContainsKey(id))
                    {
                        if (text == null)
                        {
                            text = string.Format(Localizer2.GetLocalizedString("6560"), tGIS_LayerVector.Caption) + AppConstants.ColonSeparator();
                            FormMain.AppendMessage(text);
                            text = "\t" + Localizer2.GetLocalizedString("2321");
                        }
                        FormMain.AppendMessage(string.Format(text, id));
                    }
                    else
                    {
                        // Taking the count before Add gives contiguous indices, which TryGetValues
                        // needs to size and fill its array.
                        int index = mainForm.RadarManager.TimeseriesById.Count;
                        McGillRecord value = new McGillRecord(shape.Uid, id, index);
                        mainForm.RadarManager.TimeseriesById.Add(id, value);
                        mainForm.RadarManager.GridIndexMap.Add(index, id);
                    }
                }
                return list.Count > 0 && text == null;
            }
            text = Localizer2.GetLocalizedString("5440");
            text = string.Format(Localizer2.GetLocalizedString("5453"), text);
            FormMain.AppendMessage(text);
        }
        catch (Exception ex)
        {
            FormMain.AppendMessage("initMcGillLookup error:");
            FormMain.AppendMessage(AppHelpers.GetExceptionDetails(ex));
        }
        return false;
    }
}
