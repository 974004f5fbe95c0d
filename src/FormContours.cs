/*
 * A dialog that collects contour options: a polygon target layer, a result field, interval
 * settings, and split and DEM flags. Static fields keep the last choices across instances.
 * FormClosing stores them and Load restores them, so the next dialog reopens in the same state.
 * Create checks the input, captures the field key and DEM flag, sets bOK and closes. FormClosing
 * then turns bOK into the DialogResult, and callers read the results through the getters after the
 * dialog has closed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TatukGIS.NDK;
using Nevron.UI.WinForm.Controls;


public class FormContours : HelpAwareForm
{
  /// <summary>
  /// Shared by every instance and created on first use by GetSavedSettings. The interval control
  /// loads from it in Load and writes back to it in FormClosing.
  /// </summary>
  static ContourSettings savedSettings;
  /// <summary>
  /// These hold the control state from the last close and are reapplied in Load. Before any close
  /// they hold the type defaults: null, false and index 0.
  /// </summary>
  static string propCmb;
  static bool propChk;
  static int propCmbField;
  static bool propChkUseDEM;
  /// <summary>
  /// Localized field names, filled on first request by the Get*Field methods. They are both the
  /// combo items and the values MapStringToField compares against.
  /// </summary>
  static string strMaxDepth;
  static string strDepth;
  static string strVelocity;
  static string strWSE;
  static string strMaxWSE;

  FormMain formMain;
  /// <summary>
  /// Only btnCreate_Click sets this to true, and only after all checks pass.
  /// </summary>
  bool bOK;
  /// <summary>
  /// Captured when Create is clicked rather than read live from the controls, so the getters stay
  /// valid after the dialog closes.
  /// </summary>
  string strField;
  bool bUseDEM;

  private IContainer components;
  private NButton btnCreate;
  private NButton btnCancel;
  private Label lblTitle;
  private Label lblNotes;
  private NCheckBox chkSplit;
  private StyledToolbar barContour;
  private NCommand optionsPopupCommand;
  private NCommand pageCommandOne;
  private ItemGridControl cmbContour;
  private Label lblBounding;
  private ItemGridControl cmbField;
  private Label lblBasedOnField;
  private NCheckBox chkUseDEM;
  private IntervalControl intervalControl;

  private static ContourSettings GetSavedSettings()
  {
    if (savedSettings == null)
      savedSettings = new ContourSettings();
    return savedSettings;
  }

  static FormContours()
  {
    ClearCachedNames();
  }

  /// <summary>
  /// Nulls these cached names so the next getter call fetches the localized text again.
  /// </summary>
  public static void ClearCachedNames()
  {
    strDepth = null;
    strMaxDepth = null;
    strVelocity = null;
  }

  internal static string GetMaxDepthField()
  {
    if (strMaxDepth == null)
      strMaxDepth = Localizer2.GetLocalizedName("1788");
    return strMaxDepth;
  }

  internal static string GetDepthField()
  {
    if (strDepth == null)
      strDepth = Localizer2.GetLocalizedName("458");
    return strDepth;
  }

  internal static string GetVelocityField()
  {
    if (strVelocity == null)
      strVelocity = Localizer2.GetLocalizedName("906");
    return strVelocity;
  }

  internal static string GetWseField()
  {
    if (strWSE == null)
      strWSE = Localizer2.GetLocalizedName("8509");
    return strWSE;
  }

  internal static string GetMaxWseField()
  {
    if (strMaxWSE == null)
      strMaxWSE = Localizer2.GetLocalizedName("8510");
    return strMaxWSE;
  }

  public bool IsSplitChecked()
  {
    return chkSplit.Checked;
  }

  public string GetContourName()
  {
    return cmbContour.Text;
  }

  public string GetFieldKey()
  {
    return strField;
  }

  private void SetFieldKey(string value)
  {
    strField = value;
  }

  internal bool IsUseDem()
  {
    return bUseDEM;
  }

  private void SetUseDem(bool value)
  {
    bUseDEM = value;
  }

  /// <summary>
  /// Returns the interval control's own settings object, not a snapshot.
  /// </summary>
  internal ContourSettings GetIntervals()
  {
    return intervalControl.settings;
  }

  /// <summary>
  /// Event handlers are attached after InitializeComponent because the controls must exist before
  /// they can be hooked.
  /// </summary>
  public FormContours(FormMain formMain)
  {
    HelpTopic = 178;
    this.formMain = formMain;
    this.Owner = formMain;
    //set OK to false
    bOK = false;

    // Required to support the Windows Form Designer
    InitializeComponent();
    btnCreate.Text = Localizer2.GetLocalizedString("598");
    btnCancel.Text = Localizer2.GetLocalizedString("3");

    this.lblBounding.Text = Localizer2.GetLocalizedString("1789");
    this.lblBasedOnField.Text = Localizer2.GetLocalizedString("10877") + AppConstants.ColonSeparator();

    AppHelpers.ConfigureDialog(this, this.btnCreate, this.btnCancel, FormMain.ShowHelp);

    this.Text = lblTitle.Text = Localizer2.GetLocalizedString("838");
    lblNotes.Text = Localizer2.GetLocalizedString("1792");

    optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("218");
    optionsPopupCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1793");

    pageCommandOne.Properties.Text = Localizer2.GetLocalizedString("220");
    pageCommandOne.Properties.TooltipText = Localizer2.GetLocalizedString("1794");

    LayoutHelpers.AlignRightOf(barContour, cmbContour);

    chkSplit.Text = Localizer2.GetLocalizedString("1795");

    chkUseDEM.Text = Localizer2.GetLocalizedString("10878");


    //hook events
    Load += new System.EventHandler(FormContours_Load);
    FormClosing += new System.Windows.Forms.FormClosingEventHandler(FormContours_FormClosing);
    btnCancel.Click += new System.EventHandler(btnCancel_Click);
    btnCreate.Click += new System.EventHandler(btnCreate_Click);
    pageCommandOne.Click += pageCommandOne_Click;
    optionsPopupCommand.Click += optionsPopupCommand_Click;
    cmbField.SelectedIndexChanged(new EventHandler(OnFieldChanged));
    this.Shown += FormContours_Shown;
  }

  private void FormContours_Shown(object sender, EventArgs e)
  {
    this.intervalControl.RefreshScrollBars();
  }

  /// <summary>
  /// Converts the selected display name to a field key and a unit label, then reloads the intervals
  /// for that key. Text that matches no known name gives a null key and an empty unit label.
  /// </summary>
  private void OnFieldChanged(object sender, EventArgs e)
  {
    string result;
    intervalControl.LoadFromLayer(MapStringToField(cmbField.Text, out result));
    intervalControl.SetUnits(result);
  }


  /// <summary>
  /// Runs for Create, Cancel and the window close box alike, so the choices are saved whatever the
  /// outcome. DialogResult is set here so that it follows bOK.
  /// </summary>
  private void FormContours_FormClosing(object sender, FormClosingEventArgs e)
  {
    propCmb = cmbContour.Text;
    propChk = this.chkSplit.Checked;
    propCmbField = this.cmbField.SelectedIndex();
    propChkUseDEM = this.chkUseDEM.Checked;

    this.intervalControl.SaveSettings(GetSavedSettings());

    if (bOK)
      DialogResult = DialogResult.OK;
    else
      DialogResult = DialogResult.Cancel;
  }

  /// <summary>
  /// Offers qualifying layers, restores the saved intervals and choices, then hooks chkUseDEM last
  /// so that restoring its Checked state does not fire the handler before SetChkDEM runs
  /// explicitly.
  /// </summary>
  private void FormContours_Load(object sender, EventArgs e)
  {
    NUIManager.ApplyPalette(this);
    this.BackColor = NUIManager.Palette.Control;

    AppHelpers.ResizeCheckAndRadioButtons(this);

    // Only named vector layers with a path, a default shape type of Polygon (the contour script
    // writes polygons), and not a cell layer are offered as contour targets.
    int num1 = this.formMain.viewerWnd.Items.Count - 1;
    int i = 0;
    while (i <= num1)
    {
      TGIS_LayerVector layerVector = this.formMain.viewerWnd.Items[i] as TGIS_LayerVector;
      if (layerVector != null && !string.IsNullOrEmpty(layerVector.Path) && !VectorLayerExtensions.IsCellLayerType(layerVector) && layerVector.DefaultShapeType == TGIS_ShapeType.Polygon)
        this.cmbContour.items.Add(layerVector.Name);
      // Uses checked arithmetic, so an overflow of the index would throw rather than wrap.
      checked { i++; }
    }

    this.intervalControl.LoadSettings(GetSavedSettings());

    this.intervalControl.ApplyLocalization();

    // The order of these items fixes the indices stored in propCmbField, so reordering them would
    // restore the wrong field.
    this.cmbField.items.Add(GetMaxDepthField());
    this.cmbField.items.Add(GetDepthField());
    this.cmbField.items.Add(GetVelocityField());
    this.cmbField.items.Add(GetWseField());
    this.cmbField.items.Add(GetMaxWseField());

    this.cmbContour.DisplayText(propCmb);
    this.chkSplit.Checked = propChk;
    this.cmbField.SelectedIndex(propCmbField);
    chkUseDEM.Checked = propChkUseDEM;
    SetChkDEM();
    this.chkUseDEM.CheckedChanged += new System.EventHandler(this.chkUseDEM_CheckedChanged);
  }

  /// <summary>
  /// DEM and split exclude each other. Checking DEM disables split and clears it. Unchecking DEM
  /// restores propChk, the value from the last close, not the value before DEM was checked. For
  /// example, with propChk true, if the user clears split, checks DEM and then unchecks it, split
  /// comes back checked.
  /// </summary>
  private void SetChkDEM()
  { 
    if (chkUseDEM.Checked)
    {
      chkSplit.Enabled = false;
      this.chkSplit.Checked = false;
    }
    else
    {
      chkSplit.Enabled = true;
      this.chkSplit.Checked = propChk;
    }
  }

  /// <summary>
  /// If the user confirms a new polygon layer, it gets a sienna outline and is added to the list
  /// and selected as the last item.
  /// </summary>
  private void pageCommandOne_Click(object sender, CommandEventArgs e)
  {
    string str = "Contours";
    TGIS_LayerVector newLayer;
    if (MeshBuilder.PromptNewLayer(TGIS_ShapeType.Polygon, str, Localizer2.GetLocalizedString("1797"), out newLayer, true))
    {
      newLayer.Params.Line.Color = ConversionExtensions.ToTatukColor(Color.Sienna);
      this.cmbContour.items.Add(newLayer.Name);
      this.cmbContour.SelectedIndex(this.cmbContour.items.Count - 1);
    }
  }

  /// <summary>
  /// Form2DSetup handles picking a polygon layer file and feeds the result into cmbContour.
  /// </summary>
  private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
  {
    string strLegendArguments = Localizer2.GetLocalizedString("1798");
    string strFileFilter = Localizer2.GetLocalizedString("1799");
    Form2DSetup.ChooseLayerFile(TGIS_ShapeType.Polygon, strLegendArguments, strFileFilter, cmbContour);
  }

  /// <summary>
  /// Checks run in this order: a missing layer shows a message; a missing field selects the first
  /// field and returns so the user can confirm it; then the choices are captured and the intervals
  /// validated. Any failure leaves bOK false and the dialog open.
  /// </summary>
  private void btnCreate_Click(object sender, EventArgs e)
  {
    if (this.cmbContour.SelectedIndex() < 0)
    {
      FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("1800"), this.Text, MessageBoxIcon.Hand);
      this.cmbContour.Focus();
      return;
    }
    else if (this.cmbField.SelectedIndex() < 0)
    {
      this.cmbField.SelectedIndex(0);
      this.cmbField.Focus();
      return;
    }

    string strUnitSystem;
    // Stored before interval validation, so a failed Validate still leaves the field key and DEM
    // flag updated.
    SetFieldKey(MapStringToField(cmbField.Text, out strUnitSystem));
    SetUseDem(chkUseDEM.Checked);

    if (!this.intervalControl.Validate()) return;

    bOK = true;
    this.Close();
  }

  /// <summary>
  /// Matches against the cached localized names and returns a fixed key. The unit label comes from
  /// a NodeFields entry for the project's unit system; velocity uses entry 9 and the other fields
  /// use entry 6.
  /// </summary>
  private string MapStringToField(string source, out string strUnitSystem)
  {
    if (source == FormContours.GetMaxDepthField())
    {
      strUnitSystem = MeshBuilder.NodeFields()[6].GetUnitLabel(this.formMain.GetProject().UnitSystem);
      return "MaxDepth";
    }
    else if (source == FormContours.GetDepthField())
    {
      strUnitSystem = MeshBuilder.NodeFields()[6].GetUnitLabel(this.formMain.GetProject().UnitSystem);
      return "Depth";
    }
    else if (source == FormContours.GetVelocityField())
    {
      strUnitSystem = MeshBuilder.NodeFields()[9].GetUnitLabel(this.formMain.GetProject().UnitSystem);
      return "Velocity";
    }
    else if (source == FormContours.GetWseField())
    {
      strUnitSystem = MeshBuilder.NodeFields()[6].GetUnitLabel(this.formMain.GetProject().UnitSystem);
      return "WSE";
    }
    else if (source == FormContours.GetMaxWseField())
    {
      strUnitSystem = MeshBuilder.NodeFields()[6].GetUnitLabel(this.formMain.GetProject().UnitSystem);
      return "MaxWSE";
    }

    strUnitSystem = string.Empty;
    return null;
  }

  internal static List<double> ParseValueList(string text)
  {
    //Allow for comma, semicolon, and space separated entries   
    string[] sep = { ",", ";", " ", PCSWMM.Properties.Resources.strSemicolonCN, PCSWMM.Properties.Resources.strCommaCN };

    List<double> doubleList = new List<double>();
    try{
      String[] vals = text.Split(sep, StringSplitOptions.RemoveEmptyEntries);
      for (int e = 0; e < vals.Length; e++)
      {
        doubleList.Add(Convert.ToDouble(vals[e])); 
      }
      doubleList.Sort();  
    }
    catch { }
    return doubleList;
  }

  /// <summary>
  /// bOK stays false here, so FormClosing sets the result to Cancel.
  /// </summary>
  private void btnCancel_Click(object sender, EventArgs e)
  {
    this.Close();
  }

  internal double[] GetIntervalValues()
  {
    return intervalControl.GetValues();
  }

  protected override void Dispose(bool disposing)
  {
    if (disposing && components != null)
    {
      components.Dispose();
    }
    base.Dispose(disposing);
  }

  /// <summary>
  /// Designer layout. The initial texts are replaced with localized strings in the constructor.
  /// </summary>
  private void InitializeComponent()
  {
    this.btnCreate = new NButton();
    this.btnCancel = new NButton();
    this.lblTitle = new Label();
    this.lblNotes = new Label();
    this.chkSplit = new NCheckBox();
    this.barContour = new StyledToolbar();
    this.optionsPopupCommand = new NCommand();
    this.pageCommandOne = new NCommand();
    this.cmbContour = new ItemGridControl();
    this.lblBounding = new Label();
    this.cmbField = new ItemGridControl();
    this.lblBasedOnField = new Label();
    this.chkUseDEM = new NCheckBox();
    this.intervalControl = new IntervalControl();
    this.SuspendLayout();
    // 
    // btnCreate
    // 
    this.btnCreate.Location = new Point(437, 322);
    this.btnCreate.Name = "btnCreate";
    this.btnCreate.Size = new Size(75, 23);
    this.btnCreate.TabIndex = 8;
    this.btnCreate.Text = "Create";
    // 
    // btnCancel
    // 
    this.btnCancel.DialogResult = DialogResult.Cancel;
    this.btnCancel.Location = new Point(518, 322);
    this.btnCancel.Name = "btnCancel";
    this.btnCancel.Size = new Size(75, 23);
    this.btnCancel.TabIndex = 9;
    this.btnCancel.Text = "&Cancel";
    // 
    // lblTitle
    // 
    this.lblTitle.AutoSize = true;
    this.lblTitle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
    this.lblTitle.Location = new Point(25, 19);
    this.lblTitle.Name = "lblTitle";
    this.lblTitle.Size = new Size(77, 13);
    this.lblTitle.TabIndex = 73;
    this.lblTitle.Text = "place holder";
    // 
    // lblNotes
    // 
    this.lblNotes.AutoSize = true;
    this.lblNotes.Location = new Point(25, 39);
    this.lblNotes.Name = "lblNotes";
    this.lblNotes.Size = new Size(65, 13);
    this.lblNotes.TabIndex = 72;
    this.lblNotes.Text = "place holder";
    // 
    // chkSplit
    // 
    this.chkSplit.ButtonProperties.BorderOffset = 2;
    this.chkSplit.Location = new Point(28, 270);
    this.chkSplit.Name = "chkSplit";
    this.chkSplit.Size = new Size(172, 17);
    this.chkSplit.TabIndex = 6;
    this.chkSplit.Text = "place holder";
    // 
    // barContour
    // 
    this.barContour.BackgroundType = BackgroundType.Transparent;
    this.barContour.Commands.AddRange(new NCommand[] { this.optionsPopupCommand, this.pageCommandOne });
    this.barContour.HasGripper = false;
    this.barContour.Location = new Point(426, 66);
    this.barContour.Name = "barContour";
    this.barContour.Size = new Size(48, 26);
    this.barContour.Tag = "";
    // 
    // optionsPopupCommand
    // 
    this.optionsPopupCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_openProject;
    // 
    // pageCommandOne
    // 
    this.pageCommandOne.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_newProject;
    // 
    // cmbContour
    // 
    this.cmbContour.IsHighlighted(false);
    this.cmbContour.HighlightColor(Color.White);
    this.cmbContour.Caption(null);
    this.cmbContour.PopupWidth(202);
    this.cmbContour.IsActive(true);
    this.cmbContour.Location = new Point(218, 67);
    this.cmbContour.Name = "cmbContour";
    this.cmbContour.Size = new Size(202, 20);
    this.cmbContour.TabIndex = 0;
    // 
    // lblBounding
    // 
    this.lblBounding.Location = new Point(25, 69);
    this.lblBounding.Name = "lblBounding";
    this.lblBounding.Size = new Size(123, 13);
    this.lblBounding.TabIndex = 76;
    this.lblBounding.Text = "Contour layer:";
    // 
    // cmbField
    // 
    this.cmbField.IsHighlighted(false);
    this.cmbField.HighlightColor(Color.White);
    this.cmbField.Caption(null);
    this.cmbField.PopupWidth(202);
    this.cmbField.IsActive(true);
    this.cmbField.Location = new Point(218, 93);
    this.cmbField.Name = "cmbField";
    this.cmbField.Size = new Size(202, 20);
    this.cmbField.TabIndex = 2;
    // 
    // lblBasedOnField
    // 
    this.lblBasedOnField.Location = new Point(25, 95);
    this.lblBasedOnField.Name = "lblBasedOnField";
    this.lblBasedOnField.Size = new Size(123, 13);
    this.lblBasedOnField.TabIndex = 78;
    this.lblBasedOnField.Text = "Based on:";
    // 
    // chkUseDEM
    // 
    this.chkUseDEM.ButtonProperties.BorderOffset = 2;
    this.chkUseDEM.Location = new Point(28, 293);
    this.chkUseDEM.Name = "chkUseDEM";
    this.chkUseDEM.Size = new Size(172, 17);
    this.chkUseDEM.TabIndex = 81;
    this.chkUseDEM.Text = "place holder";
    // 
    // intervalControl
    // 
    this.intervalControl.Location = new Point(25, 124);
    this.intervalControl.Name = "intervalControl";
    this.intervalControl.Size = new Size(553, 140);
    this.intervalControl.TabIndex = 5;
    // 
    // FormContours
    // 
    this.AutoScaleDimensions = new SizeF(6F, 13F);
    this.AutoScaleMode = AutoScaleMode.Font;
    this.ClientSize = new Size(605, 357);
    this.Controls.Add(this.intervalControl);
    this.Controls.Add(this.chkUseDEM);
    this.Controls.Add(this.cmbField);
    this.Controls.Add(this.lblBasedOnField);
    this.Controls.Add(this.barContour);
    this.Controls.Add(this.cmbContour);
    this.Controls.Add(this.lblBounding);
    this.Controls.Add(this.chkSplit);
    this.Controls.Add(this.btnCreate);
    this.Controls.Add(this.btnCancel);
    this.Controls.Add(this.lblTitle);
    this.Controls.Add(this.lblNotes);
    this.Name = "FormContours";
    this.ResumeLayout(false);
    this.PerformLayout();
  }

  /// <summary>
  /// Re-applies the DEM and split rule whenever the user toggles DEM.
  /// </summary>
  private void chkUseDEM_CheckedChanged(object sender, System.EventArgs e)
  {
    SetChkDEM();
  }
}
