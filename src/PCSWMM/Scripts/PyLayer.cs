/*
 * Wraps a TatukGIS vector layer as a scripting object. Scripts can read its name, path, extent,
 * coordinate system, shape-type flags, attribute fields and entities, and can add, delete, export
 * and zoom to shapes. The constructor runs initLyrFieldsAct on the main form's thread to learn the
 * layer's index and whether it is a system or subcatchment layer. Those flags later decide whether
 * new shapes are handed to the main form and what the status refresh is told. Map and registry
 * changes go through mainForm.Invoke; with no main form those calls are skipped by the
 * null-conditional operator.
 */
using IronPython.Runtime;
using IronPython.Modules;
using PCSWMM;
using PCSWMM.LyrProp;
using System;
using System.Collections.Generic;
using System.Linq;
using TatukGIS.NDK;

namespace PCSWMM.Scripts {
  /// <summary>
  /// Python object for interacting with a layer in project or outside project.
  /// </summary>
  public class PyLayer {
    /// <summary>
    /// Main application form taken from AppContext at construction; it may be null, and then
    /// UI-thread actions and status refreshes do not run.
    /// </summary>
    private FormMain mainForm;
    /// <summary>
    /// Field configuration wrapper for the layer, fetched or created in the constructor and used to
    /// resolve attribute names and categories.
    /// </summary>
    private LayerFieldConfig lyrFields;
    private TatukGIS.NDK.TGIS_LayerVector tgis_LayerVector;
    /// <summary>
    /// Index of the layer's name in the main form, set by initLyrFieldsAct; it stays -1 when there
    /// is no main form.
    /// </summary>
    private int lyrIndex = -1;
    /// <summary>
    /// True when the main form reports a valid layer type for lyrIndex; it gates handing new shapes
    /// to the main form and is passed to every status refresh after entity changes.
    /// </summary>
    private bool isSystemLayer;
    /// <summary>
    /// True when the main form reports kind zero for lyrIndex; new shapes in such a layer also get
    /// an outlet and a default record.
    /// </summary>
    private bool isSubcatchmentLayer;

    /// <summary>
    /// Layer name
    /// </summary>
    public string Name {
      get { return tgis_LayerVector?.Name; }
    }

    /// <summary>
    /// Path of the layer file.
    /// </summary>
    public string FilePath {
      get { return tgis_LayerVector?.Path; }
    }

    /// <summary>
    /// Layer extent.
    /// </summary>
    public PyExtent Extent {
      // Builds a new PyExtent from the layer's current extent on every read.
      get { return new PyExtent(tgis_LayerVector.Extent); }
    }

    /// <summary>
    /// Attribute values.
    /// </summary>
    public PythonDictionary Attributes {
      get { return getAttributes(); }
    }

    internal TatukGIS.NDK.TGIS_LayerVector Layer {
      get { return tgis_LayerVector; }
    }

    public override string ToString() {
      return Name;
    }

    #region property
    /// <summary>
    /// Layer's coordinate system.
    /// </summary>
    public PyCoordinateSystem CoordinateSystem {
      // A new wrapper is built on every read; the setter lets the given system apply itself to the
      // layer, and assigning null does nothing.
      get { return new PyCoordinateSystem(tgis_LayerVector?.CS); }
      set { value?.SetLayerCS(tgis_LayerVector); }
    }

    /// <summary>
    /// Created on the first read of Properties and then reused for the life of this wrapper.
    /// </summary>
    PyLayerProperties properties;

    /// <summary>
    /// Layer properties.
    /// </summary>
    public PyLayerProperties Properties {
      get {
        if (properties == null)
          properties = new PyLayerProperties(tgis_LayerVector);
        return properties;
      }
    }

