/*
 * Exposes a vector layer's rendering sections to scripts as wrapper objects. PyLayerProperties
 * keeps the layer and an array of PySection that refreshSections rebuilds from the layer's
 * ParamsList, using a single section when the list has fewer than two entries. Each PySection
 * stores only an index and resolves its TatukGIS section again on every access, falling back to
 * the layer's Params when that index is out of range. Its point, line, polygon and label objects
 * read and write through that resolved section. Setters accept either the native enum or color, or
 * text, and turn parse failures into exceptions that list the accepted values. Sizes are scaled by
 * 20 between script units and the stored integers.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TatukGIS.NDK;

namespace PCSWMM.Scripts
{
    public class PyLayerProperties
    {
        TGIS_LayerVector layerVector;
        internal TGIS_LayerVector Layer { get { return layerVector; } }

        /// <summary>
        /// Replaced with new objects after every structural change, so a PySection obtained earlier
        /// keeps the index it had at that time.
        /// </summary>
        PySection[] sections;
        public PySection[] Sections { get { return sections; } }
        /// <summary>
        /// Passes the layer's Transparency through with no conversion.
        /// </summary>
        public int Opacity
        {
            get { return Layer.Transparency; }
            set { Layer.Transparency = value; }
        }

        internal PyLayerProperties(TGIS_LayerVector layerVector)
        {
            this.layerVector = layerVector;
            refreshSections();
        }

        internal bool SupportShapeType(TGIS_ShapeType type)
        {
            return LayerHelper.HasDefaultShapeType(this.layerVector, type);
        }

        /// <summary>
        /// Grows ParamsList by one and rebuilds the wrappers; the new section sits at the old
        /// count. Example: 3 entries become 4 and sections[3] is named, given the query and
        /// returned. From 0 or 1 entries the rebuilt array is still long enough to hold that index.
        /// </summary>
        public PySection add_section(string sect_name, string query)
        {
            int count = layerVector.ParamsList.Count;
            LayerHelper.ResizeParamsList(this.layerVector, count + 1);
            refreshSections();
            PySection newsection = sections[count];
            newsection.Name = sect_name;
            newsection.Query = query;
            return newsection;
        }

        /// <summary>
        /// Deletes the section with a given index
        /// </summary>
        /// <param name="index"></param>
        /// <exception cref="Exception"></exception>
        public void delete_section(int index)
        {
            // An index outside the array is ignored silently, and index 0 is refused with an
            // exception.
            if (index >= 0 && index < sections.Length)
            {
                if (index == 0)
                {
                    throw new Exception("Cannot delete the first section");
                }
                // ParamsList.Delete removes the selected entry, so the index must be selected
                // first.
                layerVector.ParamsList.Selected = index;
                layerVector.ParamsList.Delete();
                refreshSections();
            }
        }

        /// <summary>
        /// Clears the extra entries when there is more than one, then resets Params to a fresh
        /// default section, leaving a single section.
        /// </summary>
        public void delete_sections()
        {
            if (layerVector.ParamsList.Count > 1)
                layerVector.ParamsList.Clear();

            TGIS_ParamsSectionVector section = new TGIS_ParamsSectionVector();
            layerVector.Params.Assign(section);
            refreshSections();
        }

        /// <summary>
        /// This is to refresh PySection[] so that the sections can be synced to the layer
        /// </summary>
        void refreshSections()
        {
            // With 0 or 1 entries one wrapper at index 0 is built; its Section then resolves to
            // ParamsList[0] when one entry exists, or to Params when none do.
            if (layerVector.ParamsList.Count < 2)
            {
                sections = new PySection[1];
                sections[0] = new PySection(this);
                sections[0].SetIndex(0);
                return;
            }
            sections = new PySection[layerVector.ParamsList.Count];
            for (int i = 0; i < layerVector.ParamsList.Count; i++)
            {
                sections[i] = new PySection(this);
                sections[i].SetIndex(i);
            }
        }
    }

    public class PySection
    {
        PyLayerProperties lyrProp;
        int index;
        /// <summary>
        /// Resolved on each access so that it follows the current list; an index beyond the list
        /// falls back to the layer's Params.
        /// </summary>
        internal TGIS_ParamsSectionVector Section
        {
            get
            {
                if (index >= 0 && index < lyrProp.Layer.ParamsList.Count)
                    return lyrProp.Layer.ParamsList[index] as TGIS_ParamsSectionVector;
                else
                    return lyrProp.Layer.Params;
            }
        }
        internal PyLayerProperties LayerProperties { get { return lyrProp; } }

        public string Name
        {
            get { return Section.Legend; }
            set { Section.Legend = value; }
        }
        public string Query
        {
            get { return Section.Query; }
            set { Section.Query = value; }
        }
        public bool Visible
        {
            get { return Section.Visible; }
            set { Section.Visible = value; }
        }

        PyPointSymbology point;
        public PyPointSymbology Point { get { return point; } }

        PyLineSymbology line;
        public PyLineSymbology Line { get { return line; } }

        PyPolygonSymbology polygon;
        public PyPolygonSymbology Polygon { get { return polygon; } }

        PyLabel label;
        public PyLabel Label { get { return label; } }

        internal PySection(PyLayerProperties lyrProp)
        {
            this.lyrProp = lyrProp;
            this.point = new PyPointSymbology(this);
            this.line = new PyLineSymbology(this);
            this.polygon = new PyPolygonSymbology(this);
            this.label = new PyLabel(this);
        }

        internal void SetIndex(int index)
        {
            this.index = index;
        }

        /// <summary>
        /// Uses the index stored at construction; after another deletion this wrapper may point at
        /// a different section, since refreshSections hands out new objects.
        /// </summary>
        public void delete()
        {
            lyrProp.delete_section(index);
        }
    }

    /// <summary>
    /// Marker symbology for a section; its static size, color and pen-style helpers are shared by
    /// the line, polygon and label wrappers.
    /// </summary>
    public class PyPointSymbology
    {
        PySection section;
        TGIS_ParamsSectionVector Section { get { return section.Section; } }
 
        /// <summary>
        /// The getter returns the enum value; the setter takes the enum or its exact name, such as
        /// "Circle". Any parse failure, including null, is rethrown with the list of accepted
        /// names.
        /// </summary>
        public object Style
        {
            get { return Section.Marker.Style; }
            set
            {
                try
                {
                    if (value is TGIS_MarkerStyle)
                    {
                        TGIS_MarkerStyle ms = (TGIS_MarkerStyle)value;
                        Section.Marker.Style = ms;
                    }
                    else
                    {
                        Section.Marker.Style = (TGIS_MarkerStyle)Enum.Parse(typeof(TGIS_MarkerStyle), value.ToString());
                    }
                }
                catch
                {
                    throw new Exception("Invalid point style. Please enter 'Box', 'Circle', 'Cross', 'DiagCross', 'TriangleUp', 'TriangleDown', 'TriangleLeft' or 'TriangleRight'.");
                }
            }
        }
        public double Size
        {
            get { return GetSize(Section.Marker.Size); }
            set { Section.Marker.Size = SetSize(value); }
        }
        /// <summary>
        /// Stored integer divided by 20, so a stored 30 reads as 1.5.
        /// </summary>
        internal static double GetSize(int size)
        {
            return size * 1.0 / 20.0;
        }
        /// <summary>
        /// Multiplies by 20 and truncates toward zero: 1.57 becomes 31.4 and then 31, and anything
        /// below 0.05 becomes 0.
        /// </summary>
        internal static int SetSize(double size)
        {
            size *= 20;
            return (int)size;
        }
        public object Color
        {
            get { return GetColorString(Section.Marker.Color); }
            set { Section.Marker.Color = GetColor(value); }
        }
        /// <summary>
        /// A known color yields its name, such as "Red". Any other color yields its uppercased ARGB
        /// hex, with an opaque FF alpha dropped. So ff1a2b3c becomes "#1A2B3C", while a partly
        /// transparent 801a2b3c stays "#801A2B3C".
        /// </summary>
        internal static string GetColorString(TGIS_Color color)
        {
            string colorString;
            Color colour = ConversionExtensions.ToDrawingColor(color);
            if (colour.IsKnownColor)
                colorString = colour.Name;
            else
            {
                colorString = colour.Name.ToUpper();
                if (colorString.Length == 8 && colorString.StartsWith("FF"))
                    colorString = colorString.Substring(2);
                colorString = "#" + colorString;
            }
            return colorString;
        }
        /// <summary>
        /// Accepts a TatukGIS color, a System.Drawing color, or text. Text is matched first as a
        /// KnownColor name using case-sensitive Enum.TryParse, and otherwise parsed by
        /// ColorTranslator.FromHtml, such as "#FF8000". Null or blank text throws an exception with
        /// no message.
        /// </summary>
        internal static TGIS_Color GetColor(object value)
        {
            if (value is TGIS_Color)
            {
                TGIS_Color tc = (TGIS_Color)value;
                return tc;
            }
            else if (value is Color)
            {
                Color c = (Color)value;
                return ConversionExtensions.ToTatukColor(c);
            }
            else
            {
                string text = value?.ToString();
                if (string.IsNullOrWhiteSpace(text))
                    throw new Exception();
                else if (Enum.TryParse(text, out KnownColor knownColor))
                    return ConversionExtensions.ToTatukColor(System.Drawing.Color.FromKnownColor(knownColor));
                else
                    return ConversionExtensions.ToTatukColor(ColorTranslator.FromHtml(text));
            }
        }

        /// <summary>
        /// Outline counts as on whenever the width is positive. Turning it on keeps an existing
        /// width or sets 10 (0.5 in script units), and turning it off sets the width to zero.
        /// </summary>
        public bool Outline
        {
            get { return Section.Marker.OutlineWidth > 0; }
            set
            {
                if (value)
                {
                    if (Section.Marker.OutlineWidth <= 0)
                        Section.Marker.OutlineWidth = 10;
                }
                else
                    Section.Marker.OutlineWidth = 0;
            }
        }
        public object OutlineStyle
        {
            get { return Section.Marker.OutlineStyle; }
            set { Section.Marker.OutlineStyle = GetPenStyle(value); }
        }
        /// <summary>
        /// Shared by every OutlineStyle setter; takes the enum or its exact name and rethrows any
        /// failure with the list of accepted styles.
        /// </summary>
        internal static TGIS_PenStyle GetPenStyle(object value)
        {
            try
            {
                TGIS_PenStyle ps;
                if (value is TGIS_PenStyle)
                {
                    var v = (TGIS_PenStyle)value;
                    ps = v;
                }
                else
                {
                    ps = (TGIS_PenStyle)Enum.Parse(typeof(TGIS_PenStyle), value.ToString());
                }
                return ps;
            }
            catch
            {
                throw new Exception("Invalid outline style. Please enter 'Solid', 'Dash', 'Dot', 'DashDot', 'DashDotDot' or 'Clear'.");
            }
        }
        public double OutlineWidth
        {
            get { return GetSize(Section.Marker.OutlineWidth); }
            set
            {
                int ow = SetSize(value);
                Section.Marker.OutlineWidth = ow;
            }
        }
        public object OutlineColor
        {
            get { return GetColorString(Section.Marker.OutlineColor); }
            set
            {
                TGIS_Color c = GetColor(value);
                Section.Marker.OutlineColor = c;
            }
        }
        internal PyPointSymbology(PySection section)
        {
            this.section = section;
        }
    }

    /// <summary>
    /// Line symbology for a section; it reuses the helpers in PyPointSymbology, so sizes and colors
    /// convert exactly as they do for markers.
    /// </summary>
    public class PyLineSymbology
    {
        PySection section;
        TGIS_ParamsSectionVector Section { get { return section.Section; } }

        public object Style
        {
            get { return Section.Line.Style; }
            set
            {
                try
                {
                    if (value is TGIS_PenStyle)
                    {
                        TGIS_PenStyle ps = (TGIS_PenStyle)value;
                        Section.Line.Style = ps;
                    }
                    else
                    {
                        Section.Line.Style = (TGIS_PenStyle)Enum.Parse(typeof(TGIS_PenStyle), value.ToString());
                    }
                }
                catch
                {
                    throw new Exception("Invalid line style. Please enter 'Solid', 'Dash', 'Dot', 'DashDot', 'DashDotDot' or 'Clear'.");
                }
            }
        }
        public object Color
        {
            get { return PyPointSymbology.GetColorString(Section.Line.Color); }
            set { Section.Line.Color = PyPointSymbology.GetColor(value); }
        }
        public double Width
        {
            get { return PyPointSymbology.GetSize(Section.Line.Width); }
            set { Section.Line.Width = PyPointSymbology.SetSize(value); }
        }
        /// <summary>
        /// Follows the same rule as the marker outline: a positive width means on, and enabling
        /// sets the default width of 10 only when none is set.
        /// </summary>
        public bool Outline
        {
            get { return Section.Line.OutlineWidth > 0; }
            set
            {
                if (value)
                {
                    if (Section.Line.OutlineWidth <= 0)
                        Section.Line.OutlineWidth = 10;
                }
                else
                    Section.Line.OutlineWidth = 0;
            }
        }
        public object OutlineStyle
        {
            get { return Section.Line.OutlineStyle; }
            set { Section.Line.OutlineStyle = PyPointSymbology.GetPenStyle(value); }
        }
        public double OutlineWidth
        {
            get { return PyPointSymbology.GetSize(Section.Line.OutlineWidth); }
            set
            {
                int ow = PyPointSymbology.SetSize(value);
                Section.Line.OutlineWidth = ow;
            }
        }
        public object OutlineColor
        {
            get { return PyPointSymbology.GetColorString(Section.Line.OutlineColor); }
            set
            {
                TGIS_Color c = PyPointSymbology.GetColor(value);
                Section.Line.OutlineColor = c;
            }
        }

        internal PyLineSymbology(PySection section)
        {
            this.section = section;
        }
    }

    /// <summary>
    /// Area symbology for a section. The outline follows the same width rule as markers, and the
    /// fill pattern and color map onto the section's Area settings.
    /// </summary>
    public class PyPolygonSymbology
    {
        PySection section;
        TGIS_ParamsSectionVector Section { get { return section.Section; } }

        public bool Outline
        {
            get { return Section.Area.OutlineWidth > 0; }
            set
            {
                if (value)
                {
                    if (Section.Area.OutlineWidth <= 0)
                        Section.Area.OutlineWidth = 10;
                }
                else
                    Section.Area.OutlineWidth = 0;
            }
        }
        public object OutlineStyle
        {
            get { return Section.Area.OutlineStyle; }
            set { Section.Area.OutlineStyle = PyPointSymbology.GetPenStyle(value); }
        }
        public double OutlineWidth
        {
            get { return PyPointSymbology.GetSize(Section.Area.OutlineWidth); }
            set
            {
                int ow = PyPointSymbology.SetSize(value);
                Section.Area.OutlineWidth = ow;
            }
        }
        public object OutlineColor
        {
            get { return PyPointSymbology.GetColorString(Section.Area.OutlineColor); }
            set
            {
                TGIS_Color c = PyPointSymbology.GetColor(value);
                Section.Area.OutlineColor = c;
            }
        }
        /// <summary>
        /// Takes a TGIS_BrushStyle or its exact name, such as "Horizontal", and rethrows any
        /// failure with the list of accepted fill styles.
        /// </summary>
        public object FillStyle
        {
            get { return Section.Area.Pattern; }
            set
            {
                try
                {
                    if (value is TGIS_BrushStyle)
                    {
                        TGIS_BrushStyle bs = (TGIS_BrushStyle)value;
                        Section.Area.Pattern = bs;
                    }
                    else
                    {
                        Section.Area.Pattern = (TGIS_BrushStyle)Enum.Parse(typeof(TGIS_BrushStyle), value.ToString());
                    }
                }
                catch
                {
                    throw new Exception("Invalid fill style. Please enter 'Solid', 'Clear', 'Horizontal', 'Vertical', 'FDiagonal', 'BDiagonal', 'Cross' or 'DiagCross'.");
                }
            }
        }
        public object FillColor
        {
            get { return PyPointSymbology.GetColorString(Section.Area.Color); }
            set { Section.Area.Color = PyPointSymbology.GetColor(value); }
        }

        internal PyPolygonSymbology(PySection section)
        {
            this.section = section;
        }
    }

    /// <summary>
    /// Label settings for a section, held in the section's Labels.
    /// </summary>
    public class PyLabel
    {
        PySection section;
        TGIS_ParamsSectionVector Section { get { return section.Section; } }
        
        /// <summary>
        /// The getter goes through LayerHelper.GetLabelText. In the setter, text that starts with
        /// ':' and contains CRLF has each CRLF replaced by a literal backslash-n before it is
        /// stored.
        /// </summary>
        public string Expression
        {
            get { return LayerHelper.GetLabelText(Section); }
            set
            {
                string lbl = value;
                if (lbl.IndexOf("\r\n") >= 0 && lbl[0] == ':')
                {
                    lbl = lbl.Replace("\r\n", "\\n"); 
                }
                Section.Labels.Value = lbl;
            }
        }
        public object BackColor
        {
            get { return PyPointSymbology.GetColorString(Section.Labels.Color); }
            set { Section.Labels.Color = PyPointSymbology.GetColor(value); }
        }
        /// <summary>
        /// Clamps the size to 5..50, so 3 is stored as 5 and 72 as 50.
        /// </summary>
        public int FontSize
        {
            get { return Section.Labels.Font.Size; }
            set
            {
                int size = value;
                if (size < 5)
                    size = 5;
                if (size > 50)
                    size = 50;
                Section.Labels.Font.Size = size;
            }
        }
        /// <summary>
        /// Scripts use degrees while the section stores radians: setting 90 stores about 1.5708,
        /// and reading it back gives 90.
        /// </summary>
        public double Rotate
        {
            get { return Section.Labels.Rotate * 180 / Math.PI; }
            set
            {
                value = value * Math.PI / 180;
                Section.Labels.Rotate = value;
            }
        }
        /// <summary>
        /// Takes a TGIS_LabelPosition, or text listing positions separated by ',', ';' or '|'.
        /// "Top" and "Lower" are first rewritten anywhere in the text to "Up" and "Down", so
        /// "TopLeft, LowerRight" becomes UpLeft and DownRight, combined with OR. The first parsed
        /// part replaces Undefined. An empty part, for instance from a trailing comma, fails to
        /// parse and throws.
        /// </summary>
        public object Positions
        {
            get { return Section.Labels.Position; }
            set
            {
                try
                {
                    if (value is TGIS_LabelPosition)
                    {
                        TGIS_LabelPosition lp = (TGIS_LabelPosition)value;
                        Section.Labels.Position = lp;
                    }
                    else
                    {
                        TGIS_LabelPosition totalLp = TGIS_LabelPosition.Undefined;
                        string input = value.ToString();
                        #region replace
                        if (input.IndexOf("Top") >= 0)
                        {
                            input = input.Replace("Top", "Up");
                        }
                        if (input.IndexOf("Lower") >= 0)
                        {
                            input = input.Replace("Lower", "Down");
                        }
                        #endregion
                        string[] lps = input.Split(new char[] { ',', ';', '|' });
                        for (int k = 0; k < lps.Length; k++)
                        {
                            lps[k] = lps[k].Trim();
                            if (!Enum.TryParse(lps[k], out TGIS_LabelPosition parsedLp))
                            {
                                throw new Exception("Invalid label position. Please enter 'Undefined', 'UpLeft', 'UpCenter', 'UpRight', 'MiddleLeft', 'MiddleCenter', 'MiddleRight', 'DownLeft', 'DownCenter', 'DownRight' or 'Flow'.");
                            }
                            if (totalLp == TGIS_LabelPosition.Undefined)
                                totalLp = parsedLp;
                            else
                                totalLp |= parsedLp;
                        }
                        Section.Labels.Position = totalLp;
                    }
                }
                catch
                {
                    throw;
                }
            }
        }
        /// <summary>
        /// Reads as on only when the width is positive and both the pattern and the outline style
        /// are Solid. Enabling sets width 2 if none is set and forces both to Solid, while
        /// disabling only zeroes the width.
        /// </summary>
        public bool Outline
        {
            get { return Section.Labels.OutlineWidth > 0 && Section.Labels.Pattern == TGIS_BrushStyle.Solid && Section.Labels.OutlineStyle == TGIS_PenStyle.Solid; }
            set
            {
                if (value)
                {
                    if (Section.Labels.OutlineWidth <= 0)
                        Section.Labels.OutlineWidth = 2;
                    Section.Labels.Pattern = TGIS_BrushStyle.Solid;
                    Section.Labels.OutlineStyle = TGIS_PenStyle.Solid;
                }
                else
                    Section.Labels.OutlineWidth = 0;
            }
        }
        public bool AvoidOverlap
        {
            get { return Section.Labels.Allocator; }
            set { Section.Labels.Allocator = value; }
        }
        /// <summary>
        /// Stored inverted: avoiding duplicates means the section's Duplicates flag is false.
        /// </summary>
        public bool AvoidDuplicates
        {
            get { return !Section.Labels.Duplicates; }
            set { Section.Labels.Duplicates = !value; }
        }
        /// <summary>
        /// Takes a TGIS_LabelAlignment or its exact name and rethrows any failure with the list of
        /// accepted alignments.
        /// </summary>
        public object TextAlign
        {
            get { return Section.Labels.Alignment; }
            set
            {
                try
                {
                    if (value is TGIS_LabelAlignment)
                    {
                        TGIS_LabelAlignment la = (TGIS_LabelAlignment)value;
                        Section.Labels.Alignment = la;
                    }
                    else
                    {
                        Section.Labels.Alignment = (TGIS_LabelAlignment)Enum.Parse(typeof(TGIS_LabelAlignment), value.ToString());
                    }
                }
                catch
                {
                    throw new Exception("Invalid label alignment. Please enter 'Single', 'LeftJustify', 'Center', 'RightJustify' or 'Follow'.");
                }
            }
        }

        internal PyLabel(PySection section)
        {
            this.section = section;
        }
    }
}
