/*
 * Defines the records kept by the thumbnail caches. IdentifiedItem holds the numeric ID, Thumbnail
 * adds a source file path and its last write time for layer and POI images, and ExtentThumbnail
 * adds a named extent with an EPSG code and an in-memory image. Each record's image file is named
 * from its ID inside its cache's folder, so the ID must be set before any image is written.
 * ExtentThumbnail also keeps one cached copy of its extent converted into another coordinate
 * system. It can be read and written as XML attributes or as a tab-separated text line.
 */
using System;
using System.Data.OleDb;
using System.Drawing;
using TatukGIS.NDK;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Nevron.UI.WinForm.Controls;

#region XML related

public class IdentifiedItem
{
    public IdentifiedItem()
    {
    }

    #region iD

    private int id;

    internal int GetId()
    {
        return this.id;
    }

    internal void SetId(int value)
    {
        this.id = value;
    }

    #endregion
}

public class Thumbnail : IdentifiedItem
{
    internal const string ID = "ID";

    private const string PathAttribute = "path";

    private const string TimeAttribute = "time";

    private string path;

    /// <summary>
    /// StoreImage and AddEntry fill this from ToOADate, a day count, which TryGetImage compares
    /// against.
    /// </summary>
    private double lastWriteTime;

    private ThumbnailCache cache;
    #region Path

    internal string GetPath()
    {
        return this.path;
    }

    internal void SetPath(string value)
    {
        this.path = value;
    }

    #endregion
    #region Time

    internal double GetLastWriteTime()
    {
        return this.lastWriteTime;
    }

    internal void SetLastWriteTime(double value)
    {
        this.lastWriteTime = value;
    }

    #endregion
    internal Thumbnail(ThumbnailCache owner)
    {
        this.cache = owner;
    }

    /// <summary>
    /// Example: an item with ID 7 in the layer cache resolves to the cache folder plus "7.thm".
    /// </summary>
    internal string GetThumbFilePath()
    {
        string text = this.cache.GetFolderPath();
        text = text + this.GetId() + ".thm";
        return text;
    }

    /// <summary>
    /// Loads the layer or POI cache, records the image for filePath and writes the XML only when
    /// StoreImage changed something.
    /// </summary>
    internal static void SaveThumbnail(string filePath, Image image, bool poi)
    {
        ThumbnailCache @class = Thumbnail.GetCache(poi);
        @class.Load();
        @class.StoreImage(filePath, image);
        if (@class.IsDirty())
        {
            @class.Save();
        }
    }

    private static ThumbnailCache GetCache(bool poi)
    {
        ThumbnailCache result;
        if (poi)
        {
            result = ThumbnailCache.CreatePoiCache();
        }
        else
        {
            result = ThumbnailCache.CreateLayerCache();
        }
        return result;
    }

    /// <summary>
    /// Succeeds only when the cache has an entry for filePath whose recorded time is not older than
    /// fileTime by 0.001 or more.
    /// </summary>
    internal static bool TryLoadThumbnail(string filePath, double fileTime, bool poi, out Image image)
    {
        ThumbnailCache @class = Thumbnail.GetCache(poi);
        @class.Load();
        return @class.TryGetImage(filePath, fileTime, out image);
    }

    #region Xml

    internal virtual void WriteXml(XmlWriter writer)
    {
        writer.WriteStartElement("thumbnail");
        writer.WriteAttributeString(Thumbnail.ID, this.GetId().ToString());
        writer.WriteAttributeString(Thumbnail.PathAttribute, this.GetPath());
        // The time is formatted with the current culture, and ReadXml parses it with the current
        // culture too.
        writer.WriteAttributeString(Thumbnail.TimeAttribute, this.GetLastWriteTime().ToString());
        writer.WriteEndElement();
    }