    /// <summary>
    /// Layer type.
    /// </summary>
    public string Type {
      // Checks DefaultShapeType against each flag in turn and joins the matches with " | ". If the
      // Point and MultiPoint checks both succeed the result is "Point | MultiPoint"; no layer or
      // no match gives "Unknown".
      get {
        if (tgis_LayerVector != null) {
          List<string> types = new List<string>();
          if (VectorLayerExtensions.HasShapeTypeFlags(tgis_LayerVector.DefaultShapeType, TatukGIS.NDK.TGIS_ShapeType.Point))
            types.Add("Point");
          if (VectorLayerExtensions.HasShapeTypeFlags(tgis_LayerVector.DefaultShapeType, TatukGIS.NDK.TGIS_ShapeType.Arc))
            types.Add("Line");
          if (VectorLayerExtensions.HasShapeTypeFlags(tgis_LayerVector.DefaultShapeType, TatukGIS.NDK.TGIS_ShapeType.Polygon))
            types.Add("Polygon");
          if (VectorLayerExtensions.HasShapeTypeFlags(tgis_LayerVector.DefaultShapeType, TatukGIS.NDK.TGIS_ShapeType.MultiPoint))
            types.Add("MultiPoint");
          if (VectorLayerExtensions.HasShapeTypeFlags(tgis_LayerVector.DefaultShapeType, TatukGIS.NDK.TGIS_ShapeType.MultiPatch))
            types.Add("MultiPatch");
          if (VectorLayerExtensions.HasShapeTypeFlags(tgis_LayerVector.DefaultShapeType, TatukGIS.NDK.TGIS_ShapeType.Complex))
            types.Add("Complex");
          if (types.Count > 0)
            return string.Join(" | ", types);
        }
        return "Unknown";
      }
    }

    /// <summary>
    /// Show layer in map or hide it.
    /// </summary>
    public bool Visible {
      // The getter reports the layer's Active flag, false with no layer; the setter runs
      // visibleAct on the main form's thread and does nothing without a main form.
      get { return tgis_LayerVector?.Active ?? false; }
      set { mainForm?.Invoke(visibleAct, value); }
    }

    /// <summary>
    /// Specify if the layer is locked or not.
    /// </summary>
    public bool Locked {
      // Locked means the main form already holds a layer of this name; the setter runs lockedAct
      // on the UI thread to register or unregister it.
      get { return mainForm?.ContainsLayerName(tgis_LayerVector?.Name) ?? false; }
      set {
        mainForm?.Invoke(lockedAct, value); 
      }
    }

    /// <summary>
    /// The category order of the layer's attribute.
    /// </summary>
    public readonly IndexProperty<string, int> CategoryOrder;

    /// <summary>
    /// List of attribute categories.
    /// </summary>
    public readonly string[] Categories;

    /// <summary>
    /// Get attribute by name.
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public PyAttribute this[string name] {
      get {
        // An unknown name raises an exception naming the attribute instead of returning null.
        TField fld = lyrFields.FindFieldAny(name);
        if (fld == null)
          throw new Exception("Attribute '" + name + "' does not exist.");
        return new PyAttribute(fld);
      }
    }
    #endregion
    #region Public method

    /// <summary>
    /// The field-state action runs first, so lyrIndex and both layer flags are set before any
    /// entity can be added; Categories is read only once, here.
    /// </summary>
    internal PyLayer(TatukGIS.NDK.TGIS_LayerVector tgis_LayerVector) {
      this.tgis_LayerVector = tgis_LayerVector;
      this.mainForm = AppContext.MainForm;
      // Control.Invoke is synchronous, so the flags are set by the time the next line runs.
      mainForm?.Invoke(initLyrFieldsAct);

      lyrFields = VectorLayerExtensions.GetOrCreateLayerWrapper(tgis_LayerVector);
      // CategoryOrder is built from lyrFields.IndexOfCategory and lyrFields.MoveCategory, so it
      // reads and changes order in the layer's field configuration.
      CategoryOrder = new IndexProperty<string, int>(lyrFields.IndexOfCategory, lyrFields.MoveCategory);
      Categories = lyrFields.GetCategories();
    }

    /// <summary>
    /// Builds a Python dictionary from the layer's active fields, keyed by the resolved TField's
    /// name; fields the configuration cannot resolve are skipped.
    /// </summary>
    PythonDictionary getAttributes() {
      PythonDictionary dic = new PythonDictionaryExt();
      var flds = LayerUtils.GetActiveFields(tgis_LayerVector);
      for (int i = 0; i < flds.Count; i++) {
        TField fld = lyrFields.FindFieldAny(flds[i].Name);
        if (fld != null)
          dic.Add(fld.Name, new PyAttribute(fld));
      }
      return dic;
    }

