/*
 * Imports radar rainfall into a SQL time-series table, one radar file at a time, for either point
 * gages or polygon subcatchments. Process chooses the path from m_MP.IsPoint and keeps the shared
 * connectionCount on formMain.ButtonPanel, so the last import to finish can clear
 * formMain.m_ImportingRadar. Each import copies the input layer to the temp folder, opens it in a
 * private viewer, and reads the target table's columns with a TOP 1 query. It then loops: open a
 * radar layer, derive one value per gage or subcatchment, build rows, call MergeIntoTable, and ask
 * CheckRadarUpdated for the next file. Status text and next-file requests go to the realtime
 * dialog or over a TCP socket, whichever is configured.
 */
using PCSWMM;
using PCSWMM.Enums;
using PCSWMM.IXRARIX;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

public class RainfallImporter
{
    #region Private Fields

    /// <summary>
    /// Job settings. The import methods change it in place: LyrPath becomes the temp copy,
    /// SharedFolder and RealFolder gain a trailing backslash, and SQL.GALVEVIAFn may be filled with
    /// defaults.
    /// </summary>
    private TMultiProcessing m_MP;
    private FormMain formMain;
    /// <summary>
    /// Viewer owned by this instance and used only as a container for the input and radar layers;
    /// both import methods close it when they finish.
    /// </summary>
    private TGIS_ViewerWnd m_GisViewer;
    /// <summary>
    /// Holds the value returned by FormRunScenario.GetLocalIPAddress. It prefixes every message
    /// sent to the dialog or socket, so the receiver can tell senders apart.
    /// </summary>
    private string m_ThreadId;

    #endregion Private Fields

    #region Public Constructors

    /// <summary>
    /// The viewer is created here with a fixed 500x500 size; nothing else in this class sets its
    /// size.
    /// </summary>
    public RainfallImporter(FormMain main, TMultiProcessing mp)
    {
        formMain = main;
        m_GisViewer = new TGIS_ViewerWnd();
        m_GisViewer.Size = new System.Drawing.Size(500, 500);
        m_MP = mp;
        m_ThreadId = FormRunScenario.GetLocalIPAddress();
    }

    #endregion Public Constructors

    #region Private Methods

    /// <summary>
    /// Runs one import on the calling thread. Both import methods catch their own exceptions, so
    /// control normally reaches the decrement below even when an import fails.
    /// </summary>
    public void Process()
    {
        // connectionCount is shared by all importers, so it is changed only while holding a lock
        // on ButtonPanel.
        lock (formMain.ButtonPanel)
        {
            formMain.ButtonPanel.connectionCount++;
        }
        if (m_MP.IsPoint)
        {
            ImportPointRadar();
        }
        else
        {
            ImportSubcatchmentRadar();
        }
        lock (formMain.ButtonPanel)
        {
            formMain.ButtonPanel.connectionCount--;
            // Only the importer that brings the count back to zero clears the importing flag. In
            // realtime mode with a dialog present, the flag is left set.
            if (formMain.ButtonPanel.connectionCount == 0)
            {
                if (!formMain.m_SI.IsRealtime || formMain.m_SI.CreateTimeSeriesDialog == null)
                {
                    formMain.m_ImportingRadar = false;
                }
            }
        }
    }

