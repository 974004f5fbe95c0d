/*
 * Computes each subcatchment's width as area divided by flow length and writes it back to the
 * subcatchment layer. The flow length is either the fixed FlowLength or the average length of
 * same-named arcs in a chosen flowpath layer, converted to the model's unit system. ValidateInputs
 * picks the layer (regular or ARM subcatchments) and the entities, and ExecuteCore fills subs
 * through setWidth. ShowResult and Apply both read subs, so setWidth must run before either of
 * them.
 */
using System;
using System.Collections.Generic;
using TatukGIS.NDK;
using System.Linq;
using System.Text;
using PCSWMM.LyrProp;

namespace PCSWMM.Scripts
{
    public class PySetWidth : PyBaseTool
    {
        #region User defined properties
        public List<Scripts.PyEntity> Subcatchments { get { return EntitiesFromScript; } set { EntitiesFromScript = value; } }
        /// <summary>
        /// Targets the ARM subcatchment layer taken from the runoff settings. With this set, Apply
        /// writes the flow length to a Length attribute instead of writing the width.
        /// </summary>
        public bool ToARMSubcatchments { get; set; } = false; 
        /// <summary>
        /// Fixed flow length in model units. It must be above 0 unless UseFlowpathLayer is set.
        /// </summary>
        public double FlowLength { get; set; } = 0;
        public bool UseFlowpathLayer { get; set; } = false;

        /// <summary>
        /// The setter does not store the value itself. It passes the value to
        /// Py2DLayerSettings.SetOneLayer together with setFlowPathLayer, which is the only place
        /// flowpathLayerName is assigned.
        /// </summary>
        public string FlowpathLayer
        {
            get
            {
                return flowpathLayerName;
            }
            set
            {
                Py2DLayerSettings.SetOneLayer(string.Format(Localizer2.GetLocalizedString("8860"), AppHelpers.CapitalizeFirstLetter(Localizer2.GetLocalizedString("7102"))), value, TGIS_ShapeType.Arc, setFlowPathLayer, null, null);
            }
        }
        #endregion

        private string flowpathLayerName;
        private TGIS_LayerVector lyrSub, lyrArc;
        /// <summary>
        /// Per-subcatchment results from setWidth, read by ShowResult and Apply; null until
        /// setWidth has run.
        /// </summary>
        private List<TSubData> subs;                                                                                                                                                                  
        public PySetWidth()
        {
            Title = Localizer2.GetLocalizedString("7110");
        }

        private void setFlowPathLayer(string name)
        {
            flowpathLayerName = name;
        }
        protected override bool ValidateInputs()
        {
            CheckSWMMProject();

            if (UseFlowpathLayer)
            {
                if(string.IsNullOrEmpty(FlowpathLayer))
                {
                    HandleError(Localizer2.GetLocalizedString("7117"));
                    return false;
                }
                lyrArc = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(FlowpathLayer);
                // Rejects a layer whose default shape type is not Arc, using the same message text
                // that the FlowpathLayer setter passes on.
                if (!VectorLayerExtensions.HasDefaultShapeType(lyrArc, TGIS_ShapeType.Arc))
                {
                    HandleError(string.Format(Localizer2.GetLocalizedString("8860"), AppHelpers.CapitalizeFirstLetter(Localizer2.GetLocalizedString("7102"))));
                    return false;
                }
            }
            else if (FlowLength <= 0)
            {
                HandleError(string.Format(Localizer2.GetLocalizedString("7116"), FlowLength));
                return false;
            }

            //Subcatchments
            if (ToARMSubcatchments)
            {
                if (!mainForm.GetRunoffSettings().imethod_10(out lyrSub))
                {
                    HandleError("ARM subcatchments is not enabled or not found.");
                    return false;
                }
            }
            else
            {
                lyrSub = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
            }

            if (!SetEntities(lyrSub))
                return false;
            return base.ValidateInputs();

        }
        protected override void ExecuteCore()
        {
            setWidth();
            base.ExecuteCore();
        }

        /// <summary>
        /// For each selected subcatchment, computes width = area × 10000 / length in SI (hectares
        /// to square metres) or area × 43560 / length otherwise (acres to square feet). For
        /// example, 2 ha over 100 m gives 200. Subcatchments with a zero length are listed in one
        /// log message and left out of subs.
        /// </summary>
        private void setWidth()
        {
            StringBuilder errors = new StringBuilder();
            double offset;
            double length;
            double area;
            string name;
            string oldVal;
            bool useAvgLength;

            ProgressCounter pgBar = new ProgressCounter(Localizer2.GetLocalizedString("7124"), EntitiesFromGUI.Count, false);
            // In flowpath mode each subcatchment overwrites length, so FlowLength applies only
            // when that mode is off.
            length = FlowLength;
            subs = new List<TSubData>();
            for (int i = 0; i < EntitiesFromGUI.Count; i++)
            {
                TGIS_Shape lyr = lyrSub.GetShape(EntitiesFromGUI[i]);
                lyr = lyr.MakeEditable();
                name = AppHelpers.GetShapeFieldString(lyr, "Name");
                oldVal = AppHelpers.GetShapeFieldString(lyr, "Width");
                // A missing or unparseable area becomes 0, which gives a width of 0 rather than an
                // error.
                area = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(lyr, "Area"));
                useAvgLength = false;
                if (UseFlowpathLayer)
                {
                    length = getLength(name, out useAvgLength);
                    length = Math.Round(length, 4);
                }
                if (length == 0)
                {
                    errors.AppendLine(string.Format(Localizer2.GetLocalizedString("7125"), name));
                    continue;
                }
                if (mainForm.imethod_0().UnitSystem == FieldCatalog.TUnitSystem.SI)
                    offset = area * 10000 / length;
                else
                    offset = area * 43560 / length;
                area = Math.Round(area, 4);
                offset = Math.Round(offset, 4);
                // For the preview grid, LengthStr marks averaged lengths with " (avg.)".
                string text = useAvgLength ? length.ToString() + " (avg.)" : length.ToString();
                subs.Add(new TSubData() { UID = EntitiesFromGUI[i], Name = name, Area = area, Length = length, OldVal = oldVal, Width = offset, LengthStr = text });
                pgBar.Increment(0);
            }
            pgBar.Finish();
            if (errors.Length > 0)
                mainForm.WriteLogMessage(errors.ToString(), AppConstants.ApplicationTitle);
        }

