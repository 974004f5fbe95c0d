/*
 * Builds and refreshes the in-memory 2D mesh cells from the cell polygon layer and the project's
 * nodes and links, and creates, styles and highlights the cell and obstruction layers.
 * RebuildCells matches each cell polygon through its JunName field to a project node, then uses
 * TryBuildCell to turn that node's links into edges with bearings (ComputeAngle) and
 * shared-boundary widths (ComputeLinkWidth). UpdateMaxValues writes per-cell maximum depth, water
 * surface and volume gathered from node layers through CollectNodeValues. PromptNewLayer,
 * ImportShapeFile and AddShapeLayer form the shared path for creating a new layer file. The paint
 * handlers draw flow arrows and selection highlights, and share ProgressTracker and the
 * isRendering flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

using PCSWMM;

internal partial class MeshBuilder
{
  /// <summary>
  /// Without a pending refresh this only updates existing cells, either their screen positions or
  /// the paint hook. With a pending refresh it clears and rebuilds Cells from the cell layer, then
  /// computes flow vectors, hooks painting and imports time series. Problems with single cells go
  /// into log, which the finally block writes out on every path, including early returns.
  /// </summary>
  internal void RebuildCells(bool updateScreen)
  {
    TatukGIS.NDK.TGIS_LayerVector cellLayer;
    TatukGIS.NDK.TGIS_Shape shape;
    List<long> shapeIds;
    TimeSeriesType series;
    System.Text.StringBuilder log = new System.Text.StringBuilder();
    if (!this.NeedsRefresh)
    {
      if (updateScreen)
      {
        // Recomputes each cell's screen point for the current view, and sets IsClosed to whether
        // the cell's location lies inside the visible map extent.
        for (int index = 0; index < this.Cells.Count; ++index)
        {
          this.Cells[index].ScreenPoint = AppContext.MainForm.MapViewer.MapToScreen(this.Cells[index].Location);
          this.Cells[index].IsClosed = TatukGIS.NDK.TGIS_Utils.GisIsPointInsideExtent(this.Cells[index].Location, AppContext.MainForm.MapViewer.VisibleExtent);
        }
      }
      else
      {
        if (!this.TryGetCellLayer(out cellLayer))
          return;
        // Removing the handler before adding it keeps exactly one subscription however many times
        // this runs.
        cellLayer.PaintLayerEvent -= new TatukGIS.NDK.TGIS_LayerEvent(this.OnLayerPaint);
        cellLayer.PaintLayerEvent += new TatukGIS.NDK.TGIS_LayerEvent(this.OnLayerPaint);
      }
    }
    else
    {
      // The flag is cleared before the rebuild starts, so a rebuild that fails or returns early is
      // not retried on the next call.
      this.NeedsRefresh = false;
      try
      {
        AppHelpers.ShowWaitCursor();
        if (this.Cells.Count > 0)
        {
          this.Cells.Clear();
          GC.Collect();
        }
        if (!this.TryGetCellLayer(out cellLayer))
          return;
        Dictionary<string, MeshBuilder.CellShape> cellsByName = this.BuildShapeNameIndex(cellLayer);
        if (cellsByName == null || cellsByName.Count == 0)
          return;
        shapeIds = AppHelpers.GetAllShapeIds(cellLayer);
        if (shapeIds == null || shapeIds.Count == 0)
          return;
        FunctionType function;
        // The function's Locations supply the link IDs that give each cell edge its Index; with no
        // matching function, or one with no locations, no cells are built.
        if (!this.TryFindFunction(AppConstants.PrintMenuTitle, Localizer2.GetLocalizedName("906"), true, (StringBuilder) null, out function))
          return;
        // Keys are link IDs matched without regard to case. A duplicate ID makes Add throw, which
        // the catch below reports as an error dialog.
        Dictionary<string, int> locationIndex = new Dictionary<string, int>((IEqualityComparer<string>) StringComparer.CurrentCultureIgnoreCase);
        for (int index = 0; index < function.Locations.Count; ++index)
        {
          series = function.Locations[index];
          locationIndex.Add(series.ID, index);
        }
        // Only the first shape is read here, to learn whether layer lengths come back converted;
        // the length value itself is discarded.
        shape = cellLayer.GetShape(shapeIds[0]).MakeEditable();
        bool lengthConverted;
        AppHelpers.GetShapeLength(shape, out lengthConverted);
        bool isMetric = false;
        // A layer without a projected coordinate system leaves isMetric false.
        TatukGIS.NDK.TGIS_CSProjectedCoordinateSystem projectedCs = ((TatukGIS.NDK.TGIS_Layer) cellLayer).CS as TatukGIS.NDK.TGIS_CSProjectedCoordinateSystem;
        if (projectedCs != null)
        {
          string unitsWkt = ((TatukGIS.NDK.TGIS_CSAbstract) projectedCs.Units).WKT;
          if (AppHelpers.EqualsIgnoreCaseTrimmed(unitsWkt, "Meter"))
            isMetric = true;
          else if (unitsWkt.IndexOf("Foot", StringComparison.InvariantCultureIgnoreCase) >= 0)
            isMetric = false;
        }
        // Conversion is on only when lengths were converted and the layer units are not meters.
        // For example, converted lengths on a layer in feet give convertUnits = 1, and
        // ComputeLinkWidth then scales shared-edge lengths by 0.3048.
        int convertUnits = !(lengthConverted & !isMetric) ? 0 : 1;
        this.mainForm.SetProgressBar(Localizer2.GetLocalizedString("1904"), shapeIds.Count);
        // With 1000 shapes, stepSize is 10 and the bar advances every 11th shape, since the check
        // is strictly greater. Below 100 shapes stepSize is 0 and the bar advances on every shape.
        int stepSize = shapeIds.Count / 100;
        int stepCounter = 0;
        this.mainForm.ResultsHelper.Prepare();
        for (int index = 0; index < shapeIds.Count; ++index)
        {
          shape = cellLayer.GetShape(shapeIds[index]).MakeEditable();
          MeshBuilder.MeshCell cell;
          if (this.TryBuildCell(shape, locationIndex, log, updateScreen, cellsByName, convertUnits != 0, out cell))
            this.Cells.Add(cell);
          ++stepCounter;
          if (stepCounter > stepSize)
          {
            stepCounter = 0;
            this.mainForm.Step(index);
          }
        }
        this.mainForm.CloseBar();
        this.ComputeFlowVectors(cellLayer, log);
        cellLayer.PaintLayerEvent -= new TatukGIS.NDK.TGIS_LayerEvent(this.OnLayerPaint);
        cellLayer.PaintLayerEvent += new TatukGIS.NDK.TGIS_LayerEvent(this.OnLayerPaint);
        this.ImportTimeSeries();
      }
      catch (Exception ex)
      {
        AppHelpers.ShowErrorDialog(ex, (string) null);
      }
      finally
      {
        AppHelpers.ResetCursor();
        string messages = log.ToString();
        if (!string.IsNullOrEmpty(messages))
          this.mainForm.WriteLogMessage(messages, AppConstants.ApplicationTitle);
      }
    }
  }

  /// <summary>
  /// Searches the project's time series file for the first function whose category and type match,
  /// loading it on demand when load is true. Returns true only if that function has at least one
  /// location. Failure messages go into log when one is given, otherwise into a message box;
  /// function is meaningful only when true is returned.
  /// </summary>
  internal bool TryFindFunction(string category, string typeName, bool load, System.Text.StringBuilder log, out FunctionType function)
  {
    function = (FunctionType) null;
    string message;
    FileType file = this.mainForm.GetContext().GetTimeSeriesFile();
    if (file != null && file.Fns != null)
    {
      int found = -1;
      for (int index = 0; index < file.Fns.Count; ++index)
      {
        // function is overwritten on each pass, so it is assigned again from found once the search
        // succeeds.
        function = file.Fns[index];
        if (function.CategoryIs(category) && function.TypeIs(typeName))
        {
          found = index;
          if (load && !function.Loaded)
            function.Load(index);
          break;
        }
      }
      if (found < 0)
      {
        message = string.Format(Localizer2.GetLocalizedString("1906"), (object) typeName, (object) Path.GetFileName(file.FilePath));
        if (log == null)
          FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
        else
          log.AppendLine(message);
        return false;
      }
      function = file.Fns[found];
      return function.Locations != null && function.Locations.Count != 0;
    }
    // Reached when there is no time series file or it holds no function list; the message names
    // the current project's output file.
    message = string.Format(Localizer2.GetLocalizedString("1905"), (object) Path.GetFileName(this.mainForm.CurrentProjectFile.OutputFilePath));
    if (log == null)
      FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
    else
      log.AppendLine(message);
    return false;
  }

  /// <summary>
  /// Recomputes MaxWSE, MaxDepth and MaxVol for every cell from the maximum depth and head of the
  /// node named in its JunName field, then resets Depth and re-evaluates the listed fields. Work
  /// stops with a message when the first node layer is absent, and silently when there is no cell
  /// layer or it has no shapes.
  /// </summary>
  internal void UpdateMaxValues()
  {
    try
    {
      AppHelpers.ShowWaitCursor();
      TatukGIS.NDK.TGIS_LayerVector layer = (TatukGIS.NDK.TGIS_LayerVector) this.mainForm.MapViewer.Get(AppConstants.ObjectTypeNames[1]);
      if (layer == null)
      {
        FormMessage.ShowTextWithIcon(string.Format(KeyStore.FourthKey, (object) AppConstants.ObjectTypeNames[1]), MessageBoxIcon.Hand);
      }
      else
      {
        TatukGIS.NDK.TGIS_LayerVector cellLayer;
        if (!this.TryGetCellLayer(out cellLayer))
          return;
        List<long> shapeIds = AppHelpers.GetAllShapeIds(cellLayer);
        if (shapeIds == null || shapeIds.Count == 0)
          return;
        ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("9623"), shapeIds.Count, false);
        Dictionary<string, double> maxDepths = new Dictionary<string, double>((IEqualityComparer<string>) StringComparer.InvariantCultureIgnoreCase);
        Dictionary<string, double> maxHeads = new Dictionary<string, double>((IEqualityComparer<string>) StringComparer.InvariantCultureIgnoreCase);
        // CollectNodeValues keeps the first value seen for each name, so this order of layers sets
        // precedence: the first node layer, then index 4, then index 3.
        this.CollectNodeValues(layer, maxDepths, maxHeads);
        // Names from the first node layer whose Tag is not '2D'; only membership is used below.
        Dictionary<string, double> otherNodes = this.BuildNodeIndex2();
        layer = (TatukGIS.NDK.TGIS_LayerVector) this.mainForm.MapViewer.Get(AppConstants.ObjectTypeNames[4]);
        this.CollectNodeValues(layer, maxDepths, maxHeads);
        layer = (TatukGIS.NDK.TGIS_LayerVector) this.mainForm.MapViewer.Get(AppConstants.ObjectTypeNames[3]);
        this.CollectNodeValues(layer, maxDepths, maxHeads);
        List<PCSWMM.LyrProp.TField> fields = LayerFieldConfig.GetFieldsByNames(cellLayer, new string[4]
        {
          "MaxVol",
          "MaxDepth",
          "MaxWSE",
          "Depth"
        });
        for (int index = 0; index < shapeIds.Count; ++index)
        {
          TatukGIS.NDK.TGIS_Shape shape = cellLayer.GetShape(shapeIds[index]).MakeEditable();
          string junctionName = AppHelpers.GetShapeFieldString(shape, "JunName");
          double depth;
          if (maxDepths.ContainsKey(junctionName))
            maxDepths.TryGetValue(junctionName, out depth);
          else
            depth = 0.0;
          // For nodes in otherNodes, depth is recomputed from head and cell elevation. For
          // example, head 12.5 and Elevation 10 give depth 2.5. Cells with no head get MaxWSE "0"
          // and keep the looked-up or zero depth.
          if (maxHeads.ContainsKey(junctionName))
          {
            double maxHead;
            maxHeads.TryGetValue(junctionName, out maxHead);
            shape.SetField("MaxWSE", (object) maxHead);
            if (otherNodes.ContainsKey(junctionName))
              depth = maxHead - AppHelpers.ToDoubleOrZero(shape.GetField("Elevation"));
          }
          else
            shape.SetField("MaxWSE", (object) "0");
          this.SetVolumeFields(shape, depth);
          shape.SetField("Depth", (object) 0);
          ShapeExtensions.ApplyExpressionFields(shape, fields);
          progress.Increment(0);
        }
        progress.Finish();
      }
    }
    catch (Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, (string) null);
    }
    finally
    {
      AppHelpers.ResetCursor();
    }
  }

  /// <summary>
  /// Maps each named shape in the first node layer whose Tag is not '2D' to its position in the
  /// filtered list. Empty names are skipped, and for repeated names the first wins.
  /// </summary>
  private Dictionary<string, double> BuildNodeIndex2()
  {
    Dictionary<string, double> nodeIndexes = new Dictionary<string, double>((IEqualityComparer<string>) StringComparer.InvariantCultureIgnoreCase);
    TatukGIS.NDK.TGIS_LayerVector layer = (TatukGIS.NDK.TGIS_LayerVector) this.mainForm.MapViewer.Get(AppConstants.ObjectTypeNames[1]);
    if (layer != null)
    {
      List<long> shapeIds = VectorLayerExtensions.GetShapeIdsByExpression(layer, "Tag<>'2D'");
      for (int index = 0; index < shapeIds.Count; ++index)
      {
        string key = ShapeExtensions.GetName(layer.GetShape(shapeIds[index]).MakeEditable());
        if (!string.IsNullOrEmpty(key) && !nodeIndexes.ContainsKey(key))
          nodeIndexes.Add(key, (double) index);
      }
    }
    return nodeIndexes;
  }

  /// <summary>
  /// Zero or negative depth writes "0" to both fields. Otherwise volume is the unrounded depth
  /// times Area, rounded to three decimals. For example, depth 1.23456 and Area 10 store MaxDepth
  /// 1.235 and MaxVol 12.346.
  /// </summary>
  private void SetVolumeFields(TatukGIS.NDK.TGIS_Shape shape, double depth)
  {
    if (depth <= 0.0)
    {
      shape.SetField("MaxDepth", (object) "0");
      shape.SetField("MaxVol", (object) "0");
    }
    else
    {
      double volume = Math.Round(depth * AppHelpers.ToDoubleOrZero(shape.GetField("Area")), 3);
      double roundedDepth = Math.Round(depth, 3);
      shape.SetField("MaxDepth", (object) roundedDepth);
      shape.SetField("MaxVol", (object) volume);
    }
  }

  private void CollectNodeValues(TatukGIS.NDK.TGIS_LayerVector layer, Dictionary<string, double> maxDepths, Dictionary<string, double> maxHeads)
  {
    List<long> shapeIds = AppHelpers.GetAllShapeIds(layer);
    if (shapeIds == null || shapeIds.Count == 0)
      return;
    string str1 = HydraulicFields.GetDefinitions()[1].Name;
    string str2 = HydraulicFields.GetDefinitions()[2].Name;
    for (int index = 0; index < shapeIds.Count; ++index)
    {
      TatukGIS.NDK.TGIS_Shape shape = layer.GetShape(shapeIds[index]).MakeEditable();
      string key = ShapeExtensions.GetName(shape);
      if (!maxDepths.ContainsKey(key))
      {
        double depth;
        depth = Convert.ToDouble(shape.GetField(str1));
        maxDepths.Add(key, depth);
        double head;
        head = Convert.ToDouble(shape.GetField(str2));
        maxHeads.Add(key, head);
      }
    }
  }

  /// <summary>
  /// Paint handler for the cell layer. The layer always draws itself, and flow arrows for the
  /// current animation step are added only while animation results are active, the flow-arrow
  /// command is checked and the layer is named "2D cells". Exceptions are written to the console so
  /// that painting continues.
  /// </summary>
  private void OnLayerPaint(object sender, TatukGIS.NDK.TGIS_LayerEventArgs e)
  {
    try
    {
      TatukGIS.NDK.TGIS_Layer layer = e.Layer;
      e.Layer.Draw();
      if (this.mainForm.ModelBridge.AnimationResults == null || !this.mainForm.ModelBridge.AnimationResults.IsActive || !this.mainForm.MapPanel.ShowFlowArrowsCommand.Checked || !(layer.Name == "2D cells"))
        return;
      this.DrawArrows(this.mainForm.MapPanel.AnimateControl.GetCurrentStep(), VectorLayerExtensions.GetRendererGraphics((TatukGIS.NDK.TGIS_LayerVector) layer), false);
    }
    catch (Exception ex)
    {
      Console.Write(ex.ToString());
    }
  }

  /// <summary>
  /// Builds one cell from a cell polygon. The cell is placed at its JunName node's point, with
  /// Opacity taken from Area, and each link of ObjType 8 that has a shape and an entry in
  /// locationIndex becomes an edge. Returns true only when at least one edge was added. Missing
  /// nodes and exceptions are logged and give false.
  /// </summary>
  private bool TryBuildCell(TatukGIS.NDK.TGIS_Shape cellShape, Dictionary<string, int> locationIndex, StringBuilder log, bool updateScreen, Dictionary<string, MeshBuilder.CellShape> cellsByName, bool convertUnits, out MeshBuilder.MeshCell cell)
  {
    cell = (MeshBuilder.MeshCell) null;
    try
    {
      string junctionName = AppHelpers.GetShapeFieldString(cellShape, "JunName");
      PCSWMM.TNode node = this.FindNode(junctionName);
      TatukGIS.NDK.TGIS_Shape nodeShape = node?.GetShape();
      if (node != null && nodeShape != null)
      {
        cell = new MeshBuilder.MeshCell();
        cell.Key = cellShape.Uid;
        cell.Name = ShapeExtensions.GetName(cellShape);
        cell.Label = junctionName;
        TatukGIS.NDK.TGIS_Point point = nodeShape.GetPoint(0, 0);
        cell.Location = point;
        cell.Opacity = AppHelpers.ToDoubleOrZero(cellShape.GetField("Area"));
        if (updateScreen)
        {
          cell.ScreenPoint = AppContext.MainForm.MapViewer.MapToScreen(cell.Location);
          cell.IsClosed = TatukGIS.NDK.TGIS_Utils.GisIsPointInsideExtent(cell.Location, AppContext.MainForm.MapViewer.VisibleExtent);
        }
        string sampleValue = AppHelpers.GetShapeFieldString(cellShape, MeshBuilder.SampleFields()[0].Name);
        // Only ClassifyName results 0 and 3 make the cell visible.
        switch (this.ClassifyName(sampleValue))
        {
          case 0:
            cell.IsVisible = true;
            break;
          case 3:
            cell.IsVisible = true;
            break;
          default:
            cell.IsVisible = false;
            break;
        }
        for (int index = 0; index < node.Links.Count; ++index)
        {
          PCSWMM.TLink link = node.Links[index];
          if (link.ObjType == 8)
          {
            TatukGIS.NDK.TGIS_Shape linkShape = this.mainForm.ShapeIndex.FindLinkShape(link.ID);
            if (linkShape != null && locationIndex.ContainsKey(link.ID))
            {
              int edgeIndex;
              locationIndex.TryGetValue(link.ID, out edgeIndex);
              MeshBuilder.CellEdge edge = new MeshBuilder.CellEdge(link.ID);
              edge.Index = edgeIndex;
              // Bearings always follow the link from Node1 to Node2. When this cell is Node1 the
              // vector runs outward and IsSelected is false; when it is Node2 the vector is
              // reversed and IsSelected is true. A link that touches neither end is skipped.
              if (link.Node1 == junctionName)
              {
                TatukGIS.NDK.TGIS_Shape otherShape = this.FindShapeByNode(link.Node2);
                if (otherShape == null)
                {
                  // A missing far-end shape skips the link; it is logged only when the link's
                  // Data[4] is "2D".
                  if (link.Data[4] == "2D")
                    log.AppendLine(string.Format(Localizer2.GetLocalizedString("705"), (object) link.Node2, (object) link.ID));
                  continue;
                }
                else
                {
                  edge.IsSelected = false;
                  TatukGIS.NDK.TGIS_Point point2 = otherShape.GetPoint(0, 0);
                  double dx = point2.X - point.X;
                  double dy = point2.Y - point.Y;
                  edge.Bearing = this.ComputeAngle(Math.Sqrt(dx * dx + dy * dy), dx, dy);
                }
              }
              else
              {
                if (!(link.Node2 == junctionName))
                  continue;
                TatukGIS.NDK.TGIS_Shape otherShape = this.FindShapeByNode(link.Node1);
                if (otherShape == null)
                {
                  if (link.Data[4] == "2D")
                    log.AppendLine(string.Format(Localizer2.GetLocalizedString("704"), (object) link.Node1, (object) link.ID));
                  continue;
                }
                edge.IsSelected = true;
                TatukGIS.NDK.TGIS_Point point3 = otherShape.GetPoint(0, 0);
                double reverseDx = point.X - point3.X;
                double reverseDy = point.Y - point3.Y;
                edge.Bearing = this.ComputeAngle(Math.Sqrt(reverseDx * reverseDx + reverseDy * reverseDy), reverseDx, reverseDy);
              }
              // X comes from link data and Y from the shared cell boundary. Y is raised to at
              // least X, then scaled by 3.2808 for US projects.
              edge.X = AppHelpers.ParseDoubleOrZero(link.Data[18]);
              edge.Y = this.ComputeLinkWidth(link, cellsByName, cellShape.Layer, convertUnits);
              if (edge.Y < edge.X)
                edge.Y = edge.X;
              if (this.mainForm.GetProject().UnitSystem == FieldCatalog.TUnitSystem.usUS)
                edge.Y *= 3.2808;
              if (link.Data[MeshBuilder.ShapeTypeCode] == "RECT_OPEN")
              {
                if (edge.Y <= 0.0)
                  log.AppendLine(string.Format("Cell width is 0 for link {0}", (object) edge.Text));
                if (edge.X <= 0.0)
                  log.AppendLine(string.Format("Conduit width is 0 for link {0}", (object) edge.Text));
              }
              // Width holds the link's Length field and Height its measured shape length, scaled
              // to feet for US projects when the measurement is in meters.
              edge.Width = AppHelpers.ToDoubleOrZero(linkShape.GetField("Length"));
              bool inMeters;
              edge.Height = AppHelpers.GetShapeLength(linkShape, out inMeters);
              if (this.mainForm.GetProject().UnitSystem == FieldCatalog.TUnitSystem.usUS & inMeters)
                edge.Height *= 3.2808;
              cell.Edges.Add(edge);
            }
          }
        }
        return cell.Edges.Count != 0;
      }
      log.AppendLine(string.Format(Localizer2.GetLocalizedString("1881"), (object) junctionName));
      return false;
    }
    catch (Exception ex)
    {
      log.AppendLine(ex.Message);
    }
    return false;
  }

  /// <summary>
  /// Looks the name up as a node of type 4 first, then type 7.
  /// </summary>
  private PCSWMM.TNode FindNode(string name)
  {
    PCSWMM.TNode node = this.mainForm.GetProject().FindNodeOfType(4, name);
    if (node == null)
      node = this.mainForm.GetProject().FindNodeOfType(7, name);
    return node;
  }

  /// <summary>
  /// Looks the name up in shape index category 1 first, then category 4.
  /// </summary>
  private TatukGIS.NDK.TGIS_Shape FindShapeByNode(string name)
  {
    TatukGIS.NDK.TGIS_Shape shape = this.mainForm.ShapeIndex.FindShape(1, name);
    if (shape == null)
      shape = this.mainForm.ShapeIndex.FindShape(4, name);
    return shape;
  }

  /// <summary>
  /// Returns 0 unless both link ends name cells in cellsByName. Otherwise the width is the length
  /// of the second cell's outline inside the first cell, which is their shared boundary. When they
  /// only touch, it is the nearest vertex gap with a 1e-8 tolerance. The 0.3048 scaling applies
  /// only to the shared-boundary length.
  /// </summary>
  private double ComputeLinkWidth(PCSWMM.TLink link, Dictionary<string, MeshBuilder.CellShape> cellsByName, TatukGIS.NDK.TGIS_LayerVector layer, bool toMeters)
  {
    double width;
    if (!cellsByName.ContainsKey(link.Node1))
      return 0.0;
    MeshBuilder.CellShape cellShape;
    cellsByName.TryGetValue(link.Node1, out cellShape);
    TatukGIS.NDK.TGIS_Shape shape1 = layer.GetShape(cellShape.Id);
    shape1 = shape1.MakeEditable();
    if (!cellsByName.ContainsKey(link.Node2))
      return 0.0;
    cellsByName.TryGetValue(link.Node2, out cellShape);
    TatukGIS.NDK.TGIS_Shape shape2 = layer.GetShape(cellShape.Id);
    shape2 = shape2.MakeEditable();
    TatukGIS.NDK.TGIS_Shape overlap = ((TatukGIS.NDK.TGIS_Shape) shape2.AsArc()).Intersection(shape1, true);
    if (overlap == null)
    {
      if (shape1.Touch(shape2))
        width = ShapeExtensions.GetNearestVertexGap(shape1, shape2, 1E-08);
      else
        width = 0.0;
    }
    else
    {
      width = overlap.Length();
      if (toMeters)
        width *= 0.3048;
    }
    return width;
  }

  /// <summary>
  /// Returns the direction of (dx, dy) in radians, counter-clockwise from the +X axis, in the range
  /// 0 to below 2π. Axis-aligned and zero vectors are handled before the quadrant formulas. For
  /// example, (1, -1) gives 7π/4, (-1, 1) gives 3π/4 and (-1, -1) gives 5π/4.
  /// </summary>
  private double ComputeAngle(double distance, double dx, double dy)
  {
    double angle;
    if (distance == 0.0)
      angle = 0.0;
    else if (dx == 0.0 && dy == 0.0)
      angle = 0.0;
    else if (dx == 0.0)
    {
      if (dy > 0.0)
        angle = Math.PI / 2.0;
      else
        angle = 4.71238898038469;
    }
    else if (dy == 0.0)
    {
      if (dx > 0.0)
        angle = 0.0;
      else
        angle = Math.PI;
    }
    else if (dx > 0.0)
    {
      if (dy > 0.0)
        angle = Math.Acos(dx / distance);
      else
        angle = 2.0 * Math.PI - Math.Acos(dx / distance);
    }
    else if (dy > 0.0)
      angle = Math.PI / 2.0 + Math.Acos(dy / distance);
    else
      angle = Math.PI + Math.Acos(-dx / distance);
    return angle;
  }

  /// <summary>
  /// Asks for a new polygon layer file, suggesting "Bounding", and adds the cell fields once it has
  /// been created. Returns the layer name, or null when cancelled or failed.
  /// </summary>
  internal string CreateCellLayer()
  {
    TatukGIS.NDK.TGIS_LayerVector layer;
    if (MeshBuilder.PromptNewLayer(TatukGIS.NDK.TGIS_ShapeType.Polygon, "Bounding", Localizer2.GetLocalizedString("1907"), out layer, true))
      this.AddCellFields(layer);
    return (string) layer?.Name;
  }

  /// <summary>
  /// Styles the layer, adds one field per sample field definition and saves the layer.
  /// </summary>
  internal void AddCellFields(TatukGIS.NDK.TGIS_LayerVector layer)
  {
    MeshBuilder.StyleCellLayer(layer);
    foreach (FieldCatalog.FieldDefinition definition in MeshBuilder.SampleFields())
      layer.AddField(definition.Name, definition.FieldType, definition.Width, definition.Decimals);
    ProjectFile.SaveLayerSafely(layer);
  }

  internal static void StyleCellLayer(TatukGIS.NDK.TGIS_LayerVector layer)
  {
    if (layer?.Params == null)
      return;
    // Red solid outline with no fill, so the underlying map shows through each cell.
    layer.Params.Area.OutlineWidth = 40;
    layer.Params.Area.OutlineColor = TatukGIS.NDK.TGIS_Color.Red;
    layer.Params.Area.OutlineStyle = TatukGIS.NDK.TGIS_PenStyle.Solid;
    layer.Params.Area.Pattern = TatukGIS.NDK.TGIS_BrushStyle.Clear;
  }

  /// <summary>
  /// Shows a save dialog for a new shape, DXF or MIF file, and creates the layer through
  /// ImportShapeFile. Returns false while an edit is busy, on cancel or on error. The dialog's own
  /// existence and overwrite checks are off because ImportShapeFile asks about existing files
  /// itself.
  /// </summary>
  internal static bool PromptNewLayer(TatukGIS.NDK.TGIS_ShapeType shapeType, string fileName, string title, out TatukGIS.NDK.TGIS_LayerVector layer, bool loadContents = true)
  {
    layer = (TatukGIS.NDK.TGIS_LayerVector) null;
    FormMain formMain = AppContext.MainForm;
    if (formMain.GetEditState().IsBusy())
    {
      formMain.GetEditState().ShowBusyMessage();
      return false;
    }
    SaveFileDialog saveFileDialog = new SaveFileDialog();
    try
    {
      saveFileDialog.Filter = "Arcview Shape File (*.shp, *.shx, *.dbf)|*.SHP|Autocad (*.dxf)|*.DXF|Mapinfo Interchange (*.mif, *.mid)|*.MIF";
      saveFileDialog.FileName = fileName;
      saveFileDialog.Title = title;
      saveFileDialog.InitialDirectory = formMain.GetFolderHistory().GetFolder(3);
      saveFileDialog.CheckPathExists = false;
      saveFileDialog.CheckFileExists = false;
      saveFileDialog.OverwritePrompt = false;
      return saveFileDialog.ShowDialog() == DialogResult.OK && MeshBuilder.ImportShapeFile(shapeType, saveFileDialog.FileName, title, out layer, loadContents);
    }
    catch (Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, (string) null);
    }
    finally
    {
      saveFileDialog.Dispose();
    }
    return false;
  }

  internal static bool ImportShapeFile(TatukGIS.NDK.TGIS_ShapeType shapeType, string path, string title, out TatukGIS.NDK.TGIS_LayerVector layer, bool loadContents = true)
  {
    layer = (TatukGIS.NDK.TGIS_LayerVector) null;
    // An existing file is used only after the user answers Yes.
    if (File.Exists(path) && FormMessage.ShowTextWithKindCaption(string.Format(FormMain.VersionLabel(), (object) path) + "\r\n" + Localizer2.GetLocalizedString("4542"), title, MessageButtons.YesNo, MessageBoxIcon.Question) != PCSWMM.Utility.DlgResult.Yes)
      return false;
    FormMain formMain = AppContext.MainForm;
    string layerName = Path.GetFileNameWithoutExtension(path);
    // Layer names come from the file name without extension, so a file whose name matches a layer
    // already on the map is refused.
    if (VectorLayerExtensions.FindLayerByName(formMain.MapViewer, layerName) != null)
    {
      FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("233"), (object) layerName), MessageBoxIcon.Hand);
      return false;
    }
    // Folder slot 3 is the same slot PromptNewLayer opens in, so the next prompt starts where this
    // file was placed.
    formMain.GetFolderHistory().SetFolder(3, Path.GetDirectoryName(path));
    MeshBuilder.AddShapeLayer(path, shapeType, loadContents);
    if (formMain.MapViewer.Get(layerName) is TatukGIS.NDK.TGIS_LayerVector newLayer)
    {
      layer = newLayer;
      return layer != null;
    }
    return false;
  }

  /// <summary>
  /// The layer is added to the map before the file is imported, and removed again by name if the
  /// import fails. On success the open project is asked to refresh, or everything is saved when
  /// there is none.
  /// </summary>
  private static void AddShapeLayer(
    string path,
    TatukGIS.NDK.TGIS_ShapeType shapeType,
    bool loadContents)
  {
    FormMain formMain = AppContext.MainForm;
    string nameWithoutExtension = Path.GetFileNameWithoutExtension(path);
    TatukGIS.NDK.TGIS_LayerVector layer1 = new TatukGIS.NDK.TGIS_LayerVector();
    layer1.Name = nameWithoutExtension;
    layer1.Caption = nameWithoutExtension;
    formMain.AddLayerWithRefresh((TatukGIS.NDK.TGIS_Layer) layer1, false);
    layer1.DefaultShapeType = shapeType;
    if (formMain.ImportLayerFile(layer1, path, shapeType, false, loadContents))
    {
      if (formMain.CurrentProjectFile != null)
        formMain.CurrentProjectFile.RequestRefresh();
      else
        formMain.SaveAll();
    }
    else
      formMain.DeleteLayerByName(nameWithoutExtension);
  }

  /// <summary>
  /// Same flow as CreateCellLayer, suggesting "Obstructions" and adding the outlet field set and
  /// obstruction styling.
  /// </summary>
  internal string CreateObstructionLayer()
  {
    TatukGIS.NDK.TGIS_LayerVector layer;
    if (MeshBuilder.PromptNewLayer(TatukGIS.NDK.TGIS_ShapeType.Polygon, "Obstructions", Localizer2.GetLocalizedString("1908"), out layer, true))
    {
      MeshBuilder.SetupLayerFields(layer, TatukGIS.NDK.TGIS_ShapeType.Polygon, MeshBuilder.OutletFields());
      this.ApplyObstructionStyle(layer);
    }
    return (string) layer?.Name;
  }

  private void ApplyObstructionStyle(TatukGIS.NDK.TGIS_LayerVector layer)
  {
    if (layer == null)
      return;
    MeshBuilder.StyleObstructionLayer(layer);
  }

  internal static void StyleObstructionLayer(TatukGIS.NDK.TGIS_LayerVector layer)
  {
    if (layer?.Params == null)
      return;
    // Solid fill with a narrower outline than cell layers, in fixed fill and outline colours.
    layer.Params.Area.OutlineWidth = 20;
    layer.Params.Area.Color = TatukGIS.NDK.TGIS_Color.FromRGB((byte) 153, (byte) 102, (byte) 51);
    layer.Params.Area.Pattern = TatukGIS.NDK.TGIS_BrushStyle.Solid;
    layer.Params.Area.OutlineColor = TatukGIS.NDK.TGIS_Color.FromRGB((byte) 41, (byte) 41, (byte) 41);
  }

  /// <summary>
  /// Draw handler that, while highlighting is on and the renderer is a TGIS_RendererAbstract,
  /// paints the selection first and then draws the layer.
  /// </summary>
  private void OnLayerDrawn(object sender, TatukGIS.NDK.TGIS_LayerEventArgs e)
  {
    TatukGIS.NDK.TGIS_LayerVector layer = (TatukGIS.NDK.TGIS_LayerVector) e.Layer;
    if (this.mainForm.HighlightSelection && layer.Renderer is TatukGIS.NDK.TGIS_RendererAbstract renderer)
      this.PaintLayerSelection(layer, renderer);
    layer.Draw();
  }

  /// <summary>
  /// Dashed pen of width 2 in the main form's selection colour; shared by both selection painters.
  /// </summary>
  private void ApplyCanvasPen(TatukGIS.NDK.TGIS_RendererAbstract renderer)
  {
    if (renderer == null)
      return;
    renderer.CanvasPen.Width = 2;
    renderer.CanvasPen.Style = TatukGIS.NDK.TGIS_PenStyle.Dash;
    renderer.CanvasPen.Color = ConversionExtensions.ToTatukColor(this.mainForm.SelectionColor);
  }

  /// <summary>
  /// Acts only on the active obstruction layer. It refreshes the selection cache with the shapes
  /// inside the visible extent, expressed in the layer's coordinate system, then renders the
  /// unselected shapes. The isRendering flag makes nested calls return at once and is cleared in
  /// finally.
  /// </summary>
  internal void PaintLayerSelection(
    TatukGIS.NDK.TGIS_LayerVector layer,
    TatukGIS.NDK.TGIS_RendererAbstract renderer)
  {
    if (layer == null || !((TatukGIS.NDK.TGIS_Layer) layer).Active || !(((TatukGIS.NDK.TGIS_Layer) layer).Name == this.GetObstructionLayerName()))
      return;
    if (this.isRendering)
      return;
    this.isRendering = true;
    try
    {
      // The cache is created on first use and reused afterwards; PaintSelectedShapes relies on it
      // existing.
      if (this.ProgressTracker == null)
        this.ProgressTracker = new SelectionRenderCache(this);
      TatukGIS.NDK.TGIS_Extent visibleExtent = this.mainForm.MapViewer.VisibleExtent;
      if (!((TatukGIS.NDK.TGIS_Layer) layer).CS.Equals(this.mainForm.MapViewer.CS))
        visibleExtent = ((TatukGIS.NDK.TGIS_Layer) layer).CS.ExtentFromCS(this.mainForm.MapViewer.CS, visibleExtent);
      List<long> shapeIds = VectorLayerExtensions.GetShapeIdsFromParams(layer, visibleExtent);
      this.ProgressTracker.RefreshSelection(layer, shapeIds);
      this.ApplyCanvasPen(renderer);
      this.ProgressTracker.RenderUnselected(renderer);
    }
    finally
    {
      this.isRendering = false;
    }
  }

  /// <summary>
  /// Draws the obstruction layer's selected shapes with a dashed pen and no fill, and does nothing
  /// when nothing is selected. The cache is rebuilt first when highlighting is off, no cache exists
  /// yet, or the selection changed.
  /// </summary>
  internal void PaintSelectedShapes(
    TatukGIS.NDK.TGIS_RendererAbstract renderer)
  {
    if (renderer == null)
      return;
    TatukGIS.NDK.TGIS_LayerVector layerVector;
    if (!this.TryGetObstructionLayer(out layerVector) || layerVector.SelectedList == null || layerVector.SelectedList.Count == 0)
      return;
    if (!this.mainForm.HighlightSelection || this.ProgressTracker == null || this.ProgressTracker.IsSelectionChanged(layerVector))
      this.PaintLayerSelection(layerVector, (TatukGIS.NDK.TGIS_RendererAbstract) null);
    if (this.ProgressTracker == null)
      return;
    this.ApplyCanvasPen(renderer);
    renderer.CanvasBrush.Style = TatukGIS.NDK.TGIS_BrushStyle.Clear;
    TatukGIS.NDK.TGIS_Extent visibleExtent = this.mainForm.MapViewer.VisibleExtent;
    int width = ShapeArrowRenderer.GetSymbolSize(renderer);
    // The surrounding polygon is built from the visible extent and the renderer's symbol size, and
    // is passed with that size to RenderSelected.
    TatukGIS.NDK.TGIS_ShapePolygon surrounding = AppHelpers.CreateSurroundingPolygon(visibleExtent, width, out double _);
    this.ProgressTracker.RenderSelected(renderer, surrounding, width);
  }
}