    /// <summary>
    /// Looks up each id, makes the shape editable and wraps it, keeping the order of the id list.
    /// </summary>
    List<PyEntity> getShapes(List<long> shps) {
      List<PyEntity> list = new List<PyEntity>();
      for (int i = 0; i < shps.Count; i++) {
        TatukGIS.NDK.TGIS_Shape shp = tgis_LayerVector.GetShape(shps[i]);
        shp = shp.MakeEditable();
        list.Add(new PyEntity(shp));
      }
      return list;
    }

    /// <summary>
    /// Touches the layer and repaints its viewer only when the Active flag actually changes; a
    /// layer without a viewer is toggled without a repaint.
    /// </summary>
    System.Action<bool> visibleAct => new System.Action<bool>((bVisible) => {
      if (tgis_LayerVector.Active != bVisible) {
        tgis_LayerVector.Active = bVisible;
        TatukGIS.NDK.IGIS_Viewer viewer = tgis_LayerVector.Viewer?.Ref;
        if (viewer != null)
          ViewerExtensions.InvalidateMapSafe(viewer);
      }
    });

    /// <summary>
    /// Registers the layer when locking an unregistered one and unregisters it when unlocking a
    /// registered one; a request that matches the current state does nothing.
    /// </summary>
    System.Action<bool> lockedAct => new System.Action<bool>((bLocked) => {
      bool bLck = mainForm.ContainsLayerName(tgis_LayerVector?.Name);
      if (bLocked && !bLck) {
        mainForm.RegisterLayer(tgis_LayerVector, false);
      } else if (!bLocked & bLck) {
        mainForm.UnregisterLayer(tgis_LayerVector);
      }
    });

    /// <summary>
    /// Looks up the layer's index by name in the main form and derives the subcatchment and system
    /// flags from that index.
    /// </summary>
    System.Action initLyrFieldsAct => new System.Action(() => {
      lyrIndex = mainForm.GetLayerNameIndex(tgis_LayerVector?.Name);
      isSubcatchmentLayer = mainForm.IsKindZeroIndex(lyrIndex);
      isSystemLayer = mainForm.IsValidLayerType(lyrIndex);
    });

    /// <summary>
    /// Passes the new shape to mainForm.gclass27_0.method_13, then for subcatchment layers also
    /// assigns a null outlet and a default record.
    /// </summary>
    System.Action<TGIS_Shape> addEntityAct => new System.Action<TGIS_Shape>((shp) => {
      mainForm.gclass27_0.method_13(shp, true, null, null);

      if (isSubcatchmentLayer) {
        mainForm.AssignOutlet(shp, null);
        mainForm.AssignDefaultRecord(shp);
      }
    });

    /// <summary>
    /// Add an attribute to the layer.
    /// </summary>
    /// <param name="value"></param>
    public void add_attribute(PyAttribute value) {
      // With no underlying layer the call silently does nothing.
      if (tgis_LayerVector == null)
        return;
      string msg_prefix = "PyLayer.add_attribute()";
      if (string.IsNullOrEmpty(value.Name))
        throw new Exception(msg_prefix + ": Empty field name.");
      // Names over 10 characters are rejected: "RUNOFF_COEF" (11) fails, while "RUNOFF_CO" (9)
      // passes.
      if (value.Name.Length > 10)
        throw new Exception(msg_prefix + ": Invalid field name (>10 characters): " + value.Name);
      // A non-negative index means a field of that name already exists.
      if (tgis_LayerVector.FindFieldInternal(value.Name) >= 0)
        throw new Exception(msg_prefix + ": Field already exists: " + value.Name);

      value.AddFieldToLayer(tgis_LayerVector);

      mainForm?.RefreshStatusSafe(false);
    }

