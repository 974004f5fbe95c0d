using Nevron.UI.WinForm.Controls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

public class FormCreateGrid2 : Form
{
  internal TGIS_ViewerWnd gisViewer;
  internal RadarDataManager gc;
  private TGIS_Extent e;
  private FormMain formMain;
  private ComboBoxWithDefaultText cbLayers;
  private double MILE_PER_DEGREE = 111195.0;
  internal double MetersPerLongitudeDegree;
  private IContainer components;
  private Label lblNumGauge;
  private SkinnedUpDown numCols;
  private Label label1;
  private SkinnedUpDown numRows;
  private Label lblWidth;
  private Label lblHeight;
  private Nevron.UI.WinForm.Controls.NButton btnOK;
  private Nevron.UI.WinForm.Controls.NButton btnCancel;

  public FormCreateGrid2(
    FormMain frmMain,
    double West,
    double East,
    double South,
    double North,
    ComboBoxWithDefaultText rstLayers)
  {
    this.Owner = (Form) frmMain;
    this.formMain = frmMain;
    this.cbLayers = rstLayers;
    this.InitializeComponent();
    this.label1.Text = Localizer2.GetLocalizedString("91");
    this.lblWidth.Text = Localizer2.GetLocalizedString("91");
    this.lblHeight.Text = Localizer2.GetLocalizedString("8636") + AppConstants.ColonSeparator();
    this.lblNumGauge.Text = this.lblHeight.Text;
    this.btnOK.Text = Localizer2.GetLocalizedString("4");
    this.btnCancel.Text = Localizer2.GetLocalizedString("3");
    this.Text = Localizer2.GetLocalizedString("7328");
    FormMain.ApplyButtonTheme((Form) this);
    this.e = new TGIS_Extent();
    this.e.XMax = East;
    this.e.XMin = West;
    this.e.YMax = North;
    this.e.YMin = South;
    this.MetersPerLongitudeDegree = this.MILE_PER_DEGREE * Math.Cos(AppHelpers.DegreesToRadians(this.e.YMin + this.e.YMax) / 2.0);
  }

  private void FormCreateGrid_Load(object sender, EventArgs e)
  {
    NUIManager.ApplyPalette((Control) this);
    this.BackColor = NUIManager.Palette.Control;
    this.RefreshPreview();
  }

