/*
 * Shows a dialog where the user enters an angle range from 0 to 180 degrees, previews it as a
 * shaded wedge around a sketched junction, and on Select highlights the conduits whose measured
 * angle at their downstream node falls in that range. The constructor takes the node and conduit
 * layers from the viewer according to the engine in use, then wires both angle boxes to
 * SelectionChanged, which redraws the preview into the bitmap that the Shown handler creates.
 * btnSelect_Click clamps and orders the two angles through GetAngle and keeps them in static
 * fields, so the next dialog opens with the same values. It then calls go, which compares each
 * conduit with the pipes leaving its end node and selects the matches. Problems found along the
 * way are collected and written to the main form's log.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;
using System.Drawing;
using System.Text;
using PCSWMM;
using System.Drawing.Drawing2D;


public class FormSelectByAngle : HelpAwareForm
{
  #region fields
  /// <summary>
  /// Static, so the last range used survives between dialog instances for the life of the process;
  /// the constructor fills in "0" and "5" while these are still null.
  /// </summary>
  static string startAngleStr;
  static string endAngleStr;
  FormMain formMain;
  TGIS_LayerVector layerNode;
  TGIS_LayerVector layerConduit;
  #endregion

  #region constructors
  public FormSelectByAngle(FormMain formMain)
  {
    HelpTopic = 170; //Select by Angle

    InitializeComponent();

    label2.Text = Localizer2.GetLocalizedString("1313");
    label4.Text = Localizer2.GetLocalizedString("1314"); //Select by Angle
    btnClose.Text = Localizer2.GetLocalizedString("199"); //Close
    btnSelect.Text = Localizer2.GetLocalizedString("1285"); //Select
    label1.Text = Localizer2.GetLocalizedString("1315");
    label3.Text = Localizer2.GetLocalizedString("1316");
    Text = Localizer2.GetLocalizedString("1314");

    this.formMain = formMain;
    this.Owner = formMain;
    AppHelpers.ConfigureDialog(this, btnSelect, btnClose, FormMain.ApplyButtonTheme);

    this.label4.Font = new Font(this.Font.Name, this.Font.Size, FontStyle.Bold);
    NUIManager.ApplyPalette(this);
    this.BackColor = NUIManager.Palette.Control;

    this.btnClose.Click += new EventHandler(this.btnClose_Click);
    this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);

    // The node and conduit layers are looked up under different name tables depending on the
    // engine; the preview and go both read these two fields.
    if (formMain.IsEpanetEngine())
    {
      this.layerNode = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(ModelConstants.ObjectGroupNames[0]);
      this.layerConduit = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(ModelConstants.ObjectGroupNames[3]);
    }
    else
    {
      this.layerNode = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[1]);
      this.layerConduit = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
    }
    this.pic.BackgroundImageLayout = ImageLayout.Center;

    cmbEndAngle.EditControl.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
    cmbStartAngle.EditControl.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);

    cmbEndAngle.AddItems(AngleChoices);
    cmbStartAngle.AddItems(AngleChoices);

    if (startAngleStr == null)
      startAngleStr = "0";
    if (endAngleStr == null)
      endAngleStr = "5";
    cmbStartAngle.Text = startAngleStr;
    cmbEndAngle.Text = endAngleStr;

    // Attached only after the initial Text is set, so nothing redraws before the Shown handler has
    // created the BackgroundImage that SelectionChanged draws into.
    cmbEndAngle.EditControl.TextChanged += new EventHandler(SelectionChanged);
    cmbStartAngle.EditControl.TextChanged += new EventHandler(SelectionChanged);

    lblNotes.Text = Localizer2.GetLocalizedString("1317");
    // Widens the form when the localized note would overflow, keeping a 12 px margin and
    // right-aligning the buttons; e.g. Right 400 gives width 412 and button x 412 - 12 - 75 = 325.
    int num = lblNotes.Bounds.Right + 12;
    if (num > ClientSize.Width)
    {
      ClientSize = new Size(num, ClientSize.Height);
      num = num - 12 - btnSelect.Width;
      btnSelect.Location = new Point(num, btnSelect.Location.Y);
      btnClose.Location = new Point(num, btnClose.Location.Y);
    }

    Shown += FormSelectByAngle_Shown;
  }
  #endregion

  #region eventHandlers

  /// <summary>
  /// Runs after layout is final, so the preview can be made square in the space between its corner
  /// and the Close button, then centred on the longer side.
  /// </summary>
  private void FormSelectByAngle_Shown(object sender, EventArgs e)
  {
    if (this.pic.Width != this.pic.Height)
    {
      int numWidth = this.btnClose.Location.X - this.pic.Location.X;
      int numHeight = this.btnClose.Bounds.Bottom - this.pic.Location.Y;
      // With the designer layout, the gap to the button is 240 wide and 225 tall, so a non-square
      // box would become 225 x 225, shifted right by (240 - 225) / 2 = 7.
      if (numWidth > numHeight)
      {
        this.pic.Size = new Size(numHeight, numHeight);
        this.pic.Location = new Point(this.pic.Location.X + (numWidth - numHeight) / 2, this.pic.Location.Y);
      }
      else
      {
        this.pic.Size = new Size(numWidth, numWidth);
        this.pic.Location = new Point(this.pic.Location.X, this.pic.Location.Y + (numHeight - numWidth) / 2);
      }
    }
    this.pic.BackgroundImage = new Bitmap(this.pic.Width, this.pic.Height);
    SelectionChanged(null, null);
  }

  /// <summary>
  /// Repaints the whole preview: background, a mirrored wedge for the angle range, then the conduit
  /// with flow arrows, and the three nodes drawn last so they sit on top.
  /// </summary>
  void SelectionChanged(object sender, EventArgs e)
  {
    Image image = pic.BackgroundImage;
    Graphics graphics = Graphics.FromImage(image);
    Pen pen;
    SolidBrush brush = new SolidBrush(NUIManager.Palette.Control);
    double angleStart, angleEnd;

    int num2 = 8;  //node width
    int offset = 4; //conduit height

    angleStart = this.GetAngle(cmbStartAngle);
    angleEnd = this.GetAngle(cmbEndAngle);
    if (angleEnd < angleStart)
    {
      double dTemp = angleStart;
      angleStart = angleEnd;
      angleEnd = dTemp;
    }

    graphics.SmoothingMode = SmoothingMode.AntiAlias;

    graphics.FillRectangle(brush, new Rectangle(0, 0, pic.Width, pic.Height));
    int origoX = pic.Width / 2 + 1;  //+1 for smooth image
    int origoY = pic.Height / 2 + 1;

    //calculate coordinates
   
    int conduitLeft = 6;
    int conduitRight = image.Width - 6;
    int conduitTop = origoY - 2;

    // Radius from the centre back to the 6 px margin; with a 225 px box, origoX is 113, width is
    // 107 and the wedge square is 214 x 214 at (6, 6).
    int width = origoX - 6;

    
    Rectangle rect = new Rectangle(6, origoY-width, width*2, width*2);
    brush = new SolidBrush(formMain.tgis_ViewerWnd_0.SelectionColor);  //highlight selected area

    // From here angleEnd holds the sweep, not the end angle; equal angles get a 0.2 degree sliver
    // so the wedge stays visible.
    if (angleStart == angleEnd)
      angleEnd = 0.2;  //make it a little wider
    else
      angleEnd = angleEnd - angleStart;
    graphics.FillPie(brush, rect, (float)angleStart, (float)angleEnd);
    // Draws the same sweep reflected across the horizontal axis; GDI+ measures degrees clockwise
    // from the positive x axis, so range 0 to 5 shades 0..5 and 355..360.
    angleStart = 360 - angleStart - angleEnd;
    graphics.FillPie(brush, rect, (float)angleStart, (float)angleEnd);

    brush = new SolidBrush(ConversionExtensions.ToDrawingColor(((TGIS_ParamsFeature)this.layerConduit.Params.Line).Color));
    graphics.FillRectangle(brush, new Rectangle(conduitLeft, conduitTop, conduitRight - conduitLeft, offset));
    pen = new Pen(ConversionExtensions.ToDrawingColor(((TGIS_ParamsFeature)this.layerConduit.Params.Line).OutlineColor), 1);   //outline color
    if (((TGIS_ParamsFeature)this.layerConduit.Params.Line).OutlineWidth > 0)
      graphics.DrawRectangle(pen, conduitLeft, conduitTop, conduitRight - conduitLeft, offset);


    // Two right-pointing arrowheads, half a radius from the left end and from the centre, show
    // flow direction along the conduit.
    Point[] pt = new Point[3];  //triangles
    int conduitCenter = conduitLeft + width / 2;
    pt[0] = new Point(conduitCenter - offset, origoY + offset);
    pt[1] = new Point(conduitCenter - offset, origoY - offset);
    pt[2] = new Point(conduitCenter + offset, origoY);
    graphics.FillPolygon(brush, pt);
    graphics.DrawPolygon(pen, pt);
    conduitCenter = origoX + width / 2;
    pt[0] = new Point(conduitCenter - offset, origoY + offset);
    pt[1] = new Point(conduitCenter - offset, origoY - offset);
    pt[2] = new Point(conduitCenter + offset, origoY);
    graphics.FillPolygon(brush, pt);
    graphics.DrawPolygon(pen, pt);

    brush = new SolidBrush(ConversionExtensions.ToDrawingColor(((TGIS_ParamsFeature)this.layerNode.Params.Marker).Color));
    pen = new Pen(ConversionExtensions.ToDrawingColor(((TGIS_ParamsFeature)this.layerNode.Params.Marker).OutlineColor), 1);   //outline color
    // Moves y up by half the node diameter so each 8 px circle is centred on the conduit line.
    origoY = origoY - num2 / 2;
    graphics.FillEllipse(brush, conduitLeft - num2 / 2, origoY, num2, num2); //two nodes on the sides
    
    if (((TGIS_ParamsFeature)this.layerNode.Params.Marker).OutlineWidth > 0)
      graphics.DrawEllipse(pen, conduitLeft - num2 / 2, origoY, num2, num2);
    
    graphics.FillEllipse(brush, conduitRight - num2 / 2, origoY, num2, num2);
    if (((TGIS_ParamsFeature)this.layerNode.Params.Marker).OutlineWidth > 0)
      graphics.DrawEllipse(pen, conduitRight - num2 / 2, origoY, num2, num2);

    graphics.FillEllipse(brush, origoX - num2 / 2, origoY, num2, num2); //central node on top of all
    if (((TGIS_ParamsFeature)this.layerNode.Params.Marker).OutlineWidth > 0)
      graphics.DrawEllipse(pen, origoX - num2 / 2, origoY, num2, num2);
    this.pic.Refresh();
  }//function

  /// <summary>
  /// Reads one angle box, treating text that fails to convert as 0 and clamping to 0..180; the
  /// corrected value is written back so the box shows what is used.
  /// </summary>
  double GetAngle(ComboBoxWithDefaultText actb)
  {
    double angle;
    try
    {
      angle = Convert.ToDouble(actb.Text);
      if (angle < 0)
      {
        angle = 0;
        actb.EditControl.Text = "0";
      }
      if (angle > 180)
      {
        angle = 180;
        actb.EditControl.Text = "180";
      }
    }
    catch
    {
      angle = 0;
      actb.EditControl.Text = "0";
    }

    return angle;
  }

  private void btnClose_Click(object sender, EventArgs e)
  {
    Close();
  }//function

  /// <summary>
  /// Orders the range so go can test start &lt;= angle &lt;= end, and stores it for the next time
  /// the dialog opens.
  /// </summary>
  private void btnSelect_Click(object sender, EventArgs e)
  {
    double angleStart = GetAngle(cmbStartAngle);
    double angleEnd = GetAngle(cmbEndAngle);
    if (angleEnd < angleStart)
    {
      double dTemp = angleStart;
      angleStart = angleEnd;
      angleEnd = dTemp;
    }
    startAngleStr = angleStart.ToString();
    endAngleStr = angleEnd.ToString();

    go(angleStart, angleEnd);

    Close();
  }//function

  #endregion

  /// <summary>
  /// For each conduit, finds the node at its Node2 end and the vertex just before that node, then
  /// measures it against every other pipe at that node and selects the conduit when the result lies
  /// in the range.
  /// </summary>
  void go(double angleStart, double angleEnd)
  {
    PCSWMM.TLink pipe;
    PCSWMM.TBaseNode node;
    PCSWMM.TLink pipeConduct;
    TGIS_Shape shpNode, shpConduct;
    TGIS_Shape shpOtherConduct;
    int ii;
    TGIS_Point pNode, pOther, pOtherEnd;
    int iPoints;
    StringBuilder sb = new StringBuilder();
    double dDist, dDirect, d1, d2, d3;

    double thisAngle;
    // Created before the try so the finally block can always release it, even when a lookup
    // throws.
    ViewerLock myDirt = new ViewerLock(this.formMain.tgis_ViewerWnd_0);

    TBaseProject project = this.formMain.GetActiveProject();
    try
    {
      AppHelpers.ShowWaitCursor();
      formMain.gclass34_0.PrepareProject();

      // Clears earlier picks so only conduits that match this range end up selected.
      this.layerConduit.DeselectAll();

      foreach (long ID in AppHelpers.GetAllShapeIds(this.layerConduit))
      {
        shpConduct = this.layerConduit.GetShape(ID);
        if (shpConduct != null)
        {
          shpConduct = shpConduct.MakeEditable();
          
          string strID = ShapeExtensions.GetName(shpConduct);
          pipeConduct = project.FindConduitLink(strID);
          if (pipeConduct == null)
          {
              sb.AppendLine(string.Format(Localizer2.GetLocalizedString("1318"), strID));
              continue;
          }
          node = project.FindNodeInAnyList(pipeConduct.Node2);
          if (node == null)
          {
            sb.AppendLine(Localizer2.GetLocalizedString("1319") + pipeConduct.ID);
            continue;
          }
          shpNode = node.GetShape();
          if (shpNode == null)
          {
            sb.AppendLine(Localizer2.GetLocalizedString("1319") + pipeConduct.ID);
            continue;
          }
          pNode = shpNode.Centroid();

          iPoints = shpConduct.GetNumPoints();
          if (iPoints < 2)
          {
            sb.AppendLine(string.Format("Conduit {0} does not contain enough vertex.", strID));
            continue;
          }
          // The last vertex must sit on the end node within 1e-6; if not, the shape is reoriented
          // and the vertex read again, and a conduit still not ending there is reported.
          pOther = shpConduct.GetPoint(0, iPoints - 1);
          if (TGIS_Utils.GisPoint2Point(pOther, pNode) > 1e-06)
          {
            formMain.gclass27_0.OrientLinkShape(shpConduct);
            pOther = shpConduct.GetPoint(0, iPoints - 1);
          }
          if (TGIS_Utils.GisPoint2Point(pOther, pNode) < 1e-06)
          {
            // The vertex before the node fixes the incoming direction, which matters for curved
            // conduits.
            pOther = shpConduct.GetPoint(0, iPoints - 2);  //second last point
            
            // -360 is a marker for "no other pipe measured"; any real result is at least 0.
            thisAngle = -360;

            for (ii = 0; ii < node.Links.Count; ii++)
            {
              if (node.Links[ii] != pipeConduct && node.Links[ii].IsPipe)
              {
                pipe = node.Links[ii];
                shpOtherConduct = formMain.gclass27_0.method_64(pipe.ID);
                if (shpOtherConduct == null)
                {
                  sb.AppendLine(string.Format(Localizer2.GetLocalizedString("1318"), pipe.ID));
                  continue;
                }

                iPoints = shpOtherConduct.GetNumPoints();
                if (iPoints < 2)
                {
                  sb.AppendLine(string.Format("Conduit {0} does not contain enough vertex.", pipe.ID));
                  continue;
                }
                // Uses whichever end of the other pipe touches the node and takes its neighbouring
                // vertex as the outgoing direction; a pipe touching neither end is reported and
                // skipped.
                pOtherEnd = shpOtherConduct.GetPoint(0, iPoints - 1); //last point of the other conduit
                if (TGIS_Utils.GisPoint2Point(pOtherEnd, pNode) < 1e-06)
                  pOtherEnd = shpOtherConduct.GetPoint(0, iPoints - 2);
                else
                {
                  pOtherEnd = shpOtherConduct.GetPoint(0, 0); //first point of the other conduit
                  if (TGIS_Utils.GisPoint2Point(pOtherEnd, pNode) < 1e-06)
                    pOtherEnd = shpOtherConduct.GetPoint(0, 1);
                  else
                  {
                    sb.AppendLine(string.Format("Conduit {0} does not end at node {1}.", pipe.ID, node.ID));
                    continue;                 
                  }
                }

                // When the two legs add up exactly to the direct distance the three points are in
                // line, and a zero direct distance means the pipe doubles back over this conduit;
                // these cases set the angle directly instead of using the cosine law.
                dDist = TGIS_Utils.GisPoint2Point(pOther, pNode) + TGIS_Utils.GisPoint2Point(pNode, pOtherEnd);
                dDirect = TGIS_Utils.GisPoint2Point(pOther, pOtherEnd);
                if (dDirect == 0 || dDist == dDirect)  // overlapping or in line
                {
                  if (pipe.Node2 == node.ID)
                  {
                    thisAngle = 180;
                    continue;
                  }
                  if ((pipe.Node1 == node.ID) && (pipeConduct.Node2 == node.ID))
                    thisAngle = 0;
                  continue;
                }

                // Past this point only pipes whose Node1 is this node take part in the
                // measurement.
                if (pipe.Node1 != node.ID)
                  continue;

                //cosine law
                d1 = TGIS_Utils.GisPoint2Point(pOther, pOtherEnd);
                d2 = TGIS_Utils.GisPoint2Point(pNode, pOtherEnd);   
                d3 = TGIS_Utils.GisPoint2Point(pOther, pNode);
                // Cosine of the angle at the node, turned below into a deflection; e.g. a straight
                // run with d2 = d3 = 1 and d1 = 2 gives a = -1, 180 degrees, deflection 0, while a
                // right angle gives a = 0 and deflection 90.
                double a = (d2 * d2 + d3 * d3 - d1 * d1) / (2 * d2 * d3);
                // Rounding can push the ratio slightly outside -1..1, where Math.Acos returns NaN.
                if (a < -1)
                  a = -1;
                if (a > 1)
                  a = 1;
                double b = Math.Acos(a);
                b = 180 - b * 180 / Math.PI;
                // With several outgoing pipes, the largest deflection decides whether the conduit
                // matches.
                if (b > thisAngle)
                  thisAngle = b;
              }
            }
            if (thisAngle > -360)    //we found a conduit
            {
              double z;
              z = thisAngle;
              if (z >= angleStart && z <= angleEnd)
                ShapeExtensions.Select(shpConduct);
            }
          }
          else
            sb.AppendLine(string.Format("Conduit {0} does not end at node {1}.", strID, pipeConduct.Node2));
        }
      }

      // Makes the conduit layer current when it isn't already, so the attribute view and table
      // refresh against the layer that now holds the selection.
      ActivateConduitLayer();
      this.formMain.RefreshAttributesAsync();
      formMain.GIStable.RefreshIfSelected();
      string ssRet = sb.ToString();
      if (!string.IsNullOrEmpty(ssRet))
        this.formMain.WriteLogMessage(ssRet, this.Text);
    }
    catch (Exception e) { AppHelpers.ShowErrorDialog(e, null);  }
    finally
    {
      AppHelpers.ResetCursor();
      myDirt.ReleaseLock();
    }
  }

  void ActivateConduitLayer()
  {
    string strName = null;
    if (formMain.GetCurrentLayer() != null)
    {
      strName = formMain.GetCurrentLayer().Name;
    }
    // A null name from no current layer is passed on as it stands, so the check alone decides
    // whether to switch.
    if (!this.formMain.IsKindFiveName(strName))
    {
      TGIS_Layer layerCatch;
      if (this.formMain.IsEpanetEngine())
        layerCatch = VectorLayerExtensions.FindLayerByName(this.formMain.tgis_ViewerWnd_0, ModelConstants.ObjectGroupNames[3]);
      else
        layerCatch = VectorLayerExtensions.FindLayerByName(this.formMain.tgis_ViewerWnd_0, AppConstants.ObjectTypeNames[5]);
      formMain.SetCurrentLayer(layerCatch);
      formMain.ReloadLayerState();
    }
  }

  protected override void Dispose(bool disposing)
  {
    if (disposing && components != null)
      components.Dispose();
    base.Dispose(disposing);
  }//function

  /// <summary>
  /// Designer layout; Select is the AcceptButton and Close the CancelButton, so Enter and Escape
  /// trigger them.
  /// </summary>
  private void InitializeComponent()
  {
    this.lblNotes = new System.Windows.Forms.Label();
    this.label2 = new System.Windows.Forms.Label();
    this.label4 = new System.Windows.Forms.Label();
    this.btnClose = new Nevron.UI.WinForm.Controls.NButton();
    this.btnSelect = new Nevron.UI.WinForm.Controls.NButton();
    this.cmbStartAngle = new ComboBoxWithDefaultText();
    this.cmbEndAngle = new ComboBoxWithDefaultText();
    this.pic = new System.Windows.Forms.PictureBox();
    this.label1 = new System.Windows.Forms.Label();
    this.label3 = new System.Windows.Forms.Label();
    ((System.ComponentModel.ISupportInitialize)(this.pic)).BeginInit();
    this.SuspendLayout();
    // 
    // lblNotes
    // 
    this.lblNotes.AutoSize = true;
    this.lblNotes.Location = new System.Drawing.Point(25, 39);
    this.lblNotes.Name = "lblNotes";
    this.lblNotes.Size = new System.Drawing.Size(65, 13);
    this.lblNotes.TabIndex = 45;
    this.lblNotes.Text = "place holder";
    // 
    // label2
    // 
    this.label2.AutoSize = true;
    this.label2.Location = new System.Drawing.Point(24, 106);
    this.label2.Name = "label2";
    this.label2.Size = new System.Drawing.Size(78, 13);
    this.label2.TabIndex = 44;
    this.label2.Text = "Angle between";
    // 
    // label4
    // 
    this.label4.AutoSize = true;
    this.label4.Location = new System.Drawing.Point(25, 19);
    this.label4.Name = "label4";
    this.label4.Size = new System.Drawing.Size(95, 13);
    this.label4.TabIndex = 43;
    this.label4.Text = "Select by angle";
    // 
    // btnClose
    // 
    this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
    this.btnClose.Location = new System.Drawing.Point(268, 331);
    this.btnClose.Name = "btnClose";
    this.btnClose.Size = new System.Drawing.Size(75, 23);
    this.btnClose.TabIndex = 9;
    this.btnClose.Text = "Close";
    // 
    // btnSelect
    // 
    this.btnSelect.Location = new System.Drawing.Point(268, 302);
    this.btnSelect.Name = "btnSelect";
    this.btnSelect.Size = new System.Drawing.Size(75, 23);
    this.btnSelect.TabIndex = 8;
    this.btnSelect.Text = "Select";
    // 
    // cmbStartAngle
    // 
    this.cmbStartAngle.Editable = true;
    this.cmbStartAngle.ListProperties.ColumnOnLeft = false;
    this.cmbStartAngle.Location = new System.Drawing.Point(105, 103);
    this.cmbStartAngle.Name = "cmbStartAngle";
    this.cmbStartAngle.Size = new System.Drawing.Size(55, 20);
    this.cmbStartAngle.TabIndex = 1;
    // 
    // cmbEndAngle
    // 
    this.cmbEndAngle.Editable = true;
    this.cmbEndAngle.ListProperties.ColumnOnLeft = false;
    this.cmbEndAngle.Location = new System.Drawing.Point(198, 103);
    this.cmbEndAngle.Name = "cmbEndAngle";
    this.cmbEndAngle.Size = new System.Drawing.Size(55, 20);
    this.cmbEndAngle.TabIndex = 2;
    // 
    // pic
    // 
    this.pic.Location = new System.Drawing.Point(28, 129);
    this.pic.Name = "pic";
    this.pic.Size = new System.Drawing.Size(225, 225);
    this.pic.TabIndex = 47;
    this.pic.TabStop = false;
    // 
    // label1
    // 
    this.label1.AutoSize = true;
    this.label1.Location = new System.Drawing.Point(161, 106);
    this.label1.Name = "label1";
    this.label1.Size = new System.Drawing.Size(32, 13);
    this.label1.TabIndex = 48;
    this.label1.Text = "° and";
    // 
    // label3
    // 
    this.label3.AutoSize = true;
    this.label3.Location = new System.Drawing.Point(254, 106);
    this.label3.Name = "label3";
    this.label3.Size = new System.Drawing.Size(11, 13);
    this.label3.TabIndex = 49;
    this.label3.Text = "°";
    // 
    // FormSelectByAngle
    // 
    this.AcceptButton = this.btnSelect;
    this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
    this.CancelButton = this.btnClose;
    this.ClientSize = new System.Drawing.Size(355, 366);
    this.Controls.Add(this.label3);
    this.Controls.Add(this.label1);
    this.Controls.Add(this.pic);
    this.Controls.Add(this.cmbEndAngle);
    this.Controls.Add(this.lblNotes);
    this.Controls.Add(this.label2);
    this.Controls.Add(this.label4);
    this.Controls.Add(this.btnClose);
    this.Controls.Add(this.btnSelect);
    this.Controls.Add(this.cmbStartAngle);
    this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
    this.MaximizeBox = false;
    this.MinimizeBox = false;
    this.Name = "FormSelectByAngle";
    this.ShowIcon = false;
    this.ShowInTaskbar = false;
    this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
    this.Text = "Select by Angle";
    ((System.ComponentModel.ISupportInitialize)(this.pic)).EndInit();
    this.ResumeLayout(false);
    this.PerformLayout();

  }//function

  private NButton btnClose;
  private ComboBoxWithDefaultText cmbEndAngle;
  private NButton btnSelect;
  private PictureBox pic;
  private ComboBoxWithDefaultText cmbStartAngle;
  private Label lblNotes;
  private Label label2;
  private Label label4;
  private Label label1;
  private Label label3;
  private IContainer components;
  /// <summary>
  /// Preset choices offered in both angle lists; typed values are still accepted and clamped by
  /// GetAngle.
  /// </summary>
  static readonly string[] AngleChoices = new string[6] { "0", "5", "45", "90", "135", "180" };  
}//class
