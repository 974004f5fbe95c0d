/*
 * A print-layout scale bar that draws the scale of a map frame on the same page using a
 * ScaleBarRenderer. The bar is linked to a PrintableMap by name (MapName, used by templates) or by
 * position on the page (AttachToMapFrame). Changes to the map, units, font or size rebuild a
 * cached bitmap through UpdateScaleBitmap, which switches to the control's creating thread when
 * needed. RenderObject draws that cached bitmap, while DrawBody renders a fresh bar at the target
 * DPI on each call. WriteXml and ReadXml persist the map name, units and font.
 */
using System;
using System.Text;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Xml;
using System.ComponentModel;
using TatukGIS.NDK;
using TatukGIS.Runtime;
using PCSWMM.GUI.Components;

namespace PCSWMM.Print
{
    public class TScale : TPrintObject
    {
        /// <summary>
        /// Child element names used by WriteXml and ReadXml.
        /// </summary>
        const string elemMap = "Map";
        const string elemUnits = "Units";

        /// <summary>
        /// Frame whose scale is drawn; while it is null, GetMapScale returns a fixed fallback
        /// value.
        /// </summary>
        PrintableMap map;
        public PrintableMap Map
        {
            get { return map; }
            set
            {
                // Assigning a map rebuilds the cached bitmap immediately so the bar reflects the
                // new frame's scale.
                map = value;
                UpdateScaleBitmap();

                if (Canvas != null && !IsLoadingTemplate)
                    Canvas.InvalidatePageImage();
            }
        }


        /// <summary>
        /// Map name read from a template, reported by MapName while no frame is resolved.
        /// </summary>
        string mapName;

