/*
 * Turns gridded precipitation GRIB2 files into stored, displayable rainfall. Files come from a
 * download or from a folder. Each is read into a float array, gzip-packed and upserted into a
 * database table through OleDb, keyed by file name. Stored frames are later unpacked onto a
 * polygon layer that has one cell per grid value. ImportGridAsLayer builds that cell layer from a
 * grid held as a resource and gives each polygon an ID equal to its index into every value array,
 * and CalculateAreaWeights relates those cells to other polygons by overlap share. All methods
 * share state through AppContext.MainForm.RadarManager, whose region, run start and connection
 * string are set by LoadSettings or InitDefaultSettings before downloads or imports.
 */
#pragma warning disable 1591
using System;
using System.IO;
using System.IO.Compression;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Resources;
using System.Drawing;
using TatukGIS.NDK;
using ucar.nc2;
using ucar.nc2.dt.grid;
using ucar.ma2;
using Properties = PCSWMM.Properties;

internal class RadarRainfall
{
    /// <summary>
    /// Lazily built pair of field definitions (ID and RAINFALL) whose order matches propertyLabels;
    /// FillShapeProperties pairs the two arrays by index, so both must keep the same length and
    /// order.
    /// </summary>
    private static FieldCatalog.FieldDefinition[] propertyDefinitions;

    private static string[] propertyLabels;

    internal const string IdFieldName = "ID";

    private const string DataColumn = "Data";

    private const string RegionKey = "Region";

    private const string RunStartKey = "Run Start";

    /// <summary>
    /// Product list cached on first use by GetRadarProducts; entry 0 is the only product and is the
    /// one ProcessGribFolder, GetRadarTable and LoadRadarTable look up.
    /// </summary>
    private static LookupItem[] radarProducts;

    /// <summary>
    /// Maps a cell shape's uid to its ID, which is its index into the rainfall value array.
    /// AssignRainfallValues builds it, ApplyRainfallValues reuses it while its count equals the
    /// value count, and LoadSettings discards it.
    /// </summary>
    private static Dictionary<long, int> shapeIndexByUid;

    /// <summary>
    /// Nulling both caches makes the next GetPropertyDefinitions and GetPropertyLabels call fetch
    /// the localized strings again.
    /// </summary>
    internal static void ResetCaches()
    {
        propertyDefinitions = null;
        propertyLabels = null;
    }

