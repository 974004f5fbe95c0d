using System.Collections.Generic;

using TatukGIS.NDK;




using System.Windows.Forms;

using System.Linq;



using static AppHelpers;

using PCSWMM.Scripts;



namespace PCSWMM

{
    /// <summary>

    /// Base entity holding field uncertainty values

    /// </summary>

    [System.Serializable]

    public class TEntity : TObject

    {

        /// <summary>

        /// Dictionary of user-defined field uncertainty.  Key is the field name and value is the uncertainty value

        /// </summary>

        public Dictionary<string, int> UserUncertainty;



        /// <summary>

        /// Array of uncertainty values corresponding to System uncertainty fields.

        /// </summary>

        public int[] UncertainData;



        /// <summary>

        /// Constructor

        /// </summary>

        public TEntity()

        {

            // Field names that differ only in case share one entry.
            this.UserUncertainty = new Dictionary<string, int>(System.StringComparer.OrdinalIgnoreCase);

        }



        /// <summary>

        /// Copies the source's uncertainty levels and user uncertainty.  Does not copy ID nor field data.

        /// </summary>

        /// <param name="source"></param>

        internal virtual void CopyFrom(TEntity source)

        {

            // A null source leaves this entity unchanged.
            if (source == null) return;



            if (source.UncertainData != null)

            {

                // The array takes the source's size and levels, so a copy of the project (read
                // back from its input file) keeps the uncertainties that sensitivity adjusts.
                if (this.UncertainData == null || this.UncertainData.Length != source.UncertainData.Length)

                {

                    this.UncertainData = new int[source.UncertainData.Length];

                }



                source.UncertainData.CopyTo(this.UncertainData, 0);

            }



            // User uncertainty is replaced only when the source has entries. A null or empty
            // source leaves existing entries intact.
            if (source.UserUncertainty != null && source.UserUncertainty.Count > 0)

            {

                if (this.UserUncertainty == null)

                {

                    this.UserUncertainty = new Dictionary<string, int>(System.StringComparer.OrdinalIgnoreCase);

                }



                // Clearing first keeps Add from throwing on keys already present.
                this.UserUncertainty.Clear();



                foreach (var kvp in source.UserUncertainty)

                {

                    this.UserUncertainty.Add(kvp.Key, kvp.Value);

                }

            }

        }



        /// <summary>

        /// Sets the object type

        /// </summary>

        /// <param name="objType"></param>

        internal void SetObjType(int objType)

        {

            this.ObjType = objType;

            // The hook runs after ObjType is set, so overrides see the new value.
            OnObjTypeChanged();

        }



        /// <summary>

        /// Called by SetObjType()

        /// </summary>

        protected virtual void OnObjTypeChanged() { }



        /// <summary>

        /// True if one of the first listSize uncertainty values is > 0

        /// </summary>

        /// <param name="listSize"></param>

        /// <returns></returns>

        public bool HasUncertaintyUpTo(int listSize)

        {

            if (this.UncertainData == null) return false;



            // The count is clamped to the array length. A zero or negative count returns false.
            if (listSize > this.UncertainData.Length)

            {

                listSize = this.UncertainData.Length;

            }



            // Only values above zero count. For {0, -1, 2}, a listSize of 2 gives false and 3
            // gives true.
            for (int ii = 0; ii < listSize; ii++) { if (this.UncertainData[ii] > 0) return true; }

            return false;

        }



        /// <summary>

        /// The TEntity has at least one uncertainty field > 0

        /// </summary>

        /// <returns></returns>

        public bool HasUncertainty()

        {

            if (this.UncertainData == null) return false;



            for (int ii = 0; ii < this.UncertainData.Length; ii++) { if (this.UncertainData[ii] > 0) return true; }

            return false;

        }



        /// <summary>

        /// Sets user uncertainty value

        /// </summary>

        /// <param name="fieldName"></param>

        /// <param name="uncertaintyValue"></param>

        internal void SetUserUncertainty(string fieldName, int uncertaintyValue)

