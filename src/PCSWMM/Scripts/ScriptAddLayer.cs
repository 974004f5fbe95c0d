/*
 * Creates a new, empty shapefile layer from a script call and wraps it as a PyLayer. Run first
 * validates the path, the derived layer name and the shape-type text. createLayer then builds a
 * vector layer named after the file and adds it to the map viewer in the viewer's coordinate
 * system with the chosen shape type. Finally it asks the main form, on the UI thread, to import it
 * as that file. When validation fails, a stored error is thrown, and Layer stays null either way.
 */
using PCSWMM;
using System;
using System.IO;

namespace PCSWMM.Scripts
{
  /// <summary>
  /// Add a layer.
  /// </summary>
  class ScriptAddLayer : ScriptBase
  {
    internal PyLayer Layer { get; private set; }

    string lyrName;//e.g. MY_SUBCATCH
    string lyrFilePath;//e.g. C:/SWMM_PLAN/MY_SUBCATCH.shp

    internal ScriptAddLayer(string lyrFilePath, string shpType)
    {
      this.lyrFilePath = lyrFilePath;
      this.shpType = shpType;
    }

    string shpType;

    ShapeType shapeType;

    /// <summary>
    /// The call text prefixes error messages, e.g. "pcpy.AddLayer('B.shp', 'Polygon')".
    /// </summary>
    internal override string GetMethodBody()
    {
      return "pcpy" + string.Format(".AddLayer('{0}', '{1}')", lyrFilePath, shpType);
    }

    internal override void Run()
    {
      // Throws the recorded error if there is one; a failed validation with no error simply
      // returns.
      if(!validateInputs())
      {
        if (!string.IsNullOrEmpty(ErrorMsg))
          throw new Exception(ErrorMsg);
        return;
      }

      var tgis_LayerVector=createLayer();
      Layer = new PyLayer(tgis_LayerVector);
    }
    TatukGIS.NDK.TGIS_LayerVector createLayer()
    {
      TatukGIS.NDK.TGIS_LayerVector tgis_LayerVector;
      FormMain formMain = AppContext.MainForm;
      // Wraps ImportLayerFile in a delegate so it can be run through Invoke on the UI thread.
      var createLayerMth = new Func<TatukGIS.NDK.TGIS_LayerVector, string, TatukGIS.NDK.TGIS_ShapeType, bool, bool, bool>(AppContext.MainForm.ImportLayerFile);
        tgis_LayerVector = new TatukGIS.NDK.TGIS_LayerVector();
        tgis_LayerVector.Name = tgis_LayerVector.Caption = lyrName;
        tgis_LayerVector.Path = lyrFilePath;
        tgis_LayerVector.UseConfig = false;
        tgis_LayerVector.Active = true;
        tgis_LayerVector.CS = formMain.tgis_ViewerWnd_0.CS; 
        formMain.AddLayerWithRefresh(tgis_LayerVector, false);
        // Fetched again by name, so later steps use the instance the viewer holds.
        tgis_LayerVector = (TatukGIS.NDK.TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(lyrName);
        tgis_LayerVector.DefaultShapeType = tgis_LayerVector.SupportedShapes = GetShapeType(shapeType);

      // Only when ImportLayerFile returns true is the layer fetched once more and the status
      // refreshed; otherwise the layer from before the import is returned.
      if (formMain.Invoke(createLayerMth, tgis_LayerVector, lyrFilePath, tgis_LayerVector.DefaultShapeType, true, true) is bool createSuccess && createSuccess) {
        tgis_LayerVector = (TatukGIS.NDK.TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(lyrName);

        formMain.RefreshStatusSafe(false);
      }

      return tgis_LayerVector;
    }

    /// <summary>
    /// Maps Point to Point, Line to Arc and Polygon to Polygon; any other value gives Unknown.
    /// </summary>
    internal static TatukGIS.NDK.TGIS_ShapeType GetShapeType(ShapeType shapeType)
    {
      var shpType = TatukGIS.NDK.TGIS_ShapeType.Unknown;

      switch (shapeType)
      {
        case ShapeType.Point:
          shpType = TatukGIS.NDK.TGIS_ShapeType.Point;
          break;
        case ShapeType.Line:
          shpType = TatukGIS.NDK.TGIS_ShapeType.Arc;
          break;
        case ShapeType.Polygon:
          shpType = TatukGIS.NDK.TGIS_ShapeType.Polygon;
          break;
      }
      return shpType;
    }

    bool validateInputs()
    {
      try
      {
        // The path must be non-empty and end with .shp in any case; the thrown exception only
        // routes control to SetError.
        if (string.IsNullOrEmpty(lyrFilePath) || !lyrFilePath.EndsWith(".shp", StringComparison.OrdinalIgnoreCase))
          throw new Exception();
      }
      catch
      {
        SetError("Invalid layer file path: "+ lyrFilePath);
        return false;
      }

      // An existing file raises directly instead of going through SetError.
      if (File.Exists(lyrFilePath))
        throw new Exception("Layer file already exists.\r\n"+ lyrFilePath);

      lyrName = Path.GetFileNameWithoutExtension(lyrFilePath);
      FormMain mainForm = AppContext.MainForm;
      // The layer name is the file name without extension, so "MY_SUBCATCH.shp" clashes with an
      // existing viewer layer named "MY_SUBCATCH".
      if (mainForm!=null && mainForm.tgis_ViewerWnd_0.Get(lyrName)!=null)
      {
        SetError(string.Format(Localizer2.GetLocalizedString("228"), lyrName));
        return false;
      }

      try
      {
        // Parsing ignores case, so "polygon" is accepted; unrecognised text records a localized
        // error.
        shapeType = (ShapeType)Enum.Parse(typeof(ShapeType), shpType, true);
      }
      catch
      {
        SetError(string.Format(Localizer2.GetLocalizedString("7994"), shpType));
        return false;
      }

      return true;
    }
  }
}
