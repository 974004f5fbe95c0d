/*
 * Manages saved map extents, each with a name, EPSG code, bounds and a PNG file in the "Extent
 * Thumbnails" folder, on top of the base cache's XML load and save. Each static entry point
 * creates a fresh cache, loads it from disk, acts on it and saves only when it became dirty, so
 * thumbnails passed in are matched by ID. A one-time import copies rows from the older database
 * when no XML exists.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Drawing;
using System.IO;
using TatukGIS.NDK;

internal class ExtentThumbnailCache : ThumbnailCache
{
    #region Factories

    internal ExtentThumbnailCache() : base("Extent Thumbnails")
    {
    }

    /// <summary>
    /// Makes Load parse each thumbnail element as an ExtentThumbnail, with its extent and EPSG
    /// attributes.
    /// </summary>
    protected override Thumbnail CreateItem()
    {
        return new ExtentThumbnail(this);
    }

    private const string FolderName = "Extent Thumbnails";

    private static string databasePath;

    internal const string FilePath = "FilePath";

    internal const string ExtentThumbnails = "ExtentThumbnails";

    internal const string ImageData = "ImageData";

    private const string MaxXColumn = "MaxX";

    private const string MinXColumn = "MinX";

    private const string MaxYColumn = "MaxY";

    private const string MinYColumn = "MinY";

    private const string IdColumn = "ID";

    private const string EpsgColumn = "EPSG";
    #endregion

    /// <summary>
    /// Returns stored extents that overlap the layers' extent, in two passes. Items with Epsg 4326
    /// are tested against that extent converted into FormMain.tgis_CSCoordinateSystem_0, and only
    /// when the viewer's CS can convert to it. All other items are tested against the unconverted
    /// extent. So 4326 matches come first, and they are left out when the viewer has no CS or it
    /// cannot convert.
    /// </summary>
    internal static List<ExtentThumbnail> GetThumbnailsForView(bool loadImages)
    {
        FormMain formMain = AppContext.MainForm;
        List<ExtentThumbnail> result = new List<ExtentThumbnail>();
        ExtentThumbnailCache @class = new ExtentThumbnailCache();
        @class.Load();
        TGIS_Extent extent;
        formMain.ComputeLayersExtent(out extent, false);
        TGIS_CSCoordinateSystem cs = formMain.tgis_ViewerWnd_0.CS;
        if (null != cs && cs.CanConvertEx(FormMain.tgis_CSCoordinateSystem_0))
        {
            TGIS_Extent wgsExtent = cs.ExtentToCS(FormMain.tgis_CSCoordinateSystem_0, extent);
            @class.CollectIntersecting(result, wgsExtent, loadImages, true);
        }
        @class.CollectIntersecting(result, extent, loadImages, false);
        return result;
    }

    /// <summary>
    /// Keeps either only items with Epsg 4326 or only the rest, and appends those that share area
    /// with viewExtent, in cache order.
    /// </summary>
    private void CollectIntersecting(List<ExtentThumbnail> result, TGIS_Extent viewExtent, bool loadImages, bool wgs84Only)
    {
        for (int i = 0; i < this.items.Count; i++)
        {
            ExtentThumbnail item = this.items[i] as ExtentThumbnail;
            if (wgs84Only)
            {
                if (item.Epsg != 4326)
                {
                    continue;
                }
            }
            else if (item.Epsg == 4326)
            {
                continue;
            }
            if (TGIS_Utils.GisIsCommonExtent(item.Extent(), viewExtent))
            {
                if (loadImages)
                {
                    item.LoadImage();
                }
                result.Add(item);
            }
        }
    }

    internal bool ContainsExtent(ExtentThumbnail thumbnail)
    {
        bool result;
        for (int i = 0; i < this.items.Count; i++)
        {
            if (AppHelpers.SameExtent((this.items[i] as ExtentThumbnail).Extent(), thumbnail.Extent()))
            {
                result = true;
                return result;
            }
        }
        result = false;
        return result;
    }

    /// <summary>
    /// The lowest unused ID is set before SaveImage because the image file name comes from it. The
    /// entry is added in memory only, so the caller must call Save to update the XML.
    /// </summary>
    internal void AddThumbnail(ExtentThumbnail thumbnail)
    {
        try
        {
            thumbnail.SetId(this.NextId());
            this.items.Add(thumbnail);
            thumbnail.SaveImage();
            this.SetDirty(true);
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Renames the stored entry that has the same ID; the passed object's ThumbName is left
    /// unchanged.
    /// </summary>
    internal static void SetLayerName(ExtentThumbnail thumbnail, string name)
    {
        ExtentThumbnailCache @class = new ExtentThumbnailCache();
        @class.Load();
        @class.RenameEntry(thumbnail, name);
        if (@class.IsDirty())
        {
            @class.Save();
        }
    }

    private void RenameEntry(ExtentThumbnail thumbnail, string name)
    {
        for (int i = 0; i < this.items.Count; i++)
        {
            ExtentThumbnail @class = this.items[i] as ExtentThumbnail;
            if (@class.GetId() == thumbnail.GetId())
            {
                @class.ThumbName = name;
                this.SetDirty(true);
                break;
            }
        }
    }

    internal static void RemoveThumbnailFor(ExtentThumbnail thumbnail)
    {
        ExtentThumbnailCache @class = new ExtentThumbnailCache();
        @class.Load();
        @class.RemoveEntry(thumbnail);
        if (@class.IsDirty())
        {
            @class.Save();
        }
    }

    private void RemoveEntry(ExtentThumbnail thumbnail)
    {
        // The passed object's image is released even when no stored entry matches.
        thumbnail.DisposeImage();
        for (int i = 0; i < this.items.Count; i++)
        {
            ExtentThumbnail @class = this.items[i] as ExtentThumbnail;
            if (@class.GetId() == thumbnail.GetId())
            {
                this.items.RemoveAt(i);
                // This entry has the same ID and folder as the passed thumbnail, so this deletes
                // the same .thm file.
                @class.DeleteImage();
                this.SetDirty(true);
                return;
            }
        }
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static string DatabasePath()
    {
        // Computed once per process and cached in databasePath.
        return ExtentThumbnailCache.databasePath ?? (ExtentThumbnailCache.databasePath = AppHelpers.GetAppDataDirectory() + "thumbnails.mdb");
    }

    private static void MigrateExtentsFromDatabase()
    {
        ExtentThumbnailCache @class = new ExtentThumbnailCache();
        // Runs only when the extent XML is missing and the database exists. If the import throws,
        // nothing is saved, so it is retried on the next call, while image files already written
        // stay on disk.
        if (!File.Exists(@class.GetXmlPath()) && File.Exists(ExtentThumbnailCache.DatabasePath()))
        {
            try
            {
                @class.ImportExtentsFromDatabase();
            }
            catch (Exception)
            {
                return;
            }
            @class.Save();
        }
    }

    private void ImportExtentsFromDatabase()
    {
        OleDbConnection oleDbConnection = null;
        try
        {
            oleDbConnection = FormImport.OpenDatabaseFile(ExtentThumbnailCache.DatabasePath());

            if (oleDbConnection != null)
            {
                // The ordinals below follow this select order: FilePath, MaxX, MaxY, MinX, MinY,
                // then ImageData, ID and EPSG, which are read by name or not at all.
                OleDbCommand oleDbCommand = new OleDbCommand(string.Format("Select [{0}], [{2}], [{3}], [{4}], [{5}], [{6}], [{7}], [{8}] from [{1}]", new object[]{
                ExtentThumbnailCache.FilePath, ExtentThumbnailCache.ExtentThumbnails, ExtentThumbnailCache.MaxXColumn, ExtentThumbnailCache.MaxYColumn, ExtentThumbnailCache.MinXColumn, ExtentThumbnailCache.MinYColumn, ExtentThumbnailCache.ImageData, ExtentThumbnailCache.IdColumn, ExtentThumbnailCache.EpsgColumn}), oleDbConnection);

                OleDbDataReader oleDbDataReader = oleDbCommand.ExecuteReader();
                // Stored IDs are not kept; rows are numbered 1, 2, 3 in reader order.
                int id = 1;
                while (oleDbDataReader.Read())
                {
                    TGIS_Extent extent = default(TGIS_Extent);
                    extent.XMax = oleDbDataReader.GetDouble(1);
                    extent.YMax = oleDbDataReader.GetDouble(2);
                    extent.XMin = oleDbDataReader.GetDouble(3);
                    extent.YMin = oleDbDataReader.GetDouble(4);
                    // Throws for a null or non-integer value, which ends the import at that row;
                    // nothing is saved and the import runs again next time.
                    int epsg = (int)oleDbDataReader[ExtentThumbnailCache.EpsgColumn];
                    ExtentThumbnail item = new ExtentThumbnail(extent, epsg, this);
                    item.ThumbName = oleDbDataReader.GetString(0);
                    item.SetId(id);
                    id++;
                    // SetImage writes the PNG at once and needs the ID set above; a row without
                    // decodable image data gets a null image and no file.
                    item.SetImage(ExtentThumbnailCache.LoadImageFromReader(oleDbDataReader));
                    this.items.Add(item);
                }
                oleDbDataReader.Close();
            }
        }
        catch (Exception ex)
        {
            // Rethrown so the migration skips saving; finally still closes the connection.
            Console.Write(ex.ToString());
            throw;
        }
        finally
        {
            if (null != oleDbConnection)
            {
                oleDbConnection.Close();
            }
        }
    }

    /// <summary>
    /// Every exception is swallowed, so missing, non-binary or undecodable data yields null.
    /// </summary>
    internal static Image LoadImageFromReader(OleDbDataReader reader)
    {
        Image result = null;
        try
        {
            object imageData = reader[ExtentThumbnailCache.ImageData];
            if (null != imageData && imageData as byte[] != null)
            {
                using (MemoryStream memoryStream = new MemoryStream((byte[])imageData))
                {
                    // GDI+ expects the stream to stay open for the life of an image made from it,
                    // so the image is copied into a bitmap that does not depend on the stream.
                    using (Image streamImage = Image.FromStream(memoryStream))
                    {
                        result = new Bitmap(streamImage);
                    }
                }
            }
        }
        catch
        {
        }
        return result;
    }

}
