/*
 * Turns point samples into a float raster, saves it with its projection and writes an .ini file of
 * altitude colour zones sized to the samples' value range. Initialize sets the source layer,
 * output path, cell size and value field, and resets the range; samples then come from
 * LoadSamples, LoadSamplesFromFile or SetSamples and get values from SampleValues or
 * ApplyFunctionValues, which widen the range through UpdateRange. RunInterpolation either averages
 * raw points into cells or fills a grid by one of seven numbered methods. Method 0 triangulates
 * the samples itself; methods 1 to 6 hand the source layer to a TatukGIS generator. Several steps
 * replace sourceLayer, so later extents and generators read whichever layer was set last.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TatukGIS.NDK;

internal class GridInterpolator
{
  /// <summary>
  /// Shared by every instance; the static constructor fills it from PointCloudSettings.Default(),
  /// and RunInterpolation passes it to methods 1 to 6.
  /// </summary>
  internal static PointCloudSettings Settings;
  private const string TempDelaunayName = "_Tmp_Delaunay";
  private TGIS_LayerVector sourceLayer;
  private string outputPath;
  private double cellSize;
  private string valueField;
  private bool useZ;
  private FloatGrid grid;
  private double minValue;
  private double maxValue;
  private List<GridVertex> samples;
  private TGIS_LayerPixel targetLayer;
  /// <summary>
  /// Read by GetExtent only when a target layer is set, to choose between the target's extent and
  /// its common extent with the source.
  /// </summary>
  internal ModeKind Mode;
  private ProgressCounter busyProgress;
  /// <summary>
  /// Set only by CreateResultLayer; RunInterpolation's finally block deletes the layer with this
  /// name.
  /// </summary>
  private string tempLayerName;

  static GridInterpolator() => GridInterpolator.Settings = PointCloudSettings.Default();

  internal GridInterpolator()
  {
  }

  internal void Initialize(
    TGIS_LayerVector layer,
    string path,
    double size,
    string field,
    bool zValues)
  {
    this.sourceLayer = layer;
    this.outputPath = path;
    this.cellSize = size;
    this.valueField = field;
    this.useZ = zValues;
    // The range starts inverted, so the first UpdateRange call sets both ends to that sample's
    // value. It stays inverted if no value ever arrives, and ApplyLayerParams then writes no
    // zones.
    this.minValue = double.MaxValue;
    this.maxValue = double.MinValue;
  }

  internal void LoadSamples(bool selectedOnly)
  {
    FormMain mainForm = AppContext.MainForm;
    List<long> uids = !selectedOnly ? AppHelpers.GetAllShapeIds(this.sourceLayer) : AppHelpers.GetSelectedShapeIds(this.sourceLayer);
    mainForm.SetProgressBar(Localizer2.GetLocalizedString("8400"), uids.Count);
    // Progress is stepped about once per hundredth of the shapes; with fewer than 100 shapes step
    // is 0 and the bar moves on every shape.
    int step = uids.Count / 100;
    int counter = 0;
    this.samples = new List<GridVertex>();
    for (int index = 0; index < uids.Count; ++index)
    {
      // Only the shape's Uid and geometry are taken here; SampleValues and MapSamplesToLocations
      // look the shape up again by Uid.
      GridVertex vertex = new GridVertex(this.sourceLayer.GetShape(uids[index]).MakeEditable());
      this.samples.Add(vertex);
      ++counter;
      if (counter > step)
      {
        counter = 0;
        mainForm.Step(index);
      }
    }
    mainForm.CloseBar();
  }

  internal void SetSamples(List<GridVertex> list) => this.samples = list;

  internal void SampleValues()
  {
    for (int index = 0; index < this.samples.Count; ++index)
    {
      GridVertex vertex = this.samples[index];
      TGIS_Shape tgisShape = this.sourceLayer.GetShape(vertex.Uid).MakeEditable();
      // In Z mode the largest Z among the shape's points is the value; otherwise the field value
      // is converted by AppHelpers.ToFloatOrZero.
      vertex.ElevationValue = !this.useZ ? AppHelpers.ToFloatOrZero(tgisShape.GetField(this.valueField)) : (float) tgisShape.PointsZMax;
      this.UpdateRange(vertex);
    }
  }

  /// <summary>
  /// Besides widening the range, this sets IsValid, which BuildSampleLayer requires before a sample
  /// can enter the triangulation.
  /// </summary>
  private void UpdateRange(GridVertex vertex)
  {
    if ((double) vertex.ElevationValue > this.maxValue)
      this.maxValue = (double) vertex.ElevationValue;
    if ((double) vertex.ElevationValue < this.minValue)
      this.minValue = (double) vertex.ElevationValue;
    vertex.IsValid = true;
  }

  /// <summary>
  /// Samples are matched to the function's locations by shape name. Samples with no match keep
  /// their old value and do not affect the range. timeIndex must lie within each matched location's
  /// value series, or the indexer throws.
  /// </summary>
  internal void ApplyFunctionValues(PCSWMM.FunctionType function, int timeIndex)
  {
    if (!function.Loaded)
      function.Load(function.Index);
    Dictionary<long, int> dictionary = this.MapSamplesToLocations(function);
    for (int index = 0; index < this.samples.Count; ++index)
    {
      GridVertex vertex = this.samples[index];
      if (dictionary.ContainsKey(vertex.Uid))
      {
        dictionary.TryGetValue(vertex.Uid, out int num1);
        int num2 = num1;
        PCSWMM.TimeSeriesType location = function.Locations[num2];
        double num3 = location.Value[timeIndex];
        vertex.ElevationValue = (float) num3;
        this.UpdateRange(vertex);
      }
    }
  }

  /// <summary>
  /// Maps sample Uid to location index. Names missing from BuildIdIndex are skipped; a Uid
  /// appearing twice in samples makes Dictionary.Add throw.
  /// </summary>
  private Dictionary<long, int> MapSamplesToLocations(PCSWMM.FunctionType function)
  {
    Dictionary<long, int> dictionary1 = new Dictionary<long, int>();
    Dictionary<string, int> dictionary2 = function.BuildIdIndex();
    for (int index = 0; index < this.samples.Count; ++index)
    {
      string key = ShapeExtensions.GetName(this.sourceLayer.GetShape(this.samples[index].Uid).MakeEditable());
      if (dictionary2.ContainsKey(key))
      {
        dictionary2.TryGetValue(key, out int num1);
        int num2 = num1;
        dictionary1.Add(this.samples[index].Uid, num2);
      }
    }
    return dictionary1;
  }

  /// <summary>
  /// Returns true once the grid and its .ini file are written. Any exception is shown in an error
  /// dialog and yields false. The finally block always removes the temporary result layer and
  /// restores the cursor and progress bar, on success and on failure.
  /// </summary>
  internal bool RunInterpolation(int method, bool average)
  {
    FormMain mainForm = AppContext.MainForm;
    try
    {
      AppHelpers.ShowWaitCursor();
      if (average)
      {
        this.AverageIntoCells();
      }
      else
      {
        // Runs before every method, so its cell-count limit applies to all of them. Methods 1 to 6
        // replace this.grid in GenerateGrid, so only method 0 fills this empty grid; a method
        // number outside 0 to 6 saves it unfilled.
        this.CreateEmptyGrid();
        switch (method)
        {
          case 0:
            this.FillGridParallel(this.grid, this.GetCoordinateSystem());
            break;
          case 1:
            this.RunIdw(GridInterpolator.Settings);
            break;
          case 2:
            this.RunKriging(GridInterpolator.Settings);
            break;
          case 3:
            this.RunSplines(GridInterpolator.Settings);
            break;
          case 4:
            this.RunHeatmap(false, GridInterpolator.Settings);
            break;
          case 5:
            this.RunHeatmap(true, GridInterpolator.Settings);
            break;
          case 6:
            this.RunPointCloud(GridInterpolator.Settings);
            break;
        }
      }
      // The zone range passed to SaveLayer is the samples' min and max, not the values actually
      // written to the grid.
      this.grid.SaveWithProjection(this.outputPath, this.GetCoordinateSystem());
      this.grid.Release();
      GridInterpolator.SaveLayer(this.outputPath, ColorRamp2.GetDefault(), this.maxValue, this.minValue);
      return true;
    }
    catch (Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, null);
      return false;
    }
    finally
    {
      this.RemoveTempLayer();
      AppHelpers.ResetCursor();
      mainForm.CloseBar();
    }
  }

  /// <summary>
  /// Bins each shape's first point into the grid cell that contains it, sums the values there and
  /// counts the hits in a second grid, then divides. For example, values 2, 4 and 9 landing in one
  /// cell give a sum of 15 and a count of 3, so the cell stores 5. Shapes are read directly from
  /// the source layer, not from samples.
  /// </summary>
  private void AverageIntoCells()
  {
    TGIS_LayerPixel layerPixel = this.BuildPixelLayer();
    this.grid = new FloatGrid(layerPixel);
    FloatGrid counts = new FloatGrid(this.grid, -99999f);
    ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("3358"), (object) this.sourceLayer.Name), (int) this.sourceLayer.GetLastUid(), false);
    using (var enumerator = this.sourceLayer.Loop(TGIS_Utils.GisWholeWorld()).GetEnumerator())
    {
      while (enumerator.MoveNext())
      {
        TGIS_Shape current = (TGIS_Shape) enumerator.Current;
        TGIS_Shape tgisShape;
        float cell;
        if (current != null)
        {
          if (this.useZ)
          {
            tgisShape = current;
            cell = (float) tgisShape.PointsZMax;
          }
          else
          {
            tgisShape = current.MakeEditable();
            cell = AppHelpers.ToFloatOrZero(tgisShape.GetField(this.valueField));
          }
          TGIS_Point point = tgisShape.GetPoint(0, 0);
          Point tempCell = this.grid.ToPixel(point);
          // A no-data count marks the first hit on this cell, so the value is stored rather than
          // added to no-data.
          if (counts.IsNoData(tempCell.X, tempCell.Y))
          {
            this.grid.SetValue(tempCell.X, tempCell.Y, cell);
            counts.SetValue(tempCell.X, tempCell.Y, 1f);
          }
          else
          {
            float num1 = cell + this.grid.GetValue(tempCell.X, tempCell.Y);
            this.grid.SetValue(tempCell.X, tempCell.Y, num1);
            float num2 = counts.GetValue(tempCell.X, tempCell.Y) + 1f;
            counts.SetValue(tempCell.X, tempCell.Y, num2);
          }
        }
        progress.Increment(8);
      }
    }
    progress.Finish();
    for (int cellY = 0; cellY < this.grid.Rows(); ++cellY)
    {
      for (int cellX = 0; cellX < this.grid.Columns(); ++cellX)
      {
        if (!this.grid.IsNoData(cellX, cellY))
        {
          float num1 = this.grid.GetValue(cellX, cellY);
          float num2 = counts.GetValue(cellX, cellY);
          // Cells hit once already hold their value and are skipped; a cell with data but no
          // positive count is cleared.
          if ((double) num2 > 0.0)
          {
            if ((double) num2 != 1.0)
            {
              float num3 = num1 / num2;
              this.grid.SetValue(cellX, cellY, num3);
            }
          }
          else
            this.grid.ClearCell(cellX, cellY);
        }
      }
    }
    counts.Release();
  }

  /// <summary>
  /// Density becomes the IDW exponent, Ratio the search radius and Enabled the windowed switch.
  /// </summary>
  private void RunIdw(PointCloudSettings settings)
  {
    TGIS_InterpolationIDW tgisInterpolationIdw = new TGIS_InterpolationIDW();
    tgisInterpolationIdw.Exponent = settings.Density;
    tgisInterpolationIdw.Radius = settings.Ratio;
    tgisInterpolationIdw.Windowed = settings.Enabled;
    this.GenerateGrid((TGIS_VectorToGridAbstract) tgisInterpolationIdw);
  }

  private void RunKriging(PointCloudSettings settings)
  {
    TGIS_InterpolationKriging tgisInterpolationKriging = new TGIS_InterpolationKriging();
    tgisInterpolationKriging.Windowed = settings.Enabled;
    tgisInterpolationKriging.MaxPoints = settings.MaxPoints;
    tgisInterpolationKriging.MinPoints = settings.MinPoints;
    tgisInterpolationKriging.Radius = settings.Ratio;
    // Offset picks the semivariance model by number, 0 to 5; any other value leaves the kriging
    // object's own setting.
    switch (settings.Offset)
    {
      case 0:
        tgisInterpolationKriging.Semivariance = (TGIS_SemivarianceAbstract) new TGIS_SemivariancePowerLaw();
        break;
      case 1:
        tgisInterpolationKriging.Semivariance = (TGIS_SemivarianceAbstract) new TGIS_SemivarianceExponential();
        break;
      case 2:
        tgisInterpolationKriging.Semivariance = (TGIS_SemivarianceAbstract) new TGIS_SemivarianceGaussian();
        break;
      case 3:
        tgisInterpolationKriging.Semivariance = (TGIS_SemivarianceAbstract) new TGIS_SemivarianceSpherical();
        break;
      case 4:
        tgisInterpolationKriging.Semivariance = (TGIS_SemivarianceAbstract) new TGIS_SemivarianceCircular();
        break;
      case 5:
        tgisInterpolationKriging.Semivariance = (TGIS_SemivarianceAbstract) new TGIS_SemivarianceLinear();
        break;
    }
    this.GenerateGrid((TGIS_VectorToGridAbstract) tgisInterpolationKriging);
  }

  private void RunSplines(PointCloudSettings settings)
  {
    TGIS_InterpolationSplines interpolationSplines = new TGIS_InterpolationSplines();
    interpolationSplines.Windowed = settings.Enabled;
    interpolationSplines.MaxPoints = settings.MaxPoints;
    interpolationSplines.MinPoints = settings.MinPoints;
    interpolationSplines.Radius = settings.Ratio;
    interpolationSplines.Tension = settings.Tolerance;
    this.GenerateGrid((TGIS_VectorToGridAbstract) interpolationSplines);
  }

  private void RunHeatmap(bool densityOnly, PointCloudSettings settings)
  {
    // Clearing the field makes the heatmap use no attribute. The change stays on this instance, so
    // later reads of valueField see the empty name.
    if (densityOnly)
      this.valueField = "";
    TGIS_GaussianHeatmap tgisGaussianHeatmap = new TGIS_GaussianHeatmap();
    tgisGaussianHeatmap.Coordinate = TGIS_VectorToGridCoordinate.None;
    tgisGaussianHeatmap.Radius = settings.Ratio;
    this.GenerateGrid((TGIS_VectorToGridAbstract) tgisGaussianHeatmap);
  }

  private void RunPointCloud(PointCloudSettings settings)
  {
    TGIS_PointCloudToGrid pointCloudToGrid = new TGIS_PointCloudToGrid();
    pointCloudToGrid.Assignment = settings.Assignment();
    pointCloudToGrid.Exponent = settings.Density;
    pointCloudToGrid.WindowSize = settings.Levels;
    this.GenerateGrid((TGIS_VectorToGridAbstract) pointCloudToGrid);
  }

  /// <summary>
  /// Builds a fresh pixel layer over GetExtent at cellSize, then has the generator fill it from the
  /// source layer's extent and valueField. The filled layer is wrapped as the new this.grid,
  /// replacing the one from CreateEmptyGrid. OnBusy receives the generator's progress events.
  /// </summary>
  private void GenerateGrid(TGIS_VectorToGridAbstract generator)
  {
    TGIS_LayerPixel pixelLayerBuild = this.BuildPixelLayer();
    generator.BusyEvent += new TGIS_BusyEvent(this.OnBusy);
    FormMain mainForm = AppContext.MainForm;
    string str = Localizer2.GetLocalizedString("9175") + "...";
    mainForm.SetProgressBar(str, 88);
    generator.Generate(this.sourceLayer, this.sourceLayer.Extent, this.valueField, pixelLayerBuild, pixelLayerBuild.Extent);
    this.grid = new FloatGrid(pixelLayerBuild);
  }

  /// <summary>
  /// The counter is created on the first event, with EndPos as its total; after that, Progress is
  /// set to each event's EndPos before being incremented. It is never reset, so one instance reuses
  /// it across runs.
  /// </summary>
  private void OnBusy(object sender, TGIS_BusyEventArgs e)
  {
    int endPos = (int) e.EndPos;
    if (this.busyProgress == null)
    {
      this.busyProgress = new ProgressCounter(Localizer2.GetLocalizedString("9175") + "...", endPos, true);
    }
    else
    {
      if (this.busyProgress.Progress != endPos)
        this.busyProgress.Progress = endPos;
    }
    this.busyProgress.Increment(1);
  }

  /// <summary>
  /// The layer is named after the output file without its extension and uses the same coordinate
  /// system and extent as the rest of the run.
  /// </summary>
  private TGIS_LayerPixel BuildPixelLayer()
  {
    TGIS_LayerPixel pixelLayerBuild = new TGIS_LayerPixel()
    {
      Name = Path.GetFileNameWithoutExtension(this.outputPath),
    };
    pixelLayerBuild.Build(true, this.GetCoordinateSystem(), this.GetExtent(), this.cellSize);
    pixelLayerBuild.Params.Pixel.GridShadow = false;
    return pixelLayerBuild;
  }

  /// <summary>
  /// Uses the same rounding as CreateEmptyGrid, so a caller can check a size before running. For
  /// example, a 105 by 50 extent with 10-unit cells gives 10.5, rounded up to 11 columns, and 5
  /// rows, so 55 cells.
  /// </summary>
  internal int CountCells()
  {
    TGIS_Extent extent = this.GetExtent();
    double num1 = (extent.XMax - extent.XMin) / this.cellSize;
    int num2 = (int) num1;
    if (num1 > (double) num2)
      ++num2;
    double num3 = (extent.YMax - extent.YMin) / this.cellSize;
    int num4 = (int) num3;
    if (num3 > (double) num4)
      ++num4;
    return num2 * num4;
  }

  private TGIS_CSCoordinateSystem GetCoordinateSystem() => this.targetLayer != null ? this.targetLayer.CS : this.sourceLayer.CS;

  /// <summary>
  /// With no target layer, or a Mode other than Option0 or Option1, the current sourceLayer's
  /// extent is used. That layer may have been replaced by BuildSampleLayer or CreateResultLayer.
  /// </summary>
  private TGIS_Extent GetExtent()
  {
    if (this.targetLayer != null)
    {
      if (this.Mode == ModeKind.Option0)
        return this.targetLayer.Extent;
      if (this.Mode == ModeKind.Option1)
        return TGIS_Utils.GisCommonExtent(this.targetLayer.Extent, this.sourceLayer.Extent);
    }
    return this.sourceLayer.Extent;
  }

  private void CreateEmptyGrid()
  {
    TGIS_Extent extent = this.GetExtent();
    double num1 = (extent.XMax - extent.XMin) / this.cellSize;
    int num2 = (int) num1;
    if (num1 > (double) num2)
      ++num2;
    double num3 = (extent.YMax - extent.YMin) / this.cellSize;
    int num4 = (int) num3;
    if (num3 > (double) num4)
      ++num4;
    // The product is taken in doubles so a large column and row count cannot overflow int before
    // the 20-million limit is tested; 5000 by 5000 cells would throw.
    if ((double) num2 * 1.0 * (double) num4 > 2.0E+07)
      throw new Exception(string.Format("Too many cells ({0} X {1}). Please choose a larger resolution.", (object) num2, (object) num4));
    // The extent is stretched up and right to hold whole cells. For example, XMin 0 with 11
    // columns of 10 gives XMax 110.
    extent.XMax = extent.XMin + (double) num2 * this.cellSize;
    extent.YMax = extent.YMin + (double) num4 * this.cellSize;
    this.grid = new FloatGrid();
    this.grid.Configure(num2, num4, this.cellSize, this.cellSize, -99999f);
    this.grid.SetExtent(extent);
  }

  /// <summary>
  /// Writes every sample, valid or not, as a point with its value in a float field named RimElev.
  /// The new layer becomes the source layer and value field for the later run, and its name is
  /// recorded so RunInterpolation removes it afterwards.
  /// </summary>
  internal void CreateResultLayer()
  {
    TGIS_LayerVector layerVector = AppContext.MainForm.CreateVectorLayer(this.GetCoordinateSystem(), TGIS_ShapeType.Point, (string) null);
    this.valueField = "RimElev";
    layerVector.AddField(this.valueField, TGIS_FieldType.Float, 20, 5);
    for (int index = 0; index < this.samples.Count; ++index)
      AppHelpers.CreatePointShape(layerVector, this.samples[index].Location).MakeEditable().SetField(this.valueField, (object) this.samples[index].ElevationValue);
    layerVector.RecalcExtent();
    this.sourceLayer = layerVector;
    this.tempLayerName = this.sourceLayer.Name;
  }

  private void RemoveTempLayer()
  {
    if (this.tempLayerName == null)
      return;
    AppContext.MainForm.DeleteLayerByName(this.tempLayerName);
  }

  /// <summary>
  /// Opens the written grid file as a layer, applies the colour zones, and writes that layer's
  /// properties to the output path with .ini appended.
  /// </summary>
  internal static void SaveLayer(
    string path,
    ColorRamp2 ramp,
    double maximum,
    double minimum)
  {
    TGIS_Layer layer = TGIS_Utils.GisCreateLayer(Path.GetFileNameWithoutExtension(path), path);
    GridInterpolator.ApplyLayerParams(layer, ramp, maximum, minimum);
    string iniPath = path + ".ini";
    ProjectFile.WriteLayerPropertiesFile(layer, iniPath);
  }

  internal static void ApplyLayerParams(
    TGIS_Layer layer,
    ColorRamp2 ramp,
    double maximum,
    double minimum)
  {
    // An empty or inverted range, such as all samples equal or none loaded, leaves the layer
    // without zones. A non-pixel layer would fail the cast below.
    if (!(maximum > minimum))
      return;
    if (layer == null)
      return;
    LayerWizard.FillAltitudeZones(((TGIS_LayerPixel) layer).Params, ramp, 108, minimum, maximum);
  }

  /// <summary>
  /// Method 0 works as follows. The valid samples become a point layer, then a Delaunay
  /// triangulation of them is filtered and indexed. Each cell centre inside the limit extent, and
  /// inside the optional polygon, is set from the plane through the three corners of the triangle
  /// that contains it. Fewer than three samples, or a failed triangulation, leaves the grid
  /// unchanged.
  /// </summary>
  internal void FillGridParallel(
    FloatGrid target,
    TGIS_CSCoordinateSystem coordinateSystem,
    TGIS_ShapePolygon polygon = null)
  {
    Dictionary<long, GridVertex> dictionary = this.BuildSampleLayer(coordinateSystem);
    if (dictionary.Count < 3)
      return;
    FormMain mainForm = AppContext.MainForm;
    GridInterpolator.SpatialIndex spatialIndex;
    if (!this.BuildTriangulation(target.Extent(), dictionary, out spatialIndex))
      return;
    // When cellSize is 0, the target grid's cell width is used instead.
    if (this.cellSize == 0.0)
      this.cellSize = target.CellWidth();
    // After BuildSampleLayer, sourceLayer is the sample layer, so the limit comes from the
    // samples' extent and cellSize through FormMain.ExpandExtent.
    TGIS_Extent limitExtent = FormMain.ExpandExtent(this.sourceLayer.Extent, this.cellSize);
    int num1 = target.Columns();
    int num2 = target.Rows();
    mainForm.SetProgressBar(polygon != null ? Localizer2.GetLocalizedString("1940") : Localizer2.GetLocalizedString("8837"), num2);
    int num3 = num2 / 100;
    int num4 = 0;
    // x is the centre of column 0 and num5 the centre of the top row. For example, with XMin 0 and
    // cell size 10, column 3 is centred at 35.
    double x = target.Extent().XMin + this.cellSize / 2.0;
    double num5 = target.Extent().YMax - this.cellSize / 2.0;
    for (int row = 0; row < num2; ++row)
    {
      // Columns of one row run in parallel; each iteration writes only its own cell and reads the
      // shared dictionary and index without changing them. num5 changes only after Parallel.For
      // returns.
      Parallel.For(0, num1, (Action<int>) (column =>
      {
        TGIS_Point point = new TGIS_Point(x + (double) column * this.cellSize, num5);
        ShapeInfo2 triangle;

        // Cells outside the limit, outside the polygon, or in no triangle are skipped and keep the
        // grid's no-data value.
        if (!TGIS_Utils.GisIsPointInsideExtent(point, limitExtent) || polygon != null && !TGIS_Utils.GisIsPointInsidePolygon(point, polygon) || (triangle = this.FindTriangle(spatialIndex, point)) == null)
          return;
        target.SetValue(column, row, this.InterpolateAt(point, dictionary, triangle.srcIdA, triangle.srcIdB, triangle.srcIdC));
      }));
      // Rows are filled from the top down, so row 0 is the northern edge.
      num5 -= this.cellSize;
      if (++num4 > num3)
      {
        num4 = 0;
        mainForm.SetRange(row + 1, 1);
      }
    }
    mainForm.CloseBar();
  }

  /// <summary>
  /// The bounding-box test rejects most triangles before the exact ContainsPoint test. The first
  /// match in bucket order wins, so a point on a shared edge goes to the triangle inserted first.
  /// </summary>
  private ShapeInfo2 FindTriangle(GridInterpolator.SpatialIndex spatialIndex, TGIS_Point point)
  {
    List<ShapeInfo2> cell = spatialIndex.Query(point);
    if (cell != null && cell.Count > 0)
    {
      for (int index = 0; index < cell.Count; ++index)
      {
        if (point.X >= cell[index].xMin && point.X <= cell[index].xMax && point.Y >= cell[index].yMin && point.Y <= cell[index].yMax && cell[index].ContainsPoint(point))
          return cell[index];
      }
    }
    return (ShapeInfo2) null;
  }

  /// <summary>
  /// Edge limits scale with the average area per sample. For example, a 1000 by 1000 extent with
  /// 10000 samples gives 100 per sample, so the short limit is 2 × √100 = 20 and the long limit is
  /// 200. markOnly is false here, so rejected triangles are deleted rather than styled, and the
  /// temporary Delaunay layer is removed in finally. The index covers the target grid's extent, not
  /// the sample extent.
  /// </summary>
  private bool BuildTriangulation(
    TGIS_Extent extent,
    Dictionary<long, GridVertex> lookup,
    out GridInterpolator.SpatialIndex spatialIndex)
  {
    spatialIndex = (GridInterpolator.SpatialIndex) null;
    bool markOnly = false;
    TGIS_Extent layerExtent = this.sourceLayer.Extent;
    double num1 = (layerExtent.XMax - layerExtent.XMin) * (layerExtent.YMax - layerExtent.YMin) / (double) lookup.Count;
    double shortEdgeLimit = Math.Sqrt(num1) * 2.0;
    double longEdgeLimit = shortEdgeLimit * 10.0;
    try
    {
      TGIS_LayerDelaunay layerDelaunay = MeshBuilder.CreateDelaunayLayer(this.sourceLayer, TempDelaunayName);
      if (layerDelaunay == null)
        return false;
      layerDelaunay.TagInternal = markOnly ? 0 : 1;
      List<long> base_Uids = AppHelpers.GetAllShapeIds((TGIS_LayerVector) layerDelaunay);
      spatialIndex = new GridInterpolator.SpatialIndex(extent);
      for (int index = 0; index < base_Uids.Count; ++index)
      {
        ShapeInfo2 triangle = new ShapeInfo2(layerDelaunay.GetShape(base_Uids[index]));
        // Rejected triangles are never indexed, so cells under them stay no-data.
        if (GridInterpolator.ShouldRemoveTriangle(triangle, lookup, longEdgeLimit, shortEdgeLimit, markOnly))
          layerDelaunay.Delete(base_Uids[index]);
        else
          spatialIndex.Insert(triangle);
      }
    }
    finally
    {
      if (!markOnly)
        AppContext.MainForm.RemoveLayerIfPresent(TempDelaunayName);
    }
    return true;
  }

  internal void SetTargetLayer(TGIS_LayerPixel layer) => this.targetLayer = layer;

  /// <summary>
  /// Does nothing when either system is null or both are the same; otherwise every sample is
  /// reprojected in place.
  /// </summary>
  internal void ReprojectSamples(
    TGIS_CSCoordinateSystem source,
    TGIS_CSCoordinateSystem destination)
  {
    if (source == null)
      return;
    if (destination == null)
      return;
    if (AppHelpers.SameCoordinateSystem(source, destination))
      return;
    for (int index = 0; index < this.samples.Count; ++index)
      this.samples[index].Reproject(source, destination);
  }

  /// <summary>
  /// Samples outside the extent are dropped. If none remain, the old range is kept; otherwise the
  /// first kept sample seeds both ends directly and the rest are passed through UpdateRange.
  /// </summary>
  internal void FilterSamplesByExtent(TGIS_Extent extent)
  {
    List<GridVertex> list1 = new List<GridVertex>();
    for (int index = 0; index < this.samples.Count; ++index)
    {
      if (TGIS_Utils.GisIsPointInsideExtent(this.samples[index].Location, extent))
        list1.Add(this.samples[index]);
    }
    this.samples = list1;
    if (this.samples.Count <= 0)
      return;
    this.minValue = this.maxValue = (double) this.samples[0].ElevationValue;
    for (int index = 1; index < this.samples.Count; ++index)
      this.UpdateRange(this.samples[index]);
  }

  /// <summary>
  /// Builds an in-memory point layer in the given coordinate system from valid samples only. It
  /// returns a map from each new shape Uid to its vertex, which the triangles' source ids later
  /// index, and makes the new layer the source layer.
  /// </summary>
  private Dictionary<long, GridVertex> BuildSampleLayer(
    TGIS_CSCoordinateSystem coordinateSystem)
  {
    TGIS_LayerVector tgisLayerVector = new TGIS_LayerVector();
    FormMain mainForm = AppContext.MainForm;
    mainForm.SetProgressBar(Localizer2.GetLocalizedString("8400"), this.samples.Count);
    Dictionary<long, GridVertex> dictionary = new Dictionary<long, GridVertex>();
    int num1 = this.samples.Count / 100;
    int num2 = 0;
    tgisLayerVector.CS = coordinateSystem;
    for (int index = 0; index < this.samples.Count; ++index)
    {
      GridVertex vertex = this.samples[index];
      if (vertex.IsValid)
      {
        TGIS_Shape Shape = (TGIS_Shape) new TGIS_ShapePoint();
        AppHelpers.SetShapePoint(Shape, vertex.Location);
        TGIS_Shape shape = tgisLayerVector.AddShape(Shape);
        dictionary.Add(shape.Uid, vertex);
        ++num2;
        if (num2 > num1)
        {
          num2 = 0;
          mainForm.Step(index);
        }
      }
    }
    tgisLayerVector.RecalcExtent();
    this.sourceLayer = tgisLayerVector;
    mainForm.CloseBar();
    return dictionary;
  }

  /// <summary>
  /// The ids are Uids from BuildSampleLayer's layer; a missing id yields a null vertex for
  /// InterpolatePlane.
  /// </summary>
  private float InterpolateAt(
    TGIS_Point point,
    Dictionary<long, GridVertex> lookup,
    int firstId,
    int secondId,
    int thirdId)
  {
    lookup.TryGetValue((long) firstId, out GridVertex obj1);
    lookup.TryGetValue((long) secondId, out GridVertex obj2);
    lookup.TryGetValue((long) thirdId, out GridVertex obj3);
    return GridInterpolator.InterpolatePlane(point, obj1, obj2, obj3);
  }

  /// <summary>
  /// Solves n·(P − A) = 0 for the elevation, where n = (B − A) × (C − A) and Elevation is the third
  /// coordinate. For example, A = (0,0,0), B = (1,0,1) and C = (0,1,2) give n = (−1,−2,1), so at
  /// (0.5,0.5) the result is (0 + 0.5 + 1) / 1 = 1.5. Collinear corners make n's third part 0.
  /// </summary>
  internal static float InterpolatePlane(
    TGIS_Point point,
    GridVertex first,
    GridVertex second,
    GridVertex third)
  {
    GridVertex edge1 = GridInterpolator.Subtract(second, first);
    GridVertex edge2 = GridInterpolator.Subtract(third, first);
    GridVertex normal = GridInterpolator.Cross(edge1, edge2);
    return (float) ((normal.Location.X * first.Location.X + normal.Location.Y * first.Location.Y + normal.Elevation * first.Elevation - normal.Location.X * point.X - normal.Location.Y * point.Y) / normal.Elevation);
  }

  /// <summary>
  /// A cross product packed into a GridVertex: X and Y go into Location, and the third component is
  /// narrowed to float in ElevationValue.
  /// </summary>
  private static GridVertex Cross(GridVertex a, GridVertex b)
  {
    double x = a.Location.Y * b.Elevation - a.Elevation * b.Location.Y;
    double y = a.Elevation * b.Location.X - a.Location.X * b.Elevation;
    double z = a.Location.X * b.Location.Y - a.Location.Y * b.Location.X;
    return new GridVertex(new TGIS_Point(x, y)) { ElevationValue = (float) z };
  }

  /// <summary>
  /// A component-wise difference; the elevation difference is stored as the new vertex's value.
  /// </summary>
  private static GridVertex Subtract(GridVertex a, GridVertex b)
  {
    return new GridVertex(new TGIS_Point(a.Location.X - b.Location.X, a.Location.Y - b.Location.Y)) { ElevationValue = a.Elevation - b.Elevation };
  }

  /// <summary>
  /// Replaces the sample list. Fields are split on spaces, tabs or commas with empty pieces
  /// dropped, so "100.5, 200.25, 12.7" yields three fields. The range is not reset here; Initialize
  /// does that.
  /// </summary>
  internal void LoadSamplesFromFile(string path)
  {
    char[] chArray = new char[3]{ ' ', '\t', ',' };
    this.samples = new List<GridVertex>();
    using (StreamReader streamReader = new StreamReader(path))
    {
      while (!streamReader.EndOfStream)
      {
        string line = streamReader.ReadLine();
        string[] array = line.Split(chArray, StringSplitOptions.RemoveEmptyEntries);
        this.ParseSampleLine(array);
      }
    }
  }

  /// <summary>
  /// Only lines with exactly three fields that parse as x, y and a value become samples. Other
  /// lines, such as a header of X,Y,Z, are skipped silently.
  /// </summary>
  private void ParseSampleLine(string[] fields)
  {
    if (fields == null || fields.Length != 3)
      return;
    if (!AppHelpers.TryParseDouble(fields[0], out double num1) || !AppHelpers.TryParseDouble(fields[1], out double num2))
      return;
    if (!AppHelpers.TryParseFloat(fields[2], out float num3))
      return;
    GridVertex vertex = new GridVertex(new TGIS_Point(num1, num2), num3);
    this.UpdateRange(vertex);
    this.samples.Add(vertex);
  }

  /// <summary>
  /// A triangle with all three corners on the boundary is removed; one with none is kept. A mixed
  /// triangle is removed when its Length exceeds the long limit, or when it exceeds the short limit
  /// and any interior angle is under 10 degrees. Null triangles, and triangles whose corners are
  /// not all in lookup, are kept.
  /// </summary>
  private static bool ShouldRemoveTriangle(
    ShapeInfo2 triangle,
    Dictionary<long, GridVertex> lookup,
    double longEdgeLimit,
    double shortEdgeLimit,
    bool markOnly)
  {
    double num1 = 10.0;
    if (triangle == null)
      return false;
    double num2;
    if (lookup.TryGetValue((long) triangle.srcIdA, out GridVertex obj1) && lookup.TryGetValue((long) triangle.srcIdB, out GridVertex obj2) && lookup.TryGetValue((long) triangle.srcIdC, out GridVertex obj3))
    {
      int num3 = 0;
      if (obj1.IsBoundary)
        ++num3;
      if (obj2.IsBoundary)
        ++num3;
      if (obj3.IsBoundary)
        ++num3;
      if (num3 == 3)
        return true;
      if (num3 == 0)
        return false;
      num2 = triangle.Length;
      if (num2 > longEdgeLimit)
      {
        if (markOnly)
          triangle.ApplyOutlineStyle(TGIS_Color.Blue);
        else
          return true;
      }
      else if (num2 > shortEdgeLimit)
      {
        List<TGIS_Point> tgisPointList = triangle.GetPoints();
        if (tgisPointList.Count >= 3)
        {
          bool flag = false;
          if (FormSetDrop.ComputeAngleDegrees(tgisPointList[0], tgisPointList[1], tgisPointList[2]) < num1)
            flag = true;
          if (FormSetDrop.ComputeAngleDegrees(tgisPointList[1], tgisPointList[2], tgisPointList[0]) < num1)
            flag = true;
          if (FormSetDrop.ComputeAngleDegrees(tgisPointList[2], tgisPointList[0], tgisPointList[1]) < num1)
            flag = true;
          if (flag)
          {
            if (markOnly)
              triangle.ApplyOutlineStyle(TGIS_Color.Red);
            else
              return true;
          }
        }
      }
    }
    return false;
  }

  /// <summary>
  /// A uniform bucket grid over an extent, indexed [row][column] with Y first. Each triangle is
  /// listed in every bucket its bounding box overlaps.
  /// </summary>
  private class SpatialIndex
  {
    private const int Divisions = 100;
    private TGIS_Extent extent;
    private List<ShapeInfo2>[][] cells;
    private double cellWidth;
    private double cellHeight;

    internal SpatialIndex(TGIS_Extent bounds)
    {
      this.extent = bounds;
      this.cellWidth = (this.extent.XMax - this.extent.XMin) / (double) Divisions;
      this.cellHeight = (this.extent.YMax - this.extent.YMin) / (double) Divisions;
      // One extra bucket per axis lets a coordinate exactly on XMax or YMax land at index 100. For
      // example, a width of 1000 gives 10-unit buckets, and x = XMax maps to 100.
      int length1 = Divisions + 1;
      this.cells = new List<ShapeInfo2>[length1][];
      for (int index1 = 0; index1 < length1; ++index1)
      {
        this.cells[index1] = new List<ShapeInfo2>[length1];
        for (int index2 = 0; index2 < length1; ++index2)
          this.cells[index1][index2] = new List<ShapeInfo2>();
      }
    }

    internal void Insert(ShapeInfo2 triangle)
    {
      // Lower indices are clamped to 0, and upper ones are bounded by the loop tests, so parts of
      // a box outside the extent are dropped.
      int num1 = Math.Max(0, (int) ((triangle.yMin - this.extent.YMin) / this.cellHeight));
      int num2 = Math.Max(0, (int) ((triangle.xMin - this.extent.XMin) / this.cellWidth));
      int num3 = (int) ((triangle.yMax - this.extent.YMin) / this.cellHeight);
      int num4 = (int) ((triangle.xMax - this.extent.XMin) / this.cellWidth);
      for (int index1 = num1; index1 <= num3 && index1 >= 0 && index1 < this.cells.Length; ++index1)
      {
        for (int index2 = num2; index2 <= num4 && index2 >= 0 && index2 < this.cells[index1].Length; ++index2)
          this.cells[index1][index2].Add(triangle);
      }
    }

    internal List<ShapeInfo2> Query(TGIS_Point point)
    {
      try
      {
        int index1 = (int) ((point.Y - this.extent.YMin) / this.cellHeight);
        int index2 = (int) ((point.X - this.extent.XMin) / this.cellWidth);
        // Negative indices return null, and indices past the end throw inside the try, so they
        // also return null; FindTriangle treats null as no triangle.
        return index2 >= 0 && index1 >= 0 ? this.cells[index1][index2] : (List<ShapeInfo2>) null;
      }
      catch
      {
        return (List<ShapeInfo2>) null;
      }
    }
  }
}