    /// <summary>
    /// Delete attribute from the layer in the loaded project.
    /// </summary>
    /// <param name="fieldName">field name</param>
    public void delete_attribute(string fieldName) {
      string msg_prefix = "PyLayer.delete_attribute()";
      // Reserved fields are refused before anything changes; an unknown name passes this check and
      // goes straight to DeleteField.
      TField fld = TField.FindField(tgis_LayerVector, fieldName);
      if (fld != null && fld.IsSystem)
        throw new Exception(msg_prefix + ": Cannot delete reserved field: " + fieldName);

      tgis_LayerVector?.DeleteField(fieldName);

      // When the layer's UserObject is a LayerFieldConfig, its field list is pruned as well, so it
      // matches the layer's fields.
      LayerFieldConfig fields = (tgis_LayerVector?.UserObject as LayerFieldConfig);
      if (fields != null) {
        fields.RemoveListField(fieldName);
      }

      mainForm?.RefreshStatusSafe(false);
    }

    /// <summary>
    /// Add an entity to the layer.
    /// </summary>
    /// <param name="object"></param>
    /// <returns></returns>
    public PyEntity add_entity(object @object) {
      // Accepts a PyGeometry, an array of point lists with one list per part, or anything
      // PCSWMMpy.GetArray can turn into a single point list.
      TatukGIS.NDK.TGIS_Shape tgis_Shape;

      if (!(@object is PyGeometry geometry)) {
        if (@object is List<TatukGIS.NDK.TGIS_Point>[] tgis_PointListArray) {
          // If CreateShape without a dimension returns null, it is retried with the layer's
          // default dimension.
          tgis_Shape = tgis_LayerVector.CreateShape(tgis_LayerVector.DefaultShapeType) ??
            tgis_LayerVector.CreateShape(tgis_LayerVector.DefaultShapeType, tgis_LayerVector.DefaultDimension);
          AppHelpers.SetShapeParts(tgis_Shape, tgis_PointListArray);
        } else {
          List<TatukGIS.NDK.TGIS_Point> list = PCSWMMpy.GetArray<TatukGIS.NDK.TGIS_Point>(@object);
          // Only the flat point list is vertex-checked; a polygon layer given two points throws
          // before any shape is created.
          CheckVertex(tgis_LayerVector, list.Count);
          tgis_Shape = AppHelpers.CreateShapeFromList(tgis_LayerVector, list);
        }
      } else {
      // Multi-part geometries are refused for a system layer whose type the main form reports as
      // extended.
      if (geometry.Parts > 1 && isSystemLayer && mainForm.IsLayerTypeExtended(lyrIndex))
          throw new Exception("Multi-parts is not supported in the line layer.");
        tgis_Shape = geometry.AddToLayer(tgis_LayerVector);
      }

      // Only system layers hand the new shape to the main form, and that call runs on the UI
      // thread.
      if (isSystemLayer)
        mainForm?.Invoke(addEntityAct, tgis_Shape);

      mainForm?.RefreshStatusSafe(isSystemLayer);
      return new PyEntity(tgis_Shape);
    }
    /// <summary>
    /// Enforces minimum vertex counts: polygons need 3 and arcs 2; other shape types and a null
    /// layer pass unchecked, and the messages come from the localizer.
    /// </summary>
    internal static void CheckVertex(TatukGIS.NDK.TGIS_LayerVector tgis_LayerVector,int count) {
      if (tgis_LayerVector == null)
        return;
      switch (tgis_LayerVector.DefaultShapeType) {
        case TatukGIS.NDK.TGIS_ShapeType.Polygon:
          if (count < 3)
            throw new Exception(Localizer2.GetLocalizedString("586"));
          break;
        case TatukGIS.NDK.TGIS_ShapeType.Arc:
          if (count < 2)
            throw new Exception(Localizer2.GetLocalizedString("585"));
          break;
      }
    }

    /// <summary>
    /// List of entities in the layer.
    /// </summary>
    public List<PyEntity> entities {
      // Each read enumerates every shape and builds new wrappers, so keep the result instead of
      // reading the property repeatedly.
      get { return getShapes(AppHelpers.GetAllShapeIds(tgis_LayerVector)); }
    }

    /// <summary>
    /// List of selected entities in the layer.
    /// </summary>
    public List<PyEntity> selected_entities
    {
      get { return getShapes(AppHelpers.GetSelectedShapeIds(tgis_LayerVector)); }
    }

