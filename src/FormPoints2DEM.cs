/*
 * Builds a raster grid file (.grd or .flt) from a point vector layer by interpolating either a
 * numeric attribute field or the values of a function from the active file. On Load it lists
 * usable point layers and snap rasters, then restores the previous session's choices from static
 * fields, which FormClosing writes back. Create checks the inputs and sets a GridInterpolator's
 * extent mode from a three-way set-operation toolbar. It then loads samples by one of several
 * paths, optionally aligns them to a snap raster, runs the chosen method and adds the result to
 * the map. Per-method options dialogs write straight into the shared static
 * GridInterpolator.Settings, so they affect later runs too.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;
using PCSWMM;
using PCSWMM.Scripts;
using PCSWMM.Utility;

public class FormPoints2DEM : HelpAwareForm
{
  /// <summary>
  /// These static fields outlive the dialog instance: FormClosing stores them and RestoreLastValues
  /// reads them back when the dialog is next opened.
  /// </summary>
  static int lastPointsLyrIndex;
  static int lastmethodIndex = 0;
  /// <summary>
  /// Name of the synthetic field item that is put at index 0 of cmbElev for point-cloud layers;
  /// btnCreate_Click treats the layer as a point cloud only when this text and index 0 both match.
  /// </summary>
  const string RADIAL_FIELD = "GIS_COORD_Z";
  internal const int MethodCode0 = 0;
  internal const int MethodCode1 = 1;
  internal const int MethodCode2 = 2;
  internal const int MethodCode3 = 3;
  internal const int MethodCode4 = 4;
  internal const int MethodCode5 = 5;
  internal const int MethodCode6 = 6;
  /// <summary>
  /// Default cell size used the first time the dialog opens, before any value has been saved.
  /// </summary>
  static string lastCellsize = "10";
  static string lastDEMpath;
  static int lastTimeSpan = 0;
  static int lastElevationIndex;
  static int lastsnappingSelectedIndex = 0;
  static bool onlySelected;
  /// <summary>
  /// The position of each entry is the method index used by pageCommandTwo_Click and
  /// RunInterpolation: index 0 has no options page, 4 and 5 share one, and 6 is forced for point
  /// clouds.
  /// </summary>
  readonly string[] interpolationMethods =
  {
    Localizer2.GetLocalizedString("10138"),
    Localizer2.GetLocalizedString("10139"),
    Localizer2.GetLocalizedString("10140"),
    Localizer2.GetLocalizedString("10141"),
    Localizer2.GetLocalizedString("10142"),
    Localizer2.GetLocalizedString("10143"),
    Localizer2.GetLocalizedString("10144"),
  };
  FormMain formMain;
  /// <summary>
  /// Number of cmbElev items that are attribute fields; items at or past this index are functions.
  /// It is set at the start of AddFunctionItems, after the field items (including any synthetic
  /// point-cloud item) are in place.
  /// </summary>
  int offsetCount;
  /// <summary>
  /// The three-way toolbar whose checked command selects interpolator.Mode and the extent rule in
  /// GetTargetExtent. It is created in setText, not in InitializeComponent.
  /// </summary>
  SetOperationCommands tabTriangulationGeneral;

  /// <summary>
  /// The selected index of this list is stored in Settings.Offset, so reordering it changes the
  /// meaning of saved settings.
  /// </summary>
  static readonly string[] dataSpacingObstacles =
  {
    "Power Law", "Exponential", "Gaussian", "Spherical", "Circular", "Linear"
  };
  /// <summary>
  /// The selected index of this list is stored in Settings.AssignmentCode.
  /// </summary>
  static readonly string[] interpolationIdwFields =
  {
    "Count", "First", "Last", "Min", "Max", "Mean", "Range", "IDW", "NearestPoint"
  };

  private System.ComponentModel.IContainer components = null;
  private ComboBoxWithDefaultText cmbElev;
  private Label lblElev;
  private StyledToolbar barPoint;
  private NCommand optionsPopupCommand;
  private Label lblTitle;
  private Label lblNote;
  private ItemGridControl cmbPointLayer;
  private Label lblPointsLyr;
  private StyledToolbar barDEM;
  private NCommand pageCommandOne;
  private CaptionTextBox txtDEMPath;
  private Label lblDEM;
  private NButton btnCancel;
  private NButton btnCreate;
  private Label lblCellsize;
  private CaptionTextBox txtCellsize;
  private Label lblUnits;
  private NCheckBox chkSelected;
  private TimeSeriesPicker btnTimeStepPicker;
  private Label lblElevMethod;
  private ItemGridControl cmbMethod;
  private Label lblDatetime;
  private ItemGridControl cmbSnapLayer;
  private Label lblSnapLayer;
  private StyledToolbar btnSettings;
  private NCommand pageCommandTwo;

  /// <summary>
  /// Order matters: InitializeComponent must create the controls before setText uses them, and
  /// handlers are attached last.
  /// </summary>
  public FormPoints2DEM()
  {
    HelpTopic = 69;
    InitializeComponent();
    setText();
    formMain = AppContext.MainForm;
    Owner = formMain;

    LayoutHelpers.AlignRightOf(barDEM, txtDEMPath);
    LayoutHelpers.AlignRightOf(barPoint, cmbPointLayer);

    AppHelpers.ConfigureDialog(this, btnCreate, btnCancel, FormMain.ApplyDialogStyle);
    if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
    {
      lblTitle.Font = new Font(Font.Name, Font.Size, FontStyle.Bold);
    }
    else if (Localizer2.GetLanguage() == Localizer2.Languages.English)
    {
      lblPointsLyr.Text = AppHelpers.CapitalizeFirstLetter(lblPointsLyr.Text);
    }

    //minor adjust the baseline and button length
    ClientSize = new Size(btnCancel.Bounds.Right + 12, btnCancel.Bounds.Bottom + 12);
    // Widens Create when its localized text does not fit, keeping a 6 pixel gap to Cancel. With
    // designer values, text that is 90 wide gives 108 > 75, so X becomes 401 - 6 - 108 = 287.
    int bntWidth = AppHelpers.MeasureTextWidth(btnCreate.Text, btnCreate.Font) + 18;
    if (bntWidth > btnCreate.Width)
    {
      btnCreate.Width = bntWidth;
      btnCreate.Location =
          new Point(btnCancel.Location.X - 6 - bntWidth, btnCancel.Location.Y);
    }
    attachEventHandlers();
  }
  /// <summary>
  /// Besides setting localized texts, this creates the set-operation toolbar, places it next to
  /// cmbSnapLayer and makes intersection the starting choice.
  /// </summary>
  protected override void setText()
  {
    Text = lblTitle.Text = Localizer2.GetLocalizedString("9175");
    lblNote.Text = Localizer2.GetLocalizedString("9176");
    lblPointsLyr.Text = Localizer2.GetLocalizedString("1706") + AppConstants.ColonSeparator();
    lblElev.Text = Localizer2.GetLocalizedString("10145") + AppConstants.ColonSeparator();
    lblDEM.Text = Localizer2.GetLocalizedString("9129") + AppConstants.ColonSeparator();
    lblCellsize.Text = Localizer2.GetLocalizedString("9172") + AppConstants.ColonSeparator();
    chkSelected.Text = Localizer2.GetLocalizedString("9177");
    btnCreate.Text = Localizer2.GetLocalizedString("10146");
    btnCancel.Text = Localizer2.GetLocalizedString("32");
    optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("218");
    optionsPopupCommand.Properties.TooltipText = Localizer2.GetLocalizedString("9142");
    pageCommandOne.Properties.Text = optionsPopupCommand.Properties.Text;
    pageCommandOne.Properties.TooltipText = Localizer2.GetLocalizedString("9130");
    pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("10444");
    pageCommandTwo.Properties.TooltipText = Localizer2.GetLocalizedString("10445");
    lblUnits.Text = null;
    lblDatetime.Text = Localizer2.GetLocalizedString("10147") + AppConstants.ColonSeparator();
    lblSnapLayer.Text = Localizer2.GetLocalizedString("10148") + AppConstants.ColonSeparator();
    btnTimeStepPicker.Text = string.Empty;
    lblElevMethod.Text = Localizer2.GetLocalizedString("7341");
    tabTriangulationGeneral = new SetOperationCommands();
    Controls.Add(tabTriangulationGeneral);
    // The gap between barDEM and txtDEMPath is reused here. With designer values it is 430 - (151
    // + 273) = 6, so X = 151 + 229 + 6 = 386 and Y = 208 - (76 - 74) = 206.
    int offset = barDEM.Location.X - txtDEMPath.Bounds.Right;
    tabTriangulationGeneral.Location =
        new Point(cmbSnapLayer.Bounds.Right + offset,
        cmbSnapLayer.Location.Y - (cmbPointLayer.Location.Y - barPoint.Location.Y));
    // Clicking the intersection command here makes it the checked choice before the user touches
    // the toolbar.
    tabTriangulationGeneral.GetIntersectionCommand().PerformClick();

    var s = Localizer2.GetLocalizedString("10134") + AppConstants.ColonSeparator();
    tabTriangulationGeneral.GetIntersectionCommand().Properties.TooltipText =
        $"<b>{s + Localizer2.GetLocalizedString("10135")}</b><br/><br/>" +
        Localizer2.GetLocalizedString("10150");
    tabTriangulationGeneral.GetUnionCommand().Properties.TooltipText =
        $"<b>{s + Localizer2.GetLocalizedString("1706")}</b><br/><br/>" +
        Localizer2.GetLocalizedString("10151");
    tabTriangulationGeneral.GetUnionCommand().Properties.ImageInfo.Image =
        PCSWMM.Properties.Resources._16_set_b;
  }
  /// <summary>
  /// The point-layer and snap-layer handlers are not attached here; FormPoints2DEM_Load attaches
  /// them after those lists are filled.
  /// </summary>
  protected override void attachEventHandlers()
  {
    Load += new EventHandler(FormPoints2DEM_Load);
    FormClosing += new FormClosingEventHandler(FormPoints2DEM_FormClosing);
    optionsPopupCommand.Click += new CommandEventHandler(optionsPopupCommand_Click);
    pageCommandOne.Click += new CommandEventHandler(pageCommandOne_Click);
    btnCreate.Click += new EventHandler(btnCreate_Click);
    txtCellsize.KeyPress += AppHelpers.HandleDecimalKeyPress;
    cmbElev.SelectedIndexChanged += new EventHandler(cmbElev_SelectedIndexChanged);
    pageCommandTwo.Click += new CommandEventHandler(pageCommandTwo_Click);
    cmbMethod.SelectedIndexChanged(new EventHandler(cmbMethod_SelectedIndexChanged));
  }

  private void cmbMethod_SelectedIndexChanged(object sender, EventArgs e)
  {
    // Options exist only for methods 1 to 6, so index 0 and no selection (-1) disable the button.
    pageCommandTwo.Enabled = cmbMethod.SelectedIndex() > 0;
  }

  /// <summary>
  /// Builds the options form that matches the selected method and shows it modeless, owned by this
  /// dialog. Errors while building it are reported in a dialog instead of being thrown.
  /// </summary>
  private void pageCommandTwo_Click(object sender, CommandEventArgs e)
  {
    PyForm pyForm = null;
    try
    {
      switch (cmbMethod.SelectedIndex())
      {
        case 1:
          pyForm = CreateExponentOptions();
          break;

        case 2:
          pyForm = CreateModelOptions();
          break;

        case 3:
          pyForm = CreateSearchOptions();
          break;

        case 4:
        case 5:
          pyForm = CreateRadiusOptions();
          break;

        case 6:
          pyForm = CreateCellStatisticOptions();
          break;

      }
      // pyForm stays null for index 0 or any index without a case, and then nothing is shown.
      pyForm?.Show(this);
    }
    catch (Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, null);
    }
  }

  /// <summary>
  /// Each value is shown from the current Settings and written back only when the form's button
  /// action runs. The radius box is enabled only while the checkbox is ticked.
  /// </summary>
  private PyForm CreateExponentOptions()
  {
    PyForm pyForm = CreateOptionsForm();
    var txtPowerLaw = pyForm.add_textbox($"{Localizer2.GetLocalizedString("3042")}{AppConstants.ColonSeparator()}", GridInterpolator.Settings.Density.ToString());
    var chkSuppress = pyForm.add_checkbox(Localizer2.GetLocalizedString("10236"), GridInterpolator.Settings.Enabled);
    var txtRadius = pyForm.add_textbox($"{Localizer2.GetLocalizedString("7702")}{AppConstants.ColonSeparator()}", GridInterpolator.Settings.Ratio.ToString());
    txtRadius.Enabled = chkSuppress.Checked;
    chkSuppress.CheckedChanged +=
      (sender, e) =>
      { txtRadius.Enabled = chkSuppress.Checked; };
    txtPowerLaw.KeyPress += AppHelpers.HandleDecimalKeyPress;
    txtRadius.KeyPress += AppHelpers.HandleDecimalKeyPress;
    // The done argument is not checked: every call writes all three settings and closes the form.
    pyForm.ButtonAction = delegate(int done)
    {
      GridInterpolator.Settings.Density =
      AppHelpers.ParseDoubleOrZero(txtPowerLaw.Text);
      GridInterpolator.Settings.Enabled = chkSuppress.Checked;
      GridInterpolator.Settings.Ratio =
      AppHelpers.ParseDoubleOrZero(txtRadius.Text);
      pyForm.close();
    };
    return pyForm;
  }

  /// <summary>
  /// Every options form is titled with the currently selected method's text and has OK and Cancel
  /// buttons.
  /// </summary>
  private PyForm CreateOptionsForm()
  {
    return new PyForm(cmbMethod.Text, null,
        FormBorderStyle.Fixed3D, MessageButtons.OKCancel);
  }

  /// <summary>
  /// The counts accept integer keystrokes only, and the tolerance and radius accept decimal
  /// keystrokes.
  /// </summary>
  private PyForm CreateSearchOptions()
  {
    PyForm pyForm = CreateOptionsForm();
    var txtCount = pyForm.add_textbox(Localizer2.GetLocalizedString("10152"), GridInterpolator.Settings.MaxPoints.ToString());
    var txtArea = pyForm.add_textbox(Localizer2.GetLocalizedString("10153"), GridInterpolator.Settings.MinPoints.ToString());
    var txtObstacle = pyForm.add_textbox(Localizer2.GetLocalizedString("10154"), GridInterpolator.Settings.Tolerance.ToString());
    var chkSuppress = pyForm.add_checkbox(Localizer2.GetLocalizedString("10236"), GridInterpolator.Settings.Enabled);
    var txtRadius = pyForm.add_textbox($"{Localizer2.GetLocalizedString("7702")}{AppConstants.ColonSeparator()}", GridInterpolator.Settings.Ratio.ToString());
    txtRadius.Enabled = chkSuppress.Checked;
    chkSuppress.CheckedChanged +=
      (sender, e) =>
      { txtRadius.Enabled = chkSuppress.Checked; };
    txtCount.KeyPress += AppHelpers.HandleIntegerKeyPress;
    txtArea.KeyPress += AppHelpers.HandleIntegerKeyPress;
    txtObstacle.KeyPress += AppHelpers.HandleDecimalKeyPress;
    txtRadius.KeyPress += AppHelpers.HandleDecimalKeyPress;
    pyForm.ButtonAction = delegate(int done)
    {
      GridInterpolator.Settings.MaxPoints =
      AppHelpers.ToIntOrZero(txtCount.Text);
      GridInterpolator.Settings.MinPoints =
      AppHelpers.ToIntOrZero(txtArea.Text);
      GridInterpolator.Settings.Tolerance =
      AppHelpers.ParseDoubleOrZero(txtObstacle.Text);
      GridInterpolator.Settings.Enabled = chkSuppress.Checked;
      GridInterpolator.Settings.Ratio =
      AppHelpers.ParseDoubleOrZero(txtRadius.Text);
      pyForm.close();
    };
    return pyForm;
  }

  /// <summary>
  /// The model choice is stored as its index in dataSpacingObstacles. The radius box follows the
  /// checkbox as in the other option forms.
  /// </summary>
  private PyForm CreateModelOptions()
  {
    PyForm pyForm = CreateOptionsForm();
    var cmbPowerLaw = pyForm.add_combobox(Localizer2.GetLocalizedString("10149"), dataSpacingObstacles, false);
    var txtCount = pyForm.add_textbox(Localizer2.GetLocalizedString("10152"), GridInterpolator.Settings.MaxPoints.ToString());
    var txtArea =
        pyForm.add_textbox(Localizer2.GetLocalizedString("10153"),
        GridInterpolator.Settings.MinPoints.ToString());
    var chkObstacle =
        pyForm.add_checkbox(Localizer2.GetLocalizedString("10236"),
        GridInterpolator.Settings.Enabled);
    var txtObstacle = pyForm.add_textbox($"{Localizer2.GetLocalizedString("7702")}{AppConstants.ColonSeparator()}", GridInterpolator.Settings.Ratio.ToString());
    txtObstacle.Enabled = chkObstacle.Checked;
    // The saved index is applied after the combo box is filled; a value out of range of the six
    // entries is not guarded here.
    cmbPowerLaw.SelectedIndex = GridInterpolator.Settings.Offset;
    chkObstacle.CheckedChanged +=
        (sender, e) =>
        { txtObstacle.Enabled = chkObstacle.Checked; };
    txtCount.KeyPress += AppHelpers.HandleIntegerKeyPress;
    txtArea.KeyPress += AppHelpers.HandleIntegerKeyPress;
    txtObstacle.KeyPress += AppHelpers.HandleDecimalKeyPress;
    pyForm.ButtonAction = delegate(int done)
    {
      GridInterpolator.Settings.Offset = cmbPowerLaw.SelectedIndex;
      GridInterpolator.Settings.MaxPoints =
      AppHelpers.ToIntOrZero(txtCount.Text);
      GridInterpolator.Settings.MinPoints =
      AppHelpers.ToIntOrZero(txtArea.Text);
      GridInterpolator.Settings.Enabled = chkObstacle.Checked;
      GridInterpolator.Settings.Ratio =
      AppHelpers.ParseDoubleOrZero(txtObstacle.Text);
      pyForm.close();
    };
    return pyForm;
  }

  /// <summary>
  /// Used for both method 4 and method 5; only Settings.Ratio is edited.
  /// </summary>
  private PyForm CreateRadiusOptions()
  {
    PyForm pyForm = CreateOptionsForm();
    var txtRadius =
        pyForm.add_textbox($"{Localizer2.GetLocalizedString("7702")}{AppConstants.ColonSeparator()}",
        GridInterpolator.Settings.Ratio.ToString());
    txtRadius.KeyPress += AppHelpers.HandleDecimalKeyPress;
    pyForm.ButtonAction = delegate(int done)
    {
      GridInterpolator.Settings.Ratio =
      AppHelpers.ParseDoubleOrZero(txtRadius.Text); pyForm.close();
    };
    return pyForm;
  }

  /// <summary>
  /// The statistic is stored as its index in interpolationIdwFields. The power value goes to
  /// Density and the integer count to Levels.
  /// </summary>
  private PyForm CreateCellStatisticOptions()
  {
    PyForm pyForm = CreateOptionsForm();
    var cmbStatistic = pyForm.add_combobox(Localizer2.GetLocalizedString("10155") + AppConstants.ColonSeparator(), interpolationIdwFields, false);
    cmbStatistic.SelectedIndex = GridInterpolator.Settings.AssignmentCode;
    // Makes the drop-down show all nine statistics at once.
    cmbStatistic.DropDownItems = interpolationIdwFields.Length;
    var txtExponent =
        pyForm.add_textbox(Localizer2.GetLocalizedString("3042") + AppConstants.ColonSeparator(),
        GridInterpolator.Settings.Density.ToString());
    var txtCount =
        pyForm.add_textbox($"{Localizer2.GetLocalizedString("10156")}{AppConstants.ColonSeparator()}",
        GridInterpolator.Settings.Levels.ToString());
    txtExponent.KeyPress += AppHelpers.HandleDecimalKeyPress;
    txtCount.KeyPress += AppHelpers.HandleIntegerKeyPress;
    pyForm.ButtonAction = delegate (int done)
    {
      GridInterpolator.Settings.AssignmentCode =
      cmbStatistic.SelectedIndex;
      GridInterpolator.Settings.Density =
      AppHelpers.ParseDoubleOrZero(txtExponent.Text);
      GridInterpolator.Settings.Levels =
      AppHelpers.ToIntOrZero(txtCount.Text);
      pyForm.close();
    };
    return pyForm;
  }

  private void cmbElev_SelectedIndexChanged(object sender, EventArgs e)
  {
    // The time-step picker and its label are enabled only when a function item (index >=
    // offsetCount) is selected; field items disable them.
    lblDatetime.Enabled = btnTimeStepPicker.Enabled = cmbElev.SelectedIndex >= offsetCount;
    if (btnTimeStepPicker.Enabled)
    {
      LoadTimeSeries();
    }
  }

  /// <summary>
  /// Loads the first location's series of the selected function and keeps the picker's current step
  /// index.
  /// </summary>
  private void LoadTimeSeries()
  {
    FunctionType functionType = GetSelectedFunction();
    if (functionType != null)
    {
      btnTimeStepPicker.LoadSeries(functionType.Locations[0], btnTimeStepPicker.SelectedIndex);
    }
  }

  /// <summary>
  /// Returns null for field items and for no selection; function items carry their FunctionType in
  /// Tag, which AddFunctionItems sets.
  /// </summary>
  private FunctionType GetSelectedFunction()
  {
    if (cmbElev.SelectedIndex >= offsetCount)
    {
      return cmbElev.Items[cmbElev.SelectedIndex].Tag as FunctionType;
    }
    return null;
  }

  private void FormPoints2DEM_FormClosing(object sender, FormClosingEventArgs e)
  {
    lastPointsLyrIndex = cmbPointLayer.SelectedIndex();
    lastElevationIndex = cmbElev.SelectedIndex;
    lastCellsize = txtCellsize.Text;
    lastDEMpath = txtDEMPath.Text;
    // A checked box whose checkbox is disabled (no selected shapes) is saved as false.
    onlySelected = chkSelected.Enabled && chkSelected.Checked;
    lastTimeSpan = btnTimeStepPicker.SelectedIndex;
    lastmethodIndex = cmbMethod.SelectedIndex();
    lastsnappingSelectedIndex = cmbSnapLayer.SelectedIndex();
  }

  /// <summary>
  /// The snap list gets the InfoCaption entry first, so index 0 always means no snap raster.
  /// RestoreLastValues runs last so that saved indexes apply to lists that are already filled.
  /// </summary>
  private void FormPoints2DEM_Load(object sender, EventArgs e)
  {
    NUIManager.ApplyPalette(this);
    BackColor = NUIManager.Palette.Control;
    FillPointLayers();
    cmbPointLayer.SelectedIndexChanged(new EventHandler(cmbPointLyr_SelectedIndexChanged));
    cmbSnapLayer.items.Add(FormMain.InfoCaption());
    ViewerExtensions.RegisterFileLayerNames(cmbSnapLayer, formMain.ViewerWnd);
    cmbSnapLayer.SelectedIndexChanged(new EventHandler(cmbSnapLayer_SelectedIndexChanged));
    tabTriangulationGeneral.SetCommandsEnabled(cmbSnapLayer.SelectedIndex() > 0);
    RestoreLastValues();
    AppHelpers.ResizeCheckAndRadioButtons(this);
  }

  private void cmbSnapLayer_SelectedIndexChanged(object sender, EventArgs e)
  {
    // Cell size is editable only with no snap raster; with one, it is copied from the raster's
    // pixel width so the output grid matches its cells.
    lblCellsize.Enabled = txtCellsize.Enabled = cmbSnapLayer.SelectedIndex() == 0;
    if (cmbSnapLayer.SelectedIndex() > 0)
    {
      TGIS_LayerPixel snapLayer = VectorLayerExtensions.FindLayerByName(formMain.ViewerWnd, cmbSnapLayer.Text) as TGIS_LayerPixel;
      if (snapLayer != null)
      {
        txtCellsize.Text = VectorLayerExtensions.GetPixelCellWidth(snapLayer).ToString();
      }
    }
    // The set-operation choice only matters with a snap raster, so it is disabled otherwise.
    tabTriangulationGeneral.SetCommandsEnabled(cmbSnapLayer.SelectedIndex() > 0);
  }

  /// <summary>
  /// Appends functions of the active file whose category matches SaveMenuLabel. The first match is
  /// added as a SeparatorListItem and the rest as plain items; every one carries the function in
  /// Tag.
  /// </summary>
  private void AddFunctionItems()
  {
    // Recorded before the null check, so with no active file offsetCount still equals the number
    // of field items.
    offsetCount = cmbElev.Items.Count;
    FileType fileType = formMain.GetContext().GetActiveFile();
    if (fileType == null)
    {
      return;
    }
    bool flag = true;
    // The same localized suffix, after a word space, is added to every function name.
    string text = AppConstants.WordSpacing() + Localizer2.GetLocalizedString("299");
    int j = 0;
    while (j < fileType.Fns.Count)
    {
      if (fileType.Fns[j].CategoryIs(AppConstants.SaveMenuLabel))
      {
        if (flag)
        {
          flag = false;
          SeparatorListItem separator = new SeparatorListItem(false);
          separator.Text = fileType.Fns[j].Name + text;
          separator.Tag = fileType.Fns[j];
          cmbElev.Items.Add(separator);
        }
        else
        {
          NListBoxItem nlistBoxItem = new NListBoxItem(fileType.Fns[j]);
          nlistBoxItem.Text = fileType.Fns[j].Name + text;
          nlistBoxItem.Tag = fileType.Fns[j];
          cmbElev.Items.Add(nlistBoxItem);
        }
      }
      j++;
    }
  }

  /// <summary>
  /// Walks the viewer layers from last to first. Only file-backed vector layers with the point
  /// shape flag and GetLastUid() of at least 3 are offered.
  /// </summary>
  private void FillPointLayers()
  {
    for (int i = formMain.ViewerWnd.Items.Count - 1; i >= 0; i--)
    {
      TGIS_Layer layer = (TGIS_Layer)formMain.ViewerWnd.Items[i];
      if (!string.IsNullOrEmpty(layer.Path) && layer is TGIS_LayerVector)
      {
        TGIS_LayerVector vectorLayer = (TGIS_LayerVector)(object)layer;
        if (VectorLayerExtensions.HasShapeTypeFlags(vectorLayer.DefaultShapeType, TGIS_ShapeType.Point) && vectorLayer.GetLastUid() >= 3L)
        {
          cmbPointLayer.LoadLayer(vectorLayer);
        }
      }
    }
  }

  /// <summary>
  /// The method list is filled here, so the saved method index is applied right after the items
  /// exist.
  /// </summary>
  private void RestoreLastValues()
  {
    cmbMethod.items.AddRange(interpolationMethods);
    cmbMethod.SelectedIndex(lastmethodIndex);
    // The point layer is restored before the elevation index, because its change handler refills
    // cmbElev.
    cmbPointLayer.SelectedIndex(lastPointsLyrIndex);
    cmbElev.SelectedIndex = lastElevationIndex;
    txtCellsize.Text = lastCellsize;
    txtDEMPath.Text = lastDEMpath;
    chkSelected.Checked = onlySelected;
    btnTimeStepPicker.SelectedIndex = lastTimeSpan;
    cmbSnapLayer.SelectedIndex(lastsnappingSelectedIndex);
    // The two handlers are called directly so that enabled states and cell size follow the
    // restored selections.
    cmbElev_SelectedIndexChanged(null, null);
    cmbSnapLayer_SelectedIndexChanged(null, null);
  }

  private void btnCreate_Click(object sender, EventArgs e)
  {
    // Set by CheckLayerCoordinateSystems when it changes the map's coordinate system. The finally
    // block then restores the coordinate system and visible extent captured before the run.
    bool mustRest = false;
    TGIS_CSCoordinateSystem cSCoordinateSystem;
    TGIS_Extent visibleExtent;
    bool hasDateTime;
    FunctionType functionType;
    if (ValidateInputs(out functionType, out hasDateTime))
    {
      cSCoordinateSystem = formMain.ViewerWnd.CS;
      visibleExtent = formMain.ViewerWnd.VisibleExtent;
      // A checked box counts only while it is enabled, that is, while the layer has selected
      // shapes.
      bool selectedOnly = chkSelected.Enabled && chkSelected.Checked;
      // pointMode is only wanted for method index 6, only over the whole layer, and only with a
      // field picked. A selection or a function always takes the sample-loading path.
      bool pointMode = cmbMethod.SelectedIndex() == 6 && !selectedOnly && hasDateTime;
      try
      {
        // The whole dialog is disabled while the run lasts, except Cancel. Enabled is reset both
        // before Close and in finally, so an exception cannot leave it disabled.
        Enabled = false;
        btnCancel.Enabled = true;
        TGIS_LayerVector pointsLayer = (TGIS_LayerVector)formMain.ViewerWnd.Get(cmbPointLayer.Text);
        // A point-cloud run needs the synthetic RADIAL_FIELD item at index 0, not just a field
        // with that name.
        bool isPointCloud = AppHelpers.IsPointCloudLayer(pointsLayer) && cmbElev.Text == RADIAL_FIELD && cmbElev.SelectedIndex == 0;
        double cellsize = AppHelpers.ParseDoubleOrZero(txtCellsize.Text);
        // This return still runs the finally block, which restores the map state when mustRest is
        // set.
        if (!formMain.CheckLayerCoordinateSystems(pointsLayer, null, out mustRest))
        {
          return;
        }
        string radial_FIELD;
        // hasDateTime is true for an attribute field item; the field's name is then passed on. For
        // a function it is null, and values come from ApplyFunctionValues later.
        if (hasDateTime)
        {
          radial_FIELD = FormSelect.GetSelectedValueText(cmbElev);
        }
        else
        {
          radial_FIELD = null;
        }
        GridInterpolator interpolator = new GridInterpolator();
        // Set A, intersection and the remaining (union) command map to Option0, Option1 and
        // Option2; GetTargetExtent follows the same order.
        if (tabTriangulationGeneral.GetSetACommand().Checked)
        {
          interpolator.Mode = ModeKind.Option0;
        }
        else if (tabTriangulationGeneral.GetIntersectionCommand().Checked)
        {
          interpolator.Mode = ModeKind.Option1;
        }
        else
        {
          interpolator.Mode = ModeKind.Option2;
        }
        interpolator.Initialize(pointsLayer, txtDEMPath.Text, cellsize, radial_FIELD, isPointCloud);
        bool mustCreate;
        TGIS_LayerPixel snapLayer;
        // pointMode is dropped when the layer's last uid is below the grid's cell count. For
        // example, 500 against 1,000 cells falls back to the sample-loading path.
        if (pointMode)
        {
          long lastUid = (long)pointsLayer.GetLastUid();
          int num = interpolator.CountCells();
          if (lastUid < num)
          {
            pointMode = false;
          }
        }
        // Sample sources in order: an unedited XYZ file for whole-layer runs, otherwise samples
        // from the layer (or its selection) with field or function values. A whole-layer field run
        // from a non-XYZ layer leaves mustCreate false unless a snap raster sets it.
        mustCreate = false;
        if (!selectedOnly && !pointMode && TryUseXyzFile(interpolator))
        {
          mustCreate = true;
        }
        else
        {
          if (selectedOnly)
          {
            mustCreate = true;
          }
          if (!pointMode)
          {
            interpolator.LoadSamples(selectedOnly);
            if (hasDateTime)
            {
              interpolator.SampleValues();
            }
            else
            {
              interpolator.ApplyFunctionValues(functionType, btnTimeStepPicker.SelectedIndex);
              mustCreate = true;
            }
          }
        }
        // With a snap raster, samples are reprojected into its coordinate system and clipped to
        // the chosen extent before the grid is created on it.
        if (cmbSnapLayer.SelectedIndex() > 0)
        {
          snapLayer = (VectorLayerExtensions.FindLayerByName(formMain.ViewerWnd, cmbSnapLayer.Text) as TGIS_LayerPixel);
          if (snapLayer != null)
          {
            interpolator.SetTargetLayer(snapLayer);
            interpolator.ReprojectSamples(pointsLayer.CS, snapLayer.CS);
            interpolator.FilterSamplesByExtent(GetTargetExtent(snapLayer, pointsLayer));
            mustCreate = true;
          }
        }
        if (mustCreate)
        {
          interpolator.CreateResultLayer();
        }
        // The result is registered and refreshed only when interpolation reports success, but the
        // dialog closes either way unless an exception was thrown.
        if (interpolator.RunInterpolation(cmbMethod.SelectedIndex(), pointMode))
        {
          LayerContext.Instance.Initialize(txtDEMPath.Text, pointsLayer);
          LayerContext.Instance.SaveAndRefresh(null);
        }
        Enabled = true;
        Close();
      }
      catch (Exception x)
      {
        AppHelpers.ShowErrorDialog(x, null);
      }
      finally
      {
        Enabled = true;
        if (mustRest)
        {
          formMain.SetCoordinateSystem(cSCoordinateSystem);
          formMain.ViewerWnd.VisibleExtent = visibleExtent;
        }
      }
    }
  }

  /// <summary>
  /// Set A uses the raster extent, intersection uses the overlap of the raster extent with the
  /// points extent converted into the raster's coordinate system, and union uses the points extent
  /// in its own coordinate system.
  /// </summary>
  private TGIS_Extent GetTargetExtent(TGIS_LayerPixel pixelLayer, TGIS_LayerVector vectorLayer)
  {
    if (tabTriangulationGeneral.GetSetACommand().Checked)
    {
      return pixelLayer.Extent;
    }
    if (tabTriangulationGeneral.GetIntersectionCommand().Checked)
    {
      return TGIS_Utils.GisCommonExtent(
          pixelLayer.Extent, vectorLayer.CS.ExtentToCS(
              pixelLayer.CS, vectorLayer.Extent));
    }
    return vectorLayer.Extent;
  }

  /// <summary>
  /// Reads samples straight from an XYZ layer's file only when the layer has no unsaved edits;
  /// otherwise it returns false so the in-memory path is used.
  /// </summary>
  private bool TryUseXyzFile(GridInterpolator csObject)
  {
    TGIS_LayerXYZ layerXYZ = formMain.ViewerWnd.Get(cmbPointLayer.Text) as TGIS_LayerXYZ;
    if (layerXYZ != null)
    {
      if (layerXYZ.MustSave())
      {
        return false;
      }
      csObject.LoadSamplesFromFile(layerXYZ.Path);
      return true;
    }
    return false;
  }

  private bool ValidateInputs(out FunctionType functionType, out bool fromField)
  {
    functionType = null;
    // fromField is set before any check returns, so callers get it even when validation fails.
    fromField = cmbElev.SelectedIndex < offsetCount;
    // Checks run in this order and stop at the first failure, which shows a message and focuses
    // the control at fault: layer, value source, function, cell size above zero, output path.
    if (cmbPointLayer.SelectedIndex() < 0)
    {
      FormMessage.ShowTextWithIcon(AppHelpers.FormatTitle(lblPointsLyr.Text), MessageBoxIcon.Hand);
      cmbPointLayer.Focus();
      return false;
    }
    if (cmbElev.SelectedIndex < 0)
    {
      FormMessage.ShowTextWithIcon(AppHelpers.FormatTitle(lblElev.Text), MessageBoxIcon.Hand);
      cmbElev.Focus();
      return false;
    }
    if (!fromField)
    {
      functionType = GetSelectedFunction();
      if (functionType == null)
      {
        FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6025"), MessageBoxIcon.Hand);
        cmbElev.Focus();
        return false;
      }
    }
    if (AppHelpers.ParseDoubleOrZero(txtCellsize.Text) <= 0.0)
    {
      FormMessage.ShowTextWithIcon(AppHelpers.FormatTitle(lblCellsize.Text), MessageBoxIcon.Hand);
      txtCellsize.Focus();
      return false;
    }
    if (!ValidateDemPath(txtDEMPath))
    {
      return false;
    }
    return true;
  }

  /// <summary>
  /// Wraps ValidateDemPathWithReport with an error box and focus on the text box.
  /// </summary>
  internal static bool ValidateDemPath(CaptionTextBox textBox)
  {
    return ValidateDemPathWithReport(textBox, delegate (string message)
    {
      FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
      textBox.Focus();
    });
  }

  /// <summary>
  /// Checks in order: non-empty, a .grd or .flt extension, no loaded layer with the same name at a
  /// different path, overwrite confirmation, then invalid characters in the directory and in the
  /// file name.
  /// </summary>
  internal static bool ValidateDemPathWithReport(CaptionTextBox textBox, Action<string> reportError)
  {
    string text = textBox.Text;
    if (string.IsNullOrEmpty(text))
    {
      string message = Localizer2.GetLocalizedString("5041");
      reportError(message);
      return false;
    }
    string extension = Path.GetExtension(text);
    if (!AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".grd") && !AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".flt"))
    {
      string message = string.Format(Localizer2.GetLocalizedString("3417"), text);
      reportError(message);
      return false;
    }
    FormMain mainForm = AppContext.MainForm;
    string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(text);
    TGIS_Layer tGIS_Layer = VectorLayerExtensions.FindLayerByName(mainForm.ViewerWnd, fileNameWithoutExtension);
    // A loaded layer at the same path as the output is allowed, so an existing grid can be
    // replaced.
    if (tGIS_Layer != null && !AppHelpers.EqualsIgnoreCaseTrimmed(tGIS_Layer.Path, text))
    {
      string message = string.Format(Localizer2.GetLocalizedString("228"), fileNameWithoutExtension) + "\r\n\r\n" + Localizer2.GetLocalizedString("9180");
      reportError(message);
      return false;
    }
    if (File.Exists(text))
    {
      string message = FormVideoSetup.GetOverwritePrompt(text);
      // Declining the overwrite fails without calling reportError; the prompt itself is the only
      // message.
      if (FormMessage.ShowTextWithKindAndIcon(message, MessageButtons.YesNo, MessageBoxIcon.Hand) != DlgResult.Yes)
      {
        textBox?.Focus();
        return false;
      }
    }
    // The variable is reused: from here it holds the directory and then the bare file name.
    fileNameWithoutExtension = Path.GetDirectoryName(text);
    if (fileNameWithoutExtension.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
    {
      string message = string.Format(Localizer2.GetLocalizedString("3417"), fileNameWithoutExtension);
      reportError(message);
      return false;
    }
    // For "C:\data\dem.grd" the directory is "C:\data" (length 7), so Substring(8) gives
    // "dem.grd".
    fileNameWithoutExtension = text.Substring(fileNameWithoutExtension.Length + 1);
    if (fileNameWithoutExtension.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
    {
      string message = string.Format(Localizer2.GetLocalizedString("3417"), fileNameWithoutExtension);
      reportError(message); return false;
    }
    return true;
  }

  /// <summary>
  /// Suggests "&lt;layer&gt; raster" as the file name when a point layer is selected.
  /// </summary>
  private void pageCommandOne_Click(object sender, CommandEventArgs e)
  {
    string rasterSuffix = null;
    if (cmbPointLayer.SelectedIndex() >= 0)
    {
      rasterSuffix = cmbPointLayer.Text + " raster";
    }
    ShowSaveDialog(txtDEMPath, AppHelpers.StripUnitSuffix(lblDEM.Text), rasterSuffix, null);
  }

  /// <summary>
  /// Text already in the box becomes the starting file name only when no initial directory is
  /// given. FilterIndex 2 (1-based) makes FLT the default. Overwrite confirmation is left to
  /// ValidateDemPathWithReport, so the dialog's own prompt is off.
  /// </summary>
  internal static void ShowSaveDialog(TextBox textBox,
      string title, string fileName = null, string initialDirectory = null)
  {
    FormMain mainForm = AppContext.MainForm;
    SaveFileDialog saveFileDialog = new SaveFileDialog();
    try
    {
      fileName = ReplaceInvalidFileNameChars(fileName);
      saveFileDialog.Filter = "Arcinfo ASCII Grid (*.GRD)|*.GRD|" +
          "Arcinfo Float Binary Grid (*.FLT)|*.FLT";
      saveFileDialog.FilterIndex = 2;
      if (!string.IsNullOrEmpty(textBox.Text) && string.IsNullOrEmpty(initialDirectory))
      {
        saveFileDialog.FileName = textBox.Text;
      }
      else
      {
        saveFileDialog.FileName = fileName;
      }
      saveFileDialog.Title = title;
      if (initialDirectory == null)
      {
        // Settings folder slot 11 is both the starting folder here and where the chosen folder is
        // saved after OK.
        initialDirectory = mainForm.GetSettings().GetFolder(11);
      }
      saveFileDialog.InitialDirectory = initialDirectory;
      saveFileDialog.OverwritePrompt = false;
      if (saveFileDialog.ShowDialog() == DialogResult.OK)
      {
        mainForm.GetSettings().SetFolder(11, Path.GetDirectoryName(saveFileDialog.FileName));
        textBox.Text = saveFileDialog.FileName;
        textBox.Focus();
      }
    }
    catch (Exception x)
    {
      AppHelpers.ShowErrorDialog(x, null);
    }
    finally
    {
      saveFileDialog.Dispose();
    }
  }

  /// <summary>
  /// Replaces each invalid file-name character with '_'; for example "a/b raster" becomes "a_b
  /// raster". Null passes through unchanged.
  /// </summary>
  private static string ReplaceInvalidFileNameChars(string fileName)
  {
    if (fileName != null)
    {
      char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
      foreach (char c in invalidFileNameChars)
      {
        if (fileName.IndexOf(c) >= 0)
        {
          fileName = fileName.Replace(c, '_');
        }
      }
    }
    return fileName;
  }

  /// <summary>
  /// Opens the shared point-file chooser, which loads the chosen layer into cmbPointLayer.
  /// </summary>
  private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
  {
    string title = Localizer2.GetLocalizedString("9144");
    string note = Localizer2.GetLocalizedString("9145");
    Form2DSetup.ChooseLayerFile(TGIS_ShapeType.Point,
        title, note, cmbPointLayer);
  }

  /// <summary>
  /// Refills the value list for the new layer. Point clouds get the synthetic Z item at the top and
  /// are locked to it and to method 6. The units label follows the layer's coordinate system, and
  /// chkSelected needs selected shapes.
  /// </summary>
  private void cmbPointLyr_SelectedIndexChanged(object sender, EventArgs e)
  {
    string life = string.Empty;
    FillPointFields(cmbElev, cmbPointLayer.Text);
    TGIS_LayerVector lv = (TGIS_LayerVector)formMain.ViewerWnd.Get(cmbPointLayer.Text);
    if (lv != null)
    {
      if (AppHelpers.IsPointCloudLayer(lv))
      {
        NListBoxItem nlistBoxItem = new NListBoxItem(
          new ColumnInfo2(RADIAL_FIELD, RADIAL_FIELD, TGIS_FieldType.Float, 3));
        if (cmbElev.Items.Count > 0)
        {
          cmbElev.Items.Insert(0, nlistBoxItem);
        }
        else
        {
          cmbElev.Items.Add(nlistBoxItem);
        }
        cmbElev.SelectedIndex = 0;
        cmbElev.Enabled = false;
        cmbMethod.SelectedIndex(6);
        cmbMethod.Enabled = false;
      }
      else
      {
        cmbElev.Enabled = true;
        cmbMethod.Enabled = true;
      }
      life = formMain.GetUnitsForCs(lv.CS);
      chkSelected.Enabled = AppHelpers.HasSelectedShapes(lv);
    }
    lblUnits.Text = life;
    // Functions are appended last so offsetCount counts every field item, including the synthetic
    // one.
    AddFunctionItems();
  }

  /// <summary>
  /// Clears the list and adds only numeric columns. A column named "RimElev" is preselected if
  /// present, otherwise the first one; errors are reported in a dialog and leave the list as far as
  /// it got.
  /// </summary>
  internal static void FillPointFields(ComboBoxWithDefaultText comboBox, string layerName)
  {
    FormMain mainForm = AppContext.MainForm;
    comboBox.Items.Clear();
    try
    {
      TGIS_LayerVector aVector = (TGIS_LayerVector)(mainForm.ViewerWnd.Get(layerName));
      if (aVector == null)
      {
        return;
      }
      int zLocation = 0;
      List<ColumnInfo2> list = new List<ColumnInfo2>();
      List<ColumnInfo2> attributeTable = mainForm.GIStable.GetColumns(aVector, true, false);
      int i = 0;
      while (i < attributeTable.Count)
      {
        ColumnInfo2 column = attributeTable[i];
        if (column != null && column.IsNumeric())
        {
          list.Add(column);
        }
        i++;
      }
      for (int j = 0; j < list.Count; j++)
      {
        ColumnInfo2 column = list[j];
        if (column.name == "RimElev")
        {
          // Records the item's position in the combo box just before it is added, which is its
          // index among the numeric fields.
          zLocation = comboBox.Items.Count;
        }
        AddFieldItem(comboBox, column);
      }
      // A selection is forced only when nothing is selected and at least one numeric field exists.
      if (comboBox.SelectedIndex < 0 && comboBox.Items.Count > 0)
      {
        comboBox.SelectedIndex = zLocation;
      }
    }
    catch (Exception x)
    {
      AppHelpers.ShowErrorDialog(x, null);
    }
  }

  /// <summary>
  /// Keeps the column in the item and shows its caption, not its field name.
  /// </summary>
  private static void AddFieldItem(ComboBoxWithDefaultText comboBox, ColumnInfo2 column)
  {
    NListBoxItem nlistBoxItem = new NListBoxItem(column);
    nlistBoxItem.Text = column.caption;
    comboBox.Items.Add(nlistBoxItem);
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
  /// Designer layout; setText replaces most of these texts, and the constructor later recomputes
  /// ClientSize and the Create button.
  /// </summary>
  private void InitializeComponent()
  {
    lblElev = new Label();
    barPoint = new StyledToolbar();
    optionsPopupCommand = new NCommand();
    lblTitle = new Label();
    lblNote = new Label();
    lblPointsLyr = new Label();
    barDEM = new StyledToolbar();
    pageCommandOne = new NCommand();
    lblDEM = new Label();
    btnCancel = new NButton();
    btnCreate = new NButton();
    lblCellsize = new Label();
    lblUnits = new Label();
    chkSelected = new NCheckBox();
    txtCellsize = new CaptionTextBox();
    txtDEMPath = new CaptionTextBox();
    cmbElev = new ComboBoxWithDefaultText();
    cmbPointLayer = new ItemGridControl();
    btnTimeStepPicker = new TimeSeriesPicker();
    lblElevMethod = new Label();
    cmbMethod = new ItemGridControl();
    lblDatetime = new Label();
    cmbSnapLayer = new ItemGridControl();
    lblSnapLayer = new Label();
    btnSettings = new StyledToolbar();
    pageCommandTwo = new NCommand();
    SuspendLayout();
    //
    // lblElev
    //
    lblElev.AutoSize = true;
    lblElev.Location = new Point(25, 112);
    lblElev.Name = "lblElev";
    lblElev.Size = new Size(57, 13);
    lblElev.TabIndex = 49;
    lblElev.Text = "Value from";
    //
    // barPoint
    //
    barPoint.BackgroundType = BackgroundType.Transparent;
    barPoint.Commands.AddRange(new NCommand[] { optionsPopupCommand });
    barPoint.HasGripper = false;
    barPoint.Location = new Point(430, 74);
    barPoint.Name = "barPoint";
    barPoint.Size = new Size(26, 26);
    barPoint.Tag = "";
    //
    // optionsPopupCommand
    //
    optionsPopupCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_openProject;
    //
    // lblTitle
    //
    lblTitle.AutoSize = true;
    lblTitle.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
    lblTitle.Location = new Point(25, 19);
    lblTitle.Name = "lblTitle";
    lblTitle.Size = new Size(88, 13);
    lblTitle.TabIndex = 46;
    lblTitle.Text = "Points to DEM";
    //
    // lblNote
    //
    lblNote.AutoSize = true;
    lblNote.Location = new Point(25, 39);
    lblNote.Name = "lblNote";
    lblNote.Size = new Size(0, 13);
    lblNote.TabIndex = 45;
    //
    // lblPointsLyr
    //
    lblPointsLyr.AutoSize = true;
    lblPointsLyr.Location = new Point(25, 79);
    lblPointsLyr.Name = "lblPointsLyr";
    lblPointsLyr.Size = new Size(64, 13);
    lblPointsLyr.TabIndex = 47;
    lblPointsLyr.Text = "Points layer:";
    //
    // barDEM
    //
    barDEM.BackgroundType = BackgroundType.Transparent;
    barDEM.Commands.AddRange(new NCommand[] { pageCommandOne });
    barDEM.HasGripper = false;
    barDEM.Location = new Point(430, 268);
    barDEM.Name = "barDEM";
    barDEM.Size = new Size(26, 26);
    barDEM.Tag = "";
    //
    // pageCommandOne
    //
    pageCommandOne.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_openProject;
    //
    // lblDEM
    //
    lblDEM.AutoSize = true;
    lblDEM.Location = new Point(25, 273);
    lblDEM.Name = "lblDEM";
    lblDEM.Size = new Size(54, 13);
    lblDEM.TabIndex = 53;
    lblDEM.Text = "Output to:";
    //
    // btnCancel
    //
    btnCancel.DialogResult = DialogResult.Cancel;
    btnCancel.Location = new Point(401, 330);
    btnCancel.Name = "btnCancel";
    btnCancel.Size = new Size(75, 23);
    btnCancel.TabIndex = 18;
    btnCancel.Text = "&Cancel";
    //
    // btnCreate
    //
    btnCreate.Location = new Point(320, 330);
    btnCreate.Name = "btnCreate";
    btnCreate.Size = new Size(75, 23);
    btnCreate.TabIndex = 17;
    btnCreate.Text = "&Analyze...";
    //
    // lblCellsize
    //
    lblCellsize.AutoSize = true;
    lblCellsize.Location = new Point(25, 243);
    lblCellsize.Name = "lblCellsize";
    lblCellsize.Size = new Size(48, 13);
    lblCellsize.TabIndex = 55;
    lblCellsize.Text = "Cell size:";
    //
    // lblUnits
    //
    lblUnits.AutoSize = true;
    lblUnits.Location = new Point(297, 243);
    lblUnits.Name = "lblUnits";
    lblUnits.Size = new Size(48, 13);
    lblUnits.TabIndex = 59;
    lblUnits.Text = "Cell size:";
    //
    // chkSelected
    //
    chkSelected.ButtonProperties.BorderOffset = 2;
    chkSelected.Location = new Point(28, 308);
    chkSelected.Name = "chkSelected";
    chkSelected.Size = new Size(274, 17);
    chkSelected.TabIndex = 10;
    chkSelected.Text = "Selected points only";
    //
    // txtCellsize
    //
    txtCellsize.Caption = null;
    txtCellsize.SetPasteFilterEnabled(false);
    txtCellsize.Location = new Point(151, 241);
    txtCellsize.Name = "txtCellsize";
    txtCellsize.Size = new Size(139, 19);
    txtCellsize.TabIndex = 8;
    //
    // txtDEMPath
    //
    txtDEMPath.Caption = null;
    txtDEMPath.SetPasteFilterEnabled(false);
    txtDEMPath.Location = new Point(151, 271);
    txtDEMPath.Name = "txtDEMPath";
    txtDEMPath.Size = new Size(273, 19);
    txtDEMPath.TabIndex = 9;
    //
    // cmbElev
    //
    cmbElev.DefaultText = null;
    cmbElev.ListProperties.CheckBoxDataMember = "";
    cmbElev.ListProperties.DataSource = null;
    cmbElev.ListProperties.DisplayMember = "";
    cmbElev.Location = new Point(151, 109);
    cmbElev.Name = "cmbElev";
    cmbElev.Size = new Size(273, 21);
    cmbElev.TabIndex = 3;
    //
    // cmbPointLayer
    //
    cmbPointLayer.IsHighlighted(false);
    cmbPointLayer.HighlightColor(Color.White);
    cmbPointLayer.Caption(null);
    cmbPointLayer.PopupWidth(273);
    cmbPointLayer.IsActive(true);
    cmbPointLayer.Location = new Point(151, 76);
    cmbPointLayer.Name = "cmbPointLyr";
    cmbPointLayer.Size = new Size(273, 21);
    cmbPointLayer.TabIndex = 1;
    //
    // btnTimeStepPicker
    //
    btnTimeStepPicker.SetArrowWidth(14);
    btnTimeStepPicker.ButtonProperties.ShowFocusRect = false;
    btnTimeStepPicker.Location = new Point(260, 142);
    btnTimeStepPicker.Name = "btnTimeStepPicker";
    btnTimeStepPicker.Size = new Size(164, 21);
    btnTimeStepPicker.TabIndex = 4;
    btnTimeStepPicker.Text = "timeStepPicker1";
    btnTimeStepPicker.Series = null;
    btnTimeStepPicker.SelectedIndex = 0;
    //
    // lblElevMethod
    //
    lblElevMethod.AutoSize = true;
    lblElevMethod.Location = new Point(25, 178);
    lblElevMethod.Name = "lblElevMethod";
    lblElevMethod.Size = new Size(46, 13);
    lblElevMethod.TabIndex = 62;
    lblElevMethod.Text = "Method:";
    //
    // cmbMethod
    //
    cmbMethod.IsHighlighted(false);
    cmbMethod.HighlightColor(Color.White);
    cmbMethod.Caption(null);
    cmbMethod.PopupWidth(273);
    cmbMethod.IsActive(true);
    cmbMethod.Location = new Point(151, 175);
    cmbMethod.Name = "cmbMethod";
    cmbMethod.Size = new Size(273, 21);
    cmbMethod.TabIndex = 5;
    //
    // lblDatetime
    //
    lblDatetime.AutoSize = true;
    lblDatetime.Location = new Point(148, 145);
    lblDatetime.Name = "lblDatetime";
    lblDatetime.Size = new Size(92, 13);
    lblDatetime.TabIndex = 69;
    lblDatetime.Text = "Elevation method:";
    //
    // cmbSnapLayer
    //
    cmbSnapLayer.IsHighlighted(false);
    cmbSnapLayer.HighlightColor(Color.White);
    cmbSnapLayer.Caption(null);
    cmbSnapLayer.PopupWidth(229);
    cmbSnapLayer.IsActive(true);
    cmbSnapLayer.Location = new Point(151, 208);
    cmbSnapLayer.Name = "cmbSnapLayer";
    cmbSnapLayer.Size = new Size(229, 21);
    cmbSnapLayer.TabIndex = 7;
    //
    // lblSnapLayer
    //
    lblSnapLayer.AutoSize = true;
    lblSnapLayer.Location = new Point(25, 211);
    lblSnapLayer.Name = "lblSnapLayer";
    lblSnapLayer.Size = new Size(61, 13);
    lblSnapLayer.TabIndex = 71;
    lblSnapLayer.Text = "Snap raster";
    //
    // btnSettings
    //
    btnSettings.BackgroundType = BackgroundType.Transparent;
    btnSettings.Commands.AddRange(new NCommand[] { pageCommandTwo });
    btnSettings.HasGripper = false;
    btnSettings.Location = new Point(430, 173);
    btnSettings.Name = "btnSettings";
    btnSettings.Size = new Size(26, 26);
    btnSettings.Tag = "";
    //
    // pageCommandTwo
    //
    pageCommandTwo.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_options;
    //
    // FormPoints2DEM
    //
    AutoScaleDimensions = new SizeF(6f, 13f);
    AutoScaleMode = AutoScaleMode.Font;
    ClientSize = new Size(488, 365);
    Controls.Add(btnSettings);
    Controls.Add(cmbSnapLayer);
    Controls.Add(lblSnapLayer);
    Controls.Add(lblDatetime);
    Controls.Add(cmbMethod);
    Controls.Add(lblElevMethod);
    Controls.Add(btnTimeStepPicker);
    Controls.Add(chkSelected);
    Controls.Add(lblUnits);
    Controls.Add(txtCellsize);
    Controls.Add(lblCellsize);
    Controls.Add(btnCancel);
    Controls.Add(btnCreate);
    Controls.Add(barDEM);
    Controls.Add(txtDEMPath);
    Controls.Add(lblDEM);
    Controls.Add(cmbElev);
    Controls.Add(lblElev);
    Controls.Add(barPoint);
    Controls.Add(lblTitle);
    Controls.Add(lblNote);
    Controls.Add(cmbPointLayer);
    Controls.Add(lblPointsLyr);
    Name = "FormPoints2DEM";
    Text = "FormPoints2DEM";
    ResumeLayout(false);
    PerformLayout();
  }
}