        [PropertyFilter(true)]
        [PrintCategory((int)PCSWMM.Enums.TPrintObjects.pt_Scale)]
        [PrintDisplayName((int)PCSWMM.Enums.TPrintObjects.pt_Scale, 0)]
        [TypeConverter(typeof(MapNameConverter))]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [PrintPropertyDescription((int)PCSWMM.Enums.TPrintObjects.pt_Scale, 0)]
        public string MapName
        {
            get
            {
                if (map == null)
                    return mapName;
                else
                    return map.Name;
            }
            // Resolves the name against PrintableMap controls on TopPage. If no frame has that name,
            // or there is no page, map is left unchanged. The getter falls back to the name read
            // from XML while map is null.
            set
            {
                if (TopPage == null)
                    return;

                PrintableMap g;
                // Frames are searched in Controls order, and the first one with a matching name
                // wins.
                for (int i = 0; i < TopPage.Controls.Count; i++)
                {
                    if (TopPage.Controls[i] is PrintableMap)
                    {
                        g = (PrintableMap)TopPage.Controls[i];
                        if (g.Name == value)
                        {
                            map = g;
                            UpdateScaleBitmap();

                            if (Canvas != null && !IsLoadingTemplate)
                                Canvas.InvalidatePageImage();
                            return;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Exists only when the constructor was called with createM set. Without it, Units is empty
        /// and ignores assignments, and no bitmap is ever built.
        /// </summary>
        ScaleBarRenderer scaleBarRenderer;
        [TypeConverter(typeof(CoordinateUnitsConverter))]
        [PropertyFilter(true)]
        [PrintCategory((int)PCSWMM.Enums.TPrintObjects.pt_Scale)]
        [PrintDisplayName((int)PCSWMM.Enums.TPrintObjects.pt_Scale, 1)]
        [PrintPropertyDescription((int)PCSWMM.Enums.TPrintObjects.pt_Scale, 1)]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public string Units
        {
            get
            {
                if (scaleBarRenderer != null && scaleBarRenderer.Units != null)
                    return scaleBarRenderer.Units.WKT;
                else
                    return String.Empty;
            }
            set
            {
                // The value is looked up as WKT text; a lookup that returns null leaves the
                // current units unchanged.
                TatukGIS.NDK.TGIS_CSUnits u = new TatukGIS.NDK.TGIS_CSUnitsList().ByWKT(value);
                if (u != null && scaleBarRenderer != null)
                {
                    scaleBarRenderer.Units = u;
                    UpdateScaleBitmap();

                    if (Canvas != null && !IsLoadingTemplate)
                        Canvas.InvalidatePageImage();
                }
            }
        }

        [PropertyFilter(true)]
        [PrintCategory((int)Enums.TPrintObjects.pt_Scale)]
        public override PrintFontSetting FontStyle
        {
            get
            {
                return base.FontStyle;
            }
            set
            {
                // The label font feeds the renderer, so the bitmap must be rebuilt after a style
                // change.
                ApplyFontStyle(value);
                UpdateScaleBitmap();
                if (Canvas != null && !IsLoadingTemplate)
                    Canvas.InvalidatePageImage();
            }
        }


        /// <summary>
        /// Returning false tells the property grid and component serialization to treat the value
        /// as default; the value is persisted by WriteXml instead.
        /// </summary>
        public bool ShouldSerializeMapName()
        {
            return false;
        }

        public bool ShouldSerializeUnits()
        {
            return false;
        }

        public TScale(PrintPage parent, bool createM)
            : base(parent)
        {
            if (createM)
            {
                scaleBarRenderer = new ScaleBarRenderer();
            }
        }



        protected override void InitializeDefaults()
        {
            base.InitializeDefaults();
            this.Name = StringTable.GetLocalizedName("5646");   //Scale Bar
            this.BGColor = System.Drawing.Color.Transparent;
        }

        public override string GetObjectName()
        {
            return String.Format("{0}: {1}", TPrintObject.Categories[(int)PCSWMM.Enums.TPrintObjects.pt_Scale], Name);
        }

        //Map object is necessary for initialization !!
        public void AttachToMapFrame()
        {
            // TopPage must be set. The search runs in up to three passes: first a frame that fully
            // contains this bar, then a frame that overlaps it, and finally, only if no map is
            // linked yet, any frame on the page. Each pass takes the first match in Controls
            // order.
            int i;
            bool found = false;

            for (i = 0; i < TopPage.Controls.Count; i++)
            {
                if (TopPage.Controls[i] is PrintableMap)
                {
                    PrintableMap m = (PrintableMap)TopPage.Controls[i];
                    if (m.AbsBounds.Contains(AbsBounds))
                    {
                        found = true;
                        if (Map != m)
                        {
                            // The Map setter rebuilds the bitmap. The control is then moved to the
                            // map's index, which places it before the map in the Controls
                            // collection; in Windows Forms a lower index is nearer the front of
                            // the z-order.
                            Map = m;
                            //place behind; 
                            if (TopPage.Controls.GetChildIndex(this) > i)
                                TopPage.Controls.SetChildIndex(this, i);
                        }
                        break;
                    }
                }
            }


            if (!found) //find item that has intersecting area with us; 
            {
                for (i = 0; i < TopPage.Controls.Count; i++)
                {
                    if (TopPage.Controls[i] is PrintableMap)
                    {
                        PrintableMap m = (PrintableMap)TopPage.Controls[i];
                        if (m.AbsBounds.IntersectsWith(AbsBounds))
                        {
                            found = true;
                            if (Map != m)
                            {
                                Map = m;
                                //place behind; 
                                if (TopPage.Controls.GetChildIndex(this) > i)
                                    TopPage.Controls.SetChildIndex(this, i);
                            }
                            break;
                        }
                    }
                }
            }


            if (!found && Map == null)
            {
                for (i = 0; i < TopPage.Controls.Count; i++)
                {
                    if (TopPage.Controls[i] is PrintableMap)
                    {
                        found = true;
                        PrintableMap m = (PrintableMap)TopPage.Controls[i];
                        Map = m;
                        //place behind; 
                        if (TopPage.Controls.GetChildIndex(this) > i)
                            TopPage.Controls.SetChildIndex(this, i);
                        break;
                    }
                }
            }

            // Refreshes the property grid so the newly linked map name is displayed.
            if (found)
                if (ParentForm is FormTemplate)
                    ((FormTemplate)ParentForm).propGrid.Refresh();
        }

        public override TPrintObject CloneFor(PrintPage parent, bool copyContent)
        {
            TScale s = new TScale(parent, true);

            if (copyContent)
            {
                s.CopyFrom(this); //inherited copy

                //we will assign the owner object
                s.map = map;

                if (bitmap != null)
                    s.bitmap = (System.Drawing.Bitmap)bitmap.Clone();
                else
                {
                    m_bNeedRefresh = true;
                }
                // Copied through the setter, which rebuilds the clone's bitmap when the units
                // parse and the clone has a page.
                s.Units = Units;
            }

            return s;
        }

        /// <summary>
        /// True while a resize made during a left-button drag has not yet been followed by a
        /// rebuild.
        /// </summary>
        public bool NeedRefresh
        {
            get { return m_bNeedRefresh; }
        }

        protected override void OnRealSizeChanged(EventArgs e)
        {
            base.OnRealSizeChanged(e);
            // During a left-button drag, resizes only set the flag, which avoids re-rendering on
            // every mouse move; other resizes rebuild at once.
            if (MouseButtons == MouseButtons.Left)
            {
                m_bNeedRefresh = true;
            }
            else
                UpdateScaleBitmap();
        }



        #region private

        /// <summary>
        /// Cached bar rendered at RealBounds size and the object's DPI; disposed on each rebuild
        /// and in Dispose.
        /// </summary>
        Bitmap bitmap;

        /// <summary>
        /// filter changes due to mouse transformation
        /// </summary>
        bool m_bNeedRefresh = false;


        protected override void Dispose(bool disposing)
        {
            if (bitmap != null)
            {
                bitmap.Dispose();
                bitmap = null;
            }

            base.Dispose(disposing);
        }

        private delegate void RebuildHandler();

        internal void UpdateScaleBitmap()
        {
            // InvokeRequired required compares the thread ID of the
            // calling thread to the thread ID of the creating thread.
            // If these threads are different, it returns true.
            if (this.InvokeRequired)
            {
                RebuildHandler d = new RebuildHandler(RebuildBitmap);
                // Invoke runs the rebuild synchronously on the creating thread. On that same
                // thread, the rebuild happens only when IsPcswmmThread returns true.
                this.Invoke(d, new object[] { });   //invoke within main thread
            }
            else
            {
                if (AppContext.MainForm.IsPcswmmThread())
                    RebuildBitmap();
            }
        }

        private void RebuildBitmap()
        {
            try
            {
                // Nothing is built during template loads; RenderObject builds the bitmap later
                // when it finds none.
                if (IsLoadingTemplate)
                {
                    return;
                }
                // The flag is cleared before the remaining checks, so a skipped rebuild still
                // counts as a refresh.
                m_bNeedRefresh = false;
                if (TopPage == null)
                    return;
                if (scaleBarRenderer == null)
                    return;
                if (bitmap != null)
                {
                    bitmap.Dispose();
                    bitmap = null;
                }


                // Bounds are truncated to whole pixels; a size that truncates to zero leaves no
                // bitmap.
                System.Drawing.Size szRaster = new System.Drawing.Size((int)RealBounds.Width, (int)RealBounds.Height);

                if (szRaster.Width > 0 && szRaster.Height > 0)
                {
                    scaleBarRenderer.LabelFont = Font;
                    double scale = GetMapScale();
                    bitmap = scaleBarRenderer.RenderScaleBar(szRaster.Width, szRaster.Height, scale, (int)DPI);
                }
            }
            catch (Exception x)
            {
                // Rendering errors are only written to the console, and the bitmap may stay null.
                Console.Write(x.ToString());

            }

        }
        private double GetMapScale()
        {
            double result;
            if (Map != null)
            {
                result = Map.GetScale();
            }
            else
            {
                result = 0.001;
            }
            return result;
        }

        public override void RenderObject(Graphics graphics, DpiScale zoom)
        {
            base.RenderObject(graphics, zoom);
            // Builds the bitmap on first use or after a rebuild that produced none, then stretches
            // it over the zoomed bounds.
            if (bitmap == null)
                UpdateScaleBitmap();
            if (bitmap != null)
            {
                System.Drawing.RectangleF rectangleFSource, rectangleFDest;
                rectangleFDest = GetBoundsFor(zoom);
                rectangleFSource = new RectangleF(0, 0, bitmap.Width, bitmap.Height);
                graphics.DrawImage(bitmap, rectangleFDest, rectangleFSource, GraphicsUnit.Pixel);
            }
        }

        public override void DrawBody(Graphics graphics, DpiScale zoom)
        {
            base.DrawBody(graphics, zoom);
            if (AppContext.MainForm != null && scaleBarRenderer != null)
            {
                // Without a linked map, nothing is drawn by this method.
                if (Map == null) { return; }

                System.Drawing.RectangleF rectangleFDest = this.GetBoundsFor(zoom);
                scaleBarRenderer.LabelFont = Font;
                double scale = GetMapScale();


                // Rendered at the zoom's DPI rather than the cached bitmap's, and disposed after
                // drawing, so each call builds a new bar.
                System.Drawing.Bitmap bitmap1 = scaleBarRenderer.RenderScaleBar((int)rectangleFDest.Width, (int)rectangleFDest.Height, scale, (int)zoom.DpiX());

                if (bitmap1 != null)
                {
                    graphics.DrawImage(bitmap1, rectangleFDest,
                          new RectangleF(0, 0, bitmap1.Width, bitmap1.Height),
                          GraphicsUnit.Pixel);
                    bitmap1.Dispose();
                    bitmap1 = null;
                }
            }

        }

        /// <summary>
        /// Saves item definition to XML
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            // Side effect: the sequence link number is reset to 0 before saving.
            if (SequenceLink != null)
                SequenceLink.Number = 0;

            writer.WriteStartElement("Scale");
            base.WriteXml(writer);

            // The Map element is written only when a named frame is linked; Units is always
            // written and may be empty.
            if (map != null && !String.IsNullOrEmpty(map.Name))
            {
                writer.WriteStartElement(elemMap);
                writer.WriteString(map.Name);
                writer.WriteEndElement();
            }
            writer.WriteStartElement(elemUnits);
            writer.WriteString(Units);
            writer.WriteEndElement();
            TPrintObject.WriteFontXml(writer, Font, FontStyle.GetFontSize());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Loads item definition from XML
        /// </summary>
        public override void ReadXml(XmlReader reader, StringBuilder errors)
        {
            // Cleared first so a name from an earlier load is not reported.
            this.mapName = null;
            if (reader.NodeType != XmlNodeType.Element)
                return;
            if (reader.Name != "Scale")
                return;
            reader.Read();

            base.ReadXml(reader, errors);

            while (reader.NodeType == XmlNodeType.Element)
            {
                if (reader.Name == elemMap)
                {
                    mapName = reader.ReadElementContentAsString();
                    // Resolves only against frames already on the page; if none matches, the name
                    // is kept in mapName for the getter.
                    MapName = mapName;
                }
                else if (reader.Name == elemUnits)
                {
                    string a = reader.ReadElementContentAsString();
                    Units = a;
                }
                else
                    if (reader.Name == ele_font)
                    {
                        Enums.TFontSize fontSize;
                        this.Font = ReadFontXml(reader, errors, Name, out fontSize);
                        // A Custom size keeps the font exactly as read; any other size is applied
                        // through the font style.
                        if (fontSize != Enums.TFontSize.Custom)
                        {
                            this.FontStyle.SetFontSize(fontSize);
                        }
                    }
                    else
                    {
                        // Unknown children are recorded in errors and skipped.
                        errors.AppendFormat(err_badAttr, (object)"Scale", Name, reader.Name);
                        reader.ReadElementContentAsString();
                    }
            }
        }
        #endregion
    }
}
