/*
 * Builds a rotated, staggered lattice of points inside a ring polygon, links line shapes to mesh
 * cells with new nodes and conduits, and styles the 2D layers. BuildCellGrid turns the ring's
 * extent and a rotation angle into a row count, a column count and one start point per row. It
 * then hands a shared GridBuildContext to a background task and polls its Counter for progress.
 * Once the task ends, it writes every collected point as a shape. ImportCellsAsNodes runs
 * separately: for each cell that touches a source line it adds a node on that line and a conduit
 * from the cell's junction to it. ShowSelectionDialog routes a dialog choice to one of the styling
 * routines, one of which is ApplyTwoDLayerStyles.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using TatukGIS.NDK;

internal partial class MeshBuilder
{
  /// <summary>
  /// Replaces the shape's Elevation with the raster value at the point. The shape's current
  /// Elevation, read as zero when it is not numeric, is passed as the fallback value. With no
  /// raster layer the shape is left unchanged.
  /// </summary>
  private void AddElevationOffset(TGIS_Shape shape, TGIS_LayerPixel pixelLayer, TGIS_Point point)
  {
    if (pixelLayer == null)
      return;
    double elevation = AppHelpers.ToDoubleOrZero(shape.GetField("Elevation"));
    double sampled = this.SampleRasterOrDefault(pixelLayer, point, elevation);
    shape.SetField("Elevation", (object) sampled);
  }

  /// <summary>
  /// Returns the first ring whose half-open range [PartUid, RingId) contains the item's ShapeUid,
  /// or null when none does. The scan is linear, so if ranges overlap, the earlier ring in the list
  /// wins.
  /// </summary>
  private ShapeRing FindSegmentAt(SpatialItem item, List<ShapeRing> rings)
  {
    ShapeRing ring = (ShapeRing) null;
    for (int index = 0; index < rings.Count; ++index)
    {
      if (rings[index].PartUid <= item.ShapeUid && item.ShapeUid < rings[index].RingId)
      {
        ring = rings[index];
        break;
      }
    }
    return ring;
  }

  /// <summary>
  /// Covers the ring's extent with a lattice whose rows are rowSpacing apart and whose cells are
  /// resolution apart along a row, rotated by angle degrees. Odd rows are shifted by rowOffset. The
  /// points found inside the ring get Style, Resolution and, if a raster is given, Elevation
  /// fields.
  /// </summary>
  private void BuildCellGrid(
    TGIS_LayerVector layer,
    ShapeRing ring,
    double angle,
    double rowSpacing,
    double resolution,
    double rowOffset,
    TGIS_LayerPixel pixelLayer,
    string style,
    bool useBuffer)
  {
    MeshBuilder.GridBuildContext gridState = new MeshBuilder.GridBuildContext();
    gridState.Owner = this;
    gridState.Context = ring;
    gridState.Tolerance = resolution;
    gridState.IsClosed = useBuffer;
    AppHelpers.ShowWaitCursor();
    // The buffered polygon is used only when the caller asks for it and the ring has a positive
    // buffer size; otherwise the plain ring is tested.
    if (gridState.Context.BufferSize <= 0.0)
      gridState.IsClosed = false;
    TGIS_Extent extent;
    TGIS_Shape bufferShape = (TGIS_Shape) null;
    if (gridState.IsClosed)
    {
      bufferShape = gridState.Context.BufferedPolygon();
      // If the buffered polygon cannot be built, the plain extent is used, while IsClosed stays
      // true.
      extent = bufferShape != null ? bufferShape.Extent : gridState.Context.Extent();
    }
    else
      extent = gridState.Context.Extent();
    // The extent is trimmed by unequal margins on each side: one fifth of a cell at the right,
    // half a cell at the left, half a row at the top and one fifth of a row at the bottom.
    // Example: tolerance 10 and row spacing 10 shrink a 0..100 box to x 5..98 and y 2..95.
    extent.XMax -= gridState.Tolerance / 5.0;
    extent.XMin += gridState.Tolerance / 2.0;
    extent.YMax -= rowSpacing / 2.0;
    extent.YMin += rowSpacing / 5.0;
    // An extent that is too small to hold any lattice after trimming yields no points, and the
    // method returns before the progress bar is shown.
    if (extent.XMax <= extent.XMin || extent.YMax <= extent.YMin)
      return;
    TGIS_Point topLeft = new TGIS_Point(extent.XMin, extent.YMax);
    TGIS_Point topRight = new TGIS_Point(extent.XMax, extent.YMax);
    TGIS_Point bottomLeft = new TGIS_Point(extent.XMin, extent.YMin);
    TGIS_Point bottomRight = new TGIS_Point(extent.XMax, extent.YMin);
    // Brings any input angle into 0..360 by whole turns, so -30 becomes 330 and 400 becomes 40.
    for (; angle > 360.0; angle -= 360.0)
      ;
    for (; angle < 0.0; angle += 360.0)
      ;
    // The rotation is reduced to 0..90 degrees. rowsAlongAngle records whether rows run along the reduced
    // angle (true: 0..90 and 180..270) or across it (false: 90..180 and 270..360). A 180-degree
    // turn gives the same lattice, so it only drops 180. An input of exactly 360 becomes 90 with
    // rowsAlongAngle false.
    bool rowsAlongAngle = true;
    if (angle >= 180.0 && angle < 270.0)
      angle -= 180.0;
    else if (angle >= 90.0 && angle < 180.0)
    {
      angle -= 90.0;
      rowsAlongAngle = false;
    }
    else if (angle >= 270.0 && angle <= 360.0)
    {
      angle = angle - 270.0;
      rowsAlongAngle = false;
    }
    // From here on, angle is in radians within 0..pi/2, so every sine and cosine below is
    // non-negative.
    angle = angle * Math.PI / 180.0;
    gridState.Count = gridState.Level = 0;
    double p1 = extent.XMax - extent.XMin;
    double p2 = extent.YMax - extent.YMin;
    // diagonalAngle is the angle of the extent's diagonal. Projecting the diagonal onto the rotated axes
    // gives how many rows and columns are needed to cover the box. Example: a 100 x 100 box at
    // angle 0 has a diagonal of 141.4 at 45 degrees, which projects to 100. With row spacing 10
    // that gives 10 rows, plus 1.
    double diagonalAngle = Math.Atan(p2 / p1);
    double rowProjectionAngle = diagonalAngle + angle;
    double p3 = TGIS_Utils.GisPoint2Point(topLeft, bottomRight) * Math.Sin(rowProjectionAngle);
    if (rowsAlongAngle)
      gridState.Count = (int) (p3 / rowSpacing);
    else
      gridState.Level = (int) (p3 / gridState.Tolerance);
    // The complementary diagonal, from top-right to bottom-left, projected onto the other axis
    // gives the second count. Example: a 100 x 100 box at angle 0 gives 141.4 times sin 45
    // degrees, which is 100; with tolerance 10 that is 10 cells, plus 1.
    double otherDiagonalAngle = Math.PI / 2.0 - Math.Atan(p2 / p1);
    double columnProjectionAngle = otherDiagonalAngle + angle;
    double p4 = TGIS_Utils.GisPoint2Point(topRight, bottomLeft) * Math.Sin(columnProjectionAngle);
    if (rowsAlongAngle)
      gridState.Level = (int) (p4 / gridState.Tolerance);
    else
      gridState.Count = (int) (p4 / rowSpacing);
    // The extra row and column cover the remainder that the integer truncation above drops.
    gridState.Count = gridState.Count + 1;
    gridState.Level = gridState.Level + 1;
    double d1;
    double d2;
    TGIS_Point rowStart;
    double rowStepX;
    double rowStepY;
    if (rowsAlongAngle)
    {
      // Rows along the angle start behind the top-left corner, pulled back along the row direction
      // so the rotated rows still reach the box's left edge. At angle 0 the pull-back is zero and
      // the start is the top-left corner; rows then step straight down by rowSpacing.
      double pullBack = p2 * Math.Sin(angle);
      d1 = pullBack * Math.Cos(angle);
      d2 = pullBack * Math.Sin(angle);
      rowStart = new TGIS_Point(topLeft.X - d1, topLeft.Y - d2);
      d1 = gridState.Tolerance * Math.Cos(angle);
      d2 = gridState.Tolerance * Math.Sin(angle);
      // MinLength and MaxLength hold the x and y parts of the odd-row offset in the lattice's
      // rotated frame.
      gridState.MinLength = rowOffset * Math.Cos(angle);
      gridState.MaxLength = rowOffset * Math.Sin(angle);
      rowStepX = rowSpacing * Math.Sin(angle);
      rowStepY = rowSpacing * Math.Cos(angle);
    }
    else
    {
      // Rows across the angle start ahead of the top-left corner along the x axis. Example: at
      // reduced angle 0, the pull-forward is the full width p1, so the start is the top-right
      // corner. Cells then run downward, and each new row moves left by rowSpacing.
      double pullForward = p1 * Math.Cos(angle);
      d1 = pullForward * Math.Cos(angle);
      d2 = pullForward * Math.Sin(angle);
      rowStart = new TGIS_Point(topLeft.X + d1, topLeft.Y + d2);
      d1 = gridState.Tolerance * Math.Sin(angle);
      d2 = gridState.Tolerance * Math.Cos(angle);
      gridState.MinLength = rowOffset * Math.Sin(angle);
      gridState.MaxLength = rowOffset * Math.Cos(angle);
      rowStepX = rowSpacing * Math.Cos(angle);
      rowStepY = rowSpacing * Math.Sin(angle);
    }
    // These values go onto the shared ring: IsClockwise picks the sign of the y step that
    // TraceCellRow applies, and CellOriginX/Y is the per-cell step it adds.
    gridState.Context.IsClockwise = rowsAlongAngle;
    gridState.Context.CellOriginX = d1;
    gridState.Context.CellOriginY = d2;
    // CellStepX/Y is set to one tenth of the per-cell step.
    gridState.Context.CellStepX = d1 / 10.0;
    gridState.Context.CellStepY = d2 / 10.0;
    // One start point and one empty point list are kept per row; each row's list is filled by
    // index, and the lists are read in row order afterwards.
    gridState.StartPoints = new TGIS_Point[gridState.Count];
    gridState.PointLists = new List<TGIS_Point>[gridState.Count];
    for (gridState.Counter = 0; gridState.Counter < gridState.Count; ++gridState.Counter)
    {
      gridState.StartPoints[gridState.Counter] = rowStart;
      gridState.PointLists[gridState.Counter] = new List<TGIS_Point>();
      if (rowsAlongAngle)
      {
        rowStart.X += rowStepX;
        rowStart.Y -= rowStepY;
      }
      else
      {
        rowStart.X -= rowStepX;
        rowStart.Y -= rowStepY;
      }
    }
    this.mainForm.ShowRadarProgress(Localizer2.GetLocalizedString("8400"), gridState.Count);
    // Counter is reset so that it starts at zero when the worker begins; the polling loop below
    // treats it as the number of finished rows.
    gridState.Counter = 0;
    Task task = Task.Factory.StartNew(new Action(gridState.RunParallel));
    int reported = 0;
    // Polls every 200 ms and moves the progress bar only forward. The loop ends once the task has
    // run to completion or faulted.
    while (true)
    {
      if (gridState.Counter > reported)
      {
        this.mainForm.SetRadarProgressValue(gridState.Counter);
        reported = gridState.Counter;
      }
      if (task.Status == TaskStatus.RanToCompletion || task.Status == TaskStatus.Faulted)
        break;
      Thread.Sleep(200);
    }
    // Each row's points are written in row order, then in the order each row collected them, so
    // the output order is the same from run to run.
    gridState.Counter = 0;
    while (gridState.Counter < gridState.Count)
    {
      if (gridState.PointLists[gridState.Counter].Count != 0)
      {
        for (int index = 0; index < gridState.PointLists[gridState.Counter].Count; ++index)
        {
          TGIS_Point point = gridState.PointLists[gridState.Counter][index];
          TGIS_Shape shape = AppHelpers.CreatePointShape(layer, point);
          shape.SetField("Style", (object) style);
          shape.SetField("Resolution", (object) gridState.Tolerance);
          // Without a raster layer, no Elevation field is set. With one, a point that cannot be
          // sampled gets the default of 0.
          if (pixelLayer != null)
          {
            double elevation = this.SampleRasterOrDefault(pixelLayer, point, 0.0);
            shape.SetField("Elevation", (object) elevation);
          }
        }
      }
      ++gridState.Counter;
    }
    this.mainForm.HideRadarProgress();
  }

  /// <summary>
  /// Walks one lattice row from origin for columnCount steps and collects the positions that fall
  /// inside the ring, or inside its buffer. Boundary points from ExtractBoundaryPoints are added
  /// after the row's points. An exception stops the trace, but the points collected up to that
  /// moment stay in the list.
  /// </summary>
  private void TraceCellRow(
    int row,
    int columnCount,
    ShapeRing ring,
    double tolerance,
    double offsetX,
    double offsetY,
    TGIS_Point origin,
    List<TGIS_Point> points,
    bool useBuffer,
    Action onDone)
  {
    // The ring's IsClockwise flag, set by BuildCellGrid, decides whether the walk moves up or down
    // in y.
    bool clockwise = ring.IsClockwise;
    // point.X holds the column index of the last inside cell, and Y is not read. The start value
    // of -2 counts as "no inside cell yet", so the first inside cell is treated as an entry,
    // including at column 0.
    Point point = new Point(-2, row);
    try
    {
      double y = origin.Y;
      double x = origin.X;
      double stepX = ring.CellOriginX;
      double stepY = ring.CellOriginY;
      // Odd rows are shifted by the offset to make the lattice staggered; the y shift follows the
      // same sign as the row's y step.
      if (row % 2 == 1)
      {
        if (clockwise)
        {
          x += offsetX;
          y += offsetY;
        }
        else
        {
          x += offsetX;
          y -= offsetY;
        }
      }
      TGIS_Point ptMin = new TGIS_Point(x, y);
      for (int index = 0; index < columnCount; ++index)
      {
        TGIS_Point p = new TGIS_Point(x, y);
        bool flag1;
        if (useBuffer)
          flag1 = ring.IsPointInsideBuffered(p);
        else
          flag1 = ring.IsPointInside(p);
        if (flag1)
        {
          points.Add(p);
          // With a buffer, entering the polygon after a gap, or on the first inside cell, lets
          // TryStepOut add one more point next to the entry cell.
          if (useBuffer && index >= 0 && point.X < index - 1 && ring.TryStepOut(ref p))
            points.Add(p);
          point.X = index;
        }
        else if (useBuffer && index > 0 && point.X == index - 1)
        {
          // The walk has just left the polygon, since the previous column was inside, so
          // TryStepBack may add one point near the exit.
          if (ring.TryStepBack(ref p))
            points.Add(p);
        }
        // Moves one cell along the row. Example: origin (0,0), offset (2,0), step (5,0) and three
        // columns on an odd clockwise row visit (2,0), (7,0) and (12,0).
        if (clockwise)
        {
          x += stepX;
          y += stepY;
        }
        else
        {
          x += stepX;
          y -= stepY;
        }
      }
      // ptMax is one step past the last column, so the line from ptMin spans the whole walked row;
      // in the example above that is (17,0).
      TGIS_Point ptMax = new TGIS_Point(x, y);
      TGIS_ShapeArc shapeArc = new TGIS_ShapeArc();
      AppHelpers.SetShapeLine((TGIS_Shape) shapeArc, ptMin, ptMax);
      // The boundary extraction receives the points already collected for this row along with the
      // row's line.
      List<TGIS_Point> gisPointList = ring.ExtractBoundaryPoints(useBuffer, shapeArc, tolerance, points);
      if (gisPointList.Count > 0)
        points.AddRange((IEnumerable<TGIS_Point>) gisPointList);
    }
    catch
    {
    }
    // onDone runs after the try block even when an exception was swallowed, so completion is still
    // reported for a row that failed.
    onDone();
  }

  /// <summary>
  /// For each source line, finds the mesh cells touching it. For each such cell whose JunName names
  /// both a junction shape and a project node, it adds a node at the point on the line nearest the
  /// junction. It also adds a RECT_OPEN conduit from the junction to that node, and both new
  /// objects are tagged with TwoDOutTag. Failures are collected and logged at the end rather than
  /// stopping the import.
  /// </summary>
  internal void ImportCellsAsNodes(
    TGIS_LayerVector sourceLayer,
    bool selectedOnly,
    bool replaceExisting,
    bool useRaster,
    TGIS_LayerPixel pixelLayer)
  {
    string uid = MeshBuilder.TwoDOutTag;
    StringBuilder log = new StringBuilder();
    StringBuilder errors = new StringBuilder();
    bool hasValidConduits = this.mainForm.HasValidConduits();
    ViewStateSnapshot viewState = new ViewStateSnapshot();
    List<TGIS_Layer> layers = new List<TGIS_Layer>();
    // All early returns are inside this try, so the finally block restores the view on every exit
    // path after this point.
    try
    {
      if (useRaster && !TransectManager2.IsGridLayer(pixelLayer))
        return;
      if (sourceLayer == null)
        return;
      TGIS_LayerVector cellLayer;
      if (!this.TryGetCellLayer(out cellLayer))
        return;
      List<long> list = selectedOnly ? AppHelpers.GetSelectedShapeIds(sourceLayer) : AppHelpers.GetAllShapeIds(sourceLayer);
      if (list.Count == 0)
      {
        FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("1883"), (object) ((TGIS_Layer) sourceLayer).Caption), MeshBuilder.AreaLabel(), MessageBoxIcon.Hand);
        return;
      }
      TGIS_LayerVector nodeLayer = (TGIS_LayerVector) this.mainForm.GisViewer.Get(AppConstants.ObjectTypeNames[2]);
      TGIS_LayerVector linkLayer = (TGIS_LayerVector) this.mainForm.GisViewer.Get(AppConstants.ObjectTypeNames[5]);
      layers.Add(sourceLayer);
      layers.Add(pixelLayer);
      layers.Add(cellLayer);
      layers.Add(linkLayer);
      if (!viewState.ActivateLayerList(nodeLayer, layers))
        return;
      // Old output objects matching OutQuery are deleted: links first, then nodes. The deletion
      // counts are added to the log, which is written only if new nodes are created afterwards.
      if (replaceExisting)
      {
        string code = Localizer2.GetLocalizedString("1887") + "...";
        this.mainForm.SetProgressBar(code, 3);
        List<long> shapeIds = VectorLayerExtensions.GetShapeIdsByExpression(linkLayer, MeshBuilder.OutQuery);
        this.mainForm.SetRange(1, 1);
        this.mainForm.DeleteNodesAndLinks(linkLayer, shapeIds, null);
        log.AppendLine(Localizer2.GetLocalizedString("1887") + ":");
        string format1 = Localizer2.GetLocalizedString("1888");
        log.AppendLine(string.Format(format1, (object) shapeIds.Count, (object) AppConstants.ToolbarLabels()[5]));
        List<long> shapeIds1 = VectorLayerExtensions.GetShapeIdsByExpression(nodeLayer, MeshBuilder.OutQuery);
        this.mainForm.SetProgressBar(code, 5);
        this.mainForm.SetRange(2, 1);
        this.mainForm.DeleteNodesAndLinks(nodeLayer, shapeIds1, null);
        string format2 = Localizer2.GetLocalizedString("1888");
        log.AppendLine(string.Format(format2, (object) shapeIds1.Count, (object) AppConstants.ToolbarLabels()[2]));
        this.mainForm.SetProgressBar(code, 5);
        this.mainForm.CloseBar();
      }
      int createdNodes = 0;
      int createdLinks = 0;
      // Existing names are collected so that MakeUniqueName can skip taken IDs while counting up
      // from 1.
      Dictionary<string, int> existingNames = this.CollectExistingNames();
      int nodeCounter = 1;
      string nextNodeId = this.mainForm.GetProject().IDPrefix[5].NextId(1);
      // The prefix is the next ID with its last character dropped. Example: "J1" gives "J".
      // MakeUniqueName then counts upward from nodeCounter.
      string nodePrefix = nextNodeId.Substring(0, nextNodeId.Length - 1);
      Dictionary<string, int> linkIds = this.BuildNodeIndex();
      int linkCounter = 1;
      string nextLinkId = this.mainForm.GetProject().IDPrefix[8].NextId(1);
      string linkPrefix = nextLinkId.Substring(0, nextLinkId.Length - 1);
      TGIS_Point nearestPoint = new TGIS_Point(0, 0);
      for (int index = 0; index < list.Count; ++index)
      {
        TGIS_Shape sourceShape = sourceLayer.GetShape(list[index]);
        // The source shape is used as an arc; a shape of another type makes this cast throw. The
        // outer catch then logs the error, and the remaining shapes are not processed.
        TGIS_Shape editableShape = sourceShape.MakeEditable();
        TGIS_ShapeArc sourceArc = (TGIS_ShapeArc) editableShape;
        TGIS_Shape searchShape = new TGIS_ShapeArc();
        searchShape.CopyGeometry(editableShape);
        // A tiny buffer turns the line into an area for the cell search: 0.001 in a projected
        // system and 1E-06 otherwise, each in the layer's own units. If buffering returns null,
        // the plain line is searched.
        TGIS_Shape grownShape = !(((TGIS_Layer) cellLayer).CS is TGIS_CSProjectedCoordinateSystem) ? AppHelpers.SharedTopology().MakeBuffer(searchShape, 1E-06) : AppHelpers.SharedTopology().MakeBuffer(searchShape, 0.001);
        if (grownShape != null)
          searchShape = grownShape;
        List<long> cellIds = VectorLayerExtensions.FindShapesWithProgress(cellLayer, searchShape, null);
        if (cellIds.Count == 0)
        {
          errors.AppendLine(string.Format(Localizer2.GetLocalizedString("1927"), (object) list[index]));
        }
        else
        {
          for (int index3 = 0; index3 < cellIds.Count; ++index3)
          {
            TGIS_Shape cellShape = cellLayer.GetShape(cellIds[index3]);
            TGIS_Shape cell = cellShape.MakeEditable();
            string junName = AppHelpers.GetShapeFieldString(cell, "JunName");
            TGIS_Shape junction = this.mainForm.ShapeIndex.FindShapeByName(1, junName);
            PCSWMM.TNode tnode = this.mainForm.GetProject().GetNode(4, junName);
            // Both the junction's map shape and its project node are needed; a cell that has only
            // one of them, or neither, adds an error entry and is skipped.
            if (junction != null && tnode != null)
            {
              double junctionInvert = Convert.ToDouble(junction.GetField("InvertElev"));
              TGIS_Point ptTo = junction.GetPoint(0, 0);
              double offset = 0.0;
              ((TGIS_Shape) sourceArc).Distance2Part(ptTo, offset, 0, ref nearestPoint);
              string nodeName = this.MakeUniqueName(existingNames, nodePrefix, ref nodeCounter);
              ++nodeCounter;
              TGIS_Shape nodeShape = this.CreateNodeShape(nodeLayer, nearestPoint, nodeName, 5, FieldCatalog.JunctionFields());
              nodeShape.SetField("TAG", (object) uid);
              double elevation;
              if (useRaster)
                elevation = this.SampleRasterOrDefault(pixelLayer, nearestPoint, 0.0);
              else
                elevation = Convert.ToDouble(cell.GetField("Elevation"));
              nodeShape.SetField("InvertElev", (object) elevation);
              nodeShape.SetField("Type", (object) "NORMAL");
              // The rim is set 30 above the invert, the same value used for Geom1 below.
              nodeShape.SetField("RimElev", (object) (elevation + 30.0));
              PCSWMM.TNode newNode = this.mainForm.GetProject().GetNode(5, nodeName);
              newNode.Data[4] = uid;
              newNode.Data[7] = elevation.ToString();
              newNode.Data[10] = "NORMAL";
              // Link names come from a separate name dictionary and prefix, and their counter runs
              // independently of the node counter.
              string linkName = this.MakeUniqueName(linkIds, linkPrefix, ref linkCounter);
              ++linkCounter;
              TGIS_Shape linkShape = this.CreateLinkShape(linkLayer, ptTo, nearestPoint, linkName);
              linkShape.SetField("InletNode", (object) junName);
              linkShape.SetField("OutletNode", (object) nodeName);
              linkShape.SetField("Geom1", (object) 30.0);
              double length;
              double width;
              // If the junction already has 2D-tagged conduits, their average length and width are
              // reused. Otherwise length is the new link's geometric length, and width is
              // min(area/30, sqrt(area)) of the cell. Example: area 400 gives min(13.333, 20),
              // which is 13.333; area 3600 gives min(120, 60), which is 60; the two terms are
              // equal at area 900.
              if (!this.TryComputeNodeAverages(tnode, out length, out width))
              {
                length = Math.Round(linkShape.Length(), 3);
                double area = AppHelpers.ToDoubleOrZero(cell.GetField("Area"));
                if (area <= 0.0)
                  area = cell.Area();
                width = Math.Round(Math.Min(area / 30.0, Math.Sqrt(area)), 3);
              }
              linkShape.SetField("Geom2", (object) width);
              linkShape.SetField("Length", (object) length);
              linkShape.SetField("XSection", (object) "RECT_OPEN");
              linkShape.SetField("Roughness", (object) 0.014);
              linkShape.SetField("TAG", (object) uid);
              linkShape.SetField("Geom3", (object) "2");
              // Offsets are set to the two invert elevations only when the project reports no
              // valid conduits.
              if (!hasValidConduits)
              {
                linkShape.SetField("InOffset", (object) junctionInvert);
                linkShape.SetField("OutOffset", (object) elevation);
              }
              this.mainForm.AppendShapeSlope(linkShape, log);
              PCSWMM.TLink tlink = new PCSWMM.TLink(8);
              // createdNodes is incremented here, together with the link's registration, so every
              // created node has a registered link.
              this.mainForm.LayerBindings[5].Register(linkShape, linkName);
              ++createdNodes;
              tlink.ID = linkName;
              // Defaults are copied first, then the Data entries are overwritten with the same
              // values as the shape fields above, which keeps the map shape and the project object
              // in step.
              AppHelpers.CopyStringArray(this.mainForm.GetProject().DefProp[8].Data, tlink.Data);
              tlink.Node1 = junName;
              tlink.Node2 = nodeName;
              tlink.Data[4] = uid;
              tlink.Data[17] = 30.0.ToString();
              tlink.Data[18] = width.ToString();
              tlink.Data[5] = length.ToString();
              tlink.Data[16] = "RECT_OPEN";
              tlink.Data[6] = 0.014.ToString();
              tlink.Data[19] = "2";
              this.mainForm.GetProject().Lists[tlink.ObjType].Add(tlink.ID, (PCSWMM.TObject) tlink);
              ++createdLinks;
            }
            else
              errors.AppendLine(string.Format(Localizer2.GetLocalizedString("1881"), (object) junName));
          }
        }
      }
      // The summary and view refresh happen only when at least one node was made; errors are
      // written separately below either way.
      if (createdNodes > 0)
      {
        log.AppendLine();
        log.AppendLine(string.Format(Localizer2.GetLocalizedString("1893"), (object) createdNodes, (object) AppConstants.ToolbarLabels()[2]));
        log.AppendLine(string.Format(Localizer2.GetLocalizedString("1893"), (object) createdLinks, (object) AppConstants.ToolbarLabels()[5]));
        this.mainForm.RefreshViewer();
        this.mainForm.WriteLogMessage(log.ToString(), MeshBuilder.AreaLabel());
        this.mainForm.RefreshStatusSafe(true);
        this.mainForm.layerCtrl.LayerTree.RefreshGallery();
      }
    }
    catch (Exception ex)
    {
      errors.AppendLine(AppHelpers.GetExceptionDetails(ex));
    }
    finally
    {
      viewState.RestoreView();
    }
    // Collected errors, including a caught exception, are logged after the view has been restored.
    string errorText = errors.ToString();
    if (string.IsNullOrEmpty(errorText))
      return;
    this.mainForm.WriteLogMessage(errorText, MeshBuilder.AreaLabel());
  }

  /// <summary>
  /// Averages the Length and Geom2 of the node's conduits (ObjType 8) whose shape TAG equals Tag2D,
  /// each rounded to three decimals. Example: lengths 10 and 14 with widths 3 and 5 give 12 and 4.
  /// Returns false, with both outputs 0, when no such conduit exists or an exception occurs; the
  /// exception is only written to the console.
  /// </summary>
  private bool TryComputeNodeAverages(
    PCSWMM.TNode node,
    out double averageLength,
    out double averageWidth)
  {
    double num1 = 0.0;
    double num2 = 0.0;
    averageWidth = num1;
    averageLength = num2;
    try
    {
      int count = 0;
      double num4 = 0.0;
      double num5 = 0.0;
      double lengthSum = num5;
      double widthSum = num4;
      for (int index = 0; index < node.Links.Count; ++index)
      {
        if (node.Links[index].ObjType == 8)
        {
          TGIS_Shape shape = this.mainForm.ShapeIndex.FindConduitShape(node.Links[index].ID);
          if (shape != null && AppHelpers.GetShapeFieldString(shape, "TAG") == MeshBuilder.Tag2D)
          {
            ++count;
            lengthSum += AppHelpers.ToDoubleOrZero(shape.GetField("Length"));
            widthSum += AppHelpers.ToDoubleOrZero(shape.GetField("Geom2"));
          }
        }
      }
      if (count > 0)
      {
        averageLength = Math.Round(lengthSum / (double) count, 3);
        averageWidth = Math.Round(widthSum / (double) count, 3);
        return true;
      }
    }
    catch (Exception ex)
    {
      Console.Write(ex.ToString());
    }
    return false;
  }

  /// <summary>
  /// Offers nine styling commands in a task dialog and runs the one the user picks.
  /// </summary>
  internal void ShowSelectionDialog()
  {
    string name = Localizer2.GetLocalizedString("840");
    string str1 = Localizer2.GetLocalizedString("1928");
    string str2 = Localizer2.GetLocalizedString("1929");
    string str3 = Localizer2.GetLocalizedString("1930");
    string str4 = Localizer2.GetLocalizedString("1931");
    string str5 = Localizer2.GetLocalizedString("10386");
    string str6 = Localizer2.GetLocalizedString("10387");
    string str7 = Localizer2.GetLocalizedString("10388");
    string str8 = Localizer2.GetLocalizedString("10389");
    string str9 = Localizer2.GetLocalizedString("10390");
    string str10 = Localizer2.GetLocalizedString("10391");
    string str11 = Localizer2.GetLocalizedString("1932");
    string str12 = Localizer2.GetLocalizedString("1933");
    string str13 = Localizer2.GetLocalizedString("8513");
    string str14 = Localizer2.GetLocalizedString("8514");
    string str15 = Localizer2.GetLocalizedString("8515");
    string str16 = Localizer2.GetLocalizedString("8516");
    string str17 = Localizer2.GetLocalizedString("1934");
    string str18 = Localizer2.GetLocalizedString("1935");
    // These are command IDs, not positions; the commands are added in a different order below, and
    // the returned choice is matched against the IDs.
    int index1 = 0;
    int index2 = 1;
    int index3 = 3;
    int index4 = 4;
    int index5 = 5;
    int index6 = 6;
    int index7 = 7;
    int index8 = 8;
    int index9 = 9;
    try
    {
      TaskDialog taskDialog = new TaskDialog(this.mainForm);
      taskDialog.AddCommand(index1, Resources.Mesh48, str1, str2);
      taskDialog.AddCommand(index2, Resources.Elevation48, str3, str4);
      taskDialog.AddCommand(index7, Resources.Depth48, str5, str6);
      taskDialog.AddCommand(index8, Resources.WSE48, str7, str8);
      taskDialog.AddCommand(index9, Resources.Velocity48, str9, str10);
      taskDialog.AddCommand(index3, Resources.Depth48, str11, str12);
      taskDialog.AddCommand(index4, Resources.WSE48, str13, str14);
      taskDialog.AddCommand(index5, Resources.Velocity48, str15, str16);
      taskDialog.AddCommand(index6, Resources.Hide2D, str17, str18);
      taskDialog.Configure(name, name, (Image) null, TaskDialogButtons.Cancel, 2);
      taskDialog.SetWidth(181);
      // Cancel or any value that matches no ID runs no command, but the map is still redrawn.
      int choice = taskDialog.ShowAndGetChoice();
      if (choice == index1)
        this.ApplyTwoDLayerStyles();
      else if (choice == index2)
        this.ApplyElevationStyle();
      else if (choice == index7)
        this.ShowDepth();
      else if (choice == index8)
        this.ApplyBlueFieldStyle("WSE", "Depth");
      else if (choice == index9)
        this.ApplyGreenFieldStyle("Velocity");
      else if (choice == index3)
        this.ShowMaxDepth();
      else if (choice == index4)
        this.ApplyBlueFieldStyle("MaxWSE", "MaxDepth");
      else if (choice == index5)
        this.ApplyGreenFieldStyle("MaxVelocit");
      else if (choice == index6)
        this.DeactivateCellLayer();
      this.mainForm.MapPanel.RedrawMap();
    }
    catch (Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, null);
    }
  }

  /// <summary>
  /// Adds or reuses the InflowQuery section on the layer and gives it blue circle markers of size
  /// 80 with a black outline.
  /// </summary>
  internal void StyleInflowNodesLayer(TGIS_LayerVector layer)
  {
    TGIS_ParamsSectionVector paramsSectionVector = VectorLayerExtensions.GetOrCreateParamsSection(layer, MeshBuilder.InflowQuery);
    paramsSectionVector.Legend = "2D Inflow Nodes";
    paramsSectionVector.Marker.Size = 80;
    paramsSectionVector.Marker.Color = TGIS_Color.FromRGB((byte) 51, (byte) 102, byte.MaxValue);
    paramsSectionVector.Marker.Style = TGIS_MarkerStyle.Circle;
    paramsSectionVector.Marker.OutlineWidth = 2;
    paramsSectionVector.Marker.OutlineColor = TGIS_Color.FromRGB((byte) 1, (byte) 1, (byte) 1);
  }

  /// <summary>
  /// Adds or reuses the InflowQuery section on the layer and gives it solid blue lines of width 10.
  /// </summary>
  internal void StyleInflowLinksLayer(TGIS_LayerVector layer)
  {
    TGIS_ParamsSectionVector paramsSectionVector = VectorLayerExtensions.GetOrCreateParamsSection(layer, MeshBuilder.InflowQuery);
    paramsSectionVector.Legend = "2D Inflow Links";
    paramsSectionVector.Line.Width = 10;
    paramsSectionVector.Line.Color = TGIS_Color.FromRGB((byte) 51, (byte) 102, byte.MaxValue);
    paramsSectionVector.Line.OutlineWidth = 0;
    paramsSectionVector.Line.Style = TGIS_PenStyle.Solid;
  }

  /// <summary>
  /// Resets three network layers and the cell layer to their 2D display styles, activating any that
  /// are hidden. Layers that are not found are skipped, and an exception is shown in an error
  /// dialog.
  /// </summary>
  private void ApplyTwoDLayerStyles()
  {
    try
    {
      TGIS_LayerVector gis = (TGIS_LayerVector) this.mainForm.GisViewer.Get(AppConstants.ObjectTypeNames[1]);
      TGIS_LayerVector tgisLayerVector1 = (TGIS_LayerVector) this.mainForm.GisViewer.Get(AppConstants.ObjectTypeNames[2]);
      TGIS_LayerVector tgisLayerVector2 = (TGIS_LayerVector) this.mainForm.GisViewer.Get(AppConstants.ObjectTypeNames[5]);
      if (gis != null)
      {
        // Clearing the params list first discards earlier sections, so after this call only the
        // default style and the sections added below remain.
        gis.ParamsList.Clear();
        this.mainForm.ApplyDefaultLayerStyle(gis);
        if (!gis.Active)
          gis.Active = true;
        // Nodes matching Tag2DFilter are drawn as grey circles, and inflow nodes get their own
        // section through StyleInflowNodesLayer.
        TGIS_ParamsSectionVector tgisParamsSectionVector = VectorLayerExtensions.GetOrCreateParamsSection(gis, MeshBuilder.Tag2DFilter);
        tgisParamsSectionVector.Legend = "2D Nodes";
        tgisParamsSectionVector.Marker.Size = 80;
        tgisParamsSectionVector.Marker.Color = TGIS_Color.FromRGB((byte) 119, (byte) 119, (byte) 119);
        tgisParamsSectionVector.Marker.Style = TGIS_MarkerStyle.Circle;
        tgisParamsSectionVector.Marker.OutlineWidth = 2;
        tgisParamsSectionVector.Marker.OutlineColor = TGIS_Color.FromRGB((byte) 1, (byte) 1, (byte) 1);
        this.StyleInflowNodesLayer(gis);
      }
      if (tgisLayerVector1 != null)
      {
        tgisLayerVector1.ParamsList.Clear();
        this.mainForm.ApplyDefaultLayerStyle(tgisLayerVector1);
        if (!tgisLayerVector1.Active)
          tgisLayerVector1.Active = true;
        // On this layer, only the OutQuery boundary nodes get a section: white up-triangles of
        // size 150.
        TGIS_ParamsSectionVector tgisParamsSectionVector = VectorLayerExtensions.GetOrCreateParamsSection(tgisLayerVector1, MeshBuilder.OutQuery);
        tgisParamsSectionVector.Legend = "2D Boundary Nodes";
        tgisParamsSectionVector.Marker.Style = TGIS_MarkerStyle.TriangleUp;
        tgisParamsSectionVector.Marker.Size = 150;
        tgisParamsSectionVector.Marker.Color = TGIS_Color.White;
        tgisParamsSectionVector.Marker.OutlineWidth = 2;
        tgisParamsSectionVector.Marker.OutlineColor = TGIS_Color.Black;
      }
      if (tgisLayerVector2 != null)
      {
        tgisLayerVector2.ParamsList.Clear();
        this.mainForm.ApplyDefaultLayerStyle(tgisLayerVector2);
        if (!tgisLayerVector2.Active)
          tgisLayerVector2.Active = true;
        TGIS_ParamsSectionVector tgisParamsSectionVector = VectorLayerExtensions.GetOrCreateParamsSection(tgisLayerVector2, MeshBuilder.Tag2DFilter);
        tgisParamsSectionVector.Legend = "2D Links";
        tgisParamsSectionVector.Line.Width = 10;
        tgisParamsSectionVector.Line.Color = TGIS_Color.FromRGB((byte) 41, (byte) 41, (byte) 41);
        tgisParamsSectionVector.Line.OutlineWidth = 0;
        tgisParamsSectionVector.Line.Style = TGIS_PenStyle.Solid;
        // Boundary links use the same line style as the other 2D links but have their own legend
        // entry.
        TGIS_ParamsSectionVector tgisParamsSectionVector1 = VectorLayerExtensions.GetOrCreateParamsSection(tgisLayerVector2, MeshBuilder.OutQuery);
        tgisParamsSectionVector1.Legend = "2D Boundary Links";
        tgisParamsSectionVector1.Line.Width = 10;
        tgisParamsSectionVector1.Line.Color = TGIS_Color.FromRGB((byte) 41, (byte) 41, (byte) 41);
        tgisParamsSectionVector1.Line.OutlineWidth = 0;
        tgisParamsSectionVector1.Line.Style = TGIS_PenStyle.Solid;
        this.StyleInflowLinksLayer(tgisLayerVector2);
      }
      // The cell layer is activated, and its tree item refreshed, only if it was inactive.
      TGIS_LayerVector gis1 = (TGIS_LayerVector) this.mainForm.GisViewer.Get(MeshBuilder.CellLayerName);
      if (gis1 != null)
      {
        if (!gis1.Active)
        {
          gis1.Active = true;
          this.mainForm.layerCtrl.LayerTree.RefreshLayerItem(gis1);
        }
        gis1.ParamsList.Clear();
        // Clearing the query and render expression shows every cell with one white fill and grey
        // outline, with no filter or thematic colouring.
        gis1.Params.Query = string.Empty;
        gis1.Params.Render.Expression = string.Empty;
        gis1.Params.Area.Color = TGIS_Color.FromRGB((byte) 255, (byte) 255, (byte) 255);
        gis1.Params.Area.OutlineWidth = 10;
        gis1.Params.Area.Pattern = TGIS_BrushStyle.Solid;
        gis1.Params.Area.OutlineColor = TGIS_Color.FromRGB((byte) 192, (byte) 192, (byte) 192);
        gis1.Params.Area.OutlineStyle = TGIS_PenStyle.Solid;
        if (!gis1.Params.Visible)
          gis1.Params.Visible = true;
      }
      // The layer order is adjusted after styling, and the viewer is refreshed to show the result.
      this.ReorderCellLayer();
      this.mainForm.RefreshViewer();
    }
    catch (Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, null);
    }
  }
}