    /// <summary>
    /// Get a list of entities from the layer based on a query.
    /// </summary>
    /// <param name="query"></param>
    /// <returns></returns>
    public List<PyEntity> get_entities(string query) {
      // A null or empty query returns all shapes; otherwise the text is evaluated as an expression
      // against the layer.
      List<long> shps= string.IsNullOrEmpty(query)? AppHelpers.GetAllShapeIds(tgis_LayerVector) : VectorLayerExtensions.GetShapeIdsByExpression(tgis_LayerVector, query);
      return getShapes(shps);
    }

    /// <summary>
    /// Get a list of entities within or intersect a geometry.
    /// </summary>
    /// <param name="geometry"></param>
    /// <param name="relationship"></param>
    /// <returns></returns>
    public List<PyEntity> get_entities(PyGeometry geometry, string relationship) {
      // The relationship text is turned into a search scope, and each matching shape is made
      // editable and wrapped as in getShapes.
      SearchScope rel = PyGeometry.GetRelationShip(relationship);
      var shps = VectorLayerExtensions.FindRelatedShapes(tgis_LayerVector, geometry.Shape, rel, null);
      List<PyEntity> list = new List<PyEntity>();
      for (int i = 0; i < shps.Count; i++) {
        TatukGIS.NDK.TGIS_Shape shp = tgis_LayerVector.GetShape(shps[i]);
        shp = shp.MakeEditable();
        list.Add(new PyEntity(shp));
      }
      return list;
    }

    /// <summary>
    /// Locate an entity within a specified distance away from a point.
    /// </summary>
    /// <param name="point"></param>
    /// <param name="distance_tolerance"></param>
    /// <returns></returns>
    public PyEntity locate_entity(TatukGIS.NDK.TGIS_Point point, double distance_tolerance = 0)
    {
      TatukGIS.NDK.TGIS_Shape shp;
      // A zero tolerance uses the near-point lookup with no radius, and any other value searches
      // within that radius; no match returns null, which Python sees as None.
      if (distance_tolerance==0)
        shp = VectorLayerExtensions.LocateShapeNearPoint(tgis_LayerVector, point, 0, false);
      else
        shp = VectorLayerExtensions.LocateShapeWithinRadius(tgis_LayerVector, point, distance_tolerance);
      if (shp == null)
        return null;
      return new PyEntity(shp);
    }

    /// <summary>
    /// Delete an entity from the layer.
    /// </summary>
    /// <param name="pyEntity"></param>
    public void delete_entity(PyEntity pyEntity) {
      if (pyEntity == null)
        return;
      // Without a main form the shape is deleted from the layer directly; with one, deletion goes
      // through DeleteShapesSafe.
      if (mainForm == null)
        tgis_LayerVector.Delete(pyEntity.Uid);
      else {
        var uids = new List<long>() { pyEntity.Uid };
        mainForm.DeleteShapesSafe(tgis_LayerVector, uids);
      }
      mainForm?.RefreshStatusSafe(isSystemLayer);
    }
    
    /// <summary>
    /// Delete all entities from the layer.
    /// </summary>
    public void delete_entities() {
      // All entities are snapshotted first, so the delete pass works on a fixed array.
      var list = entities;
      delete_entities(list.ToArray());
    }

    /// <summary>
    /// Delete entities from the layer based on a query.
    /// </summary>
    /// <param name="query"></param>
    public void delete_entities(string query) {
      List<PyEntity> list = get_entities(query);
      delete_entities(list.ToArray());
    }

    /// <summary>
    /// Delete entities from the layer.
    /// </summary>
    /// <param name="entites"></param>
    public void delete_entities(PyEntity[] entites) {
      // A null or empty array returns before anything is touched.
      if (entites == null || entites.Length == 0)
        return;

      List<long> uids = new List<long>(entites.Length);
      for (int i = 0; i < entites.Length; i++)
        uids.Add(entites[i].Uid);
      mainForm?.DeleteShapesSafe(tgis_LayerVector, uids);
      mainForm?.RefreshStatusSafe(isSystemLayer);
    }

