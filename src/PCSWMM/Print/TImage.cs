/*
 * A print-layout object that shows a picture loaded from a file and can rotate it. Setting
 * FilePath loads the file into originalImg, has ApplyRotation build the displayed image at the
 * current rotation, and, when the object is on a page, reshapes the frame to the picture's aspect
 * ratio. Setting Rotation rebuilds the displayed image from originalImg, so rotations never
 * compound. OnPaint, RenderObject and DrawBody stretch the displayed image over the frame. ReadXml
 * assigns through the property setters, so a template loads and rotates the file as it is read.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Xml;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Drawing.Design;



namespace PCSWMM.Print
{
    [Serializable]
    public class TImage : TPrintObject
    {
        /// <summary>
        /// Returns true unconditionally, so this frame is always treated as one that keeps its
        /// proportions.
        /// </summary>
        override public bool KeepProportion
        {
            get { return true; }
        }

        /// <summary>
        /// Displayed image derived from originalImg by ApplyRotation; owned here and disposed
        /// whenever it is replaced and in Dispose.
        /// </summary>
        Image image;
        /// <summary>
        /// Unrotated image as loaded from disk, kept so each new angle is applied to the source
        /// pixels rather than to an already rotated copy.
        /// </summary>
        Image originalImg;

        internal Image Image
        {
            get { return (Image)this.image; }
        }


        /// <summary>
        /// Category index shared by the attributes below and by GetObjectName to look up the
        /// category label.
        /// </summary>
        const int int_0 = (int)Enums.TPrintObjects.pt_Image;

        [PropertyFilter(true)]
        [PrintCategory(int_0)]
        public override Enums.TFrameStyle FrameStyle
        {
            get
            {
                return base.FrameStyle;
            }
            set
            {
                base.FrameStyle = value;
            }
        }

        /// <summary>
        /// Child element names used by WriteXml and ReadXml.
        /// </summary>
        const string attr_path = "Path";
        internal const string attr_rotation = "Rotation";



        /// <summary>
        /// Set only after a file has loaded without error, so it never names a file that failed to
        /// load.
        /// </summary>
        string imagePath;
        [Editor(typeof(FilePathEditor), typeof(UITypeEditor))]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [PrintDisplayName(int_0, 0)]
        [Browsable(false)]
        [PropertyFilter(true)]
        [PrintCategory(int_0)]
        [PrintPropertyDescription(int_0, 0)]
        public virtual string FilePath
        {
            get
            {
                return imagePath;
            }
            set
            {
                try
                {
                    string s = value;
                    // A null or empty path clears the path and both image references, which leaves
                    // nothing to draw.
                    if (String.IsNullOrEmpty(s))
                    {
                        imagePath = null;
                        image = null;
                        originalImg = null;
                    }
                    else
                    {
                        // A missing file is reported and the previous path and images stay as they
                        // were. While a template is loading with a text buffer, the message goes
                        // to the log rather than a dialog, so a batch load is not interrupted.
                        if (!File.Exists(s))
                        {
                            string err = String.Format(StringTable.GetLocalizedString("5801"), s);  //Image file is missing: {0}
                            if (IsLoadingTemplate && Canvas != null && Canvas.TextBuffer != null)
                                LogMessage(err);
                            else
                                FormMessage.ShowTextWithIcon(err, MessageBoxIcon.Hand);
                            return;
                        }

                        //modification of the rotation required?
                        if (originalImg != null)
                        {
                            // The previous original is released before a new file is opened.
                            originalImg.Dispose();
                            originalImg = null;
                        }
                        originalImg = Image.FromFile(s);

                        // create rotated image
                        TImage.ApplyRotation(ref image, originalImg, rotation, true);

                        //maintain proportion
                        if (TopPage != null)
                        {
                            // Fits the picture inside the current frame and centres it. Example:
                            // for a 200x100 frame and a 400x300 picture, nY = 150 is not below
                            // 100, so nX = 100*400/300 ≈ 133.3. X then shifts by 33.3 and the size
                            // becomes 133.3x100. For a 200x200 frame and a 400x200 picture, nY =
                            // 100, so Y shifts by 50 and the size becomes 200x100.
                            float nY = RealSize.Width * originalImg.Height / originalImg.Width;
                            if (nY < this.RealSize.Height)
                            {
                                this.SetRealLoc = new FloatPoint(this.RealLocation.X, this.RealLocation.Y + (this.RealSize.Height - nY) / 2);
                                this.SetRealSize = new FloatSize(this.RealSize.Width, nY);
                            }
                            else
                            {
                                float nX = RealSize.Height * originalImg.Width / originalImg.Height;
                                this.SetRealLoc = new FloatPoint(this.RealLocation.X + (this.RealSize.Width - nX) / 2, this.RealLocation.Y);
                                this.SetRealSize = new FloatSize(nX, this.RealSize.Height);
                            }
                            UpdateBounds();
                        }

                        imagePath = value;
                    }

                    // Repainting is skipped during template loads.
                    if (Canvas != null && !IsLoadingTemplate)
                        Canvas.InvalidatePageImage();
                }
                catch (System.Exception ex)
                {
                    // Any failure while loading or resizing is reported the same way as a missing
                    // file.
                    if (IsLoadingTemplate && Canvas != null && Canvas.TextBuffer != null)
                        LogMessage(ex.Message);
                    else
                        FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
                }
            }
        }

        float rotation;
        [PrintDisplayName(int_0, 1)]
        [PropertyFilter(true)]
        [PrintCategory(int_0)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Browsable(false)]
        [PrintPropertyDescription(int_0, 1)]
        public virtual float Rotation
        {
            get
            {
                return rotation;
            }
            set
            {
                rotation = value;

                // Folds the angle into 0..360; for example, -90 becomes 270 and 450 becomes 90.
                // Exactly 360 is kept as is, because the loop tests only for values greater than
                // 360.
                while (rotation < 0)
                    rotation += 360;
                while (rotation > 360)
                    rotation -= 360;

                // With no original loaded, ApplyRotation returns at once and the displayed image
                // is left untouched.
                TImage.ApplyRotation(ref image, originalImg, rotation, true);
                if (Canvas != null && !IsLoadingTemplate)
                    Canvas.InvalidatePageImage();
            }
        }

        [PrintCategory(int_0)]
        [PropertyFilter(true)]
        public override ItemPosition SequenceLink
        {
            get
            {
                return base.SequenceLink;
            }
            set
            {
                base.SequenceLink = value;
            }
        }

        /// <summary>
        /// Returning false tells the property grid and component serialization to treat the value
        /// as default; the value is persisted by WriteXml instead.
        /// </summary>
        public bool ShouldSerializeFilePath()
        {
            return false;
        }

        public bool ShouldSerializeRotation()
        {
            return false;
        }

        public TImage(PrintPage parent)
            : base(parent)
        {
            TopPage = parent;
        }


        protected override void InitializeDefaults()
        {
            base.InitializeDefaults();
            this.Name = StringTable.GetLocalizedName("5653");    //Image
            this.BGColor = System.Drawing.Color.Transparent;
            LateBorder = true;
        }

        public override string GetObjectName()
        {
            return String.Format("{0}: {1}", TPrintObject.Categories[int_0], this.Name);
        }

        protected override void Dispose(bool disposing)
        {
            if (image != null)
            {
                image.Dispose();
            }
            image = null;

            if (originalImg != null)
            {
                originalImg.Dispose();
            }
            originalImg = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// With a null source, target is left as is. With a zero angle, target is replaced by a
        /// clone of the source. Otherwise target becomes a new bitmap the size of the source, with
        /// the picture rotated about its centre. With fitToSize set, the picture is also shrunk
        /// uniformly so the whole rotated picture fits inside that bitmap. Any previous target is
        /// disposed before it is replaced.
        /// </summary>
        internal static void ApplyRotation(ref Image target, Image source, float angle, bool fitToSize) // makes a new image with rotation angle; adjusts bitmap to size req.
        {
            if (source == null)
                return;

            if (angle != 0)
            {
                //rotate the image
                Bitmap bitmap = new Bitmap(source.Width, source.Height);
                bitmap.SetResolution(source.HorizontalResolution, source.VerticalResolution);
                System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap);

                Matrix matrix = new Matrix();
                // Integer division: the pivot is the centre rounded down to whole pixels.
                matrix.RotateAt(angle, new PointF(source.Width / 2, source.Height / 2));
                System.Drawing.PointF location = new System.Drawing.PointF(0f, 0f);
                float scaleX;
                float scaleY;
                if (fitToSize)
                {
                    // Works out the width and height of the rotated picture's bounding box from
                    // the half-diagonal geometry. Example: 400x300 at 90 degrees gives diagonal
                    // 500 and a diagonalAngle of about 36.87, so scaleX = 500*cos(-53.13) = 300
                    // and scaleY = 500*sin(126.87) = 400.
                    double diagonal = Math.Sqrt((double)(source.Width * source.Width + source.Height * source.Height));
                    double diagonalAngle = Math.Atan((double)(source.Height * 1.0 / source.Width)) * 180.0 / 3.1415926535897931;
                    // The bounding box repeats every 180 degrees. The matrix already holds the
                    // real angle, so this folding affects only the size calculation.
                    if (angle >= 180f)
                    {
                        angle -= 180f;
                    }
                    double value;
                    if (angle >= 0f && angle <= 90f)
                    {
                        value = diagonalAngle - (double)angle;
                        value = value * 3.1415926535897931 / 180.0;
                        value = diagonal * Math.Cos(value);
                        scaleX = (float)value;
                        value = diagonalAngle + (double)angle;
                        value = value * 3.1415926535897931 / 180.0;
                        value = diagonal * Math.Sin(value);
                        scaleY = (float)value;
                    }
                    else
                    {
                        // Between 90 and 180 degrees, the same formulas are reused with the
                        // complementary diagonal angle and the angle reduced by 90.
                        diagonalAngle = 90.0 - diagonalAngle;
                        angle -= 90f;
                        value = diagonalAngle - (double)angle;
                        value = value * 3.1415926535897931 / 180.0;
                        scaleX = (float)(diagonal * Math.Cos(value));
                        value = diagonalAngle + (double)angle;
                        value = value * 3.1415926535897931 / 180.0;
                        scaleY = (float)(diagonal * Math.Sin(value));
                    }
                    // Widens whichever box side is short so the box matches the source aspect
                    // ratio. Continuing the example, 400*400/300 ≈ 533.3 is above 300, so the box
                    // becomes 533.3x400.
                    float proportionalWidth = scaleY * (float)source.Width / source.Height;
                    if (proportionalWidth > scaleX)
                    {
                        scaleX = proportionalWidth;
                    }
                    else
                    {
                        scaleY = scaleX * source.Height / source.Width;
                    }
                    // The offsets keep the shrunk picture centred on the pivot. In the example,
                    // location is (66.7, 50) and both factors become 0.75. After scaling, the
                    // picture is drawn at (50, 37.5) with size 300x225, which is centred on (200,
                    // 150).
                    if (scaleX > source.Width)
                    {
                        location.X = (scaleX - (float)source.Width) / 2f;
                    }
                    if (scaleY > source.Height)
                    {
                        location.Y = (scaleY - (float)source.Height) / 2f;
                    }
                    scaleX = (float)source.Width / scaleX;
                    scaleY = (float)source.Height / scaleY;
                }
                else
                {
                    // Without fitting, the picture keeps its full size and any corners that leave
                    // the bitmap are clipped.
                    scaleY = 1f;

                    scaleX = 1f;
                }
                // Matrix.Scale prepends by default, so points are scaled first and then rotated
                // about the pivot.
                matrix.Scale(scaleX, scaleY);
                graphics.Transform = matrix;
                graphics.DrawImage(source, location);
                graphics.Dispose();

                if (target != null)
                {
                    target.Dispose();
                    target = null;
                }

                target = bitmap;
            }
            else
            {
                if (target != null)
                {
                    target.Dispose();
                    target = null;
                }

                target = (Image)source.Clone();
            }
        }

        public override TPrintObject CloneFor(PrintPage parent, bool copyContent)
        {
            TImage t = new TImage(parent);
            if (copyContent)
            {
                t.CopyFrom(this);
                // The field is copied before FilePath so that the setter reloads the file once,
                // already at the copied angle.
                t.rotation = rotation;
                t.FilePath = FilePath;
            }
            return t;
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            base.OnPaint(pevent);

            if (image != null)
            {
                System.Drawing.Graphics g = pevent.Graphics;
                // Fills the whole client area; the aspect ratio was already matched when FilePath
                // sized the frame.
                RectangleF rectangleFDest = new RectangleF(0, 0, ClientSize.Width, ClientSize.Height);
                RectangleF rectangleFSource = new RectangleF(0, 0, image.Width, image.Height);
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.DrawImage(this.image, rectangleFDest, rectangleFSource, GraphicsUnit.Pixel);
            }
        }

        public override void RenderObject(Graphics graphics, DpiScale zoom)
        {
            base.RenderObject(graphics, zoom);
            RectangleF rectangleFDest, rectangleFSource;
            if (this.image != null)
            {
                rectangleFDest = GetBoundsFor(zoom);
                // The destination is snapped to whole-pixel bounds. The border and sequence link
                // are drawn after the picture, so they stay on top of it.
                rectangleFDest = (RectangleF)this.GetIntegerBounds(rectangleFDest);
                rectangleFSource = new RectangleF(0, 0, image.Width, image.Height);
                graphics.DrawImage(this.image, rectangleFDest, rectangleFSource, GraphicsUnit.Pixel);
            }

            rectangleFDest = GetDrawBounds(zoom);
            this.DrawBorderOutline(graphics, rectangleFDest, zoom.DpiX());
            this.DrawSequenceLink(graphics, zoom);
        }

        public override void DrawBody(Graphics graphics, DpiScale zoom)
        {
            base.DrawBody(graphics, zoom);
            RectangleF rectangleFDest, rectangleFSource;
            if (this.image != null)
            {
                rectangleFDest = GetBoundsFor(zoom);
                rectangleFDest = (RectangleF)this.GetIntegerBounds(rectangleFDest);
                rectangleFSource = new RectangleF(0, 0, image.Width, image.Height);
                graphics.DrawImage(this.image, rectangleFDest, rectangleFSource, GraphicsUnit.Pixel);
            }

            rectangleFDest = GetDrawBounds(zoom);
            this.DrawBorderOutline(graphics, rectangleFDest, zoom.DpiX());
            this.DrawSequenceLink(graphics, zoom);

        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Image");
            base.WriteXml(writer);
            writer.WriteStartElement(TImage.attr_path);
            writer.WriteString(FilePath);
            writer.WriteEndElement();
            writer.WriteStartElement(TImage.attr_rotation);
            // XmlConvert writes the angle culture-invariantly, which keeps templates portable
            // between locales.
            writer.WriteString(XmlConvert.ToString(this.Rotation));
            writer.WriteEndElement();
            writer.WriteEndElement();
        }



        /// <summary>
        /// Expects the reader on an Image start element. Read steps to the first child, and the
        /// base class consumes its own children. The loop then handles Path and Rotation until it
        /// reaches a non-element node. Path is written first, so the file loads at the prior angle
        /// and Rotation then rebuilds the image from the original.
        /// </summary>
        public override void ReadXml(XmlReader reader, StringBuilder errors)
        {
            if (reader.NodeType != XmlNodeType.Element)
                return;
            if (reader.Name != "Image")
                return;

            reader.Read();

            base.ReadXml(reader, errors);

            while (reader.NodeType == XmlNodeType.Element)
            {
                string s = reader.Name;

                if (s == attr_path)
                {
                    FilePath = reader.ReadElementContentAsString();
                }
                else if (s == TImage.attr_rotation)
                {
                    Rotation = reader.ReadElementContentAsFloat();
                }
                else
                {
                    // Unknown children are recorded in errors and skipped so the rest of the
                    // element can still be read.
                    errors.AppendFormat(err_badAttr, (object)"Image", Name, reader.Name);
                    reader.ReadElementContentAsString();
                }
            }
        }
    }
}
