/*
 * Writes gridded radar rainfall values into the shapes of a vector grid layer, and picks a shared
 * importer instance for each grid type. Subclasses override the timestamp, value and readiness
 * methods; the base versions report failure or return nothing. ApplyRainfallValues uses
 * FillRainfall the first time, which walks every shape and builds the static uid-to-grid-index
 * map. Later calls pass that map to RainfallWriter. ResetIndex drops the map so the next apply
 * rebuilds it, and the map is shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Linq;
using TatukGIS.NDK;
using TatukGIS.RTL;
using PCSWMM;

internal class ImportFormatBase : IStorage
{
    [SpecialName]
    internal void SetLinkedSource(DateTimeFormatParser parser)
    {
        this.dateFormatParser = parser;
    }

    [SpecialName]
    internal virtual string GetTitle()
    {
        return this.radarData.ProductFileName;
    }

    [SpecialName]
    internal virtual void SetTitle(string title)
    {
        this.radarData.ProductFileName = title;
    }

    internal ImportFormatBase()
    {
        this.radarData = AppContext.MainForm.RadarData;
    }

    /// <summary>
    /// The base version never finds a timestamp. It sets timeArray to the current time only because
    /// an out parameter must be assigned.
    /// </summary>
    public virtual bool TryGetTimestamp(string fileName, out DateTime timeArray)
    {
        timeArray = System.DateTime.Now;
        return false;
    }

    public virtual bool Matches(string fileName, string pattern)
    {
        return false;
    }

    public virtual bool Contains(string title)
    {
        return (title == this.GetTitle());
    }

    public virtual string GetVersion()
    {
        return "Grid";
    }

    /// <summary>
    /// The base version returns null values and a zero scale, so callers must treat null as no
    /// data.
    /// </summary>
    public virtual float[] TryGetValues(string fileName, out float scale)
    {
        scale = 0f;
        return null;
    }

    /// <summary>
    /// Each supported grid type maps to one static instance shared by all callers. Any other grid
    /// type returns null.
    /// </summary>
    internal static ImportFormatBase ForGridType(RadarDataManager.TGridType gridType)
    {
        ImportFormatBase result = null;
        try
        {
            if (gridType == RadarDataManager.TGridType.Canadian)
            {
                result = ImportFormatBase.gridHelper;
            }
            else if (gridType == RadarDataManager.TGridType.McGill)
            {
                result = ImportFormatBase.mcGillGrid;
            }
            else if (gridType == RadarDataManager.TGridType.HRAP)
            {
                result = ImportFormatBase.hrapImporter;
            }
            else if (gridType == RadarDataManager.TGridType.NetCDF)
            {
                result = ImportFormatBase.netCdfFormat;
            }
            else if (gridType == RadarDataManager.TGridType.Timeseries)
            {
                result = ImportFormatBase.timeseriesGrid;
            }
        }
        catch
        {
        }
        return result;
    }

    [SpecialName]
    public DateTimeFormatParser GetSettings()
    {
        return this.dateFormatParser;
    }

    internal virtual void ClearState()
    {
    }

    protected RadarDataManager radarData;

    private DateTimeFormatParser dateFormatParser;

    private static GridHelper gridHelper = new GridHelper();

    private static McGillGridLayer mcGillGrid = new McGillGridLayer();

    private static HrapGridImporter hrapImporter = new HrapGridImporter();

    private static NetCdfGridFormat netCdfFormat = new NetCdfGridFormat();

    private static TimeseriesGridLayer timeseriesGrid = new TimeseriesGridLayer();

    internal virtual bool IsReady()
    {
        return false;
    }

    internal virtual bool IsGridRadar()
    {
        if (this.radarData.RadarType != RadarDataManager.TRadarType.Grid)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// A null layer or one rejected by IsLayerSupported gives false, and subclasses narrow the
    /// check by overriding IsLayerSupported.
    /// </summary>
    internal virtual bool IsValidLayer(TatukGIS.NDK.TGIS_LayerVector layer)
    {
        if (layer == null)
        {
            return false;
        }
        if (!this.IsLayerSupported(layer))
        {
            return false;
        }

        return true;
    }


    protected virtual bool IsLayerSupported(TatukGIS.NDK.TGIS_LayerVector layer)
    {
        return GridHelper.IsGridLayer(layer);
    }

    private sealed class RainfallContext
    {
        public RadarStation Tracker;
        public TGIS_LayerVector Layer;
        public ImportFormatBase Owner;

        public RainfallContext()
        {
        }

        /// <summary>
        /// This is passed to RainfallWriter as a callback. It is true only when a tracker exists,
        /// the layer's shape count equals the tracker's cell count, and the owner's radar data
        /// reports the default grid.
        /// </summary>
        internal bool IsComplete()
        {
            return Tracker != null && ((TatukGIS.RTL.TObjectList<TatukGIS.NDK.TGIS_Shape>)Layer.Items).Count == Tracker.GetCellCount() && Owner.radarData.IsGridDefault();
        }
    }

    internal virtual void ApplyRainfallValues(TatukGIS.NDK.TGIS_LayerVector layer, float[] values)
    {
        RainfallContext context = new RainfallContext();

        context.Layer = layer;
        context.Owner = this;
        context.Tracker = this.radarData.LayerStyleInstance;
        ProgressCounter progress = new ProgressCounter(String.Format(Localizer2.GetLocalizedString("3415"), context.Layer.Name), values.Length, false);

        // A null map means no fill has run yet, or ResetIndex or a duplicate ID cleared it, so a
        // full fill is needed. The map can be non-null but empty when every ID equals uid minus
        // one.
        if (uidToGridIndex == null)
        {
            FillRainfall(context.Tracker, context.Layer, values);
        }
        else
        {
            RainfallWriter.Instance.Apply(context.Layer, values, (TatukGIS.NDK.TGIS_Shape shape) =>
                {
                    if (uidToGridIndex.ContainsKey(shape.Uid))
                    {
                        uidToGridIndex.TryGetValue(shape.Uid, out var gridId);
                        return gridId;
                    }
                    else
                    {
                        // Shapes missing from the map had an ID equal to uid minus one during the
                        // fill, so uid 5 gives grid index 4.
                        return (int)(shape.Uid - 1);
                    }
                }, context.IsComplete, progress);
        }
        progress.Finish();
    }

    private static void FillRainfall(RadarStation tracker, TatukGIS.NDK.TGIS_LayerVector layer, float[] values)
    {
        FormMain formMain = AppContext.MainForm;
        if (tracker != null)
        {
            tracker.Clear();
        }
        Dictionary<int, long> dictionary = new Dictionary<int, long>();
        List<long> list = AppHelpers.GetAllShapeIds(layer);
        // This is the progress step. With 250 shapes num is 2, and since the test is num2 > num
        // the bar moves every third shape. Under 100 shapes num is 0, so it moves on every shape.
        int num = list.Count / 100;
        int num2 = 0;
        formMain.SetProgressBar(String.Format(Localizer2.GetLocalizedString("3415"), layer.Name), list.Count);
        uidToGridIndex = new Dictionary<long, int>();
        for (int i = 0; i < list.Count; i++)
        {
            TatukGIS.NDK.TGIS_Shape shape = layer.GetShape(list[i]);
            shape = shape.MakeEditable();
            // The ID field is the index into values, so values must have more entries than the
            // largest ID.
            int num3 = Convert.ToInt32(shape.GetField("ID"));
            //the shapes are not from 1 to n, so maintain a shift list
            if (num3 != list[i] - 1)
            {
                // For example, uid 7 with ID 10 stores 7 to 10, and RainfallWriter later uses that
                // entry.
                uidToGridIndex.Add(list[i], num3);
            }
            // On a duplicate ID the code shows a message, clears the tracker, and nulls both the
            // map and the product file name, then stops. Shapes handled before it keep the
            // rainfall already written.
            if (dictionary.ContainsKey(num3))
            {
                string text = Localizer2.GetLocalizedString("5453");
                text = String.Format(text, Localizer2.GetLocalizedString("5440"));
                text = text + "\r\n\t" + formMain.RadarData.ProductFileName
                    + AppConstants.ColonSeparator() + String.Format(Localizer2.GetLocalizedString("1953"), num3, shape.Uid);
                FormMessage.ShowTextWithIcon(text, MessageBoxIcon.Hand);
                if (tracker != null)
                {
                    tracker.Clear();
                }
                uidToGridIndex = null;
                formMain.RadarData.ProductFileName = null;
                break;
            }
            dictionary.Add(num3, shape.Uid);
            if (tracker != null)
            {
                tracker.AddShape(shape, num3);
            }
            shape.SetField("Rainfall", values[num3]);
            num2++;
            if (num2 > num)
            {
                num2 = 0;
                formMain.SetRange(i, 1);
            }
        }
    }

    /// <summary>
    /// Dropping the shared map forces the next ApplyRainfallValues to do a full FillRainfall pass.
    /// </summary>
    internal static void ResetIndex()
    {
        if (uidToGridIndex != null)
        {
            uidToGridIndex.Clear();
            uidToGridIndex = null;
        }
    }

    /// <summary>
    /// Keys are shape uids whose ID field differs from uid minus one, and values are those IDs.
    /// Null means the map is not built.
    /// </summary>
    private static Dictionary<long, int> uidToGridIndex;
}