    private void ImportPointRadar()
    {
        try
        {
            // The path is checked before copying, because Directory.GetFiles below needs an
            // existing folder.
            if (!System.IO.File.Exists(m_MP.LyrPath))
            {
                SendMessageToMain(string.Format(Localizer2.GetLocalizedString("5801"), m_MP.LyrPath));
                return;
            }

            #region copy radar input layer locally

            // Collects every file that shares the layer's base name, such as its sidecar files, so
            // the temp copy opens like the original.
            string dirPath = System.IO.Path.GetDirectoryName(m_MP.LyrPath);
            string inFnwoe = System.IO.Path.GetFileNameWithoutExtension(m_MP.LyrPath);
            string wildcard = inFnwoe + ".*";
            string[] files = System.IO.Directory.GetFiles(dirPath, wildcard, System.IO.SearchOption.TopDirectoryOnly);
            dirPath = System.IO.Path.GetTempPath();
            if (!dirPath.EndsWith(@"\"))
                dirPath += @"\";
            // Every copy is written to the temp folder with this thread's managed id as a prefix.
            // Importers running on other threads therefore never overwrite each other's copies.
            for (int i = 0; i < files.Length; i++)
            {
                // IndexOf('~') == 1 matches an extension whose first character after the dot is a
                // tilde, such as ".~shp". Those files, .thm files and .ini files are not copied.
                string ext = System.IO.Path.GetExtension(files[i]);
                // do not overwrite current file.
                if (ext.IndexOf('~') == 1 || AppHelpers.EqualsIgnoreCaseTrimmed(ext, ".thm") || AppHelpers.EqualsIgnoreCaseTrimmed(ext, ".ini"))
                    continue;
                // Example: thread 7 copying C:\data\gages.shp writes <temp>\7gages.shp, replacing
                // any earlier copy.
                string destFn = dirPath + Thread.CurrentThread.ManagedThreadId.ToString() + System.IO.Path.GetFileName(files[i]);
                System.IO.File.Copy(files[i], destFn, true);
            }

            // From here on, LyrPath names the temp copy, both in this method and in anything else
            // that later reads m_MP.LyrPath.
            m_MP.LyrPath = dirPath + Thread.CurrentThread.ManagedThreadId.ToString() + System.IO.Path.GetFileName(m_MP.LyrPath);

            // The copy can be missing if the main file itself was skipped by the extension filter
            // above.
            if (!System.IO.File.Exists(m_MP.LyrPath))
            {
                SendMessageToMain(string.Format(Localizer2.GetLocalizedString("5801"), m_MP.LyrPath));
                return;
            }

            #endregion copy radar input layer locally

            // The layer is named by the original base name without the thread prefix. The viewer
            // lookup below uses that name.
            TGIS_Layer layerIn = TGIS_Utils.GisCreateLayer(inFnwoe, m_MP.LyrPath);
            layerIn.ReadConfig();
            if (!layerIn.Active)
                layerIn.Active = true;
            formMain.AddLayerMarshalled(m_GisViewer, layerIn, false);
            m_GisViewer.FullExtent(); // required for complete shape reading
            // The lookup returns null if the layer did not open as a vector layer.
            TGIS_LayerVector lyrIn = (TGIS_LayerVector)m_GisViewer.Get(inFnwoe);

            if (lyrIn == null)
            {
                SendMessageToMain("Failed to open point layer.");
                return;
            }

            // LoadGages fills classList with one entry per usable point, each with its Uid, Name
            // and Centroid. The third argument is false here and true in the subcatchment path.
            List<AreaBasedShape> classList = new List<AreaBasedShape>();
            if (!formMain.m_SI.LoadGages(lyrIn, classList, false))
            {
                SendMessageToMain(string.Format("{0} is not a valid point layer.", lyrIn.Name));
                return;
            }

            #region SQL CODE

            // On any early return after this point the method exits without reaching the Close
            // call at the end of the radar loop.
            System.Data.SqlClient.SqlConnection SQLConnection = null;
            SQLConnection = this.m_MP.SQL.OpenConnection();
            if (SQLConnection == null)
            {
                SendMessageToMain("Failed connecting to SQL database.");
                //if this fails, the entire program cannot do anything. Just exit out of here.
                return;
            }

            TimeseriesSqlStore ChiHelper = null;
            // Only three table types are accepted. For CHI_SQL, a helper that resolves series ids
            // is created, and GALVEVIAFn is given Gauges/Rainfall/mm/hr defaults if it is unset.
            // Any other type aborts before a radar file is read.
            switch (m_MP.SQL.Type)
            {
                case TSLType.CHI_SQL:
                    ChiHelper = new TimeseriesSqlStore(false);
                    if (m_MP.SQL.GALVEVIAFn == null)
                    {
                        m_MP.SQL.GALVEVIAFn = new FunctionType();
                        m_MP.SQL.GALVEVIAFn.Category = "Gauges";
                        m_MP.SQL.GALVEVIAFn.Type = "Rainfall";
                        m_MP.SQL.GALVEVIAFn.DataUnits = "mm/hr";
                    }
                    break;
                case TSLType.IXRARIX_SQL:
                case TSLType.SQL:
                    break;
                default:
                    SendMessageToMain(string.Format("{0} is not supported.", m_MP.SQL.Type));
                    return;
            }

            #region select top 1 from

            // The table name is bracket-quoted, and any ']' inside it is doubled. For example, a]b
            // becomes [a]]b], and a null name becomes []. The filled DataTable supplies the column
            // schema that NewRow uses in the loop.
            SqlCommand comm = new SqlCommand(string.Format("Select TOP 1 * From [{0}]", (m_MP.SQL.TableName ?? string.Empty).Replace("]", "]]")), SQLConnection);

            DataTable datatable = new DataTable();
            //We only need it for the structure.
            SqlDataAdapter dataadapter = new SqlDataAdapter(comm);
            dataadapter.Fill(datatable);

            #endregion select top 1 from

            #endregion SQL CODE

            #region RADAR IMPORT

            // The trailing backslash makes both folder strings whole directory prefixes for the
            // Replace call inside the loop.
            if (!m_MP.SharedFolder.EndsWith(@"\"))
            {
                m_MP.SharedFolder += @"\";
            }
            if (!m_MP.RealFolder.EndsWith(@"\"))
            {
                m_MP.RealFolder += @"\";
            }
            // Path translation is needed only when the two folders differ, compared ignoring case
            // and surrounding space. Example: with RealFolder X:\radar\ and SharedFolder
            // Y:\radar\, X:\radar\f1.shp is read as Y:\radar\f1.shp.
            bool hasTrans = !AppHelpers.EqualsIgnoreCaseTrimmed(m_MP.RealFolder, m_MP.SharedFolder);
            // With fewer than 1000 gages, each gage is always looked up in the radar layer at its
            // centroid. With 1000 or more, the radar shapes drive the search instead, when there
            // are no more than 1000 of them.
            bool usePoint = classList.Count < 1000;
            string zipDir = m_MP.InitRadarFile;

            // Each pass imports one radar file. The loop ends when CheckRadarUpdated returns null
            // or empty, or on the first missing or invalid file; the break skips any files that
            // follow.
            while (!string.IsNullOrEmpty(zipDir))
            {
                if (hasTrans)
                {
                    zipDir = zipDir.Replace(m_MP.RealFolder, m_MP.SharedFolder);
                }

                if (!System.IO.File.Exists(zipDir))
                {
                    SendMessageToMain(string.Format(Localizer2.GetLocalizedString("5801"), zipDir));
                    break;
                }

                inFnwoe = System.IO.Path.GetFileNameWithoutExtension(zipDir);
                DateTime dt;
                // The timestamp for every row written from this file comes from the file name
                // alone. A name with no parseable date stops the import.
                if (!RainfallDataHelper.TryGetDate(inFnwoe, out dt))
                {
                    SendMessageToMain(string.Format("Invalid radar file {0}.", zipDir));
                    break;
                }

                TGIS_Layer layerIn2 = TGIS_Utils.GisCreateLayer(inFnwoe, zipDir);
                formMain.AddLayerMarshalled(m_GisViewer, layerIn2, false);
                TGIS_LayerVector rainLayer = (TGIS_LayerVector)m_GisViewer.Get(inFnwoe);
                if (rainLayer == null)
                {
                    SendMessageToMain(string.Format("Invalid radar file {0}.", zipDir));
                    break;
                }

                // Ids are collected for every radar shape. The branch test below uses their count.
                List<long> lyrIn2Uids = AppHelpers.GetAllShapeIds(rainLayer);
                // The schema from the TOP 1 query is kept. Only the previous file's rows are
                // removed before the table is refilled.
                datatable.Rows.Clear();

                #region Process bb shapes into SQL

                // This branch maps gage Uid to rainfall by walking the radar shapes. Any gage not
                // inside a kept radar shape later gets 0.
                if (!usePoint && lyrIn2Uids.Count <= 1000)
                {
                    Dictionary<long, double> rainByUid = new Dictionary<long, double>();
                    int total = lyrIn2Uids.Count;
                    int actual = 0;
                    formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("2643"), rainLayer.Name), total);
                    // Step is called once actual exceeds total / 100. For example, 2500 items give
                    // 25, so the bar advances every 26 items. Below 100 items the value is 0 and
                    // the bar steps on every item.
                    int tenPercent = total / 100;
                    for (int j = 0; j < lyrIn2Uids.Count; j++)
                    {
                        TGIS_Shape shpHp = rainLayer.GetShape(lyrIn2Uids[j]);
                        shpHp = shpHp.MakeEditable();
                        double rainFrequency = Convert.ToDouble(shpHp.GetField("Rainfall"));

                        // if value is not within range, the hyetograph should already be accounting for this sector/shape/point as valid.
                        if (m_MP.UseLimit)
                        {
                            // In this branch a value below the minimum drops the whole radar
                            // shape, so the gages inside it fall back to 0. A value above the
                            // maximum is clamped to the maximum.
                            if (rainFrequency < m_MP.MinValidRF)
                            {
                                continue;
                            }
                            else if (rainFrequency > m_MP.MaxValidRF)
                            {
                                rainFrequency = m_MP.MaxValidRF;
                            }
                        }

                        // Finds every gage in the radar shape's extent whose relation to that
                        // shape matches the DE-9IM pattern T********, meaning their interiors
                        // intersect. FindNext continues this same search.
                        TGIS_Shape item2 = lyrIn.FindFirst(shpHp.Extent, "", shpHp, "T********", true);
                        while (item2 != null)
                        {
                            // Dictionary.Add needs each gage Uid to appear at most once across all
                            // radar shapes of one file.
                            rainByUid.Add(item2.Uid, rainFrequency);
                            item2 = lyrIn.FindNext();
                        }
                        actual++;

                        if (actual > tenPercent)
                        {
                            actual = 0;
                            formMain.Step(j + 1);
                        }
                    }
                    lyrIn2Uids = null;

                    // Exactly one row is attempted for each gage, in classList order, whether or
                    // not it received a value.
                    for (int j = 0; j < classList.Count; j++)
                    {
                        double rainFrequency;
                        if (rainByUid.ContainsKey(classList[j].Uid))
                        {
                            rainByUid.TryGetValue(classList[j].Uid, out rainFrequency);
                        }
                        else
                        {
                            rainFrequency = 0;
                        }

                        DataRow row = datatable.NewRow();
                        // IXRARIX_SQL rows use fixed column names and store the value in both
                        // ORIG_VALUE and ED_VALUE. CHI_SQL and SQL rows use the column names
                        // configured on m_MP.SQL.
                        switch (m_MP.SQL.Type)
                        {
                            case TSLType.IXRARIX_SQL:
                                row["STATION_ID"] = classList[j].Name;
                                row["SENSORNAME"] = "RADAR";
                                row["TIME_TAG"] = dt;
                                row["SOURCE"] = "T";
                                row["ORIG_VALUE"] = rainFrequency;
                                row["ED_VALUE"] = rainFrequency;
                                break;
                            case TSLType.CHI_SQL:
                            case TSLType.SQL:
                                object id = classList[j].Name;
                                if (m_MP.SQL.Type == TSLType.CHI_SQL)
                                {
                                    int failed;
                                    // For CHI_SQL the gage name is turned into a numeric series
                                    // id, which is returned through the variable named failed. If
                                    // that lookup fails, continue moves on to the next gage, so no
                                    // row is added for it.
                                    if (!ChiHelper.ResolveSeriesId(SQLConnection, m_MP.SQL, id.ToString(), out failed))
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        id = failed;
                                    }
                                }
                                row[m_MP.SQL.Field_ID] = id;
                                row[m_MP.SQL.Field_Time] = dt;
                                row[m_MP.SQL.Field_Value] = rainFrequency;
                                break;
                        }
                        datatable.Rows.Add(row);
                    }
                    rainByUid = null;
                }
                else
                {
                    // Per-gage branch: the bar is sized by the gage count, and every gage yields
                    // at most one row.
                    int total = classList.Count;
                    int actual = 0;
                    formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("2643"), rainLayer.Name), total);
                    int tenPercent = total / 100;
                    for (int j = 0; j < classList.Count; j++)
                    {
                        // Locate with tolerance 0 returns the radar shape at the gage's centroid.
                        // A gage outside every radar shape gets 0, as does a field that does not
                        // parse as a number.
                        TGIS_Shape shpHp = rainLayer.Locate(classList[j].Centroid, 0);
                        double rainFrequency = shpHp == null ? 0 : AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shpHp
                            , "Rainfall"));;

                        // if value is not within range, the hyetograph should already be accounting for this sector/shape/point as valid.
                        if (m_MP.UseLimit)
                        {
                            // Unlike the radar-shape branch, an out-of-range low value still
                            // produces a row, written as 0.
                            if (rainFrequency < m_MP.MinValidRF)
                            {
                                rainFrequency = 0; // it's not valid to set to zero, but it must be set to something as the search will fail otherwise.
                            }
                            if (rainFrequency > m_MP.MaxValidRF)
                            {
                                rainFrequency = m_MP.MaxValidRF;
                            }
                        }

                        DataRow row = datatable.NewRow();
                        switch (m_MP.SQL.Type)
                        {
                            case TSLType.IXRARIX_SQL:
                                row["STATION_ID"] = classList[j].Name;
                                row["SENSORNAME"] = "RADAR";
                                row["TIME_TAG"] = dt;
                                row["SOURCE"] = "T";
                                row["ORIG_VALUE"] = rainFrequency;
                                row["ED_VALUE"] = rainFrequency;
                                break;
                            case TSLType.CHI_SQL:
                            case TSLType.SQL:
                                object id = classList[j].Name;
                                if (m_MP.SQL.Type == TSLType.CHI_SQL)
                                {
                                    int failed;
                                    if (!ChiHelper.ResolveSeriesId(SQLConnection, m_MP.SQL, id.ToString(), out failed))
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        id = failed;
                                    }
                                }
                                row[m_MP.SQL.Field_ID] = id;
                                row[m_MP.SQL.Field_Time] = dt;
                                row[m_MP.SQL.Field_Value] = rainFrequency;
                                break;
                        }
                        datatable.Rows.Add(row);
                        actual++;
                        if (actual > tenPercent)
                        {
                            actual = 0;
                            formMain.Step(j + 1);
                        }
                    }
                }

                #endregion Process bb shapes into SQL

                // The radar layer is removed before merging, so the viewer does not collect one
                // layer per file.
                m_GisViewer.Delete(rainLayer.Name);
                rainLayer = null;

                // Writes this file's rows into the configured table. The same open connection is
                // reused for every file in the loop.
                m_MP.SQL.MergeIntoTable(SQLConnection, datatable, m_MP.SQL.TableName);

                formMain.CloseBar();
                // The base name of the file just imported is passed on and reported back with the
                // current process count.
                zipDir = CheckRadarUpdated(inFnwoe);
            }

