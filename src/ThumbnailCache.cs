/*
 * Stores image thumbnails of source files as PNG files named by ID in a folder under the app data
 * directory, with an index of IDs, paths and write times in thumbnails.xml. Callers create a cache
 * with a factory or subclass, call Load, query or change entries, and call Save when IsDirty is
 * set. The same class serves layer and POI images, and ExtentThumbnailCache reuses its XML, ID and
 * folder handling. The migration section fills new XML indexes from tables of the older database.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Xml;
using TatukGIS.NDK;

internal class ThumbnailCache
{
    private const string RootElement = "thumbnails";

    internal const string Thumbnail = "thumbnail";

    /// <summary>
    /// Shared with subclasses, which add and remove entries directly. IDs in it must stay unique,
    /// since GetIdIndex throws on a duplicate.
    /// </summary>
    protected List<Thumbnail> items;

    private string folderName;

    /// <summary>
    /// Set by changes and cleared by Load and Save; the static helpers write the XML only when it
    /// is set.
    /// </summary>
    private bool dirty;
    #region Has Changes

    public bool IsDirty()
    {
        return this.dirty;
    }

    protected void SetDirty(bool value)
    {
        this.dirty = value;
    }

    #endregion

    #region Factory

    protected ThumbnailCache(string name)
    {
        this.folderName = name;
        this.items = new List<Thumbnail>();
    }

    internal static ThumbnailCache CreateLayerCache()
    {
        return new ThumbnailCache("Layer Thumbnails");
    }

    internal static ThumbnailCache CreatePoiCache()
    {
        return new ThumbnailCache("POI Thumbnails");
    }

    #endregion

    #region Thumbnail Directory
    internal string GetFolderPath()
    {
        // Calls ProjectFile.EnsureDirectory on every call, before any file in the folder is read
        // or written.
        string folder = AppHelpers.GetAppDataDirectory() + this.folderName + "\\";
        ProjectFile.EnsureDirectory(folder, true);
        return folder;
    }

    protected string GetXmlPath()
    {
        return this.GetFolderPath() + "thumbnails.xml";
    }

    #endregion

    #region Load Xml
    /// <summary>
    /// Items are appended without clearing the list, so Load should be called once on a new
    /// instance, as the static helpers do. A missing XML file leaves the cache empty. Only elements
    /// named thumbnail are read, wherever they are nested.
    /// </summary>
    internal void Load()
    {
        this.SetDirty(false);
        string xmlPath = this.GetXmlPath();
        if (File.Exists(xmlPath))
        {
            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
            xmlReaderSettings.IgnoreComments = true;
            xmlReaderSettings.IgnoreWhitespace = true;
            Dictionary<int, int> usedIds = new Dictionary<int, int>();
            using (FileStream stream = new FileStream(xmlPath, FileMode.Open, FileAccess.Read))
            {
                XmlReader reader = XmlReader.Create(stream, xmlReaderSettings);
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "thumbnail")
                        {
                            Thumbnail item = this.CreateItem();
                            if (item.ReadXml(reader, usedIds))
                            {
                                this.items.Add(item);
                            }
                        }
                    }
                }
            }
        }
    }

    protected virtual Thumbnail CreateItem()
    {
        return new Thumbnail(this);
    }

    #endregion

    #region Save Xml
    /// <summary>
    /// Rewrites the whole file from the list, in order; write errors are not caught here.
    /// </summary>
    internal void Save()
    {
        XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
        xmlWriterSettings.CloseOutput = true;
        xmlWriterSettings.Indent = true;
        XmlWriter xmlWriter = XmlWriter.Create(this.GetXmlPath(), xmlWriterSettings);
        xmlWriter.WriteStartDocument();
        xmlWriter.WriteStartElement("thumbnails");
        for (int i = 0; i < this.items.Count; i++)
        {
            this.items[i].WriteXml(xmlWriter);
        }
        xmlWriter.WriteEndElement();
        xmlWriter.WriteEndDocument();
        xmlWriter.Close();
        xmlWriter.Dispose();
        this.SetDirty(false);
    }
    #endregion

    /// <summary>
    /// Example, with both times as ToOADate day counts: a stored time of 100.0000 and a fileTime of
    /// 100.0005 differ by 0.0005, which is under 0.001, so the file is loaded; a fileTime of
    /// 100.0020 misses. A stored time newer than fileTime counts as zero difference. Image.FromFile
    /// keeps the .thm file open until the image is disposed.
    /// </summary>
    internal bool TryGetImage(string filePath, double fileTime, out Image image)
    {
        image = null;
        try
        {
            Thumbnail thumbnail = this.FindByPath(filePath);
            filePath = thumbnail?.GetThumbFilePath();
            if (null != thumbnail && File.Exists(filePath))
            {
                double lastWriteTime = thumbnail.GetLastWriteTime();
                if (lastWriteTime < fileTime)
                {
                    lastWriteTime = fileTime - lastWriteTime;
                }
                else
                {
                    lastWriteTime = 0.0;
                }
                if (lastWriteTime < 0.001)
                {
                    image = Image.FromFile(filePath);
                }
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
        return null != image;
    }

    /// <summary>
    /// Does nothing unless the path is non-empty, the image is non-null and the source file exists.
    /// A new path gets an entry with the lowest unused ID, and a known one gets its write time
    /// refreshed. The image is saved as PNG despite the .thm name.
    /// </summary>
    internal void StoreImage(string filePath, Image image)
    {
        try
        {
            if (!string.IsNullOrEmpty(filePath) && null != image && File.Exists(filePath))
            {
                Thumbnail thumbnail = this.FindByPath(filePath);
                if (null == thumbnail)
                {
                    thumbnail = this.AddEntry(filePath);
                }
                else
                {
                    thumbnail.SetLastWriteTime(File.GetLastWriteTime(filePath).ToOADate());
                }
                this.SetDirty(true);
                filePath = thumbnail.GetThumbFilePath();
                image.Save(filePath, ImageFormat.Png);
            }
        }
        catch (Exception e)
        {
            Console.Write(e.ToString());
        }
    }

    private Thumbnail AddEntry(string filePath)
    {
        Thumbnail thumbnail = new Thumbnail(this);
        thumbnail.SetPath(filePath);
        thumbnail.SetLastWriteTime(File.GetLastWriteTime(filePath).ToOADate());
        thumbnail.SetId(this.NextId());
        this.items.Add(thumbnail);
        return thumbnail;
    }

    /// <summary>
    /// Returns the smallest positive integer not in use: IDs 1, 2 and 4 give 3, and an empty cache
    /// gives 1.
    /// </summary>
    protected int NextId()
    {
        Dictionary<int, int> idIndex = this.GetIdIndex();
        int i = 1;
        while (idIndex.ContainsKey(i))
        {
            i++;
        }
        return i;
    }

    private Dictionary<int, int> GetIdIndex()
    {
        Dictionary<int, int> idIndex = new Dictionary<int, int>();
        for (int i = 0; i < this.items.Count; i++)
        {
            idIndex.Add(this.items[i].GetId(), i);
        }
        return idIndex;
    }

    private Thumbnail FindByPath(string filePath)
    {
        Thumbnail result = null;
        // The path is lowercased and trimmed before the comparison, and the first matching entry
        // is returned; a null path stays null.
        string path = filePath?.ToLower().Trim();
        for (int i = 0; i < this.items.Count; i++)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(path, this.items[i].GetPath()))
            {
                result = this.items[i];
                break;
            }
        }
        return result;
    }

    #region BackwardsCompatibility

    private const string LastDateColumn = "LastDate";

    private const string LayerThumbnailsTable = "lyrThumbnails";

    private const string PoiThumbnailsTable = "POIThumbnails";

    /// <summary>
    /// Imports each of the layer and POI tables only into a cache whose XML is missing. Import
    /// errors are swallowed, so Save then writes whatever was read, possibly nothing, and the
    /// import is not attempted again.
    /// </summary>
    private static void MigrateFromDatabase()
    {
        if (File.Exists(ExtentThumbnailCache.DatabasePath()))
        {
            ThumbnailCache cache = ThumbnailCache.CreateLayerCache();
            if (!File.Exists(cache.GetXmlPath()))
            {
                cache.ImportFromDatabase(LayerThumbnailsTable);
                cache.Save();
            }
            cache = ThumbnailCache.CreatePoiCache();
            if (!File.Exists(cache.GetXmlPath()))
            {
                cache.ImportFromDatabase(PoiThumbnailsTable);
                cache.Save();
            }
        }
    }

    private void ImportFromDatabase(string table)
    {
        OleDbConnection oleDbConnection = null;
        try
        {
            oleDbConnection = FormImport.OpenDatabaseFile(ExtentThumbnailCache.DatabasePath());
            if (null != oleDbConnection)
            {
                // The columns are selected in the order FilePath, ImageData, LastDate, so ordinal
                // 0 is the path and ordinal 2 is the write time.
                OleDbCommand oleDbCommand = new OleDbCommand(string.Format("Select [{0}], [{2}], [{3}] from [{1}]", new object[]
                {
                "FilePath",
                table,
                "ImageData",
                LastDateColumn
                }), oleDbConnection);
                OleDbDataReader oleDbDataReader = oleDbCommand.ExecuteReader();
                // IDs advance for every row, including rows without an image, so skipped rows
                // leave gaps.
                int nextId = 1;
                while (oleDbDataReader.Read())
                {
                    Thumbnail thumbnail = new Thumbnail(this);
                    thumbnail.SetPath(oleDbDataReader.GetString(0));
                    thumbnail.SetId(nextId);
                    thumbnail.SetLastWriteTime(oleDbDataReader.GetDouble(2));
                    nextId++;
                    Image image = ExtentThumbnailCache.LoadImageFromReader(oleDbDataReader);
                    // Only rows whose image decodes get a .thm file and an entry.
                    if (null != image)
                    {
                        image.Save(thumbnail.GetThumbFilePath(), ImageFormat.Png);
                        this.items.Add(thumbnail);
                    }
                }
                oleDbDataReader.Close();
            }
        }
        catch (Exception e)
        {
            Console.Write(e.ToString());
        }
        finally
        {
            if (null != oleDbConnection)
            {
                oleDbConnection.Close();
            }
        }
    }

    #endregion
}