    /// <summary>
    /// Accepts the element only with a positive ID not yet in usedIds and a path attribute. usedIds
    /// is shared across one Load, so the first element with a given ID wins. A non-numeric ID or
    /// time throws out of Load.
    /// </summary>
    internal virtual bool ReadXml(XmlReader reader, Dictionary<int, int> usedIds)
    {
        int num = -1;
        string text = null;
        double num2 = 0.0;
        if (reader.HasAttributes)
        {
            while (reader.MoveToNextAttribute())
            {
                if (reader.Name == Thumbnail.ID)
                {
                    num = Convert.ToInt32(reader.Value);
                }
                else if (reader.Name == Thumbnail.PathAttribute)
                {
                    text = reader.Value;
                }
                else if (reader.Name == Thumbnail.TimeAttribute)
                {
                    num2 = Convert.ToDouble(reader.Value);
                }
            }
        }
        bool result;
        if (num > 0 && !usedIds.ContainsKey(num) && null != text)
        {
            usedIds.Add(num, 0);
            SetId(num);
            SetPath(text);
            SetLastWriteTime(num2);
            result = true;
        }
        else
        {
            result = false;
        }
        return result;
    }

    #endregion
}

public class ExtentThumbnail : Thumbnail
{
    private const string NameAttribute = "Name";

    private const string MinXAttribute = "MinX";

    private const string MaxXAttribute = "MaxX";

    private const string MinYAttribute = "MinY";

    private const string MaxYAttribute = "MaxY";

    private const string EpsgAttribute = "EPSG";

    internal string ThumbName;

    internal int Epsg;

    private TGIS_Extent extent;

    public NGalleryItem GalleryItem;

    internal Image image;

    /// <summary>
    /// Created from Epsg on the first conversion and reused afterwards.
    /// </summary>
    private TGIS_CSCoordinateSystem sourceCs;

    /// <summary>
    /// The last converted extent and the EPSG it is in; they start equal to extent and Epsg.
    /// </summary>
    private TGIS_Extent projectedExtent;

    private int projectedEpsg;
    #region Extent

    public TGIS_Extent Extent()
    {
        return this.extent;
    }

    /// <summary>
    /// A null or empty LayerName, or "Current", means the shared cached map from PrintableMap.
    /// LayerName is not written to XML or to the text line.
    /// </summary>
    internal bool IsCurrentLayer()
    {
        return string.IsNullOrEmpty(this.LayerName) || this.LayerName == "Current";
    }

    internal MapFavorite ResolveLayer()
    {
        if (this.IsCurrentLayer())
        {
            return PrintableMap.GetSharedCachedMap();
        }
        return AppContext.MainForm.FindReportViewerItem(this.LayerName);
    }

    internal string LayerName;

    #endregion
    internal ExtentThumbnail(ExtentThumbnailCache owner) : base(owner)
    {
    }

    internal ExtentThumbnail(TGIS_Extent newExtent, int epsg, ExtentThumbnailCache owner) : base(owner)
    {
        this.SetExtent(newExtent);
        this.Epsg = this.projectedEpsg = epsg;
    }

    /// <summary>
    /// Widens a flat extent by a tenth of its other side on each side: X 0..100 with Y 5..5 becomes
    /// Y -5..15. A point extent, or one whose max is below its min, is kept as it is.
    /// </summary>
    internal void SetExtent(TGIS_Extent newExtent)
    {
        if (newExtent.YMax == newExtent.YMin && newExtent.XMax > newExtent.XMin)
        {
            double num = (newExtent.XMax - newExtent.XMin) / 10.0;
            newExtent.YMax += num;
            newExtent.YMin -= num;
        }
        if (newExtent.XMax == newExtent.XMin && newExtent.YMax > newExtent.YMin)
        {
            double num2 = (newExtent.YMax - newExtent.YMin) / 10.0;
            newExtent.XMax += num2;
            newExtent.XMin -= num2;
        }
        this.extent = (this.projectedExtent = newExtent);
    }

