/*
 * Provides a panel that sets up and runs the splitting of selected shapes, mainly line (arc)
 * shapes, into shorter pieces. ArrangeControls reads the selection from Layer, builds one
 * ShapeSplitter2 per selected line into splitItems, and lays the controls out in rows that fit a
 * given width. The mode combo, intervals spinner and length box update each other through event
 * handlers, with the init flag stopping feedback loops; each change calls updatePreview, which
 * works out segment lengths and has each split item show them. RunSplit builds an ArcSplitTask.
 * For arc layers it then calls DoPolylineSplit, which checks every shape first and then cuts each
 * one through SplitOneShape. Plain polylines are cut by polylineSegment; network links go to
 * CreateSegmentShapes, which adds new nodes with interpolated elevations; both walk the geometry
 * with SplitPolylineWithEnd.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Windows.Forms;

using TatukGIS.NDK;

public class FormShapeSplit : UserControl
{
  /// <summary>
  /// Static, so the last chosen mode index outlives this instance; ArrangeControls writes it back
  /// into cmbMode whenever line shapes are selected.
  /// </summary>
  private static int Mode = 0;
  /// <summary>
  /// True when Layer's default shape type is Arc. Set by ArrangeControls; it gates updatePreview
  /// and decides which controls are shown.
  /// </summary>
  private bool polylinePanel = false;
  /// <summary>
  /// Positions of the three cmbMode items filled in LocalizeText. The first cuts each shape at one
  /// picked point; the other two cut it by a count of pieces or by a typed length.
  /// </summary>
  private const int MODE_MEASURED = 0;
  private const int MODE_EQUAL_INTERVAL = 1;
  private const int MODE_FIXED_LENGTH = 2;
  internal bool GetIsArcLayer() { return polylinePanel; }
  internal bool IsSingleMode() { return (cmbMode.SelectedIndex == MODE_MEASURED); }

  internal TatukGIS.NDK.TGIS_LayerVector Layer;
  private FormMain formMain;
  /// <summary>
  /// Guard that is set while numIntervals or txtLength is written from code, so that the other
  /// control's change handler returns early instead of converting the value back and looping.
  /// </summary>
  private bool init = false;
  /// <summary>
  /// One entry per selected line shape, rebuilt by ArrangeControls. Entry 0 alone drives the
  /// length/interval conversions in the two input handlers.
  /// </summary>
  internal List<ShapeSplitter2> splitItems = new List<ShapeSplitter2>();

  public FormShapeSplit()
  {
    formMain = AppContext.MainForm;
    InitializeComponent();
    LocalizeText();

    fixWidth(cmbNumAttr);
    fixWidth(cmbTextAttr);

    fixWidth(cmbMode);
    cmbMode.ListProperties.ColumnOnLeft = false;
    cmbMode.SelectedIndexChanged += CmbMode_SelectedIndexChanged;
    // Called directly to apply the enabled state for the starting index; it returns at once if the
    // main form or its map panel is not there yet, which is why Load calls it again.
    CmbMode_SelectedIndexChanged(null, null);

    cmbStart.ListProperties.ColumnOnLeft = false;
    // These four items are added only so fixWidth can size the combo for the widest of them. They
    // are cleared right away, and ArrangeControls adds back the two that fit the layer kind.
    cmbStart.Items.Add(Localizer2.GetLocalizedString("1341"));
    cmbStart.Items.Add(Localizer2.GetLocalizedString("384"));
    cmbStart.Items.Add(Localizer2.GetLocalizedString("1342"));
    cmbStart.Items.Add(Localizer2.GetLocalizedString("1206"));
    fixWidth(cmbStart);
    cmbStart.Items.Clear();
    cmbStart.SelectedIndexChanged += CmbStart_SelectedIndexChanged;
    lblUnits.Text = null;

    cmbNumAttr.ListProperties.ColumnOnLeft = false;
    cmbTextAttr.ListProperties.ColumnOnLeft = false;
    numIntervals.ValueChanged += NumIntervals_ValueChanged;
    txtLength.TextChanged += TxtLength_TextChanged;

    ApplyTheme();

    // Load runs after the control exists, and that is where the mode state and default spinner
    // value are applied a second time.
    this.Load += FormShapeSplit_Load;
  }

  internal void LocalizeText ()
  {
    lblTextAttr.Text = Localizer2.GetLocalizedString("1329");
    lblNumAttr.Text = Localizer2.GetLocalizedString("1330");

    lblStart.Text = Localizer2.GetLocalizedString("1331");
    lblMode.Text = Localizer2.GetLocalizedString("8344") + AppConstants.ColonSeparator();
    lblIntervals.Text = Localizer2.GetLocalizedString("1339") + AppConstants.ColonSeparator();
    lblLength.Text = AppConstants.DescriptionLabel + AppConstants.ColonSeparator();
    // setItems keeps the current selection, so calling LocalizeText again changes the text without
    // resetting what the user picked.
    setItems(cmbNumAttr, new string[] {
      Localizer2.GetLocalizedString("1335"),
      Localizer2.GetLocalizedString("1336"),
      Localizer2.GetLocalizedString("1337")});
    setItems(cmbTextAttr, new string[] {
      Localizer2.GetLocalizedString("1335"),
      Localizer2.GetLocalizedString("1337")});
    setItems(cmbMode, new string[] {
      Localizer2.GetLocalizedString("1338"),
      Localizer2.GetLocalizedString("1339"),
      AppConstants.DescriptionLabel});

  }
  /// <summary>
  /// Replaces the items and restores the old index; on the first fill the old index is -1, so the
  /// first item ends up selected.
  /// </summary>
  private void setItems(ComboBoxWithDefaultText cmb, string[] items)
  {
    int selInd = cmb.SelectedIndex;
    cmb.Items.Clear();
    for (int i = 0; i < items.Length; i++) cmb.Items.Add(items[i]);
    cmb.SelectedIndex = selInd;
    if (cmb.SelectedIndex < 0) cmb.SelectedIndex = 0;
  }
  private void FormShapeSplit_Load(object sender, EventArgs e)
  {
    CmbMode_SelectedIndexChanged(null, null);
    txtLength.Text = null;
    txtLength.Caption = Localizer2.GetLocalizedString("10634");
    // init is held around the spinner reset so that NumIntervals_ValueChanged does not write a
    // derived length into the empty txtLength. The designer value 999 becomes Minimum, which is 1.
    init = true;

    numIntervals.Value = numIntervals.Minimum;
    init = false;
  }

  /// <summary>
  /// Sets the width to the widest item text plus a scaled 26-pixel margin. An empty or null combo
  /// is left as it is.
  /// </summary>
  private void fixWidth(ComboBoxWithDefaultText cmb)
  {
    if (cmb != null && cmb.Items != null && cmb.Items.Count > 0)
    {
      int w;
      int maxWidth = 0;
      for (int i = 0; i < cmb.Items.Count; i++)
      {
        w = AppHelpers.MeasureTextWidth(cmb.Items[i].Text, cmb.Font) + AppHelpers.ScaleHorizontal(26);
        if (w > maxWidth) maxWidth = w;
      }
      if(maxWidth > 0) cmb.Width = maxWidth;
    }
  }
  public void ApplyTheme()
  {
    Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
    this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
  }

  /// <summary>
  /// Enables only the inputs that the chosen mode uses, stores the mode, refreshes the preview and
  /// enables the map panel's confirm action only for the two length-based modes.
  /// </summary>
  private void CmbMode_SelectedIndexChanged(object sender, EventArgs e)
  {
    if (formMain == null || formMain.MapPanel == null) return;
    bool showLine;

    if (cmbMode.SelectedIndex == MODE_MEASURED)
    {
      // A single picked split point applies to one shape only, so with several shapes selected the
      // combo is switched to equal interval and this call ends there.
      if (splitItems.Count > 1) { cmbMode.SelectedIndex = MODE_EQUAL_INTERVAL; return; }
      showLine = false;
      numIntervals.Enabled = false;
      txtLength.Enabled = false;
      cmbStart.Enabled = false;
    }
    else if (cmbMode.SelectedIndex == MODE_EQUAL_INTERVAL)
    {
      showLine = true;
      numIntervals.Enabled = true;
      txtLength.Enabled = false;
      cmbStart.Enabled = false;
    }
    else
    {
      showLine = true;
      numIntervals.Enabled = false;
      txtLength.Enabled = true;
      cmbStart.Enabled = true;
    }
    Mode = cmbMode.SelectedIndex;
    updatePreview();
    if (formMain.MapPanel != null)
    {
      formMain.MapPanel.SetConfirmSplitEnabled(showLine);
    }
  }

  private void CmbStart_SelectedIndexChanged(object sender, EventArgs e)
  {
    updatePreview();
  }

  /// <summary>
  /// Turns the interval count into a per-piece length from the first item's geometric length,
  /// rounded to 3 places; for example 250 / 3 gives 83.333. init stops TxtLength_TextChanged from
  /// turning it back into a count.
  /// </summary>
  private void NumIntervals_ValueChanged(object sender, EventArgs e)
  {
    if (init) return;
    double len = 0;

    if (splitItems.Count > 0) len = splitItems[0].TotalLength;

    init = true;
    txtLength.Text = "" + Math.Round(len / (int)numIntervals.Value, 3);
    init = false;
    updatePreview();
  }

  /// <summary>
  /// Turns a typed length into an interval count by dividing the reference length by it and
  /// rounding up, with a 0.0001 tolerance. For example, 100 / 30 = 3.33 gives 4 and 100 / 25 = 4.0
  /// gives 4. For network links the reference is MinLength, the attribute length, not the geometric
  /// length.
  /// </summary>
  private void TxtLength_TextChanged(object sender, EventArgs e)
  {
    try
    {
      if (init) return;
      if (string.IsNullOrEmpty(txtLength.Text)) return;

      double dblLength;
      // Text that does not parse as a single number, such as a comma list of lengths, leaves the
      // spinner alone; updatePreview still runs and reads the list itself.
      if (AppHelpers.TryParseDouble(txtLength.Text, out dblLength))
      {
        if (dblLength > 0 && splitItems.Count > 0)
        {
          if (polylineSplit)
          {
            dblLength = splitItems[0].MinLength / dblLength;
          }
          else
          {
            dblLength = splitItems[0].TotalLength / dblLength;
          }
          int intervals = (int)dblLength;
          if ((dblLength - intervals) > 0.0001) intervals++;
          // Only counts above 1 are written, capped at the spinner Maximum (1000), so a length
          // longer than the line leaves the spinner as it was.
          if (intervals > 1)
          {
            init = true;
            if (intervals > numIntervals.Maximum)
              intervals = (int)numIntervals.Maximum;
            numIntervals.Value = intervals;
            init = false;
          }
        }
      }
      updatePreview();
    }
    catch(Exception ex)
    {
      Console.Write(ex.ToString());
    }
    // Cleared again after the try, so an exception thrown between setting and clearing init cannot
    // leave the handlers switched off for good.
    init = false;      
  }

  /// <summary>
  /// Fills splitItems from the current selection and places the controls left to right with 6-pixel
  /// gaps. A label and combo pair moves to a new row when it would pass width, and each new row
  /// adds one combo height plus 6 to height. Returns false when there is no layer, no selection or
  /// an exception; otherwise it sets the panel's own size and the map tooltip.
  /// </summary>
  internal bool ArrangeControls (int height, int width)
  {
    try
    {
      int edithelper;
      if (Layer == null) return false;
     
      // Index of the layer kind by name. For non-arc layers, 0 picks the message with no attribute
      // combos.
      edithelper = formMain.GetLayerNameIndex(((TGIS_Layer)Layer).Name);

      polylinePanel = (Layer.DefaultShapeType == TGIS_ShapeType.Arc);
      polylineSplit = false;
      List<long> lstSelectedShapeIDIDs = AppHelpers.GetSelectedShapeIds(Layer);
      string message;

      if (lstSelectedShapeIDIDs != null && lstSelectedShapeIDIDs.Count > 0)
      {
        TatukGIS.NDK.TGIS_Shape shp;
        if (polylinePanel)
        {
          splitItems.Clear();
          // Decides between network-link splitting, which uses node-aware pieces and attribute
          // lengths, and plain polyline splitting.
          polylineSplit = formMain.IsKindFiveName(((TGIS_Layer)Layer).Name);
          for (int i = 0; i < lstSelectedShapeIDIDs.Count; i++)
          {
            shp = Layer.GetShape(lstSelectedShapeIDIDs[i]).MakeEditable();
            splitItems.Add(CreateSplitItem(shp, polylineSplit));
          }
          if (lstSelectedShapeIDIDs.Count > 0)
            cmbMode.SelectedIndex = Mode;
        }          

        Point currLoc = new Point(6, 6);
        int maxWidth = 6;

        // Centers the label row in the given height and moves it up one pixel when the spare space
        // is odd; for example, height 30 and label 13 give 17 / 2 = 8, and then 7.
        int yLoc = (height - lblMode.Height) / 2;
        if ((height - lblMode.Height) % 2 == 1) yLoc--;
        // Combos and spinners are taller than labels, so they are raised by half the difference to
        // line up their centers with the labels.
        int yOffsCombos = (cmbMode.Height - lblMode.Height) / 2;
        if (polylinePanel)
        {
          lblMode.Location = new Point(currLoc.X, yLoc);
          currLoc.X += lblMode.Width + 6;
          cmbMode.Location = new Point(currLoc.X, yLoc - yOffsCombos);
          currLoc.X += cmbMode.Width + 6;

          lblIntervals.Location = new Point(currLoc.X, yLoc);
          currLoc.X += lblIntervals.Width + 6;
          numIntervals.Location = new Point(currLoc.X, yLoc - (numIntervals.Height - lblIntervals.Height) / 2);
          currLoc.X += numIntervals.Width + 6;

          lblLength.Location = new Point(currLoc.X, yLoc);
          currLoc.X += lblLength.Width + 6;
          txtLength.Location = new Point(currLoc.X, yLoc - (txtLength.Height - lblLength.Height) / 2);
          currLoc.X += txtLength.Width + 6;            

          lblUnits.Location = new Point(currLoc.X, yLoc);
          currLoc.X += lblUnits.Width + 6;

          // Moves the start-from pair to a new row when it would pass the width, and records the
          // widest row so far for the final panel width.
          if (currLoc.X + lblStart.Width + 6 + cmbStart.Width + 6 > width)
          {
            if (currLoc.X > maxWidth) maxWidth = currLoc.X;
            currLoc.X = 6;
            height += cmbMode.Height + 6;
            yLoc += cmbMode.Height + 6;
          }
          lblStart.Location = new Point(currLoc.X, yLoc);
          currLoc.X += lblStart.Width + 6;
          cmbStart.Location = new Point(currLoc.X, yLoc - yOffsCombos);
          currLoc.X += cmbStart.Width + 6;            

          if (currLoc.X > maxWidth) maxWidth = currLoc.X;

          lblMode.Visible = true;
          cmbMode.Visible = true;
          lblIntervals.Visible = true;
          numIntervals.Visible = true;
          lblLength.Visible = true;
          txtLength.Visible = true;
          lblUnits.Visible = true;
          lblStart.Visible = true;
          cmbStart.Visible = true;

          // Network links get two start options and no attribute combos, because
          // CreateSegmentShapes copies and derives their attributes itself.
          if (polylineSplit)
          {
            cmbStart.Items.Clear();
            cmbStart.Items.Add(Localizer2.GetLocalizedString("1341"));
            cmbStart.Items.Add(Localizer2.GetLocalizedString("384"));
            cmbStart.SelectedIndex = 0;
            lblNumAttr.Visible = false;
            cmbNumAttr.Visible = false;
            lblTextAttr.Visible = false;
            cmbTextAttr.Visible = false;
            message = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("1343"));
          }
          else
          {
            message = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("1344"));
            cmbStart.Items.Clear();
            cmbStart.Items.Add(Localizer2.GetLocalizedString("1342"));
            cmbStart.Items.Add(AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("1206")));
            cmbStart.SelectedIndex = 0;

            if (currLoc.X + lblNumAttr.Width + 6 + cmbNumAttr.Width + 6 > width)
            {
              if (currLoc.X > maxWidth) maxWidth = currLoc.X;
              currLoc.X = 6;
              height += cmbMode.Height + 6;
              yLoc += cmbMode.Height + 6;
            }
            lblNumAttr.Location = new Point(currLoc.X, yLoc);
            currLoc.X += lblNumAttr.Width + 6;
            cmbNumAttr.Location = new Point(currLoc.X, yLoc - yOffsCombos);
            currLoc.X += cmbNumAttr.Width + 6;

            if (currLoc.X + lblTextAttr.Width + 6 + cmbTextAttr.Width + 6 > width)
            {
              if (currLoc.X > maxWidth) maxWidth = currLoc.X;
              currLoc.X = 6;
              height += cmbMode.Height + 6;
              yLoc += cmbMode.Height + 6;
            }
            lblTextAttr.Location = new Point(currLoc.X, yLoc);
            currLoc.X += lblTextAttr.Width + 6;
            cmbTextAttr.Location = new Point(currLoc.X, yLoc - yOffsCombos);
            currLoc.X += cmbTextAttr.Width + 6;

            if (currLoc.X > maxWidth) maxWidth = currLoc.X;

            lblNumAttr.Visible = true;
            cmbNumAttr.Visible = true;
            lblTextAttr.Visible = true;
            cmbTextAttr.Visible = true;
          }
          // The preview runs after the start combo is refilled, because fixed-length splitting
          // reads its index to decide which end takes the remainder.
          updatePreview();
          formMain.MapPanel.SetConfirmSplitEnabled(cmbMode.SelectedIndex != MODE_MEASURED);
        }
        else
        {
          // The non-arc branch hides every line-splitting control; only the attribute combos may
          // stay, depending on the layer kind.
          if(edithelper == 0)
          {
            message = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("1345"));
            lblNumAttr.Visible = false;
            cmbNumAttr.Visible = false;
            lblTextAttr.Visible = false;
            cmbTextAttr.Visible = false;
          }
          else
          {
            message = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("1346"));

            lblNumAttr.Location = new Point(currLoc.X, yLoc);
            currLoc.X += lblNumAttr.Width + 6;
            cmbNumAttr.Location = new Point(currLoc.X, yLoc - yOffsCombos);
            currLoc.X += cmbNumAttr.Width + 6;

            if (currLoc.X + lblTextAttr.Width + 6 + cmbTextAttr.Width + 6 > width)
            {
              if (currLoc.X > maxWidth) maxWidth = currLoc.X;
              currLoc.X = 6;
              height += cmbMode.Height + 6;
              yLoc += cmbMode.Height + 6;
            }
            lblTextAttr.Location = new Point(currLoc.X, yLoc);
            currLoc.X += lblTextAttr.Width + 6;
            cmbTextAttr.Location = new Point(currLoc.X, yLoc - yOffsCombos);
            currLoc.X += cmbTextAttr.Width + 6;

            lblNumAttr.Visible = true;
            cmbNumAttr.Visible = true;
            lblTextAttr.Visible = true;
            cmbTextAttr.Visible = true;
          }
          lblMode.Visible = false;
          cmbMode.Visible = false;
          lblIntervals.Visible = false;
          numIntervals.Visible = false;
          lblLength.Visible = false;
          txtLength.Visible = false;
          lblUnits.Visible = false;
          lblStart.Visible = false;
          cmbStart.Visible = false;

          if (currLoc.X > maxWidth) maxWidth = currLoc.X;
        }
        Height = height;
        Width = maxWidth;
        formMain.MapPanel.SetSplitTooltip(message);
        return true;
      }
      else
        return false;
    }
    catch (Exception e)
    {
      Console.Write(e.ToString());
    }
    return false;
  }

  internal int GetTextAttrRight()
  {
    return cmbTextAttr.Bounds.Right;
  }

  /// <summary>
  /// Builds the per-shape split state. PartCount holds the shape Uid, which is used later to fetch
  /// it again. For network links MaxLength is the ratio of geometric length to the stored Length
  /// field, which turns typed lengths into map units. For example, geometry 200 and field 100 give
  /// 2, so a typed 25 cuts at 50. A missing or zero field gives a ratio of 1.
  /// </summary>
  internal static ShapeSplitter2 CreateSplitItem(TatukGIS.NDK.TGIS_Shape inputShape, bool splitPercent)
  {
    ShapeSplitter2 info = new ShapeSplitter2();
    info.PartCount = inputShape.Uid;
    info.TotalLength = inputShape.Length();
    if (splitPercent)
    {
      info.MinLength = AppHelpers.ToDoubleOrZero(inputShape.GetField("Length"));
      if (info.MinLength == 0) info.MinLength = info.TotalLength;
      info.MaxLength = info.TotalLength / info.MinLength;
    }
    else
    {
      info.MinLength = info.TotalLength;
      info.MaxLength = 1;
    }
    info.SplitPoints = new List<TatukGIS.NDK.TGIS_Point>();
    return info;
  }

  /// <summary>
  /// Needs an arc or polygon layer and a list of IDs. Arc layers are split here; polygon layers
  /// need a measure layer and a drawn arc, which is converted to the source CRS, and then go to
  /// splitTask.Run. The viewer lock is always released in finally.
  /// </summary>
  internal void RunSplit(TatukGIS.NDK.TGIS_LayerVector source, List<long> IDs)
  {
    if (source == null || IDs == null || source.DefaultShapeType != TGIS_ShapeType.Arc && source.DefaultShapeType != TGIS_ShapeType.Polygon)
    {
      FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("1347"), MessageBoxIcon.Hand);
      return;
    }

    TGIS_ShapeArc tgis_Arc = GetArc(formMain.tgis_ShapeArc_0, source);
    splitTask = new ArcSplitTask(source, IDs, tgis_Arc);
    splitTask.SetAnchor(SelectedAttributeIndexes());

    ViewerLock vis = new ViewerLock(((TGIS_Layer)source).Viewer.Ref);
    try
    {
      if (source.DefaultShapeType == TGIS_ShapeType.Arc)
        DoPolylineSplit();
      else if (formMain.GetOrCreateMeasureLayer(false) == null)
        FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("712") + AppConstants.SentenceEnd(), MessageBoxIcon.Hand);
      else if(formMain.tgis_ShapeArc_0 == null)
        FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("1349"), MessageBoxIcon.Hand);
      else splitTask.Run();
    }
    finally
    {
      vis.ReleaseLock();
    }
  }

  // CRS might be different
  private TatukGIS.NDK.TGIS_ShapeArc GetArc(TatukGIS.NDK.TGIS_ShapeArc drwshp, TatukGIS.NDK.TGIS_LayerVector scrLyr)
  {
    // Makes a copy in the source layer's coordinate system only when the drawn arc has a layer and
    // the two systems differ; otherwise the same instance is returned, which may be null.
    if (drwshp != null && drwshp.Layer != null && !AppHelpers.SameCoordinateSystem(((TGIS_Layer)drwshp.Layer).CS, ((TGIS_Layer)scrLyr).CS))
      return (TGIS_ShapeArc)drwshp.CreateCopyCS(((TGIS_Layer)scrLyr).CS);

    return drwshp;
  }

  internal static List<TatukGIS.NDK.TGIS_Point> SplitPolyline(List<TatukGIS.NDK.TGIS_Point> ptlist, ref TatukGIS.NDK.TGIS_Point pt1, double length, ref int i0)
  {
    TatukGIS.NDK.TGIS_Point pt2;
    return SplitPolylineWithEnd(ptlist, ref pt1, length, ref i0, out pt2);
  }

  /// <summary>
  /// Cuts off the next piece of the vertex list. pt1 is where the current piece starts and i0 is
  /// the next vertex to reach. It returns the points from pt1 to the cut and moves pt1 and i0 on,
  /// so repeated calls use up the line. For example, vertices (0,0),(10,0),(10,10) with pt1=(0,0),
  /// i0=1 and length 15 give [(0,0),(10,0),(10,5)], pt1=(10,5) and i0=2.
  /// </summary>
  internal static List<TatukGIS.NDK.TGIS_Point> SplitPolylineWithEnd(List<TatukGIS.NDK.TGIS_Point> ptlist, ref TatukGIS.NDK.TGIS_Point pt1, double length, ref int i0, out TatukGIS.NDK.TGIS_Point pt0)
  {
    double x;
    double y;
    List<TatukGIS.NDK.TGIS_Point> seg = new List<TatukGIS.NDK.TGIS_Point>();
    seg.Add(pt1);
    pt0 = pt1;
    // Clamps i0 so that a caller already past the end reads the last vertex and does not index out
    // of range.
    if (i0 >= ptlist.Count) i0 = ptlist.Count - 1;
    TatukGIS.NDK.TGIS_Point pt2 = ptlist[i0];
    double len = TGIS_Utils.GisLineLength(pt0, pt2);
    // The cut falls exactly on a vertex, so that vertex becomes the new start and the walk moves
    // to the following one.
    if (len == length)
    {
      pt1 = pt2;
      i0++;
    }
    else if (len > length)
    {
      // The cut falls inside the first edge, so the cut point is placed at a fraction length/len
      // along it and i0 stays on the same vertex.
      x = pt0.X + length * (pt2.X - pt0.X) / len;
      y = pt0.Y + length * (pt2.Y - pt0.Y) / len;
      pt1 = new TatukGIS.NDK.TGIS_Point(x, y);
    }
    else
    {
      double tot = len;
      while (++i0 < ptlist.Count)
      {
        seg.Add(pt2);
        pt0 = pt2;
        pt2 = ptlist[i0];
        len = TGIS_Utils.GisLineLength(pt0, pt2);
        if (tot + len == length)
        {
          pt1 = pt2;
          i0++;
          break;
        }
        else if (tot + len > length)
        {
          x = pt0.X + (length - tot) * (pt2.X - pt0.X) / len;
          y = pt0.Y + (length - tot) * (pt2.Y - pt0.Y) / len;
          pt1 = new TatukGIS.NDK.TGIS_Point(x, y);
          break;
        }
        tot += len;
      }
      // The length went past the last vertex, so the piece ends at the line's final point.
      if (i0 >= ptlist.Count) pt1 = pt2;
    }
    seg.Add(pt1);
    return seg;
  }

  /// <summary>
  /// Plain polyline split: each length in segLengths becomes a new Arc shape in the same layer with
  /// the original's field values copied through splitTask, and then the original is deleted. Errors
  /// are shown and return false; the viewer lock is released either way.
  /// </summary>
  private bool polylineSegment(List<double> segLengths, TatukGIS.NDK.TGIS_Shape poly)
  {
    int i0;
    List<TatukGIS.NDK.TGIS_Point> seg;
    TatukGIS.NDK.TGIS_Point pt1;
    double length;
    List<TatukGIS.NDK.TGIS_Point> pts;
    TatukGIS.NDK.TGIS_Shape newPoly;
    // Names are compared without case, so a field name listed twice with different case is copied
    // only once; deleted fields are skipped.
    Dictionary<string, TatukGIS.NDK.TGIS_FieldType> dicFields =
      new Dictionary<string, TatukGIS.NDK.TGIS_FieldType>(StringComparer.InvariantCultureIgnoreCase);
    TatukGIS.NDK.TGIS_LayerVector rLayer = poly.Layer;
    ViewerLock vi0 = new ViewerLock(((TGIS_Layer)rLayer).Viewer.Ref);
    try
    {
      pts = AppHelpers.GetShapePointList(poly);
      for (i0 = 0; i0 < rLayer.Fields.Count; i0++)
      {
        TatukGIS.NDK.TGIS_FieldInfo fi = rLayer.FieldInfo(i0);
        if (!fi.Deleted && !dicFields.ContainsKey(fi.Name)) dicFields.Add(fi.Name, fi.FieldType);
      }

      pt1 = pts[0];
      // The walk starts at vertex 1 because pts[0] is already the start position pt1.
      i0 = 1;
      for (int i = 0; i < segLengths.Count; i++)
      {
        length = segLengths[i];
        seg = SplitPolyline(pts, ref pt1, length, ref i0);
        newPoly = rLayer.CreateShape(TGIS_ShapeType.Arc, rLayer.DefaultDimension);
        AppHelpers.SetShapePointList(newPoly, seg);
        ShapeExtensions.Select(newPoly);
        splitTask.CopyFieldValues(dicFields, newPoly, poly);
      }
      rLayer.Delete(poly.Uid);
      return true;
    }
    catch (Exception e)
    {
      AppHelpers.ShowErrorDialog(e, null);
      return false;
    }
    finally
    {
      vi0.ReleaseLock();
    }
  }

  /// <summary>
  /// Works in two passes. The first checks every selected shape and stops with a message before any
  /// edit. The second cuts each shape, moves the progress bar, and stops at the first failed shape.
  /// </summary>
  private void DoPolylineSplit()
  {
    bool hasFields = false;
    if (Layer == null) return;

    if (!CheckSplitAllowed(formMain.GetLayerNameIndex(((TGIS_Layer)Layer).Name)))
      return;
    
    double count;
    TGIS_Shape shp;
    int i;
    for (i = 0; i < splitItems.Count; i++)
    {
      count = splitItems[i].TotalLength;
      if (count <= 0)
      {
        FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("100"), MessageBoxIcon.Hand);
        return;
      }
      // When updatePreview parsed a comma list (IsReversed), the actual lengths come from that
      // list later; this small value is only there to pass the length check below.
      if (splitItems[i].IsReversed)
        count = Math.Min(5, splitItems[i].MinLength / 2);
      else if(cmbMode.SelectedIndex == MODE_FIXED_LENGTH)
      {
        count = AppHelpers.ParseDoubleOrZero(txtLength.Text);
        if (count <= 0)
        {
          FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("100"), MessageBoxIcon.Hand);
          return;
        }
      }
      else if (cmbMode.SelectedIndex == MODE_EQUAL_INTERVAL)
      {
        if (polylineSplit)
          count = splitItems[i].MinLength / (int)numIntervals.Value;
        else count = splitItems[i].TotalLength / (int)numIntervals.Value;
      }
      else
      {
        count = Math.Min(5, splitItems[i].MinLength / 2);
      }

      // Link lengths are entered in attribute units, so they are scaled to map units before they
      // are compared with the geometric length.
      if (polylineSplit) count *= splitItems[i].MaxLength;

      // A piece not shorter than the whole shape cannot split it. The message gives the shape
      // length in attribute units, TotalLength divided by MaxLength.
      if (splitItems[i].TotalLength <= count)
      {
        string lyr;
        double tolLen;
        if (polylineSplit)
        {
          if (formMain.IsEpanetEngine())
            lyr = ModelConstants.InletLabelList()[3].ToLower();
          else
            lyr = AppConstants.DisplayLabels()[5].ToLower();
        }
        else
          lyr = Localizer2.GetLocalizedString("868");

        tolLen = splitItems[i].TotalLength;
        tolLen /= splitItems[i].MaxLength;
        FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1352"), lyr, Math.Round(tolLen, 5)),
          MessageBoxIcon.Hand);
        return;           
      }
    }
    try
    {
      AppHelpers.ShowWaitCursor();
      if (polylineSplit)
        formMain.SetProgressBar(Localizer2.GetLocalizedString("1353"), splitItems.Count);
      else formMain.SetProgressBar(Localizer2.GetLocalizedString("1354"), splitItems.Count); 
      // Passed on as addIncomingOutgoingData, which decides whether new node elevations include
      // the link offsets.
      bool validConduits = formMain.HasValidConduits();
      for (i = 0; i < splitItems.Count; i++)
      {
        shp = Layer.GetShape(splitItems[i].PartCount);
        shp = shp.MakeEditable();
        if (splitItems[i].IsReversed && cmbMode.SelectedIndex == MODE_FIXED_LENGTH)
        {
          count = Math.Min(5, splitItems[i].MinLength / 2);
        }
        else if (cmbMode.SelectedIndex == MODE_FIXED_LENGTH)
        {
          count = AppHelpers.ParseDoubleOrZero(txtLength.Text);
        }
        else if (cmbMode.SelectedIndex == MODE_EQUAL_INTERVAL)
        {
          if (polylineSplit)
            count = splitItems[i].MinLength / (int)numIntervals.Value;
          else count = splitItems[i].TotalLength / (int)numIntervals.Value;
        }
        else
        {
          count = Math.Min(5, splitItems[i].MinLength / 2);
          // Only measured mode sets this, which makes SplitOneShape cut at the picked point and
          // not by lengths.
          hasFields = true;
        }
        if (polylineSplit) count *= splitItems[i].MaxLength;

        if (SplitOneShape(shp, splitItems[i], count, hasFields, validConduits) == false) break;
        formMain.Step(i + 1);
      }
      formMain.RefreshStableView();
      formMain.RefreshAttributesAsync();
      formMain.RefreshStatusSafe(polylineSplit);
      if (polylineSplit)
      {
        // After link splits the project model is prepared again and the details panel is marked
        // for refresh.
        formMain.gclass34_0.PrepareProject();
        formMain.DetailsPanel.SetPendingRefresh(true);
      }
      formMain.CloseBar();
    }
    finally
    {
      AppHelpers.ResetCursor();
    }
  }

  /// <summary>
  /// Refuses and shows a message when the layer index is a valid type but not kind five; any other
  /// index allows the split.
  /// </summary>
  internal static bool CheckSplitAllowed (int lyrIndex)
  {
    FormMain fm = AppContext.MainForm;
    if(fm.IsValidLayerType(lyrIndex) && !fm.IsKindFiveIndex(lyrIndex))
    {    
      string msg = Localizer2.GetLocalizedString("1350") + "\r\n\r\n";
      if (fm.IsEpanetEngine())
      {
        msg = ModelConstants.ToLegacyTitle(msg, true);
        msg += Localizer2.GetLocalizedString("10477");
      }
      else
        msg += Localizer2.GetLocalizedString("1351");

      FormMessage.ShowTextWithIcon(msg, MessageBoxIcon.Hand);
      return false;
    }
    return true;
  }

  /// <summary>
  /// Set by ArrangeControls from IsKindFiveName; it selects link-aware splitting and the
  /// attribute-length scaling by MaxLength.
  /// </summary>
  private bool polylineSplit;
  ArcSplitTask splitTask;

  /// <summary>
  /// Builds the list of piece lengths, either from the picked point or from the mode settings, and
  /// then cuts the shape. Network links are oriented first and then cut with new nodes; plain lines
  /// are cut by polylineSegment. Exceptions are shown and return false.
  /// </summary>
  private bool SplitOneShape(TatukGIS.NDK.TGIS_Shape inputShape, ShapeSplitter2 info, 
    double adjacentShapeSplitLength, bool measuredSplit, bool addIncomingData)
  {
    try
    {
      List<double> seg = new List<double>();

      if (measuredSplit)
      {
        if (dividePolyLineAt(seg, inputShape, info) == false) return false;
      }
      else
        initHowToDivideNewPolylines(seg, info, adjacentShapeSplitLength);

      if (polylineSplit) formMain.gclass27_0.OrientLinkShape(inputShape);

      if (polylineSplit == false)
      {
        return polylineSegment(seg, inputShape);
      }
      else
      {
        string lastName;
        return CreateSegmentShapes(inputShape, info, seg, addIncomingData, null, out lastName);
      }
    }
    catch (Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, null);
    }
    return false;
  }

  /// <summary>
  /// A comma list of lengths takes priority. In equal-interval mode, count is repeated numIntervals
  /// times. In fixed-length mode, full pieces are added and the remainder goes last, or first when
  /// the start index is not 0. For example, total 100 and count 30 give [30,30,30,10], or
  /// [10,30,30,30]. A zero count leaves the list empty.
  /// </summary>
  private void initHowToDivideNewPolylines(List<double> seg, ShapeSplitter2 info, double count)
  {
    if (parsePPresentSectionDividers(seg, info)) return;

    int repeat;
    if (cmbMode.SelectedIndex == MODE_EQUAL_INTERVAL)
    {
      repeat = (int)numIntervals.Value;
      for (int i = 0; i < repeat; i++) seg.Add(count);
      return;
    }
    else if(count == 0) return;

    seg.Add(count);
    double rem = info.TotalLength - count;
    // The loop uses a strict comparison, so a remainder equal to count is added as the final
    // piece, not as a full piece plus an empty one.
    while (rem > count)
    {
      if (cmbStart.SelectedIndex == 0)
      {
        seg.Add(count);
      }
      else
      {
        seg.Insert(0, count);
      }
      rem -= count;
    }            
    if (cmbStart.SelectedIndex == 0)
    {
      seg.Add(rem);
    }
    else
    {
      seg.Insert(0, rem);
    }
  }

  /// <summary>
  /// Needs exactly one picked point whose distance along the arc lies strictly between 0 and the
  /// shape length, and gives two pieces that add up to TotalLength; any other case shows a message
  /// and returns false.
  /// </summary>
  private bool dividePolyLineAt(List<double> seg, TatukGIS.NDK.TGIS_Shape inputShape, ShapeSplitter2 info)
  {
    if (info.SplitPoints != null && info.SplitPoints.Count == 1)
    {
      double partlength = ShapeExtensions.GetDistanceAlongArc((TGIS_ShapeArc)inputShape, info.SplitPoints[0]);
      if (partlength > 0 && partlength < inputShape.Length())
      {
        seg.Add(partlength);
        seg.Add(info.TotalLength - partlength);
        return true;
      }
      else
        FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("1356"), MessageBoxIcon.Hand);
    }
    else
      FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("1355"), MessageBoxIcon.Hand);

    return false;
  }

  /// <summary>
  /// Splits a network link into pieces and adds a new node at each inside cut, with elevations
  /// interpolated between the end nodes. With errors null, problems appear as message boxes and
  /// exceptions are rethrown; otherwise they are added to errors. Returns false when nothing was
  /// split.
  /// </summary>
  internal static bool CreateSegmentShapes(TatukGIS.NDK.TGIS_Shape inputShape,
    ShapeSplitter2 info, List<double> seg, bool addIncomingOutgoingData,
    StringBuilder errors, out string lastName)
  {
    TGIS_LayerVector lyr, igoLayer;
    TatukGIS.NDK.TGIS_Shape dstShape, inlt, outlt, igoShape;
    List<TGIS_Point> pts, spts;
    TGIS_Point lastOutfall;
    int c, i;
    string value;
    double len, elev, prevElev, rimElev, outDepth, newLen;
    FormMain fm = AppContext.MainForm;
    lastName = string.Empty;
    List<long> splitShapesIDs = new List<long>();
    try
    {
      if (seg == null || seg.Count == 0) return false;
      // A single piece within 0.1 of the whole length would just recreate the link, so it is
      // refused.
      if (seg.Count == 1 && Math.Abs(seg[0] - info.TotalLength) < 0.1) return false;    // No Need to Split
      spts = AppHelpers.GetShapePointList(inputShape);
      if (spts.Count < 2) return false;

      if (fm.IsEpanetEngine())
        igoLayer = (TGIS_LayerVector)fm.tgis_ViewerWnd_0.Get(ModelConstants.ObjectGroupNames[0]);
      else
        igoLayer = (TGIS_LayerVector)fm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[1]);

      if (igoLayer == null)
      {
        if (errors == null)
          FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("1357"), MessageBoxIcon.Hand);
        else errors.AppendLine(Localizer2.GetLocalizedString("1357"));
        return false;
      }
      List<PCSWMM.LyrProp.TField> pflds = getFieldList(igoLayer);
      // End nodes are found by the names stored in the link's InletNode and OutletNode fields;
      // without both ends no elevations can be interpolated.
      inlt = getPreLoc(inputShape, 0);
      outlt = getPreLoc(inputShape, 1);
      if (inlt == null)
      {
        if (errors == null)
          FormMessage.ShowTextWithIcon(ShapeExtensions.GetName(inputShape) + AppConstants.ColonSeparator() + Localizer2.GetLocalizedString("1358"), MessageBoxIcon.Hand);
        else errors.AppendLine(ShapeExtensions.GetName(inputShape) + AppConstants.ColonSeparator() + Localizer2.GetLocalizedString("1358"));
        return false;
      }
      if (outlt == null)
      {
        if (errors == null)
          FormMessage.ShowTextWithIcon(ShapeExtensions.GetName(inputShape) + AppConstants.ColonSeparator() + Localizer2.GetLocalizedString("1359"), MessageBoxIcon.Hand);
        else errors.AppendLine(ShapeExtensions.GetName(inputShape) + AppConstants.ColonSeparator() + Localizer2.GetLocalizedString("1359"));
        return false;
      }

      double inElev, outElev, inRimElev, outRimElev;
      if (fm.IsEpanetEngine())
      {
        inElev = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(inlt, "Elevation"));
        outElev = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(outlt, "Elevation"));
        inRimElev = inElev;
        outRimElev = outElev;
      }
      else
      {
        // Rim elevation is invert plus depth. When the outlet node's layer index is 2, the inlet
        // depth is used for the outlet rim as well.
        inElev = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(inlt, "InvertElev"));
        outElev = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(outlt, "InvertElev"));
        outDepth = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(inlt, "Depth"));
        inRimElev = inElev + outDepth;
        if (fm.GetLayerNameIndex(((TGIS_Layer)outlt.Layer).Name) != 2)
        {
          outDepth = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(outlt, "Depth"));
        }
        outRimElev = outElev + outDepth;

        // With node data, the link offsets are added to the node inverts to give the link's end
        // elevations; without it, the values interpolated below are just offsets.
        if (addIncomingOutgoingData)
        {
          inElev += AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(inputShape, "InOffset"));
          outElev += AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(inputShape, "OutOffset"));
        }
        else
        {
          inElev = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(inputShape, "InOffset"));
          outElev = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(inputShape, "OutOffset"));
        }
      }
      // The viewer stays locked for all the shape edits and is unlocked in finally, even when an
      // exception occurs.
      fm.tgis_ViewerWnd_0.Lock();
      string orgName = ShapeExtensions.GetName(inputShape);
      bool first = true;
      bool addIncOutgng = false;

      string f_out = FieldCatalog.ConduitFields()[12].ShortName;
      string f_in = FieldCatalog.ConduitFields()[11].ShortName;
      string f_meas = FieldCatalog.ConduitFields()[13].ShortName;

      // Walk state for SplitPolyline: it starts at the first vertex and the next target is vertex
      // 1.
      lastOutfall = spts[0];
      c = 1;
      double currLen = 0;
      lyr = inputShape.Layer;
      prevElev = elev = inElev;
      for (i = 0; i < seg.Count; i++)
      {
        len = seg[i];
        currLen += len;
        // Every piece but the last ends at a new node created at the cut; the last ends at the
        // original outlet node.
        addIncOutgng = (i == seg.Count - 1);
        pts = SplitPolyline(spts, ref lastOutfall, len, ref c);

        dstShape = lyr.CreateShape(TGIS_ShapeType.Arc, lyr.DefaultDimension);
        AppHelpers.SetShapePointList(dstShape, pts);
        ShapeExtensions.Select(dstShape); 

        if (addIncOutgng == false)
        {
          igoShape = igoLayer.CreateShape(TGIS_ShapeType.Point);
          igoShape = igoShape.MakeEditable();
          igoShape.SetPosition(lastOutfall, igoLayer, 0);
          fm.gclass27_0.method_13(igoShape, true, errors, null);     // Pickup Outlet             
          // Linear interpolation by distance along the link; for example, inElev 10, outElev 8,
          // TotalLength 100 and currLen 25 give 9.5.
          elev = inElev - currLen * (inElev - outElev) / info.TotalLength;
          if (fm.IsEpanetEngine())
          {
            fm.SetShapeAttribute(igoShape, "Elevation", elev, true, null, false);
          }
          else
          {
            fm.SetShapeAttribute(igoShape, "InvertElev", elev, true, null, false);
            rimElev = inRimElev - currLen * (inRimElev - outRimElev) / info.TotalLength;
            fm.SetShapeAttribute(igoShape, "RimElev", rimElev, false, null, false);
            outDepth = rimElev - elev;
            fm.SetShapeAttribute(igoShape, "Depth", outDepth, false, pflds, false);
          }
          lastName = ShapeExtensions.GetName(igoShape);
        }
        else
        {
          igoShape = outlt;
        }
        // All attributes are copied from the original first, then the node names, length, name and
        // offsets written after this override them.
        VectorLayerExtensions.CopyShapeAttributes(lyr, inputShape, dstShape);
        fm.SetShapeAttribute(dstShape, "InletNode", ShapeExtensions.GetName(inlt), true, null, false);
        fm.SetShapeAttribute(dstShape, "OutletNode", ShapeExtensions.GetName(igoShape), false, null, false);

        // The length is either taken from the formatted geometric length or scaled from the
        // attribute length; for example, MinLength 100, TotalLength 200 and a 50-unit piece give
        // 25.
        if (fm.GetSettingsFlag())
          newLen = AppHelpers.ParseDoubleOrZero(ShapeMeasures.FormatLength(dstShape));
        else newLen = info.MinLength * dstShape.Length() / info.TotalLength;
        fm.SetShapeAttribute(dstShape, "Length", newLen, false, null, false);
        value = ArcSplitTask.GetUniqueName(fm.GetActiveProject(), orgName, 8);
        fm.SetShapeAttribute(dstShape, "Name", value, false, null, false);
        // The first piece keeps the original InOffset and the last keeps the original OutOffset;
        // ends that meet a new node get 0 or the interpolated value, and their catalog fields are
        // set to 0.
        if (first)
        {
          first = false;
          if (fm.IsSwmmEngine())
          {
            fm.SetShapeAttribute(dstShape, "InOffset", AppHelpers.GetShapeFieldString(inputShape, "InOffset"), false, null, false);
            if (addIncomingOutgoingData)
              fm.SetShapeAttribute(dstShape, "OutOffset", "0", false, null, false);
            else
              fm.SetShapeAttribute(dstShape, "OutOffset", elev, false, null, false);
            dstShape.SetField(f_out, 0);
          }
        }
        else if (addIncOutgng)
        {
          if (fm.IsSwmmEngine())
          {
            if (addIncomingOutgoingData)
              fm.SetShapeAttribute(dstShape, "InOffset", "0", false, null, false);
            else
              fm.SetShapeAttribute(dstShape, "InOffset", prevElev, false, null, false);
            fm.SetShapeAttribute(dstShape, "OutOffset", AppHelpers.GetShapeFieldString(inputShape, "OutOffset"), false, null, false);
            dstShape.SetField(f_in, 0);
          }
        }
        else if (fm.IsSwmmEngine())
        {
          if (addIncomingOutgoingData)
          {
            fm.SetShapeAttribute(dstShape, "InOffset", "0", false, null, false);
            fm.SetShapeAttribute(dstShape, "OutOffset", "0", false, null, false);
          }
          else
          {
            fm.SetShapeAttribute(dstShape, "InOffset", prevElev, false, null, false);
            fm.SetShapeAttribute(dstShape, "OutOffset", elev, false, null, false);
          }
          dstShape.SetField(f_in, 0);
          dstShape.SetField(f_out, 0);
        }
        if (fm.IsSwmmEngine())
        {
          // The catalog field is split between the pieces in proportion to their geometric length.
          newLen = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(inputShape, f_meas));
          newLen = newLen * dstShape.Length() / info.TotalLength;
          fm.SetShapeAttribute(dstShape, f_meas, newLen, false, null, false);
        }
        fm.gclass27_0.method_13(dstShape, false, errors, null);   // Pickup Link
        splitShapesIDs.Add(dstShape.Uid);  
        // The new node becomes the inlet of the next piece, and its elevation becomes that piece's
        // starting offset.
        inlt = igoShape;
        prevElev = elev;
      }

      // The original link is deleted only after every piece exists; transects and the project's
      // split record are then given the new shapes in order.
      fm.gclass27_0.DeleteShape(inputShape);
      if (fm.IsSwmmEngine())
      {
        fm.GetTransectManager()?.method_37(splitShapesIDs);
      }
      PCSWMM.TBaseProject project = fm.GetActiveProject();
      if (project != null)
      {
        List<string> names = getShapeNames(lyr, splitShapesIDs);
        project.RecordSplit(orgName, names);
      }
      return true;
    }
    catch (Exception e)
    {
      // With no error sink the exception goes up to the caller; otherwise its details are recorded
      // and false is returned.
      if (errors == null) throw;
      errors.AppendLine(AppHelpers.GetExceptionDetails(e));
    }
    finally
    {
      if (fm.tgis_ViewerWnd_0.IsLocked)
        fm.tgis_ViewerWnd_0.Unlock();
    }
    return false;
  }

  /// <summary>
  /// Returns names in the same order as the IDs, so the split record lists the pieces from inlet to
  /// outlet.
  /// </summary>
  private static List<string> getShapeNames(TGIS_LayerVector lyr, List<long> idsAdded)
  {
    string name;
    List<string> rv = new List<string>();
    for (int i = 0; i < idsAdded.Count; i++)
    {
      name = ShapeExtensions.GetName(lyr.GetShape(idsAdded[i]).MakeEditable());
      rv.Add(name);
    }
    return rv;
  }

  private static List<PCSWMM.LyrProp.TField> getFieldList(TGIS_LayerVector lyr)
  {
    List<PCSWMM.LyrProp.TField> fields;
    if (AppContext.MainForm.IsEpanetEngine())
    {
      fields = LayerFieldConfig.GetFieldsByAttribute(lyr, "Elevation");
    }
    else
    {
      fields = LayerFieldConfig.GetFieldsByNames(lyr, new string[] { "InvertElev", "Depth", "RimElev" });
    }
    return fields;
  }

  /// <summary>
  /// Finds the node shape at one end of a link, where 0 is the inlet and any other value is the
  /// outlet. Returns null for a non-arc layer, an unknown node name, a node without a shape, or a
  /// shape whose name still differs after a second fetch.
  /// </summary>
  private static TGIS_Shape getPreLoc(TGIS_Shape inputShape, int end)
  {
    TGIS_Shape shape;
    string nodeName;
    PCSWMM.TBaseNode node;
    FormMain fm = AppContext.MainForm;
    if (inputShape == null || inputShape.Layer.DefaultShapeType != TGIS_ShapeType.Arc) return null;

    if (end == 0)
      nodeName = AppHelpers.GetShapeFieldString(inputShape, "InletNode");
    else
      nodeName = AppHelpers.GetShapeFieldString(inputShape, "OutletNode");

    node = fm.GetActiveProject().FindNodeInAnyList(nodeName);
    if (node == null) return null;

    bool retried = false;
    while (true)
    {
      shape = node.GetShape();
      if (shape == null) return null;
      shape = shape.MakeEditable();
      if (AppHelpers.EqualsIgnoreCaseTrimmed(ShapeExtensions.GetName(shape), nodeName)) return shape;
      if (retried) return null;
      retried = true;
    }
  }

  /// <summary>
  /// Only in fixed-length mode with a comma in the text. Each positive number is parsed and scaled
  /// for links, and parsing stops at the first value that would pass the total. A remainder over
  /// 0.1 becomes an extra piece; a smaller one is added to the last piece. For example, total 100
  /// with "30,30" gives [30,30,40]. The list is reversed for start index 1.
  /// </summary>
  private bool parsePPresentSectionDividers(List<double> list, ShapeSplitter2 info)
  {
    if (cmbMode.SelectedIndex == MODE_FIXED_LENGTH && txtLength.Text.IndexOf(',') >= 0)
    {
      double total = 0;
      double val;
      string[] segs = txtLength.Text.Split(',');
      foreach (string s in segs)
      {
        if (AppHelpers.TryParseDouble(s, out val))
        {
          if (val > 0)
          {
            if (polylineSplit)
              val *= info.MaxLength;

            if (total + val > info.TotalLength) break;
            list.Add(val);
            total += val;
          }
        }
      }
      if (list.Count > 0)
      {
        double dif = info.TotalLength - total;
        if (dif > 0.1)
          list.Add(dif);
        else if (dif > 0 && list.Count > 0)
        {
          int last = list.Count - 1;
          list[last] += dif;
        }

        if (cmbStart.SelectedIndex == 1) list.Reverse();
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Packs the two attribute combo indexes into one Point, the numeric index as X and the text
  /// index as Y, for ArcSplitTask.SetAnchor.
  /// </summary>
  internal Point SelectedAttributeIndexes()
  {
    return new Point(cmbNumAttr.SelectedIndex, cmbTextAttr.SelectedIndex);
  }

  /// <summary>
  /// Only for line layers that are not in single-point mode. For each selected shape it clears the
  /// old split points, works out the piece lengths the split would use, hands them to SplitShape
  /// and then redraws the viewer.
  /// </summary>
  private void updatePreview()
  {
    TGIS_Shape shape;
    int seg;
    ShapeSplitter2 info;
    double len;
    List<double> list = new List<double>();
    if (polylinePanel && Layer != null)
    {
      if (!IsSingleMode() && splitItems.Count > 0)
      {
        for (seg = 0; seg < splitItems.Count; seg++)
        {
          info = splitItems[seg];
          info.SplitPoints.Clear();
          info.IsReversed = false;
          shape = Layer.GetShape(info.PartCount);
          list.Clear();
          if (parsePPresentSectionDividers(list, info))
          {
            // IsReversed marks that a comma list is in use; DoPolylineSplit reads it to skip its
            // single-length check. The spinner shows the list length, held by init so that no
            // length is derived from it.
            info.IsReversed = true;
            if (list.Count < numIntervals.Maximum)
            {
              init = true;
              numIntervals.Value = list.Count;
              init = false;
            }
          }
          else
          {
            if (cmbMode.SelectedIndex == MODE_FIXED_LENGTH)
            {
              len = AppHelpers.ParseDoubleOrZero(txtLength.Text);
            }
            else if (polylineSplit)
              len = info.MinLength / (int)numIntervals.Value;
            else len = info.TotalLength / (int)numIntervals.Value;
            // A zero or unparsable length skips the shape, so its preview stays empty and the loop
            // goes on.
            if (len <= 0) continue;
            if (polylineSplit) len *= info.MaxLength;
            if (cmbMode.SelectedIndex == MODE_EQUAL_INTERVAL)
            {
              int cnt = (int)numIntervals.Value;
              for (int ii = 0; ii < cnt; ii++) list.Add(len);
            }
            else
            {
              list = info.SplitIntoSegments(len, cmbStart.SelectedIndex == 0);
            }
          }
          info.SplitShape(shape, list);
        }
        formMain.tgis_ViewerWnd_0.Refresh();
      }
    }
  }

  protected override void Dispose(bool disposing)
  {
    if (disposing && (components != null))
    {
      components.Dispose();
    }
    base.Dispose(disposing);
  }

  /// <summary>
  /// Designer layout. Positions and visibility are replaced at run time by ArrangeControls. The
  /// spinner runs from 1 to 1000, and its initial 999 is reset to 1 on Load.
  /// </summary>
  private void InitializeComponent()
  {
    cmbTextAttr = new ComboBoxWithDefaultText();
    cmbNumAttr = new ComboBoxWithDefaultText();
    lblTextAttr = new System.Windows.Forms.Label();
    lblNumAttr = new System.Windows.Forms.Label();
    cmbStart = new ComboBoxWithDefaultText();
    txtLength = new CaptionTextBox();
    lblStart = new System.Windows.Forms.Label();
    numIntervals = new SkinnedUpDown();
    cmbMode = new ComboBoxWithDefaultText();
    lblMode = new System.Windows.Forms.Label();
    lblUnits = new System.Windows.Forms.Label();
    lblIntervals = new System.Windows.Forms.Label();
    lblLength = new System.Windows.Forms.Label();
    ((System.ComponentModel.ISupportInitialize)(this.numIntervals)).BeginInit();
    this.SuspendLayout();
    // 
    // cmbTextAttr
    // 
    this.cmbTextAttr.DefaultText = null;
    this.cmbTextAttr.ListProperties.CheckBoxDataMember = "";
    this.cmbTextAttr.ListProperties.DataSource = null;
    this.cmbTextAttr.ListProperties.DisplayMember = "";
    this.cmbTextAttr.Location = new System.Drawing.Point(124, 31);
    this.cmbTextAttr.Name = "cmbTextAttr";
    this.cmbTextAttr.SetDropDownOffset(0);
    this.cmbTextAttr.Size = new System.Drawing.Size(99, 20);
    this.cmbTextAttr.TabIndex = 8;
    this.cmbTextAttr.Text = "nComboBox2";
    // 
    // cmbNumAttr
    // 
    this.cmbNumAttr.DefaultText = null;
    this.cmbNumAttr.ListProperties.CheckBoxDataMember = "";
    this.cmbNumAttr.ListProperties.DataSource = null;
    this.cmbNumAttr.ListProperties.DisplayMember = "";
    this.cmbNumAttr.Location = new System.Drawing.Point(124, 5);
    this.cmbNumAttr.Name = "cmbNumAttr";
    this.cmbNumAttr.SetDropDownOffset(0);
    this.cmbNumAttr.Size = new System.Drawing.Size(138, 20);
    this.cmbNumAttr.TabIndex = 7;
    this.cmbNumAttr.Text = "nComboBox1";
    // 
    // lblTextAttr
    // 
    this.lblTextAttr.AutoSize = true;
    this.lblTextAttr.Location = new System.Drawing.Point(15, 32);
    this.lblTextAttr.Name = "lblTextAttr";
    this.lblTextAttr.Size = new System.Drawing.Size(77, 13);
    this.lblTextAttr.TabIndex = 6;
    this.lblTextAttr.Text = "Text attributes:";
    // 
    // lblNumAttr
    // 
    this.lblNumAttr.AutoSize = true;
    this.lblNumAttr.Location = new System.Drawing.Point(15, 7);
    this.lblNumAttr.Name = "lblNumAttr";
    this.lblNumAttr.Size = new System.Drawing.Size(95, 13);
    this.lblNumAttr.TabIndex = 5;
    this.lblNumAttr.Text = "Numeric attributes:";
    // 
    // cmbStart
    // 
    this.cmbStart.DefaultText = null;
    this.cmbStart.ListProperties.CheckBoxDataMember = "";
    this.cmbStart.ListProperties.DataSource = null;
    this.cmbStart.ListProperties.DisplayMember = "";
    this.cmbStart.Location = new System.Drawing.Point(76, 145);
    this.cmbStart.Name = "cmbStart";
    this.cmbStart.SetDropDownOffset(0);
    this.cmbStart.Size = new System.Drawing.Size(92, 20);
    this.cmbStart.TabIndex = 10;
    this.cmbStart.Text = "nComboBox1";
    // 
    // txtLength
    // 
    this.txtLength.Caption = null;
    this.txtLength.SetPasteFilterEnabled(false);
    this.txtLength.Location = new System.Drawing.Point(364, 101);
    this.txtLength.Name = "txtLength";
    this.txtLength.Size = new System.Drawing.Size(258, 18);
    this.txtLength.TabIndex = 16;
    // 
    // lblStart
    // 
    this.lblStart.AutoSize = true;
    this.lblStart.Location = new System.Drawing.Point(15, 147);
    this.lblStart.Name = "lblStart";
    this.lblStart.Size = new System.Drawing.Size(55, 13);
    this.lblStart.TabIndex = 9;
    this.lblStart.Text = "Start from:";
    // 
    // numIntervals
    // 
    this.numIntervals.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(245)))), ((int)(((byte)(245)))));
    this.numIntervals.BorderStyle = System.Windows.Forms.BorderStyle.None;
    this.numIntervals.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
    this.numIntervals.Location = new System.Drawing.Point(247, 101);
    this.numIntervals.Maximum = new decimal(new int[] {
          1000,
          0,
          0,
          0});
    this.numIntervals.Minimum = new decimal(new int[] {
          1,
          0,
          0,
          0});
    this.numIntervals.Name = "numIntervals";
    this.numIntervals.Size = new System.Drawing.Size(50, 20);
    this.numIntervals.TabIndex = 15;
    this.numIntervals.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
    this.numIntervals.Value = new decimal(new int[] {
          999,
          0,
          0,
          0});
    // 
    // cmbMode
    // 
    this.cmbMode.DefaultText = null;
    this.cmbMode.ListProperties.CheckBoxDataMember = "";
    this.cmbMode.ListProperties.DataSource = null;
    this.cmbMode.ListProperties.DisplayMember = "";
    this.cmbMode.Location = new System.Drawing.Point(46, 101);
    this.cmbMode.Name = "cmbMode";
    this.cmbMode.SetDropDownOffset(0);
    this.cmbMode.Size = new System.Drawing.Size(126, 20);
    this.cmbMode.TabIndex = 17;
    // 
    // lblMode
    // 
    this.lblMode.AutoSize = true;
    this.lblMode.Location = new System.Drawing.Point(3, 103);
    this.lblMode.Name = "lblMode";
    this.lblMode.Size = new System.Drawing.Size(37, 13);
    this.lblMode.TabIndex = 18;
    this.lblMode.Text = "Mode:";
    // 
    // lblUnits
    // 
    this.lblUnits.AutoSize = true;
    this.lblUnits.Location = new System.Drawing.Point(432, 101);
    this.lblUnits.Name = "lblUnits";
    this.lblUnits.Size = new System.Drawing.Size(65, 13);
    this.lblUnits.TabIndex = 19;
    this.lblUnits.Text = "place holder";
    // 
    // lblIntervals
    // 
    this.lblIntervals.AutoSize = true;
    this.lblIntervals.Location = new System.Drawing.Point(191, 103);
    this.lblIntervals.Name = "lblIntervals";
    this.lblIntervals.Size = new System.Drawing.Size(50, 13);
    this.lblIntervals.TabIndex = 20;
    this.lblIntervals.Text = "Intervals:";
    // 
    // lblLength
    // 
    this.lblLength.AutoSize = true;
    this.lblLength.Location = new System.Drawing.Point(315, 103);
    this.lblLength.Name = "lblLength";
    this.lblLength.Size = new System.Drawing.Size(43, 13);
    this.lblLength.TabIndex = 21;
    this.lblLength.Text = "Length:";
    // 
    // FormShapeSplit
    // 
    this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
    this.Controls.Add(this.lblLength);
    this.Controls.Add(this.lblIntervals);
    this.Controls.Add(this.lblUnits);
    this.Controls.Add(this.lblMode);
    this.Controls.Add(this.cmbMode);
    this.Controls.Add(this.cmbTextAttr);
    this.Controls.Add(this.cmbStart);
    this.Controls.Add(this.cmbNumAttr);
    this.Controls.Add(this.lblTextAttr);
    this.Controls.Add(this.txtLength);
    this.Controls.Add(this.lblNumAttr);
    this.Controls.Add(this.lblStart);
    this.Controls.Add(this.numIntervals);
    this.Location = new System.Drawing.Point(20, 120);
    this.Name = "FormShapeSplit";
    this.Size = new System.Drawing.Size(661, 179);
    ((System.ComponentModel.ISupportInitialize)(this.numIntervals)).EndInit();
    this.ResumeLayout(false);
    this.PerformLayout();
  }

  private System.ComponentModel.IContainer components = null;
  private System.Windows.Forms.Label lblTextAttr;
  private System.Windows.Forms.Label lblNumAttr;
  private ComboBoxWithDefaultText cmbTextAttr;
  private ComboBoxWithDefaultText cmbNumAttr;
  private CaptionTextBox txtLength;
  private SkinnedUpDown numIntervals;
  private ComboBoxWithDefaultText cmbStart;
  private System.Windows.Forms.Label lblStart;
  private ComboBoxWithDefaultText cmbMode;
  private System.Windows.Forms.Label lblMode;
  private System.Windows.Forms.Label lblUnits;
  private System.Windows.Forms.Label lblIntervals;
  private System.Windows.Forms.Label lblLength;
}
