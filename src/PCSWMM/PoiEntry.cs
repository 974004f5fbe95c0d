using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using FlickrNet;
using Nevron.UI.WinForm.Controls;

namespace PCSWMM
{
    /// <summary>
    /// This class abstracts a point of interest.
    /// It is defined by a filepath and longitude and latitude.
    /// </summary>
    [Serializable]
    public class PoiEntry
    {
        /// <summary>
        /// name 
        /// </summary>
        public string Name;
        /// <summary>
        /// Entity id 
        /// </summary>
        public string EntityID;
        /// <summary>
        /// File path
        /// </summary>
        public string FilePath;

        /// <summary>
        /// Indicate whether longitude and latitude are defined. 
        /// </summary>
        public bool HasCoordinate;

        /// <summary>
        /// HTML content of this point of interest.
        /// </summary>
        public string HTML;

        /// <summary>
        /// Source of the media, which indicates how the media should be displayed.
        /// </summary>
        public enum PoiSource : int
        {
            File, Html, Flickr
        }
        /// <summary>
        /// Source of the media, which indicates how the media should be displayed.
        /// </summary>        
        [NonSerialized()]
        public PoiSource Source;
        /// <summary>
        /// Longitude in WGS 84
        /// </summary>
        public double Longitude;
        /// <summary>
        /// Latitude in WGS 84
        /// </summary>
        public double Latitude;

        /// <summary>
        /// This stores the Flickr photo information.
        /// </summary>
        [NonSerialized()]
        public Photo FlickrPhoto;

        /// <summary>
        /// Media type of this point of interest.
        /// </summary>
        public MediaKind MediaType;

        /// <summary>
        /// Set by code outside this class. Clone copies it unchanged, so a clone has the same Uid
        /// as its source.
        /// </summary>
        public long Uid;

        /// <summary>
        /// Maps each tag to a count. The file, HTML and Flickr constructors create it ignoring
        /// case, so "Pipe" and "pipe" are one key.
        /// </summary>
        public Dictionary<string,int> Tags;
        /// <summary>
        /// This is the information in the Comments box.
        /// </summary>
        public string Comments;
        /// <summary>
        /// It records the time this point of interest was received.
        /// </summary>
        public DateTime DateReceived;
        /// <summary>
        /// This is the image to show
        /// </summary>
        [NonSerialized()]
        public Image PreviewImage;        
        /// <summary>
        /// Gallery item that shows this point of interest.
        /// </summary>
        [NonSerialized()]
        public NGalleryItem GalleryItem;
        [NonSerialized()]
        public PictureBox ThumbnailBox;
        /// <summary>
        /// PNG bytes kept by LoadImageData so later loads skip the source file. It is not marked
        /// NonSerialized, so it is written out with the entry.
        /// </summary>
        byte[] CompressedImg;
        /// <summary>
        /// Set by LoadImage when a thumbnail still has to be produced. LoadThumbnail clears it
        /// before doing any work.
        /// </summary>
        public bool ThumbnailFlag;
        /// <summary>
        /// Set whenever LoadThumbnail replaces PreviewImage, so the gallery can pick up the new
        /// image.
        /// </summary>
        public bool ThumbnailDirty;