        {

            // Zero or negative removes the entry, so the dictionary only ever holds positive
            // values. HasUserUncertainty relies on that when it checks Count.
            if (uncertaintyValue <= 0)

            {

                if (this.UserUncertainty.ContainsKey(fieldName))

                {

                    this.UserUncertainty.Remove(fieldName);

                }

            }

            else

            {

                if (this.UserUncertainty.ContainsKey(fieldName))

                {

                    this.UserUncertainty[fieldName] = uncertaintyValue;

                }

                else

                {

                    this.UserUncertainty.Add(fieldName, uncertaintyValue);

                }

            }

        }



        /// <summary>

        /// True if the entity has at least one user field uncertainty > 0

        /// </summary>

        /// <returns></returns>

        public bool HasUserUncertainty()

        {

            if (this.UserUncertainty != null && this.UserUncertainty.Count > 0) return true;



            return false;

        }



        /// <summary>

        /// Sets field attributes

        /// </summary>

        /// <param name="shape"></param>

        /// <param name="fields"></param>

        internal virtual void ApplyShapeFields(TGIS_Shape shape, List<PCSWMM.LyrProp.TField> fields) { }



        /// <summary>

        /// Applies a shape

        /// </summary>

        /// <param name="shape"></param>

        internal virtual void ApplyShape(TGIS_Shape shape) { }



        /// <summary>

        /// Sets the field

        /// </summary>

        /// <param name="fields"></param>

        /// <param name="fieldIndex"></param>

        /// <param name="inputText"></param>

        internal void SetFieldValue(FieldCatalog.FieldDefinition[] fields, int fieldIndex, object inputText)

        {

            // fieldIndex addresses both fields and Data, so the two must be in the same order.
            // Data stores whatever validation returns, not the raw input.
            var headerName = fields[fieldIndex].ShortName;

            var validated = PyValidate.SetField(GetMapShape(), headerName, inputText);



            this.Data[fieldIndex] = validated;



            // Skipped when there is no main form.
            AppContext.MainForm?.method_487(true);

        }



        /// <summary>

        /// Shades the row's cells by uncertainty, mapping uncertainty index to cell index

        /// </summary>

        /// <param name="row"></param>

        /// <param name="fieldIx"></param>

        /// <param name="GIForm"></param>

        internal void ShadeCellsByIndex(DataGridViewRow row, Dictionary<int, int> fieldIx, CellColorPalette GIForm, DataGridViewCellStyle cellStyle)

        {

            // fieldIx maps uncertainty index to column index. Cells whose uncertainty is zero or
            // less keep their current style.
            for (int ii = 0; ii < this.UncertainData.Length; ii++)

            {

                if (this.UncertainData[ii] > 0 && fieldIx.ContainsKey(ii))

                {

                    int id;

                    fieldIx.TryGetValue(ii, out id);



                    var color = GIForm.GetValueColor(this.UncertainData[ii]);



                    // Each cell gets its own style copy, with the uncertainty value kept in Tag.
                    var style = cellStyle.Clone();

                    style.BackColor = color;

                    style.Tag = this.UncertainData[ii];



                    row.Cells[id].Style = style;

                }

            }

        }



        /// <summary>

        /// Shades the row's cells by uncertainty, mapping column name to uncertainty index

        /// </summary>

        /// <param name="row"></param>

        /// <param name="fieldIx"></param>

        /// <param name="GIForm"></param>

        internal void ShadeCellsByName(DataGridViewRow row, Dictionary<string, int> fieldIx, CellColorPalette GIForm, DataGridViewCellStyle cellStyle)

        {

            {

                var dgv = row.DataGridView;



                foreach (var kvp in fieldIx)

                {

                    // fieldIx maps column name to uncertainty index. Indexes outside the array are
                    // skipped.
                    if (kvp.Value < 0 || kvp.Value >= this.UncertainData.Length) continue;



                    if (this.UncertainData[kvp.Value] > 0)

                    {

                        var color = GIForm.GetValueColor(this.UncertainData[kvp.Value]);



                        var style = cellStyle.Clone();

                        style.BackColor = color;

                        style.Tag = this.UncertainData[kvp.Value];



                        // The name lookup returns null for an absent column, and indexing Cells by
                        // that name would throw.
                        if (dgv.Columns[kvp.Key] != null)

                        {

                            row.Cells[kvp.Key].Style = style;

                        }

                    }

                }

            }

        }



