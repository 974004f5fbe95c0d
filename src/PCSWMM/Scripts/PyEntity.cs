/*
 * Wraps one map shape for Python scripts, made editable when constructed. Attribute reads go
 * directly to the shape. When a main form exists, attribute writes and selection changes run
 * through its Invoke, and a field write passes through the form's UpdateShapeField, with any
 * pending messages turned into an exception. The other members ask the main form what kind of
 * layer holds the shape, then resolve the shape to a model object, a time series, an outlet point,
 * or traced neighbouring entities.
 */
using System;
using System.Collections.Generic;
using Python.Runtime;
using TatukGIS.NDK;

namespace PCSWMM.Scripts
{
    public class PyEntity
    {
        internal long Uid { get { return shape.Uid; } }
        public PyGeometry Geometry
        {
            get
            {
                // Built on first read and reused on every later read.
                return pyGeometry ?? (pyGeometry = new PyGeometry(shape));
            }
        }
        /// <summary>
        /// A null shape stays null, and get_attribute, model_object and get_timeseries then return
        /// null.
        /// </summary>
        internal PyEntity(TGIS_Shape shape) => this.shape = shape?.MakeEditable();

        public TGIS_Point? OutletPoint
        {
            get
            {
                FormMain pFormMain = AppContext.MainForm;
                // Only a shape on a layer the form reports through IsKindZeroLayer has an outlet.
                // Its "Outlet" text is looked up with method_61, where a match gives that shape's
                // first point, and then with method_55, where a match gives the centroid. No
                // match, or any other layer, gives null.
                if (pFormMain.IsKindZeroLayer(shape.Layer?.Name))
                {
                    TGIS_Shape outlet;
                    var outletName = this["Outlet"]?.ToString();
                    outlet = pFormMain.gclass27_0.method_61(outletName);
                    if (outlet != null)
                    { return outlet.GetPoint(0, 0); }
                    outlet = pFormMain.gclass27_0.method_55(outletName);
                    if (outlet != null)
                    { return outlet.Centroid(); }
                }
                return null;
            }
        }

        public object this[string attr]
        {
            get => get_attribute(attr);
            set => set_attribute(attr, value);
        }

        public bool Selected
        {
            get => shape.IsSelected;
            set
            {
                // With a main form, the change runs on the form's thread through Invoke. Without
                // one it is applied directly.
                FormMain main = AppContext.MainForm;
                if (main != null)
                { main.Invoke(selectAct, value); }
                else
                { selectAct(value); }
            }
        }

        /// <summary>
        /// Each read creates a new delegate that captures this entity's shape.
        /// </summary>
        private Action<bool> selectAct
        {
            get
            {
                return new Action<bool>(bSelected => shape.IsSelected = bSelected);
            }
        }
        private object get_attribute(string fieldName)
        {
            return shape?.GetField(fieldName);
        }
        /// <summary>
        /// With a main form, a PyObject value is converted through TypeHelper, then turned into
        /// text, with null becoming an empty string, and applied through UpdateShapeField. Without
        /// a main form the raw value goes to SetField unconverted.
        /// </summary>
        private void set_attribute(string fieldName, object value)
        {
            FormMain main = AppContext.MainForm;
            if (main != null)
            {
                main.Invoke(new Action(() =>
                {
                    string val_str;
                    if (value is PyObject py_value)
                    { value = TypeHelper.GetValue(py_value); }
                    val_str = value?.ToString() ?? string.Empty;

                    FormMain.ResetMessageBuffer(); // to make sure the exception info is not stale
                    main.UpdateShapeField(shape, fieldName, ref val_str, false, false, false);
                    // Whether the main form knows the layer's name decides the mode passed to
                    // RefreshStatusSafe.
                    bool isXeno = main.IsKnownLayerName(shape?.Layer?.Name);
                    main.RefreshStatusSafe(isXeno);

                    // Messages gathered during the update are thrown as one exception from inside
                    // the invoked action.
                    if (FormMain.HasPendingMessages())
                    { throw new Exception(FormMain.GetPendingMessages()); }
                }));
            }
            else
            { shape.SetField(fieldName, value); }
        }