    /// <summary>
    /// Requires a positive unused ID, a Name attribute and a strictly positive width and height;
    /// the extent is stored without the SetExtent widening. An item from CreateItem has
    /// projectedEpsg 0, so projectedExtent is copied only when the read EPSG is also 0.
    /// </summary>
    internal override bool ReadXml(XmlReader reader, Dictionary<int, int> usedIds)
    {
        int num = -1;
        string text = null;
        TGIS_Extent readExtent = default(TGIS_Extent);
        int epsg = 0;
        if (reader.HasAttributes)
        {
            while (reader.MoveToNextAttribute())
            {
                if (reader.Name == Thumbnail.ID)
                {
                    num = Convert.ToInt32(reader.Value);
                }
                else if (reader.Name == ExtentThumbnail.NameAttribute)
                {
                    text = reader.Value;
                }
                else if (reader.Name == ExtentThumbnail.EpsgAttribute)
                {
                    epsg = Convert.ToInt32(reader.Value);
                }
                else if (reader.Name == ExtentThumbnail.MaxXAttribute)
                {
                    readExtent.XMax = Convert.ToDouble(reader.Value);
                }
                else if (reader.Name == ExtentThumbnail.MaxYAttribute)
                {
                    readExtent.YMax = Convert.ToDouble(reader.Value);
                }
                else if (reader.Name == ExtentThumbnail.MinXAttribute)
                {
                    readExtent.XMin = Convert.ToDouble(reader.Value);
                }
                else if (reader.Name == ExtentThumbnail.MinYAttribute)
                {
                    readExtent.YMin = Convert.ToDouble(reader.Value);
                }
            }
        }
        bool result;
        if (num > 0 && !usedIds.ContainsKey(num) && null != text && readExtent.XMax > readExtent.XMin && readExtent.YMax > readExtent.YMin)
        {
            usedIds.Add(num, 0);
            SetId(num);
            this.ThumbName = text;
            this.Epsg = epsg;
            this.extent = readExtent;
            if (epsg == this.projectedEpsg)
            {
                this.projectedExtent = readExtent;
            }
            result = true;
        }
        else
        {
            result = false;
        }
        return result;
    }

    internal override void WriteXml(XmlWriter writer)
    {
        writer.WriteStartElement("thumbnail");
        writer.WriteAttributeString(Thumbnail.ID, this.GetId().ToString());
        writer.WriteAttributeString(ExtentThumbnail.NameAttribute, this.ThumbName);
        writer.WriteAttributeString(ExtentThumbnail.EpsgAttribute, this.Epsg.ToString());
        writer.WriteAttributeString(ExtentThumbnail.MinXAttribute, this.extent.XMin.ToString());
        writer.WriteAttributeString(ExtentThumbnail.MaxXAttribute, this.extent.XMax.ToString());
        writer.WriteAttributeString(ExtentThumbnail.MinYAttribute, this.extent.YMin.ToString());
        writer.WriteAttributeString(ExtentThumbnail.MaxYAttribute, this.extent.YMax.ToString());
        writer.WriteEndElement();
    }

    #region Image Local Storage

    /// <summary>
    /// Leaves image as it is when the .thm file is missing.
    /// </summary>
    internal void LoadImage()
    {
        string path = this.GetThumbFilePath();
        if (File.Exists(path))
        {
            this.image = LayerThumbnails.LoadImageFile(path);
        }
    }

    /// <summary>
    /// Writes the file straight away, so the ID must already be set.
    /// </summary>
    internal void SetImage(Image newImage)
    {
        this.image = newImage;
        this.SaveImage();
    }

    /// <summary>
    /// A null image writes nothing, and errors are only logged; the XML is not touched.
    /// </summary>
    internal void SaveImage()
    {
        try
        {
            string path = this.GetThumbFilePath();
            if (null != this.image)
            {
                this.image.Save(path, ImageFormat.Png);
            }
        }
        catch (Exception e)
        {
            Console.Write(e.Message);
        }
    }

    /// <summary>
    /// If File.Delete throws, the exception is swallowed and the image is not disposed.
    /// </summary>
    internal void DeleteImage()
    {
        try
        {
            string path = this.GetThumbFilePath();
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            this.DisposeImage();
        }
        catch
        {
        }
    }

    #endregion