        /// <summary>
        /// Averages the lengths of all flowpath arcs named after the subcatchment. It uses lengths
        /// in metres when every arc has one and otherwise falls back to map units. The result is
        /// converted to model units at 3.2808399 feet per metre, and a subcatchment with no
        /// matching arc gets 0.
        /// </summary>
        private double getLength(string name, out bool useAvg)
        {
            double retVal;
            List<ShapeInfo> lst;
            bool isMeter = false;
            lst = getShapesByQuery(name);
            useAvg = false;
            // useAvg is true whenever more than one arc matched, even if their lengths are equal.
            if (lst.Count > 1)
                useAvg = true;
            retVal = 0;
            if (lst.Count > 0)
            {
                if (getLengthInMeter(lst, out retVal))
                {
                    isMeter = true;
                }
                else
                {
                    retVal = getLengthInMapUnits(lst);
                }

                if (mainForm.imethod_0().UnitSystem == FieldCatalog.TUnitSystem.SI)
                {
                    if (mainForm.genum0_0 == FieldCatalog.MapUnitKind.Feet && !isMeter)
                        retVal = retVal / 3.2808399d;
                }
                else
                {
                    if (mainForm.genum0_0 == FieldCatalog.MapUnitKind.Meters || isMeter)
                    {
                        retVal = retVal * 3.2808399d;
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Returns false at the first arc that has no metre length, so metres are used only when
        /// every arc has one.
        /// </summary>
        private bool getLengthInMeter(List<ShapeInfo> arcs, out double length)
        {
            length = 0;
            for (int i = 0; i < arcs.Count; i++)
            {
                if (!arcs[i].HasLength)
                    return false;
                length += arcs[i].LengthInMeters;
            }
            length /= arcs.Count;
            return true;
        }
        private double getLengthInMapUnits(List<ShapeInfo> arcs)
        {
            double retVal = 0.0;
            for (int i = 0; i < arcs.Count; i++)
            {
                retVal += arcs[i].Length;
            }
            retVal /= arcs.Count;
            return retVal;
        }
        private List<ShapeInfo> getShapesByQuery(string name)
        {
            ShapeInfo info;
            TGIS_Shape shape1;
            List<ShapeInfo> lst;
            lst = new List<ShapeInfo>();

            if (lyrArc != null)
            {
                // Single quotes in the name are doubled so the name stays one literal in the
                // query, and FindNext continues the same search.
                shape1 = lyrArc.FindFirst(TGIS_Utils.GisWholeWorld(), "Name = '" + (name ?? string.Empty).Replace("'", "''") + "'");
                if (shape1 != null)
                {
                    while (shape1 != null)
                    {
                        info = new ShapeInfo(shape1);
                        lst.Add(info);
                        shape1 = lyrArc.FindNext();
                    }
                }
            }
            return lst;
        }
        internal void ShowResult(Nevron.UI.WinForm.Controls.NListView grid)
        {
            grid.Items.Clear();
            System.Windows.Forms.ListViewItem view1;
            foreach (TSubData dat in subs)
            {
                view1 = new System.Windows.Forms.ListViewItem(dat.Name);
                view1.SubItems.Add(dat.Area.ToString());
                view1.SubItems.Add(dat.LengthStr);
                view1.SubItems.Add(dat.OldVal);
                view1.SubItems.Add(dat.Width.ToString());
                grid.Items.Add(view1);
            }
        }
        /// <summary>
        /// Writes Width when the map is ready and the layer is not ARM subcatchments; otherwise
        /// writes the flow length to Length. It then adds a field expression for whichever
        /// attribute was written.
        /// </summary>
        protected override void Apply()
        {
            string s;
            if (mainForm.IsMapReady && !ToARMSubcatchments)
                s = "Width";
            else
                s = "Length";
            List<TField> fields = LayerFieldConfig.GetFieldsByAttribute(lyrSub, s);

            foreach (TSubData dat in subs)
            {
                TGIS_Shape shp = lyrSub.GetShape(dat.UID);
                shp = shp.MakeEditable();
                if (mainForm.IsMapReady && !ToARMSubcatchments)
                    mainForm.SetShapeAttribute(shp, s, dat.Width, true, fields, false);
                else
                    mainForm.SetShapeAttribute(shp, s, dat.Length, true, fields, false);
            }
            mainForm.RefreshStableView();
            mainForm.AddFieldExpression(lyrSub, s);
        }
    }

    /// <summary>
    /// One preview and apply row. UID addresses the shape in lyrSub, OldVal holds the previous
    /// Width text, Width the computed width and LengthStr the displayed length.
    /// </summary>
    internal class TSubData
    {
        internal long UID;
        internal string Name;
        internal double Length;
        internal string OldVal;
        internal double Width;
        internal string LengthStr;
        internal double Area;
    }
}