        /// <summary>

        /// Converts vertices to TGIS_Point lists

        /// </summary>

        /// <param name="vertices"></param>

        internal object ToPoints(List<List<Vertex>> vertices)

        {

            // One part returns a flat list, several parts return an array of lists, and zero parts
            // return null. ToVertexParts accepts both shapes back.
            if (vertices == null) return null;



            // Convert using TGIS_POint, which is an object that makes up the shp required structure for VL graphic

            if (vertices.Count > 1)

            {

                var twoTierList = new List<TGIS_Point>[vertices.Count];



                for (int pp = 0; pp < vertices.Count; pp++)

                {

                    twoTierList[pp] = new List<TGIS_Point>();



                    foreach (var v in vertices[pp])

                    {

                        twoTierList[pp].Add(new TGIS_Point(v.X, v.Y));

                    }

                }



                return twoTierList;

            }

            else if (vertices.Count == 1)

            {

                var flatPoints = new List<TGIS_Point>();

                foreach (var v in vertices[0])

                {

                    flatPoints.Add(new TGIS_Point(v.X, v.Y));

                }



                return flatPoints;

            }



            return null;

        }



        /// <summary>

        /// Converts a script value to vertex parts

        /// </summary>

        /// <param name="pyPoints"></param>

        /// <returns></returns>

        internal List<List<Vertex>> ToVertexParts(object pyPoints)

        {

            // The forms are tried in order: typed nested array, typed flat list, flat script
            // array, nested script array, and finally text. The first form that yields points
            // wins, and an empty result falls through to the next form.
            var tgPoints = pyPoints as List<TGIS_Point>[];



            // Simple 2 tier

            if (tgPoints != null)

            {

                var vertices = new List<List<Vertex>>();



                // Go through each list

                for (int pp = 0; pp < tgPoints.Length; pp++)

                {

                    var points = new List<Vertex>();



                    // Go through each point in the part

                    foreach (var tg in tgPoints[pp])

                    {

                        points.Add(new Vertex(tg.X, tg.Y));

                    }



                    vertices.Add(points);

                }



                return vertices;

            }



            // Could be a flat list of TGIS_Points

            var tgPointList = pyPoints as List<TGIS_Point>;



            if (tgPointList != null)

            {

                var vertices = new List<List<Vertex>>();

                // A flat list becomes a single part.
                AddPoints(tgPointList, vertices);



                return vertices;

            }



            // Try to get an array of x,y. Note: this could be a mistake here since we cannot

            // work with an unknown two-tiered list with PythonNET

            var pointList = PCSWMMpy.GetArray<TGIS_Point>(pyPoints);



            // Can be programatic PythonList or flat x,y

            if (pointList != null && pointList.Count > 0)

            {

                var vertices = new List<List<Vertex>>();

                AddPoints(pointList, vertices);



                return vertices;

            }



            // Try two tiered

            {

                var arrayOfArray = PCSWMMpy.GetArray<object>(pyPoints);



                if (arrayOfArray != null && arrayOfArray.Count > 0)

                {

                    var vertices = new List<List<Vertex>>();



                    foreach (var get in arrayOfArray)

                    {

                        pointList = PCSWMMpy.GetArray<TGIS_Point>(get);



                        if (pointList != null && pointList.Count > 0)

                        {

                            // Inner items that give no points are skipped, so there can be fewer
                            // parts than outer items. If none give points, the text parse runs.
                            AddPoints(pointList, vertices);

                        }

                    }



                    if (vertices.Count > 0)

                    {

                        return vertices;

                    }

                }

            }



            // Fall back to the value's text

            return SetVerticesAsString(pyPoints?.ToString());

        }



        /// <summary>