    #region [Coordinate Systems and Scale]
    /// <summary>
    /// Checks the cached projection before the source EPSG, so a cs matching either one returns
    /// without converting. Any other cs converts and replaces the cache, which leaves one
    /// conversion cached at a time.
    /// </summary>
    internal TGIS_Extent GetExtentForCs(TGIS_CSCoordinateSystem cs)
    {
        TGIS_Extent result;
        if (null == cs)
        {
            result = this.Extent();
        }
        else if (cs.EPSG == this.projectedEpsg)
        {
            result = this.projectedExtent;
        }
        else if (cs.EPSG == this.Epsg)
        {
            result = this.Extent();
        }
        else
        {
            this.UpdateProjectedExtent(cs);
            result = this.projectedExtent;
        }
        return result;
    }

    /// <summary>
    /// Both codes become -1, so GetExtentForCs takes a cached branch only for a cs whose EPSG is
    /// -1.
    /// </summary>
    internal void ResetEpsg()
    {
        this.Epsg = -1;
        this.projectedEpsg = -1;
    }

    private void UpdateProjectedExtent(TGIS_CSCoordinateSystem cs)
    {
        // With Epsg 0 the extent is taken as already being in cs: only the code is relabelled, and
        // projectedExtent is returned unchanged.
        if (this.Epsg == 0)
        {
            this.projectedEpsg = cs.EPSG;
        }
        else
        {
            if (this.projectedEpsg != cs.EPSG)
            {
                if (null == this.sourceCs)
                {
                    this.sourceCs = TGIS_CSFactory.ByEPSG(this.Epsg);
                }
                this.projectedExtent = this.sourceCs.ExtentToCS(cs, this.Extent());
                this.projectedEpsg = cs.EPSG;
            }
        }
    }

    #endregion

    #region Cleanup

    public void DisposeImage()
    {
        if (null != this.image)
        {
            this.image.Dispose();
            this.image = null;
        }
    }

    #endregion

    public string ToLineString()
    {
        // Produces the name, a tab, then XMax,XMin,YMax,YMin,Epsg in invariant culture, e.g.
        // "Park\t10,2,8,1,0"; ParseLine reads the same order.
        return string.Format(CultureInfo.InvariantCulture, "{4}\t{0},{1},{2},{3},{5}", new object[]
        {
            this.extent.XMax,
            this.extent.XMin,
            this.extent.YMax,
            this.extent.YMin,
            this.ThumbName,
            this.Epsg
        });

    }

    public override string ToString()
    {
        return this.ThumbName;
    }

    /// <summary>
    /// Needs a non-empty name before the first tab and at least four comma fields. A fifth field is
    /// read as EPSG through AppHelpers.ToIntOrZero, otherwise EPSG is 0. The extent is assigned
    /// without SetExtent. On a parse error it returns false, though ThumbName may already have been
    /// replaced.
    /// </summary>
    public bool ParseLine(string line)
    {
        bool result;
        try
        {
            int num = line.IndexOf('\t');
            if (num <= 0)
            {
                result = false;
            }
            else
            {
                this.ThumbName = line.Substring(0, num).Trim();
                line = line.Substring(num + 1);
                string[] array = line.Split(new char[]
                {
                    ','
                });
                if (array.Length >= 4)
                {
                    TGIS_Extent value = default(TGIS_Extent);
                    value.XMax = Convert.ToDouble(array[0], CultureInfo.InvariantCulture);
                    value.XMin = Convert.ToDouble(array[1], CultureInfo.InvariantCulture);
                    value.YMax = Convert.ToDouble(array[2], CultureInfo.InvariantCulture);
                    value.YMin = Convert.ToDouble(array[3], CultureInfo.InvariantCulture);
                    if (array.Length > 4)
                    {
                        this.Epsg = this.projectedEpsg = AppHelpers.ToIntOrZero(array[4]);
                    }
                    else
                    {
                        this.Epsg = this.projectedEpsg = 0;
                    }
                    this.extent = (this.projectedExtent = value);
                    result = true;
                    return result;
                }
            }
        }
        catch
        {
        }
        result = false;
        return result;
    }
}
#endregion