        /// <summary>
        /// Valid layer types are resolved by the shape's name through the lookup for the engine in
        /// use. Any other layer, a missing object or a null shape gives null.
        /// </summary>
        public PyVisualObject model_object
        {
            get
            {
                if (shape != null)
                {
                    FormMain main = AppContext.MainForm;
                    int iLayer = main.GetLayerTypeIndex(shape.Layer);
                    if (main.IsValidLayerType(iLayer)) // node, link, or subcatch
                    {
                        string name_of_model_object = ShapeExtensions.GetName(shape);
                        if (main.IsEpanetEngine()) //EPANET
                        {
                            return getEPANETObject(iLayer, name_of_model_object);
                        }
                        else //SWMM5
                        {
                            return getSWMM5Object(iLayer, name_of_model_object);
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Checked in order: an enabled layer type is searched as a node, then an extended type as
        /// a link, and anything else gives null.
        /// </summary>
        private PyVisualObject getEPANETObject(int lyrIndex, string name)
        {
            FormMain pFormMain = AppContext.MainForm;
            if (pFormMain.IsLayerTypeEnabled(lyrIndex))
            { return getEPANETNodeObject(lyrIndex, name); }
            if (pFormMain.IsLayerTypeExtended(lyrIndex))
            { return getEPANETLinkObject(lyrIndex, name); }
            return null;
        }

        private PyVisualObject getEPANETNodeObject(int lyrIndex, string name)
        {
            TBaseNode node = AppContext.MainForm.GetEpanetProject().LookupNode(lyrIndex, name);
            if (node != null)
            { return node.CreatePyVisualObject(AppContext.MainForm.GetEpanetProject()); }
            return null;
        }

        private PyVisualObject getEPANETLinkObject(int lyrIndex, string name)
        {
            TLink link = AppContext.MainForm?.GetEpanetProject()?.FindLinkInList(lyrIndex, name);
            if (link != null)
            { return link.CreatePyLink(AppContext.MainForm.GetEpanetProject()); }
            return null;
        }

        /// <summary>
        /// Same order as the other engine branch, plus a third step: an index that IsKindZeroIndex
        /// accepts is looked up as a subcatchment.
        /// </summary>
        private PyVisualObject getSWMM5Object(int lyrIndex, string name)
        {
            FormMain pFormMain = AppContext.MainForm;
            if (pFormMain.IsLayerTypeEnabled(lyrIndex)) //node of some kind
            { return getSWMM5NodeObject(lyrIndex, name); }
            if (pFormMain.IsLayerTypeExtended(lyrIndex)) //link of some kind
            { return getSWMM5LinkObject(lyrIndex, name); }
            if (pFormMain.IsKindZeroIndex(lyrIndex)) //subcatchment
            { return getSWMM5SubcatchObject(name); }
            return null;
        }

        private PyVisualObject getSWMM5SubcatchObject(string name)
        {
            TSubcatch subcatch = AppContext.MainForm?.GetProject()?.LookupSubcatch(name);
            if (subcatch == null)
            { return null; }
            return new PySubcatchment(subcatch, AppContext.MainForm.GetProject());
        }

        private PyVisualObject getSWMM5NodeObject(int lyrIndex, string name)
        {
            // The project's list number is the layer index plus 3; for example, index 1 looks in
            // list 4. The other engine's lookups pass the index unchanged.
            int ipclLayerNumber = 3 + lyrIndex;
            TNode node = AppContext.MainForm?.GetProject()?.GetNodeInList(ipclLayerNumber, name);
            if (node != null)
            { return node.CreatePyVisualObject(AppContext.MainForm.GetProject()); }

            return null;
        }

        private PyVisualObject getSWMM5LinkObject(int lyrIndex, string name)
        {
            int ipclLayerNumber = 3 + lyrIndex;
            TLink link = AppContext.MainForm?.GetProject()?.FindLinkInList(ipclLayerNumber, name);
            if (link != null)
            { return link.CreatePyLink(AppContext.MainForm.GetProject()); }
            return null;
        }

        /// <summary>
        /// On a model layer the file is the context's selected file, the category comes from
        /// getCategory and overrides the argument, and units are discarded. On any other layer the
        /// file is found from the layer, and the given category and units are kept. Without units
        /// the function is found by category and name, and with units the units are matched too.
        /// Null results when there is no file, no function or no location under the shape's name.
        /// </summary>
        public PyTimeSeriesLocation get_timeseries(string function_name, string units = null, string category = "General")
        {
            if (shape != null)
            {
                FunctionType function;
                FileType file;
                FormMain main = AppContext.MainForm;
                int iLayer = main.GetLayerTypeIndex(shape.Layer);
                if (main.IsValidLayerType(iLayer))
                {
                    file = main.GetContext().GetSelectedFile();
                    category = getCategory(iLayer);
                    units = null;
                }
                else
                { file = main.FindFileTypeByLayer(shape.Layer); }

                if (file != null)
                {
                    string name = ShapeExtensions.GetName(shape);
                    if (string.IsNullOrEmpty(units))
                    { file.TryFindFunction(category, function_name, out function); }
                    else
                    { file.TryGetFunction(category, function_name, units, out function); }

                    if (function != null && function.TryGetLocation(name, out TimeSeriesType series))
                    { return new PyTimeSeriesLocation(series); }
                }
            }
            return null;
        }

        /// <summary>
        /// The first matching check wins, so under IsSwmmEngine index 0 takes OpenMenuLabel even if
        /// it would also pass a later check.
        /// </summary>
        private string getCategory(int lyrIndex)
        {
            FormMain pFormMain = AppContext.MainForm;
            if (pFormMain.IsSwmmEngine() && lyrIndex == 0)
            { return AppConstants.OpenMenuLabel; }
            if (pFormMain.IsLayerTypeEnabled(lyrIndex))
            { return AppConstants.SaveMenuLabel; }
            if (pFormMain.IsLayerTypeExtended(lyrIndex))
            { return AppConstants.PrintMenuTitle; }
            return "General";
        }

        /// <summary>
        /// The bool passed to the trace picks the direction: true for upstream, false for
        /// downstream. The get_connected_ methods use TraceConnected in place of TraceNextStep.
        /// </summary>
        public List<PyEntity> get_upstream_entities(PyLayer pyLayer)
        {
            return new DisplayDialog().TraceNextStep(shape, pyLayer.Layer, true);
        }

        public List<PyEntity> get_downstream_entities(PyLayer pyLayer)
        {
            return new DisplayDialog().TraceNextStep(shape, pyLayer.Layer, false);
        }

        public List<PyEntity> get_connected_upstream_entities(PyLayer pyLayer)
        {
            return new DisplayDialog().TraceConnected(shape, pyLayer.Layer, true);
        }

        private readonly TGIS_Shape shape;

        private PyGeometry pyGeometry;

        public List<PyEntity> get_connected_downstream_entities(PyLayer pyLayer)
        {
            return new DisplayDialog().TraceConnected(shape, pyLayer.Layer, false);
        }
    }

}
