using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Xml;
using TatukGIS.NDK;

/// <summary>
/// XML-indexed store of thumbnails in a per-user folder, with one folder for each kind of cache.
/// </summary>
internal class ThumbnailCache
{
    private const string RootElement = "thumbnails";

    internal const string Thumbnail = "thumbnail";

    protected List<Thumbnail> items;

    private string folderName;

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
        string text = AppHelpers.GetAppDataDirectory() + this.folderName + "\\";
        ProjectFile.EnsureDirectory(text, true);
        return text;
    }

    protected string GetXmlPath()
    {
        return this.GetFolderPath() + "thumbnails.xml";
    }

    #endregion

    #region Load Xml
    /// <summary>
    /// Adds to the items already held without clearing them, so calling it twice on one instance
    /// loads every entry twice.
    /// </summary>
    internal void Load()
    {
        this.SetDirty(false);
        string text = this.GetXmlPath();
        if (File.Exists(text))
        {
            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
            xmlReaderSettings.IgnoreComments = true;
            xmlReaderSettings.IgnoreWhitespace = true;
            Dictionary<int, int> usedIds = new Dictionary<int, int>();
            using (FileStream stream = new FileStream(text, FileMode.Open, FileAccess.Read))
            {
                XmlReader reader = XmlReader.Create(stream, xmlReaderSettings);
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "thumbnail")
                        {
                            // The subclass decides the entry type, so the extent cache reads its
                            // own attributes from the same element name.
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
    /// Rewrites the whole index from memory, so anything added to the file by another instance
    /// after Load is lost.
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

    internal bool TryGetImage(string filePath, double fileTime, out Image image)
    {
        image = null;
        try
        {
            Thumbnail @class = this.FindByPath(filePath);
            filePath = @class?.GetThumbFilePath();
            if (null != @class && File.Exists(filePath))
            {
                double num = @class.GetLastWriteTime();
                // The image is used only when the source file is no newer than the stored time by
                // 0.001 of a day (about 86 seconds) or less; an older source file also counts as
                // current.
                if (num < fileTime)
                {
                    num = fileTime - num;
                }
                else
                {
                    num = 0.0;
                }
                if (num < 0.001)
                {
                    // Image.FromFile keeps the file locked until the image is disposed.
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

    internal void StoreImage(string filePath, Image image)
    {
        try
        {
            // Thumbnails are stored only for source files that exist, because the entry records
            // the file's write time.
            if (!string.IsNullOrEmpty(filePath) && null != image && File.Exists(filePath))
            {
                Thumbnail @class = this.FindByPath(filePath);
                if (null == @class)
                {
                    @class = this.AddEntry(filePath);
                }
                else
                {
                    @class.SetLastWriteTime(File.GetLastWriteTime(filePath).ToOADate());
                }
                this.SetDirty(true);
                filePath = @class.GetThumbFilePath();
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
        Thumbnail @class = new Thumbnail(this);
        @class.SetPath(filePath);
        // Stored as an OLE Automation date, in days, which is the unit TryGetImage compares with.
        @class.SetLastWriteTime(File.GetLastWriteTime(filePath).ToOADate());
        @class.SetId(this.NextId());
        this.items.Add(@class);
        return @class;
    }

    /// <summary>
    /// Returns the smallest id not in use, so the id of a removed entry is reused.
    /// </summary>
    protected int NextId()
    {
        Dictionary<int, int> dictionary = this.GetIdIndex();
        int i = 1;
        while (dictionary.ContainsKey(i))
        {
            i++;
        }
        return i;
    }

    private Dictionary<int, int> GetIdIndex()
    {
        Dictionary<int, int> dictionary = new Dictionary<int, int>();
        for (int i = 0; i < this.items.Count; i++)
        {
            // Throws if two items share an id, which Load and NextId prevent.
            dictionary.Add(this.items[i].GetId(), i);
        }
        return dictionary;
    }

    private Thumbnail FindByPath(string filePath)
    {
        Thumbnail result = null;
        // The lowered and trimmed path is compared case-insensitively, so paths that differ only
        // in case or outer spaces match.
        string text = filePath?.ToLower().Trim();
        for (int i = 0; i < this.items.Count; i++)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(text, this.items[i].GetPath()))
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
    /// Imports each legacy table only when that cache has no XML index yet, so the import runs at
    /// most once for each cache.
    /// </summary>
    private static void MigrateFromDatabase()
    {
        if (File.Exists(ExtentThumbnailCache.DatabasePath()))
        {
            ThumbnailCache @class = ThumbnailCache.CreateLayerCache();
            if (!File.Exists(@class.GetXmlPath()))
            {
                @class.ImportFromDatabase(LayerThumbnailsTable);
                @class.Save();
            }
            @class = ThumbnailCache.CreatePoiCache();
            if (!File.Exists(@class.GetXmlPath()))
            {
                @class.ImportFromDatabase(PoiThumbnailsTable);
                @class.Save();
            }
        }
    }

    private void ImportFromDatabase(string table)
    {
        OleDbConnection oleDbConnection = null;
        try
        {
            oleDbConnection = FormImport.smethod_9(ExtentThumbnailCache.DatabasePath());
            if (null != oleDbConnection)
            {
                OleDbCommand oleDbCommand = new OleDbCommand(string.Format("Select [{0}], [{2}], [{3}] from [{1}]", new object[]
                {
                "FilePath",
                table,
                "ImageData",
                LastDateColumn
                }), oleDbConnection);
                OleDbDataReader oleDbDataReader = oleDbCommand.ExecuteReader();
                // Ids are numbered by row order from 1, and a row whose image fails to load still
                // uses up its id.
                int num = 1;
                while (oleDbDataReader.Read())
                {
                    Thumbnail @class = new Thumbnail(this);
                    @class.SetPath(oleDbDataReader.GetString(0));
                    @class.SetId(num);
                    // Column 2 is LastDate in this query.
                    @class.SetLastWriteTime(oleDbDataReader.GetDouble(2));
                    num++;
                    Image image = ExtentThumbnailCache.LoadImageFromReader(oleDbDataReader);
                    if (null != image)
                    {
                        image.Save(@class.GetThumbFilePath(), ImageFormat.Png);
                        this.items.Add(@class);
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