            #endregion RADAR IMPORT
            // Reached only when the radar loop ends normally. An exception inside the loop goes
            // straight to the catch, so this Close is skipped.
            SQLConnection.Close();
            SQLConnection = null;
        }
        catch (Exception ee)
        {
            SendMessageToMain(AppHelpers.GetExceptionDetails(ee));
        }
        // Runs after both the normal path and the catch, but not after an early return inside the
        // try.
        m_GisViewer.Close();
    }

    private void ImportSubcatchmentRadar()
    {
        try
        {
            if (!System.IO.File.Exists(m_MP.LyrPath))
            {
                SendMessageToMain(string.Format(Localizer2.GetLocalizedString("5801"), m_MP.LyrPath));
                return;
            }

            #region copy radar input layer locally

            // Same temp copy as the point import: files sharing the base name are copied with the
            // thread id prefix, and m_MP.LyrPath is repointed to the copy.
            string dirPath = System.IO.Path.GetDirectoryName(m_MP.LyrPath);
            string inFnwoe = System.IO.Path.GetFileNameWithoutExtension(m_MP.LyrPath);
            string wildcard = inFnwoe + ".*";
            string[] files = System.IO.Directory.GetFiles(dirPath, wildcard, System.IO.SearchOption.TopDirectoryOnly);
            dirPath = System.IO.Path.GetTempPath();
            if (!dirPath.EndsWith(@"\"))
                dirPath += @"\";
            for (int i = 0; i < files.Length; i++)
            {
                string ext = System.IO.Path.GetExtension(files[i]);
                // do not overwrite current file.
                if (ext.IndexOf('~') == 1 || AppHelpers.EqualsIgnoreCaseTrimmed(ext, ".thm") || AppHelpers.EqualsIgnoreCaseTrimmed(ext, ".ini"))
                    continue;
                string destFn = dirPath + Thread.CurrentThread.ManagedThreadId.ToString() + System.IO.Path.GetFileName(files[i]);
                System.IO.File.Copy(files[i], destFn, true);
            }

            m_MP.LyrPath = dirPath + Thread.CurrentThread.ManagedThreadId.ToString() + System.IO.Path.GetFileName(m_MP.LyrPath);

            if (!System.IO.File.Exists(m_MP.LyrPath))
            {
                SendMessageToMain(string.Format(Localizer2.GetLocalizedString("5801"), m_MP.LyrPath));
                return;
            }

            #endregion copy radar input layer locally

            TGIS_Layer layerIn = TGIS_Utils.GisCreateLayer(inFnwoe, m_MP.LyrPath);
            layerIn.ReadConfig();
            if (!layerIn.Active)
                layerIn.Active = true;
            formMain.AddLayerMarshalled(m_GisViewer, layerIn, false);
            // Unlike the point import, FullExtent is not called here. Shapes are read by id in the
            // copy loop below.
            TGIS_LayerVector lyrIn = (TGIS_LayerVector)m_GisViewer.Get(inFnwoe);

            if (lyrIn == null)
            {
                SendMessageToMain("Failed to open subcatchment layer.");
                return;
            }
            // The subcatchment extent is saved now. Each radar layer is later clipped to it, which
            // limits the shapes that are searched.
            TGIS_Extent extent = lyrIn.Extent;
            List<long> lyrInLst = AppHelpers.GetAllShapeIds(lyrIn);
            //copy lyrIn to an in-memory vector layer
            TGIS_LayerVector lyrIn3 = new TGIS_LayerVector();
            // The in-memory layer needs a name that is distinct from the opened layer while both
            // are in the viewer. Doubling the base name gives one, for example subs becomes
            // subssubs.
            inFnwoe += inFnwoe;
            lyrIn3.Name = inFnwoe;
            formMain.AddLayerMarshalled(m_GisViewer, lyrIn3, false);
            TGIS_LayerVector dumyLyr = (TGIS_LayerVector)m_GisViewer.Get(inFnwoe);
            dumyLyr.ImportStructure(lyrIn);
            for (int j = 0; j < lyrInLst.Count; j++)
            {
                TGIS_Shape shp = (TGIS_Shape)lyrIn.GetShape(lyrInLst[j]);
                shp = shp.MakeEditable();
                dumyLyr.AddShape(shp).CopyFields(shp);
            }

            // The file-backed layer is dropped, and the in-memory copy takes its name. Every later
            // step therefore works on the copy.
            m_GisViewer.Delete(lyrIn.Name);
            dumyLyr.Name = lyrIn.Name;
            lyrIn = dumyLyr;

            List<AreaBasedShape> classList = new List<AreaBasedShape>();
            if (!formMain.m_SI.LoadGages(lyrIn, classList, true))
            {
                SendMessageToMain(string.Format("{0} is not a valid polygon layer.", lyrIn.Name));
                return;
            }
            else
            {
                // Each entry's position must equal its Uid minus one, for example classList[0].Uid
                // == 1. The area-weighted branch below indexes classList by Uid - 1, so any gap or
                // reordering aborts with message 3332.
                for (int i = 0; i < classList.Count; i++)
                {
                    if (classList[i].Uid - 1 != i)
                    {
                        SendMessageToMain(string.Format(Localizer2.GetLocalizedString("3332"), lyrIn.Name));
                        return;
                    }
                }
            }

            #region SQL CODE

            System.Data.SqlClient.SqlConnection SQLConnection = null;
            SQLConnection = this.m_MP.SQL.OpenConnection();
            if (SQLConnection == null)
            {
                SendMessageToMain("Failed connecting to SQL database.");
                return;
            }

            TimeseriesSqlStore ChiHelper = null;
            switch (m_MP.SQL.Type)
            {
                case TSLType.CHI_SQL:
                    ChiHelper = new TimeseriesSqlStore(false);
                    // The defaults match the point import except for the Category, which is
                    // Subcatchments.
                    if (m_MP.SQL.GALVEVIAFn == null)
                    {
                        m_MP.SQL.GALVEVIAFn = new FunctionType();
                        m_MP.SQL.GALVEVIAFn.Category = "Subcatchments";
                        m_MP.SQL.GALVEVIAFn.Type = "Rainfall";
                        m_MP.SQL.GALVEVIAFn.DataUnits = "mm/hr";
                    }
                    break;
                case TSLType.IXRARIX_SQL:
                case TSLType.SQL:
                    break;
                default:
                    SendMessageToMain(string.Format("{0} is not supported.", m_MP.SQL.Type));
                    return;
            }

            #region select top 1 from

            SqlCommand comm = new SqlCommand(string.Format("Select TOP 1 * From [{0}]", (m_MP.SQL.TableName ?? string.Empty).Replace("]", "]]")), SQLConnection);

            DataTable datatable = new DataTable();
            //We only need it for the structure.
            SqlDataAdapter dataadapter = new SqlDataAdapter(comm);
            dataadapter.Fill(datatable);

            #endregion select top 1 from

            #endregion SQL CODE

            #region RADAR IMPORT

            if (!m_MP.SharedFolder.EndsWith(@"\"))
            {
                m_MP.SharedFolder += @"\";
            }
            if (!m_MP.RealFolder.EndsWith(@"\"))
            {
                m_MP.RealFolder += @"\";
            }
            bool hasTrans = !AppHelpers.EqualsIgnoreCaseTrimmed(m_MP.RealFolder, m_MP.SharedFolder);
            // The first file comes from the job. Every later file comes from CheckRadarUpdated,
            // with the same folder translation applied to each.
            string zipDir = m_MP.InitRadarFile;
            while (!string.IsNullOrEmpty(zipDir))
            {
                if (hasTrans)
                {
                    zipDir = zipDir.Replace(m_MP.RealFolder, m_MP.SharedFolder);
                }

                if (!System.IO.File.Exists(zipDir))
                {
                    SendMessageToMain(string.Format(Localizer2.GetLocalizedString("5801"), zipDir));
                    break;
                }

                inFnwoe = System.IO.Path.GetFileNameWithoutExtension(zipDir);
                DateTime dt;
                if (!RainfallDataHelper.TryGetDate(inFnwoe, out dt))
                {
                    SendMessageToMain(string.Format("Invalid radar file {0}.", zipDir));
                    break;
                }

                TGIS_Layer layerIn2 = TGIS_Utils.GisCreateLayer(inFnwoe, zipDir);
                formMain.AddLayerMarshalled(m_GisViewer, layerIn2, false);
                TGIS_LayerVector rainLayer = (TGIS_LayerVector)m_GisViewer.Get(inFnwoe);
                if (rainLayer == null)
                {
                    SendMessageToMain(string.Format("Invalid radar file {0}.", zipDir));
                    break;
                }

                // rainLayer is passed by ref, so after this call it may refer to a different,
                // clipped layer. isRain chooses the averaging method below.
                if (!formMain.m_SI.ClipLayerToExtent(m_GisViewer, extent, ref rainLayer, out bool isRain))
                {
                    SendMessageToMain(string.Format("Failed cropping radar file {0}.", zipDir));
                    break;
                }

                datatable.Rows.Clear();

                #region Process bb shapes into SQL

                // With more than 1000 subcatchments, the average is computed here from
                // intersection areas. Smaller sets, or clipping that reports isRain false, use
                // ComputeRainfallAverage per subcatchment.
                if (isRain && classList.Count > 1000)
                {
                    // The topology tolerance is set from the radar layer's coordinate system
                    // before any intersection is computed.
                    TGIS_Topology topology = new TGIS_Topology();
                    ShapeExtensions.ConfigureToleranceForCS(topology, rainLayer?.CS);
                    lyrInLst = AppHelpers.GetAllShapeIds(rainLayer);
                    formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("2643"), rainLayer.Caption), lyrInLst.Count);
                    // The progress bar is sized by the number of radar shapes. The row loop
                    // further down keeps using the same counter and step size.
                    int tenPercent = lyrInLst.Count / 100;
                    int actual = 0;
                    for (int i = 0; i < classList.Count; i++)
                    {
                        // Samples and Levels hold pairs of intersection area and rainfall from the
                        // previous radar file, so they are emptied for each file before new pairs
                        // are collected.
                        if (classList[i].Samples == null)
                            classList[i].Samples = new List<double>();
                        else
                            classList[i].Samples.Clear();
                        if (classList[i].Levels == null)
                            classList[i].Levels = new List<double>();
                        else
                            classList[i].Levels.Clear();
                    }

                    for (int i = 0; i < lyrInLst.Count; i++)
                    {
                        TGIS_Shape bbShp = rainLayer.GetShape(lyrInLst[i]);
                        double rainFrequency = Convert.ToDouble(bbShp.GetField("Rainfall"));
                        if (m_MP.UseLimit)
                        {
                            if (rainFrequency < m_MP.MinValidRF)
                            {
                                rainFrequency = 0; // it's not valid to set to zero, but it must be set to something as the search will fail otherwise.
                            }
                            if (rainFrequency > m_MP.MaxValidRF)
                            {
                                rainFrequency = m_MP.MaxValidRF;
                            }
                        }

                        // Only cells with positive rainfall after the limits are intersected. Zero
                        // cells add nothing to the weighted sum, so skipping them does not change
                        // any result.
                        if (rainFrequency > 0)
                        {
                            TGIS_Shape sbcShp = lyrIn.FindFirst(bbShp.Extent, "", bbShp, "T********", true);
                            while (sbcShp != null)
                            {
                                sbcShp = sbcShp.MakeEditable();
                                // The intersection is computed on the editable copy of the
                                // subcatchment. A null result means no common area, and then no
                                // pair is recorded.
                                TGIS_Shape common = topology.Combine(sbcShp, bbShp, TGIS_TopologyCombineType.Intersection, false);
                                if (common != null)
                                {
                                    // Uid - 1 is a valid index only because of the order check
                                    // done after LoadGages.
                                    int index = (int)(sbcShp.Uid - 1L);
                                    classList[index].Samples.Add(common.Area());
                                    classList[index].Levels.Add(rainFrequency);
                                }
                                sbcShp = lyrIn.FindNext();
                            }
                            actual++;
                            if (actual > tenPercent)
                            {
                                actual = 0;
                                formMain.Step(i + 1);
                            }
                        }
                    }

                    // For every subcatchment, the value is the sum of Levels[k] * Samples[k] /
                    // ShapeArea, rounded to 3 decimals. A subcatchment with no intersections gets
                    // 0.
                    for (int j = 0; j < classList.Count; j++)
                    {
                        double rainFrequency = 0;
                        if (classList[j].Samples.Count > 0)
                        {
                            for (int k = 0; k < classList[j].Samples.Count; k++)
                            {
                                // Example: ShapeArea 10, with a 4-unit overlap at 2.0 and a 6-unit
                                // overlap at 5.0, gives 0.8 + 3.0 = 3.8. Area that no positive
                                // cell covers adds nothing, so partly covered subcatchments come
                                // out lower.
                                rainFrequency += classList[j].Levels[k] * classList[j].Samples[k] / classList[j].ShapeArea;
                            }
                            rainFrequency = Math.Round(rainFrequency, 3);
                        }
                        // The limits are applied again to the averaged value, because a mix of
                        // clamped cells can still fall below the minimum.
                        if (m_MP.UseLimit)
                        {
                            if (rainFrequency < m_MP.MinValidRF)
                            {
                                rainFrequency = 0;
                            }
                            if (rainFrequency > m_MP.MaxValidRF)
                            {
                                rainFrequency = m_MP.MaxValidRF;
                            }
                        }

                        DataRow row = datatable.NewRow();
                        switch (m_MP.SQL.Type)
                        {
                            case TSLType.IXRARIX_SQL:
                                row["STATION_ID"] = classList[j].Name;
                                row["SENSORNAME"] = "RADAR";
                                row["TIME_TAG"] = dt;
                                row["SOURCE"] = "T";
                                row["ORIG_VALUE"] = rainFrequency;
                                row["ED_VALUE"] = rainFrequency;
                                break;
                            case TSLType.CHI_SQL:
                            case TSLType.SQL:
                                object id = classList[j].Name;
                                if (m_MP.SQL.Type == TSLType.CHI_SQL)
                                {
                                    int failed;
                                    if (!ChiHelper.ResolveSeriesId(SQLConnection, m_MP.SQL, id.ToString(), out failed))
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        id = failed;
                                    }
                                }
                                row[m_MP.SQL.Field_ID] = id;
                                row[m_MP.SQL.Field_Time] = dt;
                                row[m_MP.SQL.Field_Value] = rainFrequency;
                                break;
                        }
                        datatable.Rows.Add(row);
                        actual++;
                        if (actual > tenPercent)
                        {
                            actual = 0;
                            formMain.Step(j + 1);
                        }
                    }
                }
                else
                {
                    // Per-subcatchment branch. Each shape is fetched by Uid from the in-memory
                    // layer and averaged by ComputeRainfallAverage, with ClampRainfall passed
                    // through. A Uid with no shape yields no row.
                    int total = classList.Count;
                    int actual = 0;
                    formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("2643"), rainLayer.Name), total);
                    int tenPercent = total / 100;
                    for (int j = 0; j < classList.Count; j++)
                    {
                        TGIS_Shape shpSbcId = lyrIn.GetShape(classList[j].Uid);
                        if (shpSbcId != null)
                        {
                            shpSbcId = shpSbcId.MakeEditable();
                            double rainFrequency = formMain.m_SI.ComputeRainfallAverage(rainLayer, shpSbcId, formMain.m_SI.ClampRainfall);

                            DataRow row = datatable.NewRow();
                            switch (m_MP.SQL.Type)
                            {
                                case TSLType.IXRARIX_SQL:
                                    row["STATION_ID"] = classList[j].Name;
                                    row["SENSORNAME"] = "RADAR";
                                    row["TIME_TAG"] = dt;
                                    row["SOURCE"] = "T";
                                    row["ORIG_VALUE"] = rainFrequency;
                                    row["ED_VALUE"] = rainFrequency;
                                    break;
                                case TSLType.CHI_SQL:
                                case TSLType.SQL:
                                    object id = classList[j].Name;
                                    if (m_MP.SQL.Type == TSLType.CHI_SQL)
                                    {
                                        int failed;
                                        if (!ChiHelper.ResolveSeriesId(SQLConnection, m_MP.SQL, id.ToString(), out failed))
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            id = failed;
                                        }
                                    }
                                    row[m_MP.SQL.Field_ID] = id;
                                    row[m_MP.SQL.Field_Time] = dt;
                                    row[m_MP.SQL.Field_Value] = rainFrequency;
                                    break;
                            }
                            datatable.Rows.Add(row);
                            actual++;

                            if (actual > tenPercent)
                            {
                                actual = 0;
                                formMain.Step(j + 1);
                            }
                        }
                    }
                }
                #endregion Process bb shapes into SQL

                // Here the bar is closed before the radar layer is deleted and the rows are
                // merged. The point import does these steps in the opposite order.
                formMain.CloseBar();
                m_GisViewer.Delete(rainLayer.Name);
                rainLayer = null;
                m_MP.SQL.MergeIntoTable(SQLConnection, datatable, m_MP.SQL.TableName);

                // A null or empty result ends the while loop and leads to the connection being
                // closed.
                zipDir = CheckRadarUpdated(inFnwoe);
            }

            #endregion RADAR IMPORT
            SQLConnection.Close();
            SQLConnection = null;
        }
        catch (Exception ee)
        {
            SendMessageToMain(AppHelpers.GetExceptionDetails(ee));
        }
        m_GisViewer.Close();
    }

    //getting the next date file merged into the database
    private string CheckRadarUpdated(string radarFile)
    {
        // Stays null unless a next file name is received, so with no realtime dialog and no socket
        // settings the import stops after the first file.
        string nextFile = null;

        try
        {
            // The count is read without the lock that Process uses. It is sent to the receiver as
            // this importer's view of how many imports are running.
            int processNumber = formMain.ButtonPanel.connectionCount;
            if (formMain.m_SI.IsRealtime && formMain.m_SI.CreateTimeSeriesDialog != null)
            {
                if (!formMain.m_SI.CreateTimeSeriesDialog.IsDisposed)
                {
                    // A file is requested only while the dialog is busy. If none is returned, this
                    // importer counts itself as finished in the reported number, which is floored
                    // at 0.
                    if (!formMain.m_SI.CreateTimeSeriesDialog.IsIdle())
                        formMain.m_SI.CreateTimeSeriesDialog.TryGetNextFile(out nextFile);
                    if (nextFile == null)
                        processNumber--;
                    if (processNumber < 0)
                        processNumber = 0;
                    //send last updated date to main
                    formMain.m_SI.CreateTimeSeriesDialog.ReportProgress(m_ThreadId + ";" + processNumber.ToString() + ";" + radarFile);
                }
            }
            else if (!string.IsNullOrEmpty(formMain.SecondaryLockName) && formMain.remote_port > 0)
            {
                Socket ssss0 = null;
                try
                {
                    // A failed connect is ignored. The socket then is not Connected, nothing is
                    // sent, and null is returned, which ends the caller's loop.
                    ssss0 = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    ssss0.Connect(IPAddress.Parse(formMain.SecondaryLockName), formMain.remote_port);
                }
                catch
                {
                }
                try
                {
                    if (ssss0 != null && ssss0.Connected)
                    {
                        string sendToMainMsg = m_ThreadId + ";" + processNumber.ToString() + ";" + radarFile;
                        FormRunScenario.SendMessageToSocket(ssss0, sendToMainMsg);
                        nextFile = FormRunScenario.GetMessageFromSocket(ssss0);
                        if (nextFile == "END")
                        {
                            nextFile = null;
                            processNumber--;
                            if (processNumber < 0)
                                processNumber = 0;
                            sendToMainMsg = m_ThreadId + ";" + processNumber.ToString();
                            FormRunScenario.SendMessageToSocket(ssss0, sendToMainMsg);
                        }
                    }
                }
                finally
                {
                    // A new socket is opened for every call and is always closed here, whether or
                    // not the exchange succeeded.
                    if (ssss0 != null)
                        ssss0.Close();
                }
            }
        }
        catch (Exception ee)
        {
            // Any failure is only written to the console. The method then returns whatever
            // nextFile held at that moment, often null, which stops the caller's loop.
            Console.Write(ee.ToString());
        }
        return nextFile;
    }

    /// <summary>
    /// Sends "&lt;id&gt;;&lt;text&gt;" to the realtime dialog if one exists and is not disposed,
    /// otherwise over a new TCP connection to SecondaryLockName:remote_port. Any error is
    /// swallowed. With neither target configured, the message is dropped.
    /// </summary>
    private void SendMessageToMain(string str)
    {
        try
        {
            // The realtime dialog takes priority. When it exists but is disposed, the message is
            // dropped rather than sent over the socket.
            if (formMain.m_SI.IsRealtime && formMain.m_SI.CreateTimeSeriesDialog != null)
            {
                if (!formMain.m_SI.CreateTimeSeriesDialog.IsDisposed)
                    formMain.m_SI.CreateTimeSeriesDialog.ReportProgress(m_ThreadId + ";" + str);
            }
            else if (!string.IsNullOrEmpty(formMain.SecondaryLockName) && formMain.remote_port > 0)
            {
                Socket ssss0 = null;
                try
                {
                    ssss0 = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    ssss0.Connect(IPAddress.Parse(formMain.SecondaryLockName), formMain.remote_port);
                }
                catch
                {
                }
                try
                {
                    // Only one message is sent on the socket, and no reply is read.
                    // CheckRadarUpdated, by contrast, waits for a reply.
                    if (ssss0 != null && ssss0.Connected)
                    {
                        string sendToMainMsg = m_ThreadId + ";" + str;
                        FormRunScenario.SendMessageToSocket(ssss0, sendToMainMsg);
                    }
                }
                finally
                {
                    if (ssss0 != null)
                        ssss0.Close();
                }
            }
        }
        catch
        {
        }
    }
    #endregion Private Methods
}