    /// <summary>
    /// Save the layer if it has been edited.
    /// </summary>
    public void save() {
      // Saves only when the layer reports unsaved changes; under the SWMM or EPANET engine a
      // PcswmmVectorLayer cannot be saved on its own and raises instead.
      if (tgis_LayerVector != null && tgis_LayerVector.MustSave()) {
        if (mainForm != null && (mainForm.IsSwmmEngine() || mainForm.IsEpanetEngine())) {
          if (tgis_LayerVector is PcswmmVectorLayer)
            throw new Exception("Cannot save system layer '" + tgis_LayerVector.Name + "' without saving the project.");
        }
        ProjectFile.SaveVectorLayer(tgis_LayerVector);
      }
    }

    /// <summary>
    /// Force to refresh layer's time series.
    /// </summary>
    public void refresh_timeseries() {
      // File-type entries that point at this layer are cleared first, so AttachLayerData, run on
      // the UI thread, finds no existing association for it.
      resetLayerTS();
      mainForm.Invoke(new Action<TatukGIS.NDK.TGIS_Layer>(mainForm.AttachLayerData), tgis_LayerVector);
    }

    /// <summary>
    /// Nulls tgis_LayerVector_0 on every file type whose value is this layer.
    /// </summary>
    void resetLayerTS() {
      for (int i = 0; i < mainForm.GetContext().FileTypes.Count; i++) {
        if (mainForm.GetContext().FileTypes[i].tgis_LayerVector_0 == tgis_LayerVector)
          mainForm.GetContext().FileTypes[i].tgis_LayerVector_0 = null;
      }
    }

    /// <summary>
    /// Accepts only .shp targets, compared case-insensitively after trimming. It exports the layer
    /// over the whole-world extent, with no query or shape-type filter, into a new shapefile in the
    /// EPSG system, without adding it to the project.
    /// </summary>
    public void reproject(int new_cs_epsg, string new_layer_path) {
      string ext = System.IO.Path.GetExtension(new_layer_path);
      if (!AppHelpers.EqualsIgnoreCaseTrimmed(ext, ".shp"))
        throw new Exception("Un-supported layer type: "+ext+"\r\nOnly shape files (*.shp) are supported.");
      TGIS_CSCoordinateSystem cs = TGIS_CSFactory.ByEPSG(new_cs_epsg);
      TatukGIS.NDK.TGIS_LayerSHP newLayer=new TatukGIS.NDK.TGIS_LayerSHP();
      newLayer.Path = new_layer_path;
      string errorMsg;
      mainForm.GetPOIStore().ExportLayer(new_layer_path, newLayer, tgis_LayerVector, TatukGIS.NDK.TGIS_Utils.GisWholeWorld(), TGIS_ShapeType.Unknown, "", false, cs, out errorMsg);
    }

    public void close() {
      // Hands the layer to the main form's ApplyLayerOnUiThread.
      AppContext.MainForm.ApplyLayerOnUiThread(tgis_LayerVector);
    }

    /// <summary>
    /// Export the layer to a layer file.
    /// </summary>
    /// <param name="new_layer_path">path of the new layer.</param>
    /// <param name="query">a query.</param>
    /// <param name="overwrite">allows to OVERWRITE an existing path.</param>
    public void export(string new_layer_path, string query = "", bool overwrite = true) {
      doExport(query, new_layer_path, overwrite);
    }

    /// <summary>
    /// ResolveTargetLayer gets a callback that approves the path; an existing file is approved only
    /// when overwrite is true and otherwise throws. A null target ends the export quietly. The
    /// export uses the whole-world extent, the resolved shape type, the source CS and the query as
    /// a filter, and does not add the result to the project.
    /// </summary>
    void doExport(string query, string new_layer_path, bool overwrite) {
      TGIS_Extent ext = TGIS_Utils.GisWholeWorld();
      bool bAddToProject = false;

      var newLayer = mainForm.GetPOIStore().ResolveTargetLayer(this.tgis_LayerVector, new_layer_path, (path) => {
        if (System.IO.File.Exists(path)) {
          if (overwrite)
            return true;
          else
            throw new Exception("File already exists: " + new_layer_path);
        } else
          return true;
      }, out TatukGIS.NDK.TGIS_ShapeType shpType);

      if (newLayer == null)
        return;

      mainForm.GetPOIStore().ExportLayer(new_layer_path, newLayer, tgis_LayerVector, ext, shpType, query, bAddToProject, tgis_LayerVector.CS, out string errMsg);
    }