        /// <summary>
        /// Constructor
        /// </summary>
        public PoiEntry()
        {
            // The parameterless constructor is the only one whose Tags dictionary compares keys
            // case-sensitively. It leaves MediaType at Unknown and does not call UpdateMediaType.
            FilePath = "";
            EntityID = "";
            Name = "";
            Longitude = 0;
            Latitude = 0;
            this.HasCoordinate = false;
            this.Source = PoiSource.File;
            this.FlickrPhoto = null;
            this.Tags = new Dictionary<string, int>();
            DateReceived = DateTime.Now;
        }
        /// <summary>
        /// override the ToString function
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Replaces a null Name with the empty string, so ToString never returns null.
            if (Name == null)
                Name = string.Empty;
            return Name;
        }
        /// <summary>
        /// Prepare the preview image for this POI
        /// </summary>
        public void LoadImage()
        {
            // Both flags are reset on every call, so a pending thumbnail request is dropped unless
            // the branches below raise it again.
            this.ThumbnailFlag = false;
            this.ThumbnailDirty = false;
            if (this.Source == PoiSource.Html)
            {
                this.PreviewImage = POIList.GetHtmlImage();
            }
            else if (this.Source == PoiSource.Flickr)
            {
                if (this.PreviewImage == null)
                    this.ThumbnailFlag = true;
            }
            else
            {
                string filePath = this.FilePath;
                // Drops a query suffix before testing the file type. For example, "a.jpg?x=1"
                // becomes "a.jpg". A "?" at index 0 is left in place.
                if (filePath.IndexOf("?") > 0)
                    filePath = filePath.Substring(0, filePath.IndexOf("?"));
                if (AppHelpers.IsProjectFile(filePath))
                {
                    // Project files get a real thumbnail later in LoadThumbnail, but only if no
                    // preview has been set yet.
                    if (this.PreviewImage == null)
                        this.ThumbnailFlag = true;
                }
                else
                {
                    if (string.IsNullOrEmpty(this.Name)
                        && AppHelpers.IsDataFile(filePath))
                    {
                        this.Name = System.IO.Path.GetFileNameWithoutExtension(filePath);
                    }

                    // Any other file shows a generic icon for its type instead of a rendered
                    // thumbnail.
                    this.PreviewImage = POIList.GetFileIcon(filePath);
                }
            }
        }
        internal void LoadThumbnail(ThumbnailCache cache)
        {
            // Runs only once per LoadImage request. The flag is cleared before loading, so a load
            // that throws is not retried automatically.
            if (!this.ThumbnailFlag)
                return;
            this.ThumbnailFlag = false;
            if (this.Source == PoiSource.Flickr)
            {
                this.PreviewImage = FormFlickr.LoadThumbnail(this.FlickrPhoto);
                this.ThumbnailDirty = true;
            }
            else
            {
                bool needCache = false;
                System.IO.FileInfo fi = new System.IO.FileInfo(this.FilePath);
                // The file's last write time goes to the cache as an OLE date, so the cache can
                // tell whether its stored image is older than the file.
                double modified = fi.LastWriteTime.ToOADate();
                Image image;

                if (cache.TryGetImage(this.FilePath, modified, out image))
                {
                    this.PreviewImage = image;
                    this.ThumbnailDirty = true;
                    if (this.ThumbnailBox != null)
                        this.ThumbnailBox.BackgroundImage = image;
                }
                else
                {
                    needCache = true;
                }
                // A cache miss leaves image null through the out parameter, so the image is
                // rebuilt from the file data.
                if (image == null)
                {
                    image = this.LoadImageData();
                    image = POIList.CreateThumbnail(image);
                    if (image != null)
                    {
                        // Stored only after a miss, so an image just read from the cache is not
                        // written back.
                        if (needCache)
                            cache.StoreImage(this.FilePath, image);
                        this.PreviewImage = image;
                        this.ThumbnailDirty = true;
                        if (this.ThumbnailBox != null)
                            this.ThumbnailBox.BackgroundImage = image;
                    }
                }
            }
        }
        /// <summary>
        /// Clone a new object from this POI.
        /// </summary>
        /// <returns></returns>
        public PoiEntry Clone()
        {
            // Tags is shared with the source rather than copied, so tag changes show in both
            // entries. PreviewImage, GalleryItem, ThumbnailBox and the compressed image are not
            // carried over.
            return new PoiEntry()
            {
                EntityID = this.EntityID,
                FilePath = this.FilePath,
                HTML = this.HTML,
                Latitude = this.Latitude,
                Longitude = this.Longitude,
                MediaType = this.MediaType,
                Name = this.Name,
                FlickrPhoto = this.FlickrPhoto,
                Source = this.Source,
                HasCoordinate = this.HasCoordinate,
                Uid = this.Uid,
                Tags = this.Tags,
                Comments = this.Comments,
                DateReceived = this.DateReceived
            };
        }
        /// <summary>
        /// Construct a new POI from a file path, entity id and name.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="entityid"></param>
        /// <param name="name"></param>
        public PoiEntry(string filePath, string entityid, string name)
        {

            // Unlike the parameterless constructor, the Tags here ignore case.
            this.FilePath = filePath;

            this.EntityID = entityid;
            if (name == null || name == "")
            {
                this.Name = System.IO.Path.GetFileNameWithoutExtension(filePath);
            }
            else
            {
                this.Name = name;
            }
            Source = PoiSource.File;

            HTML = "";
            HasCoordinate = false;
            Tags = new Dictionary<string,int>(StringComparer.InvariantCultureIgnoreCase);
            DateReceived = DateTime.Now;
            this.Latitude = 0;
            this.Longitude = 0;
            this.FlickrPhoto = null;
            // Must run before ReadCoordinates, which reads GPS data only when MediaType is already
            // Image.
            UpdateMediaType();
            ReadCoordinates();
        }
        /// <summary>
        /// Construct a new POI with string value only
        /// </summary>
        /// <param name="name"></param>
        /// <param name="html"></param>
        /// <param name="stringvalue"></param>
        /// <param name="no_use">This is no sense, just to indicating that this parameter has no function.
        /// </param>
        public PoiEntry(string name, string html, string stringvalue, bool no_use)
        {
            // FilePath is always set to an empty string on the next line, whatever no_use is.
            if (!no_use)
                this.FilePath = null;

            this.FilePath = "";
            this.Name = name;
            this.EntityID = stringvalue;

            Source = PoiSource.Html;


            this.HTML = html;
            this.HasCoordinate = false;
            this.Latitude = 0;
            this.Longitude = 0;
            this.FlickrPhoto = null;
            Tags = new Dictionary<string,int>(StringComparer.InvariantCultureIgnoreCase);
            DateReceived = DateTime.Now;
            UpdateMediaType();
        }
        /// <summary>
        /// Construct a new POI with file path, latitude, longitude and name.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="latitude"></param>
        /// <param name="longitude"></param>
        /// <param name="name"></param>
        public PoiEntry(string filePath, double latitude, double longitude, string name)
        {

            this.FilePath = filePath;
            this.EntityID = "";
            if (name == null || name == "")
            {
                // This constructor keeps the extension in the default name. The entity-id
                // constructor strips it.
                this.Name = System.IO.Path.GetFileName(filePath);
            }
            else
            {
                this.Name = name;
            }

            // The point (0, 0) counts as having no coordinate.
            this.HasCoordinate = latitude != 0 || longitude != 0;
            this.Source = PoiSource.File;
            this.Latitude = latitude;
            this.Longitude = longitude;
            this.FlickrPhoto = null;
            Tags = new Dictionary<string,int>(StringComparer.InvariantCultureIgnoreCase);
            DateReceived = DateTime.Now;

            UpdateMediaType();
        }
        /// <summary>
        /// Construct a new POI based on Flickr Photo
        /// </summary>
        /// <param name="photo"></param>
        public PoiEntry(FlickrNet.Photo photo)
        {
            this.FlickrPhoto = photo;
            // The medium-size photo URL stands in for the file path. DateReceived is not set here,
            // so it stays at DateTime.MinValue.
            this.FilePath = photo.MediumUrl;
            this.EntityID = "";
            this.Name = photo.Title;
            if (string.IsNullOrEmpty(this.Name))
                this.Name = System.IO.Path.GetFileName(FilePath);

            // As with files, a Flickr photo at (0, 0) is treated as having no coordinate.
            this.HasCoordinate = photo.Latitude != 0 || photo.Longitude != 0;
            this.Source = PoiSource.Flickr;
            this.Latitude = photo.Latitude;
            this.Longitude = photo.Longitude;
            Tags = new Dictionary<string,int>(StringComparer.InvariantCultureIgnoreCase);
            this.MediaType = MediaKind.Image;
        }
        /// <summary>
        /// Determine media type based on file information.
        /// </summary>
        public void UpdateMediaType()
        {
            switch (Source)
            {
                // Project files count as images and map files as video. Every other file is
                // Unknown.
                case PoiSource.File:
                    if (AppHelpers.IsProjectFile(this.FilePath))
                        this.MediaType = MediaKind.Image;
                    else if (AppHelpers.IsMapFile(this.FilePath))
                        this.MediaType = MediaKind.Video;
                    else this.MediaType = MediaKind.Unknown;
                    break;
                case PoiSource.Html:
                    this.MediaType = MediaKind.Unknown;
                    break;
                case PoiSource.Flickr:
                    this.MediaType = MediaKind.Image;
                    break;
                default:
                    this.MediaType = MediaKind.Unknown;
                    break;
            }
        }
        /// <summary>
        /// Get media type in string form
        /// </summary>
        /// <returns></returns>
        public string GetFileExtension()
        {
            string str = string.Empty;
            switch (Source)
            {
                case PoiSource.File:
                    // Remote or missing files show a localized label instead of an extension.
                    if (IsLocalFile())
                        str = System.IO.Path.GetExtension(FilePath);
                    else
                        str = StringTable.GetLocalizedString("3261");
                    break;
                case PoiSource.Flickr:
                    str = System.IO.Path.GetExtension(this.FlickrPhoto.MediumUrl);
                    break;
                case PoiSource.Html:
                    str = StringTable.GetLocalizedString("3262");
                    break;
            }
            // The leading dot is stripped and the rest upper-cased. For example, ".jpg" becomes
            // "JPG".
            if (str != null && str.StartsWith("."))
            {
                str = str.Substring(1);
            }
            if (!string.IsNullOrEmpty(str))
            {
                str = str.ToUpper();
            }
            return str;
        }
        /// <summary>
        /// Check with file path is valid or not.
        /// </summary>
        /// <returns></returns>
        public bool IsLocalFile()
        {
            if (Source == PoiSource.File)
            {
                string fPath = this.FilePath;
                if (fPath != null)
                {
                    // A colon at index 1 means a drive-letter path such as "C:\..."; such paths
                    // count as local even if the file does not exist.
                    if (fPath.IndexOf(':') == 1)
                    {
                        return true;
                    }
                    else if (fPath.StartsWith(@"\\"))
                    {
                        return true;
                    }
                    else if (fPath.StartsWith("http://") ||
                        fPath.StartsWith("https://"))
                    {
                        return false;
                    }
                    else if (File.Exists(fPath))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Get tag as a string separated by a semi-colon.
        /// </summary>
        /// <returns></returns>
        public string GetTagsText()
        {
            // Returns null, not an empty string, when there are no tags. Tags are listed in
            // dictionary order.
            string ret = null;
            if (Tags != null && Tags.Count > 0)
            {
                foreach (string tg in Tags.Keys)
                {
                    if (ret == null)
                        ret = tg;
                    else ret = ret + "; " + tg;
                }
            }
            return ret;
        }
        /// <summary>
        /// Load the image for this POI from the cached data or from its file.
        /// </summary>
        /// <returns></returns>
        public Image LoadImageData()
        {
            Rectangle rcWorking;
            Image image = null;

            try
            {
                // Cached bytes of 10 or fewer are ignored and the file is read again.
                if (CompressedImg != null
                    && CompressedImg.Length > 10)
                {
                    image = System.Drawing.Image.FromStream(new MemoryStream(CompressedImg));
                }
                else if (!string.IsNullOrEmpty(FilePath)
                    && File.Exists(FilePath))
                {
                    image = System.Drawing.Image.FromFile(FilePath);
                    if (image != null)
                    {
                        // Images larger than the primary screen's working area are scaled down
                        // before caching. This keeps the PNG cache small.
                        rcWorking = Screen.PrimaryScreen.WorkingArea;
                        if (image.Width > rcWorking.Width
                            || image.Height > rcWorking.Height)
                        {
                            image = ResizeImage(image, new Size(rcWorking.Width, rcWorking.Height));
                        }
                        MemoryStream stream = new MemoryStream();
                        image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                        this.CompressedImg = stream.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are shown to the user and the method returns null instead of throwing.
                AppHelpers.ShowErrorDialog(ex, null);
            }
            return image;
        }
        /// <summary>
        /// If a bitmap is larger than the specified maximum size and it will need to be resized
        /// while maintaining correct aspect.
        /// </summary>
        /// <param name="image"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public Image ResizeImage(Image image, System.Drawing.Size size)
        {
            if (image == null)
                return null;
            // The same instance is returned when no scaling is needed. The caller must not assume
            // it receives a new image.
            if (image.Width == size.Width && image.Height == size.Height)
                return image;

            int width, height;
            Bitmap bmp;
            if ((image.Width * 1.0 / image.Height) < (size.Width * 1.0 / size.Height))
            {
                height = size.Height;
                width = image.Width * size.Height / image.Height;
            }
            else
            {
                width = size.Width;
                height = size.Width * image.Height / image.Width;
            }

            // A new bitmap is drawn only when a computed side is smaller than the source. The
            // source image is then disposed and must not be used by the caller.
            if (width < image.Width
                || height < image.Height)
            {
                bmp = new Bitmap(width, height);
                Graphics g = Graphics.FromImage(bmp);
                g.DrawImage(image,
                    new Rectangle(0, 0, width, height),
                    new Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);
                image.Dispose();
                image = bmp;
            }

            return image;
        }
        /// <summary>
        /// Update longitude and latitude
        /// </summary>
        internal void ReadCoordinates()
        {
            try
            {

                // GPS data is read only from local image files. Other kinds keep the coordinates
                // they were given.
                if (this.MediaType == MediaKind.Image && Source == PoiSource.File)
                {
                    if (!System.IO.File.Exists(this.FilePath))
                        return;
                    RangePair a = Documentation.ReadGpsCoordinates(this.FilePath);
                    if (a.Start.IsSet
                        && a.End.IsSet)
                    {
                        this.Latitude = a.Start.ToDecimalDegrees();
                        this.Longitude = a.End.ToDecimalDegrees();
                        this.HasCoordinate = true;
                        // Moves the marker on the map control, if that control exists, once the
                        // coordinates are known.
                        if (AppContext.MainForm.gclass35_0 != null)
                            AppContext.MainForm.gclass35_0.PlaceCoordinatePoi(this);
                    }
                }
            }
            catch (Exception ex)
            {
                // Read failures are only written to the console. The entry keeps HasCoordinate
                // false.
                Console.Write(ex.ToString());
            }
        }
        /// <summary>
        /// Determine whether this POI is a layer or not
        /// </summary>
        public bool IsLayer
        {
            get
            {
                return POIControl.HasGeoReference(this.FilePath);
            }
        }
        /// <summary>
        /// Determine whether this POI is a time series file or not
        /// </summary>
        public bool IsTimeseries
        {
            get
            {
                return POIControl.IsTimeseriesFile(this.FilePath);
            }
        }
        /// <summary>
        /// Determine whether this POI is a PCSWMM event file or not.
        /// </summary>
        public bool IsEventFile
        {
            get
            {
                if (string.IsNullOrEmpty(this.FilePath))
                    return false;
                string ext = System.IO.Path.GetExtension(this.FilePath);
                if (string.IsNullOrEmpty(ext))
                    return false;
                // The comparison ignores case, so ".EVT" also counts as an event file.
                ext = ext.ToLower();
                return ext == ".evt";
            }
        }
        /// <summary>
        /// POI Media Type
        /// </summary>
        public enum MediaKind : int 
        {
            /// <summary>
            /// Unknown media type
            /// </summary>
            Unknown,
            Image,
            Video
        }
    }
}