        /// Sets vertices from a string where the coords are (x,y), like this

        /// [(), ()]

        /// </summary>

        /// <param name="pyPoints"></param>

        /// <returns></returns>

        private List<List<Vertex>> SetVerticesAsString(string pyPoints)

        {

            // Null or empty text returns null without throwing.
            if (string.IsNullOrEmpty(pyPoints))

            {

                return null;

            }



            List<List<Vertex>> vertices = null;



            try

            {

                int ix = 0;

                int shapeCount = 0;



                // Remove whitespace at front and back

                pyPoints = pyPoints.Trim();



                var chars = pyPoints.ToCharArray();



                string[] split;



                List<Vertex> forPolygon = null;



                // Grammar: '[' opens a part and ']' closes it, '(' reads "x,y" up to the next ')',
                // and spaces and commas between tokens are skipped. Any other character throws.
                // For example, "[[(1,2),(3,4)],[(5,6)]]" gives two parts, {(1,2),(3,4)} and
                // {(5,6)}.
                while (ix < pyPoints.Length)

                {

                    if (chars[ix] == ' ' || chars[ix] == ',')

                    {

                        // Skip

                        ix++;

                        continue;

                    }



                    else if (chars[ix] == '(')

                    {

                        // In a single-tier string like "[(1,2)]", no inner '[' creates a part, so
                        // the first point creates it. The input must open with '['.
                        if (forPolygon == null && vertices.Count == 0)

                        {

                            forPolygon = new List<Vertex>();

                            vertices.Add(forPolygon);

                        }



                        // Read x,y

                        int next = pyPoints.IndexOf(')', ix + 1);



                        if (next > ix)

                        {

                            split = pyPoints.Substring(ix + 1, next - ix - 1).Split(',');



                            // Exactly two comma-separated numbers are accepted. A missing ')' or
                            // any other count throws.
                            if (split.Length == 2)

                            {

                                forPolygon.Add(new Vertex(double.Parse(split[0], System.Globalization.CultureInfo.InvariantCulture), double.Parse(split[1], System.Globalization.CultureInfo.InvariantCulture)));



                                ix = next + 1;



                                continue;

                            }



                            THROWVerticesException(pyPoints);

                        }



                        THROWVerticesException(pyPoints);

                    }



                    else if (chars[ix] == '[')

                    {

                        shapeCount++;



                        // The first '[' only creates the outer list. Each further '[' starts a new
                        // part.
                        if (vertices == null)

                        {

                            vertices = new List<List<Vertex>>();

                        }

                        else

                        {

                            forPolygon = new List<Vertex>();

                            vertices.Add(forPolygon);

                        }



                        ix++;



                        continue;

                    }



                    else if (chars[ix] == ']')

                    {

                        shapeCount--;



                        ix++;



                        continue;

                    }



                    else

                    {

                        THROWVerticesException(pyPoints);

                    }



                }



                // Unbalanced brackets throw.
                if (shapeCount != 0)

                {

                    THROWVerticesException(pyPoints);

                }

            }

            catch

            {

                // Parse errors and the exceptions thrown above all surface as the same message
                // containing the input text.
                THROWVerticesException(pyPoints);

            }



            // "[]" returns an empty outer list with no parts.
            return vertices;

        }



        /// <summary>

        /// Adds the points as a new part

        /// </summary>

        /// <param name="tgPointList"></param>

        /// <param name="vertices"></param>

        private static void AddPoints(List<TGIS_Point> tgPointList, List<List<Vertex>> vertices)

        {

            // Each call appends exactly one part, even when the list is empty.
            var part = new List<Vertex>();



            foreach (var tg in tgPointList)

            {

                part.Add(new Vertex(tg.X, tg.Y));

            }



            vertices.Add(part);

        }



        /// <summary>

        /// Throws for an invalid vertices string

        /// </summary>

        /// <param name="pyPoints"></param>

        private static void THROWVerticesException(string pyPoints)

        {

            throw new System.Exception("Invalid vertices string: " + pyPoints);

        }

    }

}