  private void RefreshPreview()
  {
    try
    {
      int num = (int) this.numRows.Value;
      int y = (int) this.numCols.Value;
      if (this.gisViewer == null || y < 1 || num < 1)
        return;
      ((Control) this.gisViewer).Refresh();
    }
    catch (Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, (string) null);
    }
  }

  private void FormCreateGrid_FormClosing(object sender, FormClosingEventArgs e)
  {
    ((Control) this.gisViewer).Refresh();
  }

  private void numRows_ValueChanged(object sender, EventArgs e) => this.RefreshPreview();

  private void btnCancel_Click(object sender, EventArgs e) => this.Close();

  private void btnOK_Click(object sender, EventArgs e)
  {
    SaveFileDialog saveFileDialog = new SaveFileDialog();
    saveFileDialog.Filter = "Shape file (*.shp)|*.shp";
    saveFileDialog.InitialDirectory = this.formMain.locationPaths.GetPath(36);
    DialogResult dialogResult = saveFileDialog.ShowDialog();
    string fileName = saveFileDialog.FileName;
    saveFileDialog.Dispose();
    string name = Path.GetFileNameWithoutExtension(fileName);
    if (dialogResult == DialogResult.Cancel)
      return;
    if (this.gisViewer.Get(name) != null)
    {
      if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("7331"), (object) name), MessageButtons.YesNo, MessageBoxIcon.Hand) == PCSWMM.Utility.DlgResult.No)
        return;
      this.gisViewer.Delete(name);
    }
    this.formMain.locationPaths.SetPath(36, Path.GetDirectoryName(fileName));
    TGIS_LayerVector vector = new TGIS_LayerVector();
    vector.Name = name;
    vector.Caption = name;
    this.formMain.AddLayerMarshalled((TGIS_ViewerWnd) this.gisViewer, (TGIS_Layer) vector, false);
    vector = (TGIS_LayerVector) this.gisViewer.Get(vector.Name);
    vector.AddField("ixrarix_id", TGIS_FieldType.String, 64, 0);
    vector.AddField("MaxPrecip", TGIS_FieldType.Float, 20, 5);
    vector.AddField("MinPrecip", TGIS_FieldType.Float, 20, 5);
    vector.AddField("TotalDepth", TGIS_FieldType.Float, 20, 5);
    int num = (int) this.numRows.Value;
    int maximum = (int) this.numCols.Value;
    double num1 = (this.e.XMax - this.e.XMin) / (double) maximum;
    double num2 = (this.e.YMax - this.e.YMin) / (double) num;
    double wtrshd_area1 = 1.0;
    for (int index1 = 0; index1 < num; ++index1)
    {
      double YMax = this.e.YMin + (double) index1 * num2;
      for (int index2 = 0; index2 < maximum; ++index2)
      {
        double XMin = this.e.XMin + (double) index2 * num1;
        TGIS_Shape shape = vector.CreateShape(TGIS_ShapeType.Polygon);
        shape.Lock(TGIS_Lock.Extent);
        shape.Reset();
        shape.AddPart();
        shape.AddPoint(new TGIS_Point(XMin, YMax));
        shape.AddPoint(new TGIS_Point(XMin + num1, YMax));
        shape.AddPoint(new TGIS_Point(XMin + num1, YMax + num2));
        shape.AddPoint(new TGIS_Point(XMin, YMax + num2));
        shape.AddPoint(new TGIS_Point(XMin, YMax));
        shape.Unlock();
        shape.MakeEditable().SetField("ixrarix_id", (object) wtrshd_area1.ToString());
        ++wtrshd_area1;
      }
    }
    vector.DefaultShapeType = TGIS_ShapeType.Polygon;
    TGIS_LayerSHP tgisLayerShp = new TGIS_LayerSHP();
    tgisLayerShp.Path = fileName;
    tgisLayerShp.DefaultShapeType = vector.DefaultShapeType;
    TGIS_Extent wholeWorld = TGIS_Utils.GisWholeWorld();
    TGIS_ShapeType defaultShapeType = vector.DefaultShapeType;
    TGIS_LayerVector gis = (TGIS_LayerVector) this.gisViewer.Get(vector.Name);
    tgisLayerShp.ImportLayer((TGIS_LayerVector) gis, wholeWorld, defaultShapeType, "", false);
    this.gisViewer.Delete(vector.Name);
    string sLayer = this.formMain.AddLayerFromFile(fileName, true);
    if (sLayer != null)
    {
      vector = (TGIS_LayerVector) this.gisViewer.Get(sLayer);
      vector.Transparency = 50;
      vector.Params.Area.Color = ConversionExtensions.ToTatukColor(Color.LightGreen);
      vector.Params.Area.OutlineColor = ConversionExtensions.ToTatukColor(Color.DarkGreen);
      vector.ConfigName = fileName;
      vector.UseConfig = true;
      vector.WriteConfig();
      ProjectFile.SaveLayerSafely((TGIS_Layer) vector);
      this.cbLayers.Items.Add((object) sLayer);
      ViewerExtensions.InvalidateMapSafe(this.gisViewer);
    }
    this.Close();
  }

  protected override void Dispose(bool disposing)
  {
    if (disposing && this.components != null)
      this.components.Dispose();
    base.Dispose(disposing);
  }

  private void InitializeComponent()
  {
    lblNumGauge = new Label();
    numCols = new SkinnedUpDown();
    label1 = new Label();
    numRows = new SkinnedUpDown();
    lblWidth = new Label();
    lblHeight = new Label();
    btnOK = new Nevron.UI.WinForm.Controls.NButton();
    btnCancel = new Nevron.UI.WinForm.Controls.NButton();
    ((ISupportInitialize) numCols).BeginInit();
    ((ISupportInitialize) numRows).BeginInit();
    SuspendLayout();
    lblNumGauge.AutoSize = true;
    lblNumGauge.Location = new Point(39, 58);
    lblNumGauge.Name = "lblNumGauge";
    lblNumGauge.Size = new Size(50, 13);
    lblNumGauge.TabIndex = 104;
    lblNumGauge.Text = "Columns:";
    numCols.Location = new Point(98, 55);
    numCols.Minimum = new Decimal(new int[4]
    {
      1,
      0,
      0,
      0
    });
    numCols.Name = "numCols";
    numCols.Size = new Size(63, 20);
    numCols.TabIndex = 2;
    numCols.TextAlign = HorizontalAlignment.Center;
    numCols.Value = new Decimal(new int[4]
    {
      10,
      0,
      0,
      0
    });
    numCols.ValueChanged += new EventHandler(numRows_ValueChanged);
    label1.AutoSize = true;
    label1.Location = new Point(39, 32);
    label1.Name = "label1";
    label1.Size = new Size(37, 13);
    label1.TabIndex = 106;
    label1.Text = "Rows:";
    numRows.Location = new Point(98, 29);
    numRows.Minimum = new Decimal(new int[4]
    {
      1,
      0,
      0,
      0
    });
    numRows.Name = "numRows";
    numRows.Size = new Size(63, 20);
    numRows.TabIndex = 1;
    numRows.TextAlign = HorizontalAlignment.Center;
    numRows.Value = new Decimal(new int[4]
    {
      10,
      0,
      0,
      0
    });
    numRows.ValueChanged += new EventHandler(numRows_ValueChanged);
    lblWidth.AutoSize = true;
    lblWidth.Location = new Point(207, 32);
    lblWidth.Name = "lblWidth";
    lblWidth.Size = new Size(37, 13);
    lblWidth.TabIndex = 110;
    lblWidth.Text = "Rows:";
    lblHeight.AutoSize = true;
    lblHeight.Location = new Point(207, 58);
    lblHeight.Name = "lblHeight";
    lblHeight.Size = new Size(50, 13);
    lblHeight.TabIndex = 109;
    lblHeight.Text = "Columns:";
    btnOK.Location = new Point(98, 97);
    btnOK.Name = "btnOK";
    btnOK.Size = new Size(75, 23);
    btnOK.TabIndex = 3;
    btnOK.Text = "&OK";
    btnOK.UseVisualStyleBackColor = false;
    btnOK.Click += new EventHandler(btnOK_Click);
    btnCancel.DialogResult = DialogResult.Cancel;
    btnCancel.Location = new Point(179, 97);
    btnCancel.Name = "btnCancel";
    btnCancel.Size = new Size(75, 23);
    btnCancel.TabIndex = 4;
    btnCancel.Text = "&Cancel";
    btnCancel.UseVisualStyleBackColor = false;
    btnCancel.Click += new EventHandler(btnCancel_Click);
    AcceptButton = (IButtonControl) btnOK;
    AutoScaleDimensions = new SizeF(6f, 13f);
    AutoScaleMode = AutoScaleMode.Font;
    CancelButton = (IButtonControl) btnCancel;
    ClientSize = new Size(352, 132);
    Controls.Add((Control) btnOK);
    Controls.Add((Control) btnCancel);
    Controls.Add((Control) lblWidth);
    Controls.Add((Control) lblHeight);
    Controls.Add((Control) label1);
    Controls.Add((Control) numRows);
    Controls.Add((Control) lblNumGauge);
    Controls.Add((Control) numCols);
    FormBorderStyle = FormBorderStyle.Fixed3D;
    MaximizeBox = false;
    MinimizeBox = false;
    Name = "FormCreateGrid";
    ShowIcon = false;
    ShowInTaskbar = false;
    StartPosition = FormStartPosition.CenterParent;
    Text = "Create Subcatchment Grid";
    Load += new EventHandler(FormCreateGrid_Load);
    FormClosing += new FormClosingEventHandler(FormCreateGrid_FormClosing);
    ((ISupportInitialize) numCols).EndInit();
    ((ISupportInitialize) numRows).EndInit();
    ResumeLayout(false);
    PerformLayout();
  }
}