    /// <summary>
    /// Export selected entities.
    /// </summary>
    /// <param name="new_layer_path">the path of the new layer.</param>
    /// <param name="list_of_entities">an array of entites.</param>
    /// <param name="overwrite">Allow to overwrite the new layer if it already exists.</param>
    public void export(string new_layer_path, PyEntity[] list_of_entities, bool overwrite = true) {
      // Saves the current selection, selects only the given entities and exports them with the
      // GIS_SELECTED=True query, then restores the saved selection.
      var uids = AppHelpers.GetSelectedShapeIds(tgis_LayerVector);
      selectEntities(list_of_entities);
      doExport("GIS_SELECTED=True", new_layer_path, overwrite);
      tgis_LayerVector.DeselectAll();
      VectorLayerExtensions.SetShapesSelected(tgis_LayerVector, uids, true);
    }

    void selectEntities(PyEntity[] list_of_entities) {
      // Clears the selection first; entities whose ids are not found in the layer are ignored.
      tgis_LayerVector.DeselectAll();

      for (int i = 0; i < list_of_entities.Length; i++) {
        var shp = tgis_LayerVector.GetShape(list_of_entities[i].Uid);
        if (shp != null)
          shp.IsSelected = true;
      }
    }

    /// <summary>
    /// Zoom the map to specified entities or shapes.
    /// </summary>
    /// <param name="entitiesOrShapes"></param>
    public void zoom_to(object entitiesOrShapes) {
      // Tries the argument as geometries first, then as entities whose geometries are used; input
      // that yields neither does nothing.
      var geos = PCSWMMpy.GetArray<PyGeometry>(entitiesOrShapes);
      if (geos != null && geos.Count > 0) {
        zoomToEntities(geos);
        return;
      }

      var ents = PCSWMMpy.GetArray<PyEntity>(entitiesOrShapes);
      if (ents != null && ents.Count > 0) {
        geos = new List<PyGeometry>();
        for (int i = 0; i < ents.Count; i++)
          geos.Add(ents[i].Geometry);
        zoomToEntities(geos);
        return;
      }
    }

    /// <summary>
    /// Zoom the map to specified entities or shapes.
    /// </summary>
    /// <param name="entites"></param>
    public void zoom_to(params object[] entites) {
      // Items that are neither PyGeometry nor PyEntity are skipped.
      if (entites == null)
        return;
      List<PyGeometry> list = new List<PyGeometry>();
      for (int i = 0; i < entites.Length; i++) {
        if (entites[i] is PyGeometry geo) {
          list.Add(geo);
          continue;
        }
        PyEntity ent = entites[i] as PyEntity;
        if (ent != null) {
          list.Add(ent.Geometry);
          continue;
        }
      }
      zoomToEntities(list);
    }

    /// <summary>
    /// Combines the extents of all non-null shapes with GisMaxExtent, so (0,0)-(10,10) and
    /// (5,5)-(20,15) give (0,0)-(20,15). If no item has a shape, the layer's own extent is used.
    /// </summary>
    void zoomToEntities(List<PyGeometry> entites) {
      if (entites == null || entites.Count == 0)
        return;

      PyGeometry geo;
      TGIS_Extent ext1;
      TGIS_Extent ext = tgis_LayerVector.Extent;
      bool bExtended = false;
      // Reads the viewer's CS, so the layer must be attached to a viewer; projected extents are
      // used when the two systems differ.
      bool bProject = !tgis_LayerVector.CS.IsSame(tgis_LayerVector.Viewer.Ref.CS);
      for (int i=0; i < entites.Count;i++) {
        geo = entites[i];
        if(geo!= null&& geo.Shape != null) {
          if (bProject)
            ext1 = geo.Shape.ProjectedExtent;
          else
            ext1 = geo.Shape.Extent;
          if (!bExtended)
            ext = ext1;
          else
            ext = TGIS_Utils.GisMaxExtent(ext, ext1);
          bExtended = true;
        }
      }
      AppContext.MainForm.ZoomToExtent(ext, false);
    }
    #endregion

  }
}