    [method: System.Runtime.CompilerServices.SpecialName]
    public static FieldCatalog.FieldDefinition[] GetPropertyDefinitions()
    {
        if (propertyDefinitions == null)
        {
            FieldCatalog.FieldDefinition[] array = new FieldCatalog.FieldDefinition[2];
            array[0] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("4207"), "ID");
            array[1] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("2179"), "RAINFALL");
            propertyDefinitions = array;
        }
        return propertyDefinitions;
    }

    [method: System.Runtime.CompilerServices.SpecialName]
    public static string[] GetPropertyLabels()
    {
        if (propertyLabels == null)
        {
            string[] array = new string[2];
            array[0] = Localizer2.GetLocalizedString("5438");
            array[1] = Localizer2.GetLocalizedString("5439");
            propertyLabels = array;
        }
        return propertyLabels;
    }

    [method: System.Runtime.CompilerServices.SpecialName]
    internal static LookupItem[] GetRadarProducts()
    {
        if (radarProducts == null)
        {
            LookupItem[] array = new LookupItem[1];
            // The second text is a format string with four placeholders that BuildDownloadUrls
            // fills with region, date (yyyyMMdd), run start and a folder name; GetDownloadPath
            // slices the tail it produces by position.
            LookupItem item = new LookupItem(0, "precip", "CMC_hrdps_{0}_PRATE_SFC_0_ps2.5km_{1}{2}_P{3}-00.grib2", "precip", "Precipitation rate", false);
            array[0] = item;
            radarProducts = array;
            // The Tag is a local file name pattern of the kind GetDownloadPath fills with the
            // valid time as "yyyyMMdd_HH", giving names whose last 11 characters TryParseGribDate
            // reads back.
            radarProducts[0].Tag = "PRATE_{0}.grib2";
        }
        return radarProducts;
    }

    internal static void LoadSettings(IniFile iniFile)
    {
        RadarDataManager radar = AppContext.MainForm.RadarManager;
        // The region name falls back to the current region's name, so a missing Region entry looks
        // that same name up again.
        string regionName = iniFile.ReadString("General", "Region", (radar.StatusReporterInstance == null) ? null : radar.StatusReporterInstance.GetName());
        // Run start is kept as text, e.g. "12"; GetDownloadPath later parses it as the run's UTC
        // hour, and BuildDownloadUrls inserts it into file names.
        radar.RainfallLayerId = iniFile.ReadString("General", "Run Start", radar.RainfallLayerId);
        // FindByName can yield null for an unknown name; ReadGribValues, TryGetRadarLayer and
        // ApplyRainfallValues then return early, and the lines below only use the name when a
        // region was found.
        radar.StatusReporterInstance = Region2.FindByName(regionName);
        // The base URL is built from the region and the run start just read.
        radar.GridLayerId = string.Format("http://dd.weather.gc.ca/model_hrdps/{0}/grib2/{1}/", radar.StatusReporterInstance, radar.RainfallLayerId);
        if (radar.StatusReporterInstance != null)
        {
            radar.DataDestination = radar.StatusReporterInstance.GetName();
            // Output preparation runs only with a known region, after DataDestination holds the
            // region name.
            radar.TryPrepareOutput();
        }
        radar.StationId = ((radar.StatusReporterInstance == null) ? null : radar.StatusReporterInstance.GetName());
        // Grid-specific settings are read from the same ini file after the radar fields.
        GridHelper.LoadSettings(iniFile);
        // The cached uid-to-index map is dropped so the next ApplyRainfallValues rebuilds it from
        // the ID fields of whatever layer it is given.
        if (shapeIndexByUid != null)
        {
            shapeIndexByUid.Clear();
            shapeIndexByUid = null;
        }
    }

    internal static void InitDefaultSettings()
    {
        RadarDataManager radar = AppContext.MainForm.RadarManager;
        // Defaults are a GRIB2 source, not realtime, the default region and run start "12", which
        // GetDownloadPath reads as hour 12 UTC.
        radar.RadarType = RadarDataManager.TRadarType.Grib2;
        radar.IsRealtime = false;
        radar.StatusReporterInstance = Region2.GetDefaultRegion();
        radar.RainfallLayerId = "12";
        radar.GageInterval = 1440;
    }

    /// <summary>
    /// Writes the same two General keys that LoadSettings reads, then the grid settings; any
    /// failure is shown in an error dialog instead of being thrown.
    /// </summary>
    internal static void SaveSettings(IniFile iniFile)
    {
        try
        {
            RadarDataManager radar = AppContext.MainForm.RadarManager;
            iniFile.WriteString("General", "Region", (radar.StatusReporterInstance == null) ? null : radar.StatusReporterInstance.GetName());
            iniFile.WriteString("General", "Run Start", radar.RainfallLayerId);
            GridHelper.SaveSettings(iniFile);
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Returns null unless the root folder and connection string are set, AnimateProduct names a
    /// known product and EnsureTablesImported succeeds. Otherwise it loads the rows between
    /// StartDate and EndDate from the table named by that product's Description.
    /// </summary>
    public static DataTable GetRadarTable()
    {
        DataTable result = null;
        RadarDataManager radar = AppContext.MainForm.RadarManager;
        if (!string.IsNullOrEmpty(radar.GetRootFolder()) && !string.IsNullOrEmpty(radar.ConnectionString))
        {
            // Index into GetRadarProducts; with its single entry, 0 is the only match, and any
            // other result leaves result null.
            int num = LookupArrayExtensions.IndexOfLookup(RadarRainfall.GetRadarProducts(), radar.AnimateProduct);
            if (num < 0)
            {
                result = result;
            }
            else
            {
                if (!radar.EnsureTablesImported())
                {
                    return result;
                }
                result = RadarRainfall.QueryRainfallTable(radar.StartDate, radar.EndDate, RadarRainfall.GetRadarProducts()[num].Description);
            }
        }
        return result;
    }

    /// <summary>
    /// Rows come back with columns Name, Date, MaxRainfall and Data, because the format indices
    /// reorder them. They are limited to Date between startDate and endDate inclusive and ordered
    /// by Date. Any error is written to the console and yields null.
    /// </summary>
    internal static DataTable QueryRainfallTable(DateTime startDate, DateTime endDate, string tableName)
    {
        DataTable result = null;
        try
        {
            OleDbConnection oleDbConnection = FormImport.OpenAccessConnection(AppContext.MainForm.RadarManager.ConnectionString);
            if (oleDbConnection != null)
            {
                // Table and column names are spliced into the SQL inside brackets, while the two
                // dates go through positional '?' parameters.
                OleDbCommand oleDbCommand = new OleDbCommand(string.Format("Select [{2}], [{1}], [{3}], [{4}] FROM [{0}] WHERE [{1}] >= ? AND [{1}] <= ? ORDER BY [{1}]", new object[]
                {
                    tableName,
                    "Date",
                    "Name",
                    "MaxRainfall",
                    "Data"
                }), oleDbConnection);
                // OleDb binds '?' placeholders by position, not by name, so start must be added
                // before end.
                oleDbCommand.Parameters.Add("start", OleDbType.Date).Value = startDate;
                oleDbCommand.Parameters.Add("end", OleDbType.Date).Value = endDate;
                OleDbDataAdapter oleDbDataAdapter = new OleDbDataAdapter(oleDbCommand);
                result = new DataTable();
                oleDbDataAdapter.Fill(result);
                oleDbConnection.Close();
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
            return null;
        }
        return result;
    }

    /// <summary>
    /// Reads the first grid of a GRIB2 file as a flat float array, reporting the largest value and
    /// whether the read passed the size check. It returns null with isValid false when no region is
    /// set or when the value count differs from the region's GetAnnualTotal().
    /// </summary>
    private static float[] ReadGribValues(string fileName, out float maxValue, out bool isValid)
    {
        isValid = false;
        // Starting at float.MinValue lets any real value replace it, so a field of only negative
        // values still gets its true maximum.
        maxValue = float.MinValue;
        RadarDataManager radar = AppContext.MainForm.RadarManager;
        if (radar.StatusReporterInstance == null)
        {
            return null;
        }
        GridDataset gridDataset = GridDataset.open(fileName);
        ucar.ma2.Array volumeData;
        bool flag;
        try
        {
            // Only grid 0 at time index 0 is read; finally closes the dataset even if the cast or
            // read throws, and the exception still reaches the caller.
            GeoGrid geoGrid = (GeoGrid)gridDataset.getGrids().@get(0);
            volumeData = geoGrid.readVolumeData(0);
            // Values in kg m-2 s-1 are per-second rates and are scaled below; values in other
            // units are kept as they are.
            flag = geoGrid.getUnitsString() == "kg m-2 s-1";
        }
        finally
        {
            gridDataset.close();
        }
        long size = volumeData.getSize();
        // A mismatch rejects the file, so every accepted array has exactly GetAnnualTotal()
        // values, the same count ApplyRainfallValues requires.
        if (size != radar.StatusReporterInstance.GetAnnualTotal())
        {
            return null;
        }
        float[] array = new float[size];
        for (int i = 0; i < size; i++)
        {
            float num = volumeData.getFloat(i);
            if (flag)
            {
                // Scales per second to per hour: 0.001 becomes 3.6.
                num *= 3600f;
            }
            array[i] = num;
            if (num > maxValue)
            {
                maxValue = num;
            }
        }
        isValid = true;
        // Removes a side file named after the GRIB file plus ".gbx8" if one exists; any error
        // while deleting it is swallowed, and the values are returned either way.
        fileName += ".gbx8";
        try
        {
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
        }
        catch
        {
        }
        return array;
    }

    /// <summary>
    /// Fills customProperty with one float-typed item per property definition, pairing captions
    /// with labels by index, and makes it the application's selected property.
    /// </summary>
    internal static PCSWMM.CustomProperty FillShapeProperties(TGIS_Shape shape, PCSWMM.CustomProperty customProperty)
    {
        string category = AppConstants.DeepIndentText;
        FieldCatalog.FieldDefinition[] array = RadarRainfall.GetPropertyDefinitions();
        string[] array2 = RadarRainfall.GetPropertyLabels();
        shape = shape.MakeEditable();
        for (int i = 0; i < array.Length; i++)
        {
            FieldCatalog.FieldDefinition definition = array[i];
            string fieldName = definition.Name;
            Type valueType = typeof(float);
            bool flag = true;
            string text = definition.Caption;
            object obj;
            if (i == 1)
            {
                // Entry 1 (RAINFALL) gets an extra caption suffix, and its value is rounded to
                // three decimals, e.g. 2.34567 shows as 2.346.
                text += Localizer2.GetLocalizedString("2186");
                obj = Math.Round(Convert.ToDouble(shape.GetField(fieldName)), 3);
            }
            else
            {
                obj = shape.GetField(fieldName);
            }
            CustomPropertyItem item = new CustomPropertyItem(text, fieldName, valueType, category, array2[i], obj, flag, null, null, (int)definition.EditStyle, i);
            customProperty.Properties.Add(item);
        }
        AppContext.SelectedProperty = customProperty;
        return customProperty;
    }

    /// <summary>
    /// Finds the layer named radar.ProductFileName and returns it only if it is a polygon vector
    /// layer with a float Rainfall field and a numeric ID field. A layer of that name that fails
    /// the check is removed from the viewer; no layer at all just returns false.
    /// </summary>
    internal static bool TryGetRadarLayer(out TGIS_LayerVector layer)
    {
        FormMain formMain = AppContext.MainForm;
        RadarDataManager radar = AppContext.MainForm.RadarManager;
        layer = null;
        if (radar.StatusReporterInstance == null)
        {
            return false;
        }
        TGIS_Layer tgis_Layer = VectorLayerExtensions.FindLayerByName(formMain.Viewer, radar.ProductFileName);
        if (tgis_Layer == null)
        {
            return false;
        }
        if (tgis_Layer is TGIS_LayerVector)
        {
            TGIS_LayerVector tgis_LayerVector = (TGIS_LayerVector)tgis_Layer;
            if (tgis_LayerVector.DefaultShapeType == TGIS_ShapeType.Polygon && RadarRainfall.HasRainfallFields(tgis_LayerVector))
            {
                layer = tgis_LayerVector;
                return true;
            }
        }
        formMain.DeleteLayerByName(radar.ProductFileName);
        return false;
    }

    /// <summary>
    /// Builds a polygon shapefile at shapeFileName from the grid stored in resource resourceName.
    /// Each grid point becomes a quadrilateral cell whose corners lie between neighbouring points,
    /// and each cell gets an ID equal to y*width+x. Returns false after showing an error dialog if
    /// anything throws.
    /// </summary>
    internal static bool ImportGridAsLayer(string shapeFileName, string resourceName)
    {
        FormMain formMain = AppContext.MainForm;
        string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(shapeFileName);
        try
        {
            AppHelpers.ShowWaitCursor();
            string name = Localizer2.GetLocalizedString("7403");
            formMain.SetProgressBar(name, 588);
            // The resource bytes are written to a temporary file because GridDataset.open takes a
            // file name; the file is deleted once the coordinates are read.
            string tempFileName = Path.GetTempFileName();
            BinaryWriter binaryWriter = new BinaryWriter(new FileStream(tempFileName, FileMode.Create, FileAccess.Write));
            ResourceManager resourceManager = Properties.Resources.ResourceManager;
            binaryWriter.Write((byte[])resourceManager.GetObject(resourceName));
            binaryWriter.Close();
            formMain.SetRange(10, 1);
            GridDataset gridDataset = GridDataset.open(tempFileName);
            GeoGrid geoGrid = (GeoGrid)gridDataset.getGrids().@get(0);
            ucar.nc2.dt.GridCoordSystem coordinateSystem = geoGrid.getCoordinateSystem();
            Dimension xDimension = geoGrid.getXDimension();
            xDimension.getName();
            int length = xDimension.getLength();
            int length2 = geoGrid.getYDimension().getLength();
            // Cell centres are indexed [x, y], taken from the grid's latitude/longitude at each
            // index and stored as (longitude, latitude), so X is longitude and Y latitude.
            TGIS_Point[,] array = new TGIS_Point[length, length2];
            formMain.SetRange(20, 1);
            for (int i = 0; i < length2; i++)
            {
                for (int j = 0; j < length; j++)
                {
                    ucar.unidata.geoloc.LatLonPoint latLon = coordinateSystem.getLatLon(j, i);
                    array[j, i] = new TGIS_Point(latLon.getLongitude(), latLon.getLatitude());
                }
            }
            gridDataset.close();
            gridDataset = null;
            File.Delete(tempFileName);
            formMain.SetRange(30, 1);
            // A temporary in-memory layer named like the target file is built first; any existing
            // layer of that name is removed before it is added.
            TGIS_LayerVector layer = new TGIS_LayerVector();
            layer.Name = fileNameWithoutExtension;
            layer.Path = layer.Name;
            layer.CS = formMain.Viewer.CS;
            formMain.RemoveLayerIfPresent(layer.Name);
            formMain.Viewer.Add(layer);
            layer = (TGIS_LayerVector)formMain.Viewer.Get(layer.Name);
            // ID as Number and Rainfall as Float are the field types HasRainfallFields later
            // requires of the radar layer.
            layer.AddField("ID", TGIS_FieldType.Number, 12, 0);
            layer.AddField("Rainfall", TGIS_FieldType.Float, 20, 5);
            layer.DefaultShapeType = TGIS_ShapeType.Polygon;
            formMain.SetRange(40, 1);
            // The corner grid is one larger than the centre grid in each direction: corner [l, k]
            // sits between centres l-1..l and k-1..k.
            TGIS_Point[,] array2 = new TGIS_Point[length + 1, length2 + 1];
            for (int k = 1; k < length2; k++)
            {
                for (int l = 1; l < length; l++)
                {
                    TGIS_Point p1 = array[l - 1, k - 1];
                    TGIS_Point p2 = array[l, k];
                    TGIS_Point p3 = array[l - 1, k];
                    TGIS_Point p4 = array[l, k - 1];
                    // An interior corner is the intersection of the two diagonals through the four
                    // surrounding centres (line p1-p2 with line p3-p4). Example: p1 (0,0), p2
                    // (1,1), p3 (0,1), p4 (1,0) give a denominator of -2 and numerators of -1, so
                    // the corner is (0.5, 0.5).
                    TGIS_Point center = new TGIS_Point(((p1.X * p2.Y - p1.Y * p2.X) * (p3.X - p4.X) - (p1.X - p2.X) * (p3.X * p4.Y - p3.Y * p4.X)) / ((p1.X - p2.X) * (p3.Y - p4.Y) - (p1.Y - p2.Y) * (p3.X - p4.X)), ((p1.X * p2.Y - p1.Y * p2.X) * (p3.Y - p4.Y) - (p1.Y - p2.Y) * (p3.X * p4.Y - p3.Y * p4.X)) / ((p1.X - p2.X) * (p3.Y - p4.Y) - (p1.Y - p2.Y) * (p3.X - p4.X)));
                    array2[l, k] = center;
                }
            }
            // Corners on the x=0 and x=length edges mirror the nearest interior corner through the
            // midpoint of the two edge centres. This extends the cells by the same distance beyond
            // the outer centres. Example: midpoint (0, 0.5) and inner corner (0.5, 0.5) give
            // (-0.5, 0.5).
            for (int m = 1; m < length2; m++)
            {
                TGIS_Point midPoint = new TGIS_Point((array[0, m - 1].X + array[0, m].X) / 2.0, (array[0, m - 1].Y + array[0, m].Y) / 2.0);
                TGIS_Point innerPoint = array2[1, m];
                array2[0, m] = new TGIS_Point(midPoint.X - (innerPoint.X - midPoint.X), midPoint.Y - (innerPoint.Y - midPoint.Y));
                midPoint = new TGIS_Point((array[length - 1, m - 1].X + array[length - 1, m].X) / 2.0, (array[length - 1, m - 1].Y + array[length - 1, m].Y) / 2.0);
                innerPoint = array2[length - 1, m];
                array2[length, m] = new TGIS_Point(midPoint.X + (midPoint.X - innerPoint.X), midPoint.Y + (midPoint.Y - innerPoint.Y));
            }
            // Corners on the y=0 and y=length2 edges are mirrored the same way along the first and
            // last rows of centres.
            for (int n = 1; n < length; n++)
            {
                TGIS_Point midPoint = new TGIS_Point((array[n - 1, 0].X + array[n, 0].X) / 2.0, (array[n - 1, 0].Y + array[n, 0].Y) / 2.0);
                TGIS_Point innerPoint = array2[n, 1];
                array2[n, 0] = new TGIS_Point(midPoint.X - (innerPoint.X - midPoint.X), midPoint.Y - (innerPoint.Y - midPoint.Y));
                midPoint = new TGIS_Point((array[n - 1, length2 - 1].X + array[n, length2 - 1].X) / 2.0, (array[n - 1, length2 - 1].Y + array[n, length2 - 1].Y) / 2.0);
                innerPoint = array2[n, length2 - 1];
                array2[n, length2] = new TGIS_Point(midPoint.X + (midPoint.X - innerPoint.X), midPoint.Y + (midPoint.Y - innerPoint.Y));
            }
            // Each of the four outer corners is the nearest interior corner mirrored through the
            // grid's corner centre itself.
            TGIS_Point corner = array[0, 0];
            TGIS_Point cornerInner = array2[1, 1];
            array2[0, 0] = new TGIS_Point(corner.X - (cornerInner.X - corner.X), corner.Y - (cornerInner.Y - corner.Y));
            corner = array[0, length2 - 1];
            cornerInner = array2[1, length2 - 1];
            array2[0, length2] = new TGIS_Point(corner.X + (corner.X - cornerInner.X), corner.Y + (corner.Y - cornerInner.Y));
            corner = array[length - 1, 0];
            cornerInner = array2[length - 1, 1];
            array2[length, 0] = new TGIS_Point(corner.X + (corner.X - cornerInner.X), corner.Y + (corner.Y - cornerInner.Y));
            corner = array[length - 1, length2 - 1];
            cornerInner = array2[length - 1, length2 - 1];
            array2[length, length2] = new TGIS_Point(corner.X + (corner.X - cornerInner.X), corner.Y + (corner.Y - cornerInner.Y));
            formMain.SetRange(50, 1);
            formMain.SetProgressMaximum2(length2);
            // num is rows/100, so once the row index passes 50 the bar advances about every 1% of
            // rows; with 1000 rows it moves every 11 rows.
            int num = length2 / 100;
            int num2 = 0;
            List<TGIS_Point> list = new List<TGIS_Point>();
            int num3 = 0;
            for (int num4 = 0; num4 < length2; num4++)
            {
                num2++;
                if (num2 > num && num4 > 50)
                {
                    num2 = 0;
                    formMain.SetRange(num4, 1);
                }
                // Each ring is closed by repeating its first corner: (x,y), (x+1,y), (x+1,y+1),
                // (x,y+1), then (x,y) again.
                for (int num5 = 0; num5 < length; num5++)
                {
                    list.Clear();
                    list.Add(array2[num5, num4]);
                    list.Add(array2[num5 + 1, num4]);
                    list.Add(array2[num5 + 1, num4 + 1]);
                    list.Add(array2[num5, num4 + 1]);
                    list.Add(array2[num5, num4]);
                    TGIS_Shape shape = AppHelpers.CreateShapeFromList(layer, list);
                    if (shape != null)
                    {
                        // IDs run 0, 1, 2, ... with x fastest, so with width 3 the cell at x=1,
                        // y=2 gets ID 7. num3 advances even when no shape was created, which keeps
                        // every ID equal to y*width+x.
                        shape.SetField("ID", num3);
                    }
                    num3++;
                }
            }
            // The in-memory layer is exported to shapeFileName as polygons and then removed from
            // the viewer, so only the file remains.
            TGIS_LayerSHP tgis_LayerSHP = new TGIS_LayerSHP();
            tgis_LayerSHP.Path = shapeFileName;
            tgis_LayerSHP.ImportLayer(layer, layer.Extent, TGIS_ShapeType.Polygon, string.Empty, false);
            formMain.CloseBar();
            formMain.DeleteLayerByName(fileNameWithoutExtension);
            formMain.CloseBar();
            return true;
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
        finally
        {
            // The cursor is restored on success and on failure alike.
            AppHelpers.ResetCursor();
        }
        return false;
    }

    /// <summary>
    /// Checks field types as well as names: Rainfall must be Float and ID must be Number, the types
    /// ImportGridAsLayer creates.
    /// </summary>
    private static bool HasRainfallFields(TGIS_LayerVector layer)
    {
        int i = layer.FindFieldInternal("Rainfall");
        if (i < 0)
        {
            return false;
        }
        if (layer.FieldInfo(i).FieldType != TGIS_FieldType.Float)
        {
            return false;
        }
        i = layer.FindFieldInternal("ID");
        if (i < 0)
        {
            return false;
        }
        if (layer.FieldInfo(i).FieldType != TGIS_FieldType.Number)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// The gzip stream is opened with leaveOpen and disposed before ToArray, since gzip writes its
    /// final block and trailer only on dispose; reading the buffer earlier would give truncated
    /// data.
    /// </summary>
    public static byte[] CompressGzip(byte[] data)
    {
        byte[] result = null;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            using (GZipStream gzipStream = new GZipStream(memoryStream, CompressionMode.Compress, true))
            {
                gzipStream.Write(data, 0, data.Length);
            }
            result = memoryStream.ToArray();
        }
        return result;
    }

    /// <summary>
    /// Same pattern for text: the writer and the gzip stream are both disposed before ToArray, and
    /// MemoryStream.ToArray still works after the stream is closed.
    /// </summary>
    public static byte[] CompressText(string text, Encoding encoding)
    {
        byte[] result;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            using (GZipStream gzipStream = new GZipStream(memoryStream, CompressionLevel.Optimal))
            {
                using (StreamWriter streamWriter = new StreamWriter(gzipStream, encoding))
                {
                    streamWriter.Write(text);
                }
            }
            result = memoryStream.ToArray();
        }
        return result;
    }

    /// <summary>
    /// Inverse of CompressText. The encoding must match the one used to compress, and data that is
    /// not gzip makes the reader throw.
    /// </summary>
    public static string DecompressText(byte[] data, Encoding encoding)
    {
        string result = null;
        using (MemoryStream memoryStream = new MemoryStream(data))
        {
            using (GZipStream gzipStream = new GZipStream(memoryStream, CompressionMode.Decompress))
            {
                using (StreamReader streamReader = new StreamReader(gzipStream, encoding))
                {
                    result = streamReader.ReadToEnd();
                }
            }
        }
        return result;
    }

    static RadarRainfall()
    {
        RadarRainfall.ResetCaches();
    }

    /// <summary>
    /// Inverse of CompressGzip: returns all decompressed bytes, such as the 4-bytes-per-value
    /// buffers that ToFloatArray turns back into floats.
    /// </summary>
    internal static byte[] DecompressBytes(byte[] data)
    {
        byte[] result = null;
        using (GZipStream gzipStream = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                gzipStream.CopyTo(memoryStream);
                result = memoryStream.ToArray();
            }
        }
        return result;
    }

    /// <summary>
    /// Writes fileName.gz beside the file unless the file is hidden or its extension is ".gz". The
    /// source file stays in place, and an existing .gz of that name is overwritten.
    /// </summary>
    public static void CompressFile(FileInfo fileInfo)
    {
        using (FileStream fileStream = fileInfo.OpenRead())
        {
            if ((File.GetAttributes(fileInfo.FullName) & FileAttributes.Hidden) != FileAttributes.Hidden & fileInfo.Extension != ".gz")
            {
                using (GZipStream gzipStream = new GZipStream(File.Create(fileInfo.FullName + ".gz"), CompressionMode.Compress))
                {
                    fileStream.CopyTo(gzipStream);
                }
            }
        }
    }

    /// <summary>
    /// Writes the decompressed content to the path with its last extension removed, e.g.
    /// "a.grib2.gz" becomes "a.grib2", overwriting any file there.
    /// </summary>
    public static void DecompressFile(FileInfo fileInfo)
    {
        string fullName = fileInfo.FullName;
        using (FileStream fileStream = File.Create(fullName.Remove(fullName.Length - fileInfo.Extension.Length)))
        {
            using (GZipStream gzipStream = new GZipStream(fileInfo.OpenRead(), CompressionMode.Decompress))
            {
                gzipStream.CopyTo(fileStream);
            }
        }
    }

    /// <summary>
    /// Imports each *.grib2 file directly in folder. Each file is dated from its name, copied into
    /// OutputRootFolder\region\product\yyyyMM\, passed to the batch writer and stored gzip-packed
    /// in the product's table. Per-file problems go to a log instead of stopping the run, and with
    /// skipExisting, files already at their destination are passed over.
    /// </summary>
    public static void ProcessGribFolder(string folder, bool skipExisting)
    {
        string text = string.Empty;
        string destination = null;
        StringBuilder stringBuilder = new StringBuilder();
        DateTime dateTime;
        FormMain formMain = AppContext.MainForm;
        RadarDataManager radar = AppContext.MainForm.RadarManager;
        RainfallBatchWriter writer = new RainfallBatchWriter();
        // Only the top folder is searched; when nothing is found, an error is shown and the method
        // returns before any state is touched.
        string[] files = Directory.GetFiles(folder, "*.grib2", SearchOption.TopDirectoryOnly);
        if (files.Length == 0)
        {
            formMain.ShowErrorSafe(string.Format(Localizer2.GetLocalizedString("3343"), folder));
            return;
        }
        // Clearing the flag first lets a cancel set during the loop stop it before the next file;
        // files already processed stay imported.
        radar.CancelRequested = false;
        try
        {
            // The writer's records must be loaded before ApplyWeights is called for each file;
            // finally pushes them to the graph even after an error or a cancel.
            writer.LoadRecords(false);
            // Destination root of the form root\<region>\<product name>\, built from the region's
            // ToString and product 0's Name; TryGetDestinationPath appends the yyyyMM folder.
            string text2 = radar.OutputRootFolder + Path.DirectorySeparatorChar.ToString() + ((radar.StatusReporterInstance == null) ? null : radar.StatusReporterInstance.ToString()) + Path.DirectorySeparatorChar.ToString() + RadarRainfall.GetRadarProducts()[0].Name + Path.DirectorySeparatorChar.ToString();
            formMain.ShowRadarProgress(string.Format(Localizer2.GetLocalizedString("3344"), folder), files.Length);
            for (int i = 0; i < files.Length; i++)
            {
                if (radar.CancelRequested)
                {
                    break;
                }
                formMain.SetRadarProgressValue(i + 1);
                text = files[i];
                // A file removed since the listing was taken is logged and skipped.
                if (!File.Exists(text))
                {
                    stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("376"), text));
                }
                else if (!RadarRainfall.TryGetDestinationPath(text2, Path.GetFileName(text), ref destination, out dateTime))
                {
                    // When no date was found, TryGetDestinationPath set destination to the bare
                    // file name, so the message names the file.
                    stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("3348"), destination));
                }
                else if (skipExisting && File.Exists(destination))
                {
                    stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2388"), destination));
                }
                else
                {
                    float maxValue;
                    bool isValid;
                    // An invalid read (no region, or the wrong value count) skips the file
                    // silently: nothing is copied, stored or logged.
                    float[] array = RadarRainfall.ReadGribValues(text, out maxValue, out isValid);
                    if (isValid)
                    {
                        // The file is copied, overwriting, only after its values pass the size
                        // check.
                        File.Copy(text, destination, true);
                        writer.ApplyWeights(destination, array);
                        // Floats are packed as raw 4-byte values and then gzipped, and
                        // ToFloatArray reverses both steps; 1000 values make 4000 bytes before
                        // compression.
                        byte[] array2 = new byte[array.Length * 4];
                        Buffer.BlockCopy(array, 0, array2, 0, array2.Length);
                        byte[] compressed = RadarRainfall.CompressGzip(array2);
                        // The record is keyed by the destination's file name without extension and
                        // dated by the local time parsed from that name.
                        RadarRainfall.SaveRainfallRecord(destination, dateTime, RadarRainfall.GetRadarProducts()[0].Description, maxValue, compressed);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // An exception ends the whole loop; the log gets the file being handled, the message
            // and the stack trace.
            stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("3346"), text, ex.Message));
            stringBuilder.AppendLine();
            stringBuilder.AppendLine(ex.StackTrace);
        }
        finally
        {
            writer.ApplyToGraph(false);
            formMain.HideRadarProgress();
            formMain.HideRadarWait();
        }
        // The log window appears only when at least one message was collected.
        if (stringBuilder.Length > 0)
        {
            formMain.WriteLogMessage(stringBuilder.ToString(), Localizer2.GetLocalizedString("3349"));
        }
    }

    /// <summary>
    /// For each product in radar.FileList, downloads the files listed on the server for the current
    /// UTC date into OutputRootFolder\region\product\yyyyMM\ and stores each one. Files of the
    /// product being animated are also passed to the animation. radar.IsConnected is cleared first,
    /// and both loops stop as soon as it becomes true.
    /// </summary>
    public static void DownloadLatestGrib()
    {
        string fileName = null;
        bool flag = false;
        FormMain formMain = AppContext.MainForm;
        RadarDataManager radar = AppContext.MainForm.RadarManager;
        // Fallback timestamp; TryParseGribDate overwrites it for each file whose name it can read.
        DateTime value = DateTime.Now;
        RainfallBatchWriter writer = new RainfallBatchWriter();
        try
        {
            radar.IsConnected = false;
            DirectoryScraper scraper = new DirectoryScraper();
            DateTime utcNow = DateTime.UtcNow;
            int num = 0;
            writer.LoadRecords(false);
            for (int i = 0; i < radar.FileList.Count; i++)
            {
                if (radar.IsConnected)
                {
                    break;
                }
                string text = radar.OutputRootFolder + Path.DirectorySeparatorChar.ToString() + ((radar.StatusReporterInstance == null) ? null : radar.StatusReporterInstance.ToString()) + Path.DirectorySeparatorChar.ToString() + radar.FileList[i].Name + Path.DirectorySeparatorChar.ToString();
                if (radar.EnsureDirectory(text))
                {
                    // The latest stored Date converted to UTC, or two days before now when the
                    // table is empty or cannot be read.
                    DateTime lastDate = RadarRainfall.GetLastRecordDate(radar.FileList[i]);
                    // Proceeds when the latest record is not in the future; the URL list is then
                    // built for today's UTC date, not for lastDate.
                    if (!(utcNow < lastDate))
                    {
                        lastDate = utcNow;
                        // The product's Unit serves as the file name pattern for the URLs; an
                        // empty list means no folders were found, and the product is skipped.
                        List<string> list = RadarRainfall.BuildDownloadUrls(scraper, lastDate, radar.FileList[i].Unit);
                        if (list.Count != 0)
                        {
                            // isAnimated compares names ignoring case and surrounding spaces.
                            bool isAnimated = AppHelpers.EqualsIgnoreCaseTrimmed(radar.FileList[i].Name, radar.AnimateProduct);
                            // Once any product has URLs, the forecast view is cleared and flag
                            // records that a download was attempted.
                            formMain.ProjectCtrl.ClearForecast();
                            flag = true;
                            formMain.ShowRadarProgress(string.Format(Localizer2.GetLocalizedString("3321"), radar.FileList[i].Name), list.Count);
                            for (num = 0; num < list.Count; num++)
                            {
                                if (radar.IsConnected)
                                {
                                    break;
                                }
                                formMain.ShowRadarWait(string.Format(Localizer2.GetLocalizedString("3322"), Path.GetFileName(list[num])));
                                fileName = RadarRainfall.GetDownloadPath(text, list[num], radar.FileList[i].Tag);
                                // A failed download of the first URL is skipped, but a failure on
                                // any later URL ends this product's list.
                                if (!scraper.DownloadFile(list[num], fileName))
                                {
                                    if (num != 0)
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    formMain.HideRadarWait();
                                    float maxValue;
                                    bool isValid;
                                    float[] array = RadarRainfall.ReadGribValues(fileName, out maxValue, out isValid);
                                    // A file counts only if its values pass the size check and its
                                    // name yields a date; otherwise it stays on disk but is
                                    // neither stored nor shown.
                                    if (isValid && RadarRainfall.TryParseGribDate(Path.GetFileNameWithoutExtension(fileName), ref value))
                                    {
                                        writer.ApplyWeights(fileName, array);
                                        byte[] array2 = new byte[array.Length * 4];
                                        Buffer.BlockCopy(array, 0, array2, 0, array2.Length);
                                        byte[] compressed = RadarRainfall.CompressGzip(array2);
                                        // Animation and progress are updated only after the
                                        // database write succeeds; DoEvents keeps the window
                                        // responsive between downloads.
                                        if (RadarRainfall.SaveRainfallRecord(fileName, value, radar.FileList[i].Description, maxValue, compressed))
                                        {
                                            if (isAnimated)
                                            {
                                                formMain.ProjectCtrl.AddRadarFile(fileName, maxValue, compressed);
                                            }
                                            if (isAnimated && formMain.RadarManager.AfterDownload == RadarDataManager.TAfterDownload.DisplayLast)
                                            {
                                                formMain.ProjectCtrl.ShowLastRadarFile();
                                            }
                                            int num3 = num + 1;
                                            formMain.SetRadarProgressValue(num3);
                                            System.Windows.Forms.Application.DoEvents();
                                        }
                                    }
                                }
                            }
                            formMain.HideRadarProgress();
                        }
                    }
                }
            }
            // fileName is the last path tried (null if none), and num is the inner index reached
            // for the most recent product that had URLs.
            writer.SaveFileRecord(fileName, num);
            // When no product reached the download stage, the status shows a message; otherwise
            // the status is cleared.
            if (!flag)
            {
                formMain.ProjectCtrl.StatusMessage = Localizer2.GetLocalizedString("3323");
            }
            else
            {
                formMain.ProjectCtrl.StatusMessage = "";
            }
        }
        catch (Exception ex)
        {
            // Any exception stops all remaining products, and its message goes to the status bar;
            // finally still applies the writer and hides the progress display.
            formMain.SetProjectStatus(ex.Message);
        }
        finally
        {
            writer.ApplyToGraph(false);
            formMain.HideRadarProgress();
            formMain.HideRadarWait();
        }
    }

    /// <summary>
    /// Replays each row of the project's file list through the batch writer, oldest first, by
    /// unpacking the row's stored data in cell 4 to floats. Errors are shown only when showErrors
    /// is true.
    /// </summary>
    internal static void ImportListedFiles(bool showErrors)
    {
        AppHelpers.ShowWaitCursor();
        DataGridView dataGridView = AppContext.MainForm.ProjectCtrl.lstFiles;
        FormMain formMain = AppContext.MainForm;
        RainfallBatchWriter writer = new RainfallBatchWriter();
        try
        {
            // IsInitialized is cleared here and checked as the loop condition, so setting it true
            // elsewhere stops the replay.
            formMain.RadarManager.IsInitialized = false;
            writer.LoadRecords(showErrors);
            // Returning here still runs finally, which resets the cursor and applies the writer to
            // the graph.
            if (!writer.IsDataLoaded())
            {
                return;
            }
            formMain.ShowRadarWait(Localizer2.GetLocalizedString("3289"));
            DateTime time = DateTime.Now;
            DateTime lastTime = time;
            // The dates of the first and last rows decide the direction, and an unparseable name
            // keeps DateTime.Now for that end. An empty list throws at Rows[0], which lands in the
            // catch.
            RadarRainfall.TryParseGribDate(dataGridView.Rows[0].Cells[0].Value.ToString(), ref time);
            RadarRainfall.TryParseGribDate(dataGridView.Rows[dataGridView.Rows.Count - 1].Cells[0].Value.ToString(), ref lastTime);
            int num;
            int num2;
            int num3;
            // Lists that run newest first are walked backwards: 5 rows with row 0 the newest give
            // start 4, end 0 and step -1.
            if (time > lastTime)
            {
                num = dataGridView.Rows.Count - 1;
                num2 = 0;
                num3 = -1;
            }
            else
            {
                num = 0;
                num2 = dataGridView.Rows.Count - 1;
                num3 = 1;
            }
            formMain.HideRadarWait();
            int rowCount = dataGridView.Rows.Count;
            formMain.ShowRadarProgress(string.Format(Localizer2.GetLocalizedString("3290"), formMain.RadarManager.AnimateProduct), rowCount);
            // With 250 rows the divisor is 2, so the bar moves every third row; num5 counts the
            // rows done, for the message and the bar.
            rowCount /= 100;
            int num4 = 0;
            int num5 = 1;
            string format = Localizer2.GetLocalizedString("7321");
            while (!formMain.RadarManager.IsInitialized)
            {
                string text = dataGridView.Rows[num].Cells[0].Value.ToString();
                AppContext.MainForm.ShowRadarWait(string.Format(format, text, num5, dataGridView.Rows.Count));
                float[] values = RadarRainfall.ToFloatArray(dataGridView.Rows[num].Cells[4].Value);
                writer.ApplyWeights(text, values);
                AppContext.MainForm.HideRadarWait();
                // The end row is processed before this check, so the first and last rows are both
                // applied.
                if (num == num2)
                {
                    break;
                }
                num += num3;
                num4++;
                if (num4 > rowCount)
                {
                    num4 = 0;
                    formMain.SetRadarProgressValue(num5);
                }
                num5++;
            }
            formMain.HideRadarProgress();
        }
        catch (Exception ex)
        {
            if (showErrors)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }
        finally
        {
            AppHelpers.ResetCursor();
            writer.ApplyToGraph(true);
        }
    }

    /// <summary>
    /// Splits each polygon in shapes into its overlaps with cells of cellLayer. Each part stores
    /// the cell uid, the optional cell ID, the overlap area and the overlap's share of the
    /// polygon's ShapeArea. Returns true only when every polygon passes with no warning. Warnings
    /// are written to errors when it is given and make the result false, as do null layers or an
    /// exception.
    /// </summary>
    internal static bool CalculateAreaWeights(TGIS_LayerVector cellLayer, TGIS_LayerVector polygonLayer, List<AreaBasedShape> shapes, string idField, StringBuilder errors)
    {
        FormMain formMain = AppContext.MainForm;
        TGIS_Topology topology = new TGIS_Topology();
        StringBuilder stringBuilder = new StringBuilder();
        bool result = false;
        try
        {
            if (polygonLayer != null && cellLayer != null)
            {
                formMain.SetProgressBar(Localizer2.GetLocalizedString("6469"), shapes.Count);
                int num = shapes.Count / 100;
                int num2 = 0;
                // Tolerance is configured for both coordinate systems before any intersection.
                ShapeExtensions.ConfigureToleranceForCS(topology, cellLayer.CS);
                ShapeExtensions.ConfigureToleranceForCS(topology, polygonLayer.CS);
                for (int i = 0; i < shapes.Count; i++)
                {
                    TGIS_Shape shape = polygonLayer.GetShape(shapes[i].Uid);
                    shape = shape.MakeEditable();
                    // Parts are reset for every polygon, so repeated runs replace earlier results
                    // instead of appending to them.
                    if (shapes[i].Parts == null)
                    {
                        shapes[i].Parts = new List<AreaPart>();
                    }
                    else
                    {
                        shapes[i].Parts.Clear();
                    }
                    stringBuilder.Length = 0;
                    // ShapeArea comes from the list, not from the shape; a zero or negative value
                    // skips the intersection, records a warning and leaves Parts empty.
                    if (shapes[i].ShapeArea > 0.0)
                    {
                        // Candidate cells come from the layer search, and a candidate whose
                        // intersection is null adds no part.
                        List<long> list = VectorLayerExtensions.FindShapesWithProgress(cellLayer, shape, null);
                        for (int j = 0; j < list.Count; j++)
                        {
                            TGIS_Shape cell = cellLayer.GetShape(list[j]);
                            cell = cell.MakeEditable();
                            TGIS_Shape intersection = topology.Combine(shape, cell, TGIS_TopologyCombineType.Intersection, true);
                            if (intersection != null)
                            {
                                AreaPart part = new AreaPart();
                                part.Code = cell.Uid;
                                if (!string.IsNullOrEmpty(idField))
                                {
                                    // ShapeUid takes the cell's idField value, such as the grid ID
                                    // that indexes rainfall values; without idField it is not set.
                                    part.ShapeUid = Convert.ToInt32(cell.GetField(idField));
                                }
                                part.Area = intersection.Area();
                                // Share is overlap divided by polygon area: 50 of a 200 polygon
                                // gives 0.25. The share is rounded to 3 decimals before the > 1
                                // test, so 1.0004 passes while 1.0006 is flagged.
                                part.Share = part.Area / shapes[i].ShapeArea;
                                shapes[i].Parts.Add(part);
                                if (Math.Round(part.Share, 3) > 1.0)
                                {
                                    stringBuilder.AppendLine("\t" + string.Format("Invalid area weighting fraction ({0}>1) for radar cell (Uid={1}).", Math.Round(part.Share, 3), cell.Uid));
                                }
                            }
                        }
                    }
                    else
                    {
                        stringBuilder.AppendLine("\t" + string.Format("Subcatchment/Polygon '{0}' has zero area.", shapes[i].Name));
                    }
                    // The shares of each polygon, summed and rounded, must not exceed 1: 0.6 and
                    // 0.45 sum to 1.05 and add a warning.
                    double num3 = 0.0;
                    for (int k = 0; k < shapes[i].Parts.Count; k++)
                    {
                        num3 += shapes[i].Parts[k].Share;
                    }
                    num3 = Math.Round(num3, 3);
                    if (num3 > 1.0)
                    {
                        stringBuilder.AppendLine("\t" + string.Format("Invalid area weighting fraction ({0}>1).", num3));
                    }
                    if (stringBuilder.Length > 0)
                    {
                        if (errors != null)
                        {
                            errors.AppendLine(string.Format("There were problems calculating area weighting for subcatchment/polygon '{0}':", shapes[i].Name));
                            errors.AppendLine(stringBuilder.ToString());
                        }
                        result = true;
                    }
                    // The bar updates about every 1% of polygons; with 500 polygons it moves every
                    // 6th.
                    num2++;
                    if (num2 > num)
                    {
                        num2 = 0;
                        formMain.SetRange(i + 1, 1);
                    }
                }
                formMain.CloseBar();
                // Only this path closes the progress bar; result true here means warnings
                // occurred, so the method returns false.
                return !result;
            }
            return false;
        }
        catch (Exception ex)
        {
            if (errors != null)
            {
                errors.AppendLine(AppHelpers.GetExceptionDetails(ex));
            }
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Upserts one row: it first tries an UPDATE of MaxRainfall and Data by Name and, if no row
    /// matched, INSERTs Name, Date, MaxRainfall and Data. The name is fileName without folder and
    /// extension, and Date is written only on insert. Returns false for an empty table name, a
    /// missing connection or any error.
    /// </summary>
    private static bool SaveRainfallRecord(string fileName, DateTime date, string tableName, float maxValue, byte[] data)
    {
        string arg = Path.GetFileNameWithoutExtension(fileName);
        OleDbConnection oleDbConnection = null;
        bool result;
        try
        {
            if (string.IsNullOrEmpty(tableName))
            {
                result = false;
            }
            else
            {
                oleDbConnection = FormImport.OpenAccessConnection(AppContext.MainForm.RadarManager.ConnectionString);
                if (oleDbConnection != null)
                {
                    string text = string.Format("Update [{0}] Set [{1}] = ?, [{2}] = ? Where [{3}] = ?", new object[]
                    {
                        tableName,
                        "MaxRainfall",
                        "Data",
                        "Name"
                    });
                    OleDbCommand oleDbCommand = new OleDbCommand(text, oleDbConnection);
                    // Parameters are added in the order of the '?' marks in the UPDATE, since
                    // OleDb binds by position.
                    oleDbCommand.Parameters.AddWithValue("max", maxValue);
                    oleDbCommand.Parameters.Add("data", OleDbType.Binary, 0).Value = data;
                    oleDbCommand.Parameters.AddWithValue("name", arg);
                    if (oleDbCommand.ExecuteNonQuery() == 0)
                    {
                        text = string.Format("INSERT INTO [{0}] ([{1}], [{2}], [{3}], [{4}]) ", new object[]
                        {
                            tableName,
                            "Name",
                            "Date",
                            "MaxRainfall",
                            "Data"
                        }) + "VALUES (?, ?, ?, ?)";
                        oleDbCommand.CommandText = text;
                        // The parameter list is rebuilt for the INSERT's different column order.
                        oleDbCommand.Parameters.Clear();
                        oleDbCommand.Parameters.AddWithValue("name", arg);
                        oleDbCommand.Parameters.Add("date", OleDbType.Date).Value = date;
                        oleDbCommand.Parameters.AddWithValue("max", maxValue);
                        oleDbCommand.Parameters.Add("data", OleDbType.Binary, 0).Value = data;
                        oleDbCommand.ExecuteNonQuery();
                    }
                    oleDbConnection.Close();
                    // Nulled after closing so finally does not close it again; finally still
                    // closes it when an exception came first.
                    oleDbConnection = null;
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
            AppContext.MainForm.SetProjectStatus(ex.Message);
            result = false;
        }
        finally
        {
            if (oleDbConnection != null)
            {
                oleDbConnection.Close();
            }
        }
        return result;
    }

    /// <summary>
    /// For a Grid-type source with a TimeseriesGridLayer processor, returns that layer's summary
    /// table. Otherwise it reads Date and MaxRainfall, ordered by Date, from the table whose lookup
    /// text matches AnimateProduct. Errors go to the console.
    /// </summary>
    internal static DataTable LoadRadarTable()
    {
        DataTable dataTable = null;
        FormMain formMain = AppContext.MainForm;
        try
        {
            ImportFormatBase processor;
            if (formMain.RadarManager.RadarType == RadarDataManager.TRadarType.Grid && formMain.RadarManager.TryGetGridProcessor(out processor))
            {
                TimeseriesGridLayer gridLayer = processor as TimeseriesGridLayer;
                if (gridLayer != null)
                {
                    return gridLayer.GetSummaryTable();
                }
            }
            OleDbConnection oleDbConnection = FormImport.OpenAccessConnection(formMain.RadarManager.ConnectionString);
            if (oleDbConnection != null)
            {
                string tableName = LookupArrayExtensions.FindLookupText(RadarRainfall.GetRadarProducts(), formMain.RadarManager.AnimateProduct);
                using (OleDbDataAdapter oleDbDataAdapter = new OleDbDataAdapter(string.Format("Select [{1}], [{2}] from [{0}] ORDER BY [{1}]", tableName, "Date", "MaxRainfall"), oleDbConnection))
                {
                    dataTable = new DataTable();
                    oleDbDataAdapter.Fill(dataTable);
                }
                oleDbConnection.Close();
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
        return dataTable;
    }

    /// <summary>
    /// Reads a UTC date and hour from the end of a file name and returns it as local time. After
    /// the extension and a trailing "_000" are dropped, the last 11 characters are either
    /// "yyyyMMdd?HH", with the hour at index 9, or "_yyyyMMddHH", with the hour at index 8 once the
    /// underscore is removed. Any parse failure returns false and leaves date unchanged.
    /// </summary>
    internal static bool TryParseGribDate(string fileName, ref DateTime date)
    {
        try
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }
            fileName = Path.GetFileNameWithoutExtension(fileName);
            if (fileName.EndsWith("_000"))
            {
                fileName = fileName.Substring(0, fileName.Length - 4);
            }
            // Names of 11 characters or fewer are rejected.
            int num = fileName.Length - 11;
            if (num <= 0)
            {
                return false;
            }
            fileName = fileName.Substring(num);
            int num2;
            if (fileName[0] == '_')
            {
                num2 = 8;
                fileName = fileName.Substring(1);
            }
            else
            {
                num2 = 9;
            }
            // Convert.ToInt16 throws on non-digits, and the catch turns that into false, as it
            // does for an impossible date.
            int year = Convert.ToInt16(fileName.Substring(0, 4));
            int month = Convert.ToInt16(fileName.Substring(4, 2));
            int day = Convert.ToInt16(fileName.Substring(6, 2));
            int hour = Convert.ToInt16(fileName.Substring(num2, 2));
            date = new DateTime(year, month, day, hour, 0, 0, DateTimeKind.Utc);
            // Dates are stored as local time; GetLastRecordDate converts them back to UTC.
            date = date.ToLocalTime();
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Builds the local path for a downloaded URL from its valid time: the day in the URL plus the
    /// run hour from RainfallLayerId plus the forecast hour offset. The file goes into a yyyyMM
    /// subfolder of folder and is named by nameFormat with "yyyyMMdd_HH".
    /// </summary>
    private static string GetDownloadPath(string folder, string url, string nameFormat)
    {
        RadarDataManager radar = AppContext.MainForm.RadarManager;
        // With the product pattern and a three-digit folder name, the URL ends in 24 characters
        // "yyyyMMddRR_PFFF-00.grib2": the date is at 0-7, the run at 8-9 and the forecast offset
        // FFF at 12-14. A shorter URL makes Substring throw.
        int length = url.Length - 24;
        url = url.Substring(length);
        int year = Convert.ToInt32(url.Substring(0, 4));
        int month = Convert.ToInt32(url.Substring(4, 2));
        int day = Convert.ToInt32(url.Substring(6, 2));
        // The run hour comes from the settings, not from the URL; "12" gives 12:00 UTC.
        int num = Convert.ToInt32(radar.RainfallLayerId);
        DateTime value = new DateTime(year, month, day, num, 0, 0, DateTimeKind.Utc);
        num = Convert.ToInt32(url.Substring(12, 3));
        // Offset 3 on a 12 run gives 15:00 UTC, while 22 rolls over to the next day, and the
        // folder and name follow that later date.
        if (num > 0)
        {
            value = value.AddHours((double)num);
        }
        // folder ends with a separator as DownloadLatestGrib builds it, so this yields
        // ...\product\yyyyMM.
        folder += value.ToString("yyyyMM");
        radar.EnsureDirectory(folder);
        // With nameFormat "PRATE_{0}.grib2" the name is PRATE_yyyyMMdd_15.grib2, whose last 11
        // characters before the extension TryParseGribDate reads as the date and hour 15.
        return folder + Path.DirectorySeparatorChar.ToString() + string.Format(nameFormat, value.ToString("yyyyMMdd_HH"));
    }

    /// <summary>
    /// Chooses destination = folder\yyyyMM\fileName from the date in the file name, creating the
    /// month folder if needed, and returns the parsed local time in date. When no date can be read,
    /// destination is the bare file name and the result is false; errors show a dialog.
    /// </summary>
    internal static bool TryGetDestinationPath(string folder, string fileName, ref string destination, out DateTime date)
    {
        date = DateTime.Now;
        bool result;
        try
        {
            string text = folder;
            if (!text.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                text = folder + Path.DirectorySeparatorChar.ToString();
            }
            if (RadarRainfall.TryParseGribDate(fileName, ref date))
            {
                text = text + date.ToString("yyyyMM") + Path.DirectorySeparatorChar.ToString();
                if (!Directory.Exists(text))
                {
                    Directory.CreateDirectory(text);
                }
                destination = text + fileName;
                result = true;
            }
            else
            {
                destination = fileName;
                result = false;
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Returns the latest Date in the table that the product's Description names, converted to UTC,
    /// or two days before now by default.
    /// </summary>
    private static DateTime GetLastRecordDate(LookupItem product)
    {
        DateTime result = DateTime.UtcNow.AddDays(-2.0);
        RadarDataManager radar = AppContext.MainForm.RadarManager;
        try
        {
            OleDbConnection oleDbConnection = FormImport.OpenAccessConnection(radar.ConnectionString);
            if (oleDbConnection != null)
            {
                OleDbCommand oleDbCommand = new OleDbCommand("", oleDbConnection);
                string text = string.Format("SELECT MAX({1}) FROM [{0}]", product.Description, "Date");
                oleDbCommand.CommandText = text;
                OleDbDataReader oleDbDataReader = null;
                try
                {
                    oleDbDataReader = oleDbCommand.ExecuteReader();
                    if (oleDbDataReader.Read())
                    {
                        // An empty table yields NULL here, GetDateTime throws, and the catch
                        // leaves the two-day default in place.
                        result = oleDbDataReader.GetDateTime(0);
                        result = result.ToUniversalTime();
                    }
                }
                finally
                {
                    if (oleDbDataReader != null)
                    {
                        oleDbDataReader.Close();
                    }
                    oleDbConnection.Close();
                    oleDbCommand = null;
                    oleDbDataReader = null;
                    oleDbConnection = null;
                }
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
        return result;
    }

    /// <summary>
    /// Lists the folders under radar.GridLayerId, the base built in LoadSettings, and makes one URL
    /// per folder: base + folder + "/" + nameFormat filled with region, date, run start and folder
    /// name. With the product pattern, {1}{2} joins date and run, and {3} is the folder. A null or
    /// empty listing gives an empty list.
    /// </summary>
    private static List<string> BuildDownloadUrls(DirectoryScraper scraper, DateTime date, string nameFormat)
    {
        List<string> list = new List<string>();
        RadarDataManager radar = AppContext.MainForm.RadarManager;
        string text = date.ToString("yyyyMMdd");
        List<string> list2 = scraper.ReadFolderNames(radar.GridLayerId);
        if (list2 == null || list2.Count == 0)
        {
            return list;
        }
        for (int i = 0; i < list2.Count; i++)
        {
            string text2 = radar.GridLayerId + list2[i];
            string text3 = string.Format(nameFormat, new object[]
            {
                radar.StatusReporterInstance,
                text,
                radar.RainfallLayerId,
                list2[i]
            });
            text3 = text2 + "/" + text3;
            list.Add(text3);
        }
        return list;
    }

    /// <summary>
    /// Unpacks a gzip-packed Data value into floats, 4 bytes each. Null, a value that is not a
    /// byte[], bad gzip data, or a byte count not divisible by 4 (BlockCopy then overruns the float
    /// array) all return null.
    /// </summary>
    internal static float[] ToFloatArray(object value)
    {
        float[] result;
        try
        {
            byte[] compressed = (byte[])value;
            byte[] array = RadarRainfall.DecompressBytes(compressed);
            float[] array2 = new float[array.Length / 4];
            Buffer.BlockCopy(array, 0, array2, 0, array.Length);
            result = array2;
        }
        catch
        {
            return null;
        }
        return result;
    }

    /// <summary>
    /// Writes one stored rainfall frame onto the layer's cells and restyles the layer. Nothing
    /// happens without a region, a layer or decodable data, or when the value count differs from
    /// GetAnnualTotal().
    /// </summary>
    internal static void ApplyRainfallValues(object value, TGIS_LayerVector layer)
    {
        FormMain formMain = AppContext.MainForm;
        if (formMain.RadarManager.StatusReporterInstance == null)
        {
            return;
        }
        if (layer == null)
        {
            return;
        }
        float[] values = RadarRainfall.ToFloatArray(value);
        if (values == null)
        {
            return;
        }
        if (values.Length != formMain.RadarManager.StatusReporterInstance.GetAnnualTotal())
        {
            return;
        }
        RadarRainfall.ApplyRainfallStyle(layer);
        ProgressCounter counter = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("3415"), layer.Name), values.Length, false);
        // The cached map is used only when its size equals the value count; a missing or partial
        // map falls through to the full pass that rebuilds it.
        if (RadarRainfall.shapeIndexByUid != null)
        {
            if (RadarRainfall.shapeIndexByUid.Count == values.Length)
            {
                RainfallWriter.Instance.Apply(layer, values, (TGIS_Shape shape) =>
                {
                    int index;
                    RadarRainfall.shapeIndexByUid.TryGetValue(shape.Uid, out index);
                    return index;
                }, () => layer.Items.Count == values.Length, counter);
                counter.Finish();
                return;
            }
        }
        RadarRainfall.AssignRainfallValues(layer, values, counter);
        counter.Finish();
    }

    /// <summary>
    /// Sets each cell's Rainfall to values[ID] and records uid to ID for later calls. IDs must lie
    /// in 0..values.Length-1, as ImportGridAsLayer assigns them, and a uid seen twice throws on
    /// Add.
    /// </summary>
    private static void AssignRainfallValues(TGIS_LayerVector layer, float[] values, ProgressCounter counter)
    {
        List<long> list = AppHelpers.GetAllShapeIds(layer);
        // The map is replaced before the loop, so an exception leaves a smaller map that the size
        // check in ApplyRainfallValues rejects next time.
        RadarRainfall.shapeIndexByUid = new Dictionary<long, int>();
        for (int i = 0; i < list.Count; i++)
        {
            TGIS_Shape shape = layer.GetShape(list[i]).MakeEditable();
            int num = Convert.ToInt32(shape.GetField("ID"));
            shape.SetField("Rainfall", values[num]);
            RadarRainfall.shapeIndexByUid.Add(list[i], num);
            counter.Increment(1);
        }
    }

    /// <summary>
    /// Rebuilds two render sections on the layer's Rainfall field from RadarManager.RainfallStyle:
    /// a hidden one below the style's lower bound and a visible colour ramp from that bound up.
    /// Does nothing unless the source is in grid format.
    /// </summary>
    internal static void ApplyRainfallStyle(TGIS_LayerVector layer)
    {
        if (!AppContext.MainForm.RadarManager.IsGridFormat)
        {
            return;
        }
        LayerStyle style = AppContext.MainForm.RadarManager.RainfallStyle;
        // GetMaxValue returns the style's lower bound and GetMinValue its upper bound (see
        // LayerStyle.GetRenderRange).
        double num = style.GetMaxValue();
        double num2 = style.GetMinValue();
        // Midpoint of the range, computed as (lower + upper)/2. With 0 and 10 it is 5.
        double num3 = (num + num2) / 2.0;
        TGIS_ParamsSectionVector tgis_ParamsSectionVector;
        // When the layer has more than two sections they are cleared, and the layer's base Params
        // takes the '<' query; otherwise a section for that query is fetched or created.
        if (layer.ParamsList.Count > 2)
        {
            layer.ParamsList.Clear();
            tgis_ParamsSectionVector = layer.Params;
            // The query text is "Rainfall < " followed by the lower bound, e.g. "Rainfall < 0.1".
            tgis_ParamsSectionVector.Query = string.Format("{0} < {1}", "Rainfall", num);
        }
        else
        {
            tgis_ParamsSectionVector = VectorLayerExtensions.GetOrCreateParamsSection(layer, string.Format("{0} < {1}", "Rainfall", num));
        }
        // Values below the style's lower bound are hidden. Only the >= section is drawn and shown in
        // the legend.
        tgis_ParamsSectionVector.Visible = false;
        tgis_ParamsSectionVector.Area.ShowLegend = false;
        tgis_ParamsSectionVector.Area.OutlineWidth = 0;
        tgis_ParamsSectionVector.Render.Zones = 0;
        tgis_ParamsSectionVector.Render.ZonesEx = 0;
        tgis_ParamsSectionVector = VectorLayerExtensions.GetOrCreateParamsSection(layer, string.Format("{0} >= {1}", "Rainfall", num));
        tgis_ParamsSectionVector.Visible = true;
        tgis_ParamsSectionVector.Render.Expression = "Rainfall";
        // Zoned styles split the range at the midpoint into two 30-zone ramps. The Ex ramp runs
        // from the lower bound to midpoint+0.0001 (StartColor to MidColor), and the main ramp from
        // the midpoint to the upper bound (MidColor to EndColor). With 0 and 10 these are 0 to
        // 5.0001 and 5 to 10.
        if (style.IsZoned)
        {
            tgis_ParamsSectionVector.Render.Zones = 30;
            tgis_ParamsSectionVector.Render.ZonesEx = 30;
            tgis_ParamsSectionVector.Render.MinVal = num3;
            tgis_ParamsSectionVector.Render.MinValEx = num;
            tgis_ParamsSectionVector.Render.MaxVal = num2;
            tgis_ParamsSectionVector.Render.MaxValEx = num3 + 0.0001;
            tgis_ParamsSectionVector.Render.StartColor = ConversionExtensions.ToTatukColor(style.MidColor);
            tgis_ParamsSectionVector.Render.StartColorEx = ConversionExtensions.ToTatukColor(style.StartColor);
            tgis_ParamsSectionVector.Render.EndColor = ConversionExtensions.ToTatukColor(style.EndColor);
            tgis_ParamsSectionVector.Render.EndColorEx = ConversionExtensions.ToTatukColor(style.MidColor);
        }
        else
        {
            // Non-zoned styles use one 30-zone ramp from the lower to the upper bound, StartColor
            // to EndColor, with the Ex ramp switched off.
            tgis_ParamsSectionVector.Render.MinVal = num;
            tgis_ParamsSectionVector.Render.MaxVal = num2;
            tgis_ParamsSectionVector.Render.StartColor = ConversionExtensions.ToTatukColor(style.StartColor);
            tgis_ParamsSectionVector.Render.EndColor = ConversionExtensions.ToTatukColor(style.EndColor);
            tgis_ParamsSectionVector.Render.ZonesEx = 0;
            tgis_ParamsSectionVector.Render.Zones = 30;
        }
        // The default colour comes from the style, and the fill is set to TGIS_Color.RenderColor
        // so it follows the Render settings, drawn solid without an outline.
        tgis_ParamsSectionVector.Render.ColorDefault = ConversionExtensions.ToTatukColor(style.DefaultColor);
        tgis_ParamsSectionVector.Area.ShowLegend = true;
        tgis_ParamsSectionVector.Area.Color = TGIS_Color.RenderColor;
        tgis_ParamsSectionVector.Area.OutlineWidth = 0;
        tgis_ParamsSectionVector.Area.Pattern = TGIS_BrushStyle.Solid;
    }
}
