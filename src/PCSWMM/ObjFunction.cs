/*
 * Shows, for one selected time-series function, a grid of summary statistics for each location:
 * peak, minimum, mean, time beyond two thresholds and crossing counts, plus accumulated totals for
 * rate and intensity units. It also builds a tab-separated text copy of the same table. The
 * control is hosted either by the main graph or by a sensitivity form, and isMainGraph decides
 * which host supplies the GraphStyleSet holding the selected type, units and threshold values.
 * ShowResults drives a refresh: FillInputs copies the stored limits into a FunctionDisplayInfo,
 * TryFindFunction validates and copies the matching function, ComputeSeries picks one of three
 * statistic routines by unit kind, and the grid and ExportText are rebuilt from info.values. Edits
 * in the three text boxes flow back into the style set and ask the host to refresh, while
 * suppressEvents stops programmatic text and selection changes from re-entering those handlers.
 */
using Gigasoft.ProEssentials;
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

#nullable disable
namespace PCSWMM;

public class ObjFunction : UserControl
{
  /// <summary>
  /// Upper bound on locations per function; TryFindFunction rejects a function with more locations
  /// than this and shows an error instead of computing statistics.
  /// </summary>
  public const int MaxLocationCount = 60000;
  public const int MaxSampleCount = 256;
  /// <summary>
  /// Lazily built localized row captions; null until first use and cleared by ResetCaches, so a
  /// language change is picked up on the next read.
  /// </summary>
  private static string[] functionLabels;
  private static string defaultTitle;
  /// <summary>
  /// Maps a lowercased unit-string key to its ConfigEntry; built once by GetUnitDefinitions and
  /// consulted by GetUnitDefinition and GetDisplayUnits.
  /// </summary>
  private static Dictionary<string, ConfigEntry> unitDefinitions;
  /// <summary>
  /// Ten consecutive codes 0 through 9, the same count as the entries of GetFunctionLabels and the
  /// statistic rows filled by the rate and intensity routines.
  /// </summary>
  public const int Code0 = 0;
  public const int Code1 = 1;
  public const int Code2 = 2;
  public const int Code3 = 3;
  public const int Code4 = 4;
  public const int Code5 = 5;
  public const int Code6 = 6;
  public const int Code7 = 7;
  public const int Code8 = 8;
  public const int Code9 = 9;
  private FormMain formMain;
  private FormSensitivity sensitivityForm;
  /// <summary>
  /// Tab-separated text form of the last table built by ShowResults, with a title, date range,
  /// limit values and file list around it; ClearDisplay empties it, and a failed function lookup in
  /// ShowResults leaves it empty.
  /// </summary>
  internal string ExportText;
  /// <summary>
  /// True after AttachToMainForm, false after AttachToSensitivity; every handler that reads a style
  /// set or asks for a redraw branches on it.
  /// </summary>
  private bool isMainGraph;
  /// <summary>
  /// Set around programmatic changes to the text boxes and the function list, so that the
  /// TextChanged and SelectedIndexChanged handlers return at once instead of writing values back or
  /// moving the tree selection.
  /// </summary>
  private bool suppressEvents;
  /// <summary>
  /// True only while txtExceedance_TextChanged asks the host to refresh; during that window
  /// FillInputs also puts the caret back at the end of whichever box has focus.
  /// </summary>
  private bool isEditing;
  private NCommand optionsPopupCommand;
  private NCommand pageCommandOne;
  private System.ComponentModel.IContainer components;
  private Label lblError;
  private ScrollableDataGridView dgvObjFns;
  private Label lblFnDate;
  private Label lblExceedance;
  private Label lblDeficit;
  private CaptionTextBox txtDeficit;
  private CaptionTextBox txtExceedance;
  private StyledToolbar barObj;
  private NCommand pageCommandTwo;
  private ComboBoxWithDefaultText cmbList;
  private Label lblTitle;
  private CaptionTextBox txtInterval;
  private Label lblInterval;

  /// <summary>
  /// The static constructor only clears the caches, so every cached value is built lazily on first
  /// use.
  /// </summary>
  static ObjFunction() => ObjFunction.ResetCaches();

  /// <summary>
  /// Drops all three caches; the next call to GetFunctionLabels, GetDefaultTitle or
  /// GetUnitDefinitions rebuilds them from Localizer2, which is how newly localized text takes
  /// effect.
  /// </summary>
  public static void ResetCaches()
  {
    ObjFunction.functionLabels = null;
    ObjFunction.unitDefinitions = null;
    ObjFunction.defaultTitle = null;
  }

  /// <summary>
  /// Builds the ten captions once and returns the same array afterwards. The first three and the
  /// last entry carry a trailing word space; the six in between do not. Every caller receives the
  /// same array instance, so writing into it changes the labels all later callers see.
  /// </summary>
  [SpecialName]
  internal static string[] GetFunctionLabels()
  {
    if (ObjFunction.functionLabels == null)
      ObjFunction.functionLabels = new string[10]
      {
        Localizer2.GetLocalizedString("4732") + AppConstants.WordSpacing(),
        Localizer2.GetLocalizedString("4733") + AppConstants.WordSpacing(),
        Localizer2.GetLocalizedString("4734") + AppConstants.WordSpacing(),
        Localizer2.GetLocalizedString("5352"),
        Localizer2.GetLocalizedString("5353"),
        Localizer2.GetLocalizedString("5354"),
        Localizer2.GetLocalizedString("5355"),
        Localizer2.GetLocalizedString("5356"),
        Localizer2.GetLocalizedString("5357"),
        Localizer2.GetLocalizedString("4735") + AppConstants.WordSpacing()
      };
    return ObjFunction.functionLabels;
  }

  /// <summary>
  /// Localized once and cached until ResetCaches; the same string is returned on every later call.
  /// </summary>
  [SpecialName]
  internal static string GetDefaultTitle()
  {
    if (ObjFunction.defaultTitle == null)
      ObjFunction.defaultTitle = Localizer2.GetLocalizedString("3481");
    return ObjFunction.defaultTitle;
  }

  /// <summary>
  /// Fills the unit table on first call. Each AddEntry pairs a unit key with a label for the
  /// quantity it accumulates into, a VisibilityKind and two numbers. Option0 and Option1 are the
  /// two kinds that ComputeSeries sends to the rate and intensity routines respectively.
  /// </summary>
  [SpecialName]
  private static Dictionary<string, ConfigEntry> GetUnitDefinitions()
  {
    if (ObjFunction.unitDefinitions == null)
    {
      ObjFunction.unitDefinitions = new Dictionary<string, ConfigEntry>();
      // These labels are computed once and reused by several keys below, so keys that differ only
      // in spelling, such as l/s and lps, share the same accumulated-quantity label.
      string cubicMeters = FieldCatalog.GetVolumeUnitLabel(true);
      string liters = FieldCatalog.GetVolumeUnitLabel("5340", 7);
      string megaliters = FieldCatalog.GetVolumeUnitLabel("1615", 8);
      Dictionary<string, ConfigEntry> entries = ObjFunction.unitDefinitions;
      ConfigEntry.AddEntry(entries, FieldCatalog.CubicMetersPerSecond(), VisibilityKind.Option0, cubicMeters, 1, 10);
      ConfigEntry.AddEntry(entries, "cfs", VisibilityKind.Option0, FieldCatalog.GetVolumeUnitLabel(false), 1, 10);
      ConfigEntry.AddEntry(entries, "ft" + FieldCatalog.CubedSymbol() + "/s", VisibilityKind.Option0, FieldCatalog.GetVolumeUnitLabel(false), 1, 10);
      ConfigEntry.AddEntry(entries, "mpn/s", VisibilityKind.Option0, Localizer2.GetLocalizedString("5344"), 1, 10);
      ConfigEntry.AddEntry(entries, "mg/s", VisibilityKind.Option0, "mg", 1, 10);
      ConfigEntry.AddEntry(entries, "mg/l x cfs", VisibilityKind.Option0, Localizer2.GetLocalizedString("5345"), 1, 10);
      ConfigEntry.AddEntry(entries, "mpn/l x cfs", VisibilityKind.Option0, Localizer2.GetLocalizedString("5346"), 1, 10);
      ConfigEntry.AddEntry(entries, "mg/l x m" + FieldCatalog.CubedSymbol() + "/s", VisibilityKind.Option0, Localizer2.GetLocalizedString("5347"), 1, 10);
      ConfigEntry.AddEntry(entries, "mpn/l x m" + FieldCatalog.CubedSymbol() + "/s", VisibilityKind.Option0, Localizer2.GetLocalizedString("5348"), 1, 10);
      ConfigEntry.AddEntry(entries, "m/s", VisibilityKind.Option0, FieldCatalog.GetDepthUnitLabel(true), 1, 10);
      ConfigEntry.AddEntry(entries, "ft/s", VisibilityKind.Option0, FieldCatalog.GetDepthUnitLabel(false), 1, 10);
      ConfigEntry.AddEntry(entries, "l/s", VisibilityKind.Option0, liters, 1, 10);
      ConfigEntry.AddEntry(entries, "lps", VisibilityKind.Option0, liters, 1, 10);
      ConfigEntry.AddEntry(entries, "counts/s", VisibilityKind.Option0, "counts", 1, 10);
      ConfigEntry.AddEntry(entries, "#/s", VisibilityKind.Option0, "counts", 1, 10);
      ConfigEntry.AddEntry(entries, "ug/s", VisibilityKind.Option0, "ug", 1, 10);
      ConfigEntry.AddEntry(entries, "pa·m/s", VisibilityKind.Option0, "Pa·m", 1, 10);
      ConfigEntry.AddEntry(entries, "pa·m/s", VisibilityKind.Option0, "Pa·m", 1, 10);
      // The first numeric argument follows each key's time base: 1 beside per-second keys such as
      // cfs, 60 beside gpm, and 86400 beside per-day keys such as ml/d and mgd.
      ConfigEntry.AddEntry(entries, "ml/d", VisibilityKind.Option0, megaliters, 86400, 10);
      ConfigEntry.AddEntry(entries, FieldCatalog.GetFlowUnitLabel("6366", 5), VisibilityKind.Option0, megaliters, 86400, 10);
      ConfigEntry.AddEntry(entries, "gpm", VisibilityKind.Option0, Localizer2.GetLocalizedString("5341"), 60, 10);
      ConfigEntry.AddEntry(entries, "mgd", VisibilityKind.Option0, "Mg", 86400, 10);
      ConfigEntry.AddEntry(entries, "mg/day", VisibilityKind.Option0, "Mg", 86400, 10);
      ConfigEntry.AddEntry(entries, "mm/day", VisibilityKind.Option0, Localizer2.GetLocalizedString("1602"), 86400, 10);
      ConfigEntry.AddEntry(entries, "in/day", VisibilityKind.Option0, Localizer2.GetLocalizedString("1605"), 86400, 10);
      ConfigEntry.AddEntry(entries, FieldCatalog.GetFlowUnitLabel("8010", 3), VisibilityKind.Option0, cubicMeters, 1, 10);
      ConfigEntry.AddEntry(entries, FieldCatalog.GetVelocityUnitLabel(true), VisibilityKind.Option0, FieldCatalog.GetDepthUnitLabel(true), 1, 10);
      ConfigEntry.AddEntry(entries, FieldCatalog.GetVelocityUnitLabel(false), VisibilityKind.Option0, FieldCatalog.GetDepthUnitLabel(false), 1, 10);
      ConfigEntry.AddEntry(entries, FieldCatalog.GetFlowUnitLabel("6363", 1), VisibilityKind.Option0, Localizer2.GetLocalizedString("5341"), 60, 10);
      ConfigEntry.AddEntry(entries, Localizer2.GetLocalizedString("8554"), VisibilityKind.Option0, "Mg", 86400, 10);
      ConfigEntry.AddEntry(entries, Localizer2.GetLocalizedString("3235"), VisibilityKind.Option0, Localizer2.GetLocalizedString("1602"), 86400, 10);
      ConfigEntry.AddEntry(entries, Localizer2.GetLocalizedString("3234"), VisibilityKind.Option0, Localizer2.GetLocalizedString("1605"), 86400, 10);
      // Intensity units are registered with Option1 and a numeric argument of 1.
      ConfigEntry.AddEntry(entries, "mm/hr", VisibilityKind.Option1, Localizer2.GetLocalizedString("1602"), 1, 10);
      ConfigEntry.AddEntry(entries, "in/hr", VisibilityKind.Option1, Localizer2.GetLocalizedString("1605"), 1, 10);
      ConfigEntry.AddEntry(entries, Localizer2.GetLocalizedString("2783"), VisibilityKind.Option1, Localizer2.GetLocalizedString("1602"), 1, 10);
      ConfigEntry.AddEntry(entries, Localizer2.GetLocalizedString("6367"), VisibilityKind.Option1, Localizer2.GetLocalizedString("1605"), 1, 10);
      // These keys are registered through AddDefaultEntry, with no accumulated-quantity label
      // given here.
      ConfigEntry.AddDefaultEntry(entries, "mg/l");
      ConfigEntry.AddDefaultEntry(entries, "mpn/l");
      ConfigEntry.AddDefaultEntry(entries, "ft");
      ConfigEntry.AddDefaultEntry(entries, "m");
      ConfigEntry.AddDefaultEntry(entries, "mm");
      ConfigEntry.AddDefaultEntry(entries, "in");
      ConfigEntry.AddEntry(entries, FieldCatalog.GetUnitLabel("9220", ModelConstants.FlowUnitLabels[8]), VisibilityKind.Option0, cubicMeters, 3600, 10);
      ConfigEntry.AddEntry(entries, FieldCatalog.GetUnitLabel("9221", ModelConstants.FlowUnitLabels[9]), VisibilityKind.Option0, cubicMeters, 86400, 10);
      ConfigEntry.AddEntry(entries, FieldCatalog.GetUnitLabel("9238", ModelConstants.FlowUnitLabels[6]), VisibilityKind.Option0, liters, 60, 10);
      ConfigEntry.AddEntry(entries, FieldCatalog.GetUnitLabel("9236", ModelConstants.FlowUnitLabels[3]), VisibilityKind.Option0, "img", 86400, 10);
      ConfigEntry.AddEntry(entries, FieldCatalog.GetUnitLabel("9237", ModelConstants.FlowUnitLabels[4]), VisibilityKind.Option0, "acre-feet", 86400, 10);
    }
    return ObjFunction.unitDefinitions;
  }

  /// <summary>
  /// Creates the two menu commands that the designer does not. optionsPopupCommand goes into the
  /// Options drop-down at once, while pageCommandOne is only added by AttachToMainForm, so it never
  /// appears when the control serves a sensitivity form. RefreshLabels runs after both commands
  /// exist because it sets their text.
  /// </summary>
  public ObjFunction()
  {
    this.InitializeComponent();
    this.optionsPopupCommand = new NCommand();
    this.optionsPopupCommand.Click += new CommandEventHandler(this.optionsPopupCommand_Click);
    this.pageCommandTwo.Commands.Add(this.optionsPopupCommand);
    this.pageCommandTwo.Properties.MenuOptions.Shadow = false;
    this.pageCommandOne = new NCommand();
    this.pageCommandOne.Click += new CommandEventHandler(this.pageCommandOne_Click);
    this.cmbList.SelectedIndexChanged += new EventHandler(this.cmbList_SelectedIndexChanged);
    this.RefreshLabels();
    HelpButton.AddToToolbar(this.barObj, 23);
    ObjFunction.ConfigureOptionsCommand(this.pageCommandTwo);
  }

  /// <summary>
  /// Styles a command as a right-side options drop-down with an icon and with an arrow shown when
  /// checked; it is static and uses no instance state.
  /// </summary>
  internal static void ConfigureOptionsCommand(NCommand command)
  {
    command.Properties.DropDownBehavior = DropDownBehavior.RightOnly;
    command.Properties.ImageInfo.Image = Properties.Resources._16_options;
    command.Properties.ShowArrowStyle = ShowArrowStyle.WhenChecked;
    command.Properties.Style = CommandStyle.OptionsBar;
    command.Properties.TooltipHeading = false;
  }

  /// <summary>
  /// Reapplies all localized captions, then moves the function list to the right if the translated
  /// title has grown past it.
  /// </summary>
  internal void RefreshLabels()
  {
    this.lblError.Text = Localizer2.GetLocalizedString("4570");
    this.lblExceedance.Text = Localizer2.GetLocalizedString("4999") + AppConstants.ColonSeparator();
    this.lblDeficit.Text = Localizer2.GetLocalizedString("5000") + AppConstants.ColonSeparator();
    this.lblTitle.Text = Localizer2.GetLocalizedString("5330");
    this.pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("215");
    this.pageCommandTwo.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.pageCommandTwo.Properties.Text) + string.Format(Localizer2.GetLocalizedString("9612"), Localizer2.GetLocalizedString("5117"));
    this.optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("5331");
    this.pageCommandOne.Properties.Text = Localizer2.GetLocalizedString("5332");
    this.lblInterval.Text = Localizer2.GetLocalizedString("10530");
    // Keeps a 6 px gap between the title and the list while holding the list's right edge fixed.
    // With the title ending at 130 and the list at X 124 with width 269, the list moves to X 136
    // and shrinks to width 257.
    int num = this.lblTitle.Bounds.Right + 6;
    if (num > this.cmbList.Location.X)
    {
      this.cmbList.Width = this.cmbList.Bounds.Right - num;
      this.cmbList.Location = new Point(num, this.cmbList.Location.Y);
    }
    // Before AttachToMainForm there is no form font to copy, so the menu font is left unchanged.
    if (this.formMain == null)
      return;
    this.pageCommandTwo.Properties.MenuOptions.Font = this.formMain.Font;
  }

  /// <summary>
  /// Applies the palette and input filters once the control loads: the exceedance and deficit boxes
  /// get the numeric key filter, and the interval box gets the decimal filter. txtInterval's
  /// TextChanged is wired here, while the other two boxes are wired in InitializeComponent, so all
  /// three share txtExceedance_TextChanged.
  /// </summary>
  private void ObjFunction_Load(object sender, EventArgs e)
  {
    try
    {
      NUIManager.ApplyPalette(this);
      this.BackColor = NUIManager.Palette.Control;
      this.txtDeficit.KeyPress += new KeyPressEventHandler(AppHelpers.HandleNumericKeyPress);
      this.txtExceedance.KeyPress += new KeyPressEventHandler(AppHelpers.HandleNumericKeyPress);
      this.txtInterval.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
      this.txtInterval.TextChanged += new EventHandler(this.txtExceedance_TextChanged);
      this.lblFnDate.Text = string.Empty;
      this.lblError.Text = string.Empty;
      // The date label is cleared and the grid is placed 6 px below it, replacing the designer
      // position.
      this.lblFnDate.BringToFront();
      int y = this.lblFnDate.Bounds.Bottom + 6;
      this.dgvObjFns.Location = new Point(6, y);
      AppHelpers.StyleGridWithHeader(this.dgvObjFns, 23);
      AppHelpers.ResizeCheckAndRadioButtons(this);
    }
    catch (Exception ex)
    {
      // Any failure is reported in a dialog, and the rest of the setup is skipped.
      AppHelpers.ShowErrorDialog(ex, null);
    }
  }

  /// <summary>
  /// LayoutInputs sets the grid width first; the height is then stretched to the bottom with a 6 px
  /// margin. Heights of 10 or less are ignored, so a collapsed control never gets a zero or
  /// negative grid height, and exceptions here are swallowed silently.
  /// </summary>
  private void ObjFunction_Resize(object sender, EventArgs e)
  {
    try
    {
      this.LayoutInputs();
      int num = this.ClientSize.Height - this.dgvObjFns.Location.Y - 6;
      if (num <= 10)
        return;
      this.dgvObjFns.Height = num;
    }
    catch
    {
    }
  }

  /// <summary>
  /// Stacks the three label-and-box pairs in a right-hand column whose width is the widest of the
  /// exceedance box and the three labels. Each box sits 3 px right of its label and 6 px below it,
  /// and each pair starts 12 px below the previous box. The grid is then narrowed to end a scaled
  /// 12 px left of the column; a result of 10 or less leaves the width unchanged.
  /// </summary>
  private void LayoutInputs()
  {
    int width = this.txtExceedance.Width;
    // The column starts 12 px below the toolbar.
    int y = this.barObj.Location.Y + this.barObj.Height + 12;
    if (this.lblExceedance.Width > width)
      width = this.lblExceedance.Width;
    if (this.lblDeficit.Width > width)
      width = this.lblDeficit.Width;
    if (this.lblInterval.Width > width)
      width = this.lblInterval.Width;
    int x = this.ClientSize.Width - width - AppHelpers.ScaleHorizontal(9);
    this.lblExceedance.Location = new Point(x, y);
    int num1 = y + this.lblExceedance.Height + 6;
    this.txtExceedance.Location = new Point(x + 3, num1);
    int num2 = num1 + this.txtExceedance.Height + 12;
    this.lblDeficit.Location = new Point(x, num2);
    int num3 = num2 + this.lblDeficit.Height + 6;
    this.txtDeficit.Location = new Point(x + 3, num3);
    int num4 = num3 + this.txtDeficit.Height + 12;
    this.lblInterval.Location = new Point(x, num4);
    int num5 = num4 + this.lblInterval.Height + 6;
    this.txtInterval.Location = new Point(x + 3, num5);
    int num6 = x - AppHelpers.ScaleHorizontal(12) - this.dgvObjFns.Location.X;
    if (num6 <= 10)
      return;
    this.dgvObjFns.Width = num6;
  }

  /// <summary>
  /// Toggles the total-column option and asks the current host to rebuild; on the main-graph path
  /// nothing happens until a main form is attached.
  /// </summary>
  private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
  {
    this.optionsPopupCommand.Checked = !this.optionsPopupCommand.Checked;
    if (this.isMainGraph)
    {
      if (this.formMain == null)
        return;
      this.formMain.Graph.RefreshObjectiveFunction();
    }
    else
      this.sensitivityForm.RefreshAllViews(false);
  }

  /// <summary>
  /// Binds the control to the main graph: the style set will come from formMain.Graph, and the
  /// redraw command joins the Options menu with its check mark taken from Graph.ForceRedraw. The
  /// menu font is replaced by the form font only when the language is Chinese.
  /// </summary>
  public void AttachToMainForm(FormMain mainForm)
  {
    this.formMain = mainForm;
    this.isMainGraph = true;
    this.pageCommandTwo.Commands.Add(this.pageCommandOne);
    this.pageCommandOne.Checked = mainForm.Graph.ForceRedraw;
    if (Localizer2.GetLanguage() != Localizer2.Languages.Chinese)
      return;
    this.pageCommandTwo.Properties.MenuOptions.Font = this.formMain.Font;
  }

  /// <summary>
  /// Binds the control to a sensitivity form; formMain is still needed because TryFindFunction's
  /// prefix matching, RefreshPalette and the function list read formMain.Graph.
  /// </summary>
  public void AttachToSensitivity(FormMain mainForm, FormSensitivity sensitivity)
  {
    this.formMain = mainForm;
    this.sensitivityForm = sensitivity;
    this.isMainGraph = false;
  }

  /// <summary>
  /// Toggles the check mark in either mode, but only in main-graph mode is the mark stored in
  /// ForceRedraw and the graph redrawn.
  /// </summary>
  private void pageCommandOne_Click(object sender, CommandEventArgs e)
  {
    this.pageCommandOne.Checked = !this.pageCommandOne.Checked;
    if (!this.isMainGraph)
      return;
    this.formMain.Graph.ForceRedraw = this.pageCommandOne.Checked;
    this.formMain.Graph.RedrawSafe();
  }

  /// <summary>
  /// Empties the export text and both message labels without touching the grid rows.
  /// </summary>
  public void ClearDisplay()
  {
    this.ExportText = string.Empty;
    this.lblFnDate.Text = string.Empty;
    this.lblError.Text = string.Empty;
  }

  /// <summary>
  /// Needs formMain even in sensitivity mode, because grid styling comes from
  /// formMain.Graph.ConfigureGrid before the palette is applied.
  /// </summary>
  public void RefreshPalette()
  {
    this.formMain.Graph.ConfigureGrid(this.dgvObjFns);
    NUIManager.ApplyPalette(this);
    this.BackColor = NUIManager.Palette.Control;
  }

  /// <summary>
  /// Removes the first column whose header matches headerText, ignoring case and surrounding
  /// spaces; if none matches, or anything throws, the grid is left as it was.
  /// </summary>
  public void RemoveColumn(string headerText)
  {
    try
    {
      int index = 0;
      while (index < this.dgvObjFns.Columns.Count)
      {
        if (!AppHelpers.EqualsIgnoreCaseTrimmed(this.dgvObjFns.Columns[index].HeaderText, headerText))
          ++index;
        else
          break;
      }
      if (index < this.dgvObjFns.Columns.Count)
        this.dgvObjFns.Columns.RemoveAt(index);
    }
    catch
    {
    }
  }

  /// <summary>
  /// Copies a stored graph style into the boxes: RangeMax goes to the deficit box and RangeMin to
  /// the exceedance box, the same pairing that txtExceedance_TextChanged writes back. A null graph
  /// leaves the boxes untouched.
  /// </summary>
  internal void LoadValues(FunctionGraph graph)
  {
    if (graph == null)
      return;
    this.txtDeficit.Text = graph.RangeMax.ToString();
    this.txtExceedance.Text = graph.RangeMin.ToString();
    this.txtInterval.Text = graph.Spacing.ToString();
  }

  /// <summary>
  /// Finds the function in functions that matches the host's selected type and units and copies it,
  /// with its locations, out of chart. It returns false, and shows a message when showErrors is
  /// set, whenever no usable function is found. The out values start as -1, null and true, so a
  /// false return before the copy leaves them there.
  /// </summary>
  internal bool TryFindFunction(
    Pesgo chart,
    List<FunctionType> functions,
    TimeRange timeRange,
    bool useAllData,
    bool showErrors,
    out FunctionType function,
    out int functionIndex,
    out bool hasTimeArray)
  {
    functionIndex = -1;
    function = null;
    hasTimeArray = true;
    try
    {
      if (chart == null)
      {
        if (showErrors)
          this.ShowError(Localizer2.GetLocalizedString("4699"));
        return false;
      }
      GraphStyleSet styleSet;
      // The main graph supplies its style set directly; for the sensitivity form the chart's panel
      // is also checked, and a panel in ScaleUnit.Value2 view mode rejects the request.
      if (this.isMainGraph)
      {
        styleSet = this.formMain.Graph.graphStyleSet;
      }
      else
      {
        styleSet = this.sensitivityForm.graphStyleSet;
        SensitivityChartPanel panel = this.sensitivityForm.FindChartOf(chart);
        if (panel != null && panel.GetViewMode() == ScaleUnit.Value2)
        {
          // The input boxes are disabled only when errors are to be shown; on the silent path they
          // keep their current state until a later call gets past this check.
          if (showErrors)
          {
            this.txtDeficit.Enabled = false;
            this.txtExceedance.Enabled = false;
            this.txtInterval.Enabled = false;
            this.ShowError(Localizer2.GetLocalizedString("5333") + Localizer2.GetLocalizedString("5334"));
          }
          return false;
        }
      }
      // Any call that gets this far re-enables all three inputs.
      this.txtDeficit.Enabled = true;
      this.txtExceedance.Enabled = true;
      this.txtInterval.Enabled = true;
      if (string.IsNullOrEmpty(styleSet.selection.TypeName))
      {
        if (showErrors)
          this.ShowError(Localizer2.GetLocalizedString("4706"));
        return false;
      }
      if (functions.Count == 0)
      {
        if (showErrors)
          this.ShowError(Localizer2.GetLocalizedString("4706"));
        return false;
      }
      if (string.IsNullOrEmpty(styleSet.selection.TypeName))
      {
        if (showErrors)
          this.ShowError(Localizer2.GetLocalizedString("5335") + "...");
        return false;
      }
      // From here on the grid is shown and the error label hidden; ShowError reverses this if a
      // later check fails.
      if (showErrors)
      {
        this.lblError.Visible = false;
        this.dgvObjFns.Visible = true;
      }
      // Match rule: the type must equal the selected type ignoring case, or the two must share a
      // prefix according to BothStartWithPrefix. The units must either be empty on both sides or
      // be accepted by UnitsAre. The first match wins, so with selection Flow and units cfs, a
      // Flow function whose UnitsAre("cfs") is false is skipped in favour of the next one that
      // passes.
      int index = 0;
      while (index < functions.Count)
      {
        string type = functions[index].Type;
        if (!string.IsNullOrEmpty(styleSet.selection.TypeName) && (styleSet.selection.TypeName.Equals(type, StringComparison.InvariantCultureIgnoreCase) || this.formMain.Graph.BothStartWithPrefix(type, styleSet.selection.TypeName)) && (string.IsNullOrEmpty(styleSet.selection.Units) && string.IsNullOrEmpty(functions[index].DataUnits) || functions[index].UnitsAre(styleSet.selection.Units)))
          break;
        ++index;
      }
      if (index >= functions.Count)
      {
        if (showErrors)
          this.ShowError(Localizer2.GetLocalizedString("4707"));
        return false;
      }
      // Functions with more than MaxLocationCount locations are refused before any copy is made.
      if (functions[index].Locations.Count > MaxLocationCount)
      {
        if (showErrors)
          this.ShowError(Localizer2.GetLocalizedString("4709"));
        return false;
      }
      // Rainfall data stored in mm or in is refused.
      if (functions[index].IsRainfall && (functions[index].UnitsAre("mm") || functions[index].UnitsAre("in")))
      {
        if (showErrors)
          this.ShowError(Localizer2.GetLocalizedString("5336"));
        return false;
      }
      // Both threshold labels get the function name on a line above their caption, so LayoutInputs
      // must run again to allow for the taller labels.
      string str = functions[index].Name + "\r\n";
      this.lblDeficit.Text = str + Localizer2.GetLocalizedString("5000") + AppConstants.ColonSeparator();
      this.lblExceedance.Text = str + Localizer2.GetLocalizedString("4999") + AppConstants.ColonSeparator();
      this.LayoutInputs();
      functionIndex = index;
      // The copy is limited to timeRange unless useAllData is set; hasTimeArray is reported back
      // by the copy and later decides whether the intensity routine counts the final sample.
      GigaChart.CopyFunctionWithLocations(chart, out function, index, functions, timeRange, !useAllData, true, false, true, out hasTimeArray);
      return function != null;
    }
    catch (Exception ex)
    {
      // Exceptions are shown in a dialog and reported as a false result.
      AppHelpers.ShowErrorDialog(ex, null);
    }
    return false;
  }

  /// <summary>
  /// Loads the selected style's lower limit, upper limit and interval into info, and also into the
  /// three boxes when updateText is set. With no selected type, both info and the boxes are left as
  /// they are.
  /// </summary>
  internal void FillInputs(FunctionDisplayInfo info, bool updateText)
  {
    GraphStyleSet styleSet;
    if (this.isMainGraph)
      styleSet = this.formMain.Graph.graphStyleSet;
    else
      styleSet = this.sensitivityForm.graphStyleSet;
    if (string.IsNullOrEmpty(styleSet.selection.TypeName))
      return;
    FunctionGraph graph = styleSet.GetGraphStyle(styleSet.selection.TypeName, styleSet.selection.Units);
    info.lowerLimit = graph.RangeMin;
    info.upperLimit = graph.RangeMax;
    info.interval = graph.Spacing;
    if (!updateText)
      return;
    // Events are suppressed while the text is replaced, so txtExceedance_TextChanged does not
    // write the same values back and start another refresh.
    this.suppressEvents = true;
    this.txtDeficit.Text = info.upperLimit.ToString();
    this.txtExceedance.Text = info.lowerLimit.ToString();
    this.txtInterval.Text = info.interval.ToString();
    // During a refresh triggered by an edit, the text has just been rewritten under the user's
    // cursor, so the caret is put back at the end of the focused box.
    if (this.isEditing)
    {
      if (this.txtDeficit.Focused)
        this.txtDeficit.SelectionStart = this.txtDeficit.Text.Length;
      if (this.txtExceedance.Focused)
        this.txtExceedance.SelectionStart = this.txtExceedance.Text.Length;
      if (this.txtInterval.Focused)
        this.txtInterval.SelectionStart = this.txtInterval.Text.Length;
    }
    this.suppressEvents = false;
  }

  /// <summary>
  /// Rebuilds the grid and ExportText for the current selection; with no selected type yet, the
  /// first function's type and units become the selection. flag1 stays true unless the date range
  /// text gets set, in which case the finally block leaves the date label alone; otherwise it
  /// clears it. Scroll syncing is suspended for the whole rebuild and resumed in the finally block
  /// on every path, including the early returns.
  /// </summary>
  internal void ShowResults(
    Pesgo chart,
    List<FunctionType> functions,
    TimeRange timeRange,
    bool useAllData,
    FileRegistry fileRegistry = null)
  {
    bool flag1 = true;
    try
    {
      this.dgvObjFns.SuspendScrollSync();
      GraphStyleSet styleSet;
      if (this.isMainGraph)
      {
        styleSet = this.formMain.Graph.graphStyleSet;
      }
      else
      {
        if (this.sensitivityForm == null)
          return;
        styleSet = this.sensitivityForm.graphStyleSet;
      }
      if (functions.Count > 0 && string.IsNullOrEmpty(styleSet.selection.TypeName))
      {
        styleSet.selection.TypeName = functions[0].Type;
        styleSet.selection.Units = functions[0].DataUnits;
      }
      this.ExportText = string.Empty;
      FunctionDisplayInfo info = new FunctionDisplayInfo();
      this.FillInputs(info, true);
      FunctionType functionType;
      int functionIndex;
      bool flag2;
      if (!this.TryFindFunction(chart, functions, timeRange, useAllData, true, out functionType, out functionIndex, out flag2))
        return;
      ObjFunction.ComputeSeries(info, functionType, flag2);
      // Columns are rebuilt from scratch: a blank caption column, then one column per location,
      // headed by its ID and named Col0, Col1 and so on.
      this.dgvObjFns.Columns.Clear();
      this.dgvObjFns.Columns.Add(" ", " ");
      DataGridViewColumn[] dataGridViewColumnArray = new DataGridViewColumn[functionType.Locations.Count];
      for (int index = 0; index < dataGridViewColumnArray.Length; ++index)
      {
        TimeSeriesType location = functionType.Locations[index];
        DataGridViewColumn gridViewColumn = new DataGridViewTextBoxColumn();
        gridViewColumn.CellTemplate = new DataGridViewTextBoxCell();
        gridViewColumn.FillWeight = 1f;
        gridViewColumn.HeaderText = location.ID;
        gridViewColumn.Name = "Col" + index.ToString();
        dataGridViewColumnArray[index] = gridViewColumn;
      }
      this.dgvObjFns.Columns.AddRange(dataGridViewColumnArray);
      // flag3 marks an extra total column, added only when the option is checked and there is more
      // than one location; with a single location the option is also disabled.
      bool flag3 = false;
      if (functionType.Locations.Count > 1)
        this.optionsPopupCommand.Enabled = true;
      else
        this.optionsPopupCommand.Enabled = false;
      if (this.optionsPopupCommand.Checked && functionType.Locations.Count > 1)
      {
        this.dgvObjFns.Columns.Add(Localizer2.GetLocalizedString("4735"), Localizer2.GetLocalizedString("4735"));
        flag3 = true;
      }
      // One object array is reused for every grid row, and the row count is info.unitIndex. Each
      // row holds the caption, the per-location values and, when flag3 is set, their sum: for
      // values 2.5 and 4 at two locations, the total cell is 6.5.
      object[] objArray = new object[this.dgvObjFns.Columns.Count];
      for (int index = 0; index < info.unitIndex; ++index)
      {
        objArray[0] = info.GetLabel(index);
        double num1 = 0.0;
        int index1;
        for (index1 = 0; index1 < functionType.Locations.Count; ++index1)
        {
          objArray[index1 + 1] = info.values[index, index1];
          num1 += info.values[index, index1];
        }
        if (flag3)
          objArray[index1 + 1] = num1;
        this.dgvObjFns.Rows.Add(objArray);
      }
      // The export header line is a leading tab followed by the location IDs, so the IDs line up
      // over the value columns in the lines that follow.
      string[] strArray = new string[functionType.Locations.Count];
      for (int index = 0; index < functionType.Locations.Count; ++index)
        strArray[index] = functionType.Locations[index].ID;
      this.ExportText = this.ExportText + "\t" + string.Join("\t", strArray);
      if (flag3)
        this.ExportText += Localizer2.GetLocalizedString("5337");
      this.ExportText += "\r\n";
      // Export rows repeat the grid rows as caption, colon, then tab-separated values, with the
      // same sum appended when flag3 is set.
      double[] _array = new double[functionType.Locations.Count];
      for (int index = 0; index < info.unitIndex; ++index)
      {
        this.ExportText = this.ExportText + info.GetLabel(index) + ":";
        double num2 = 0.0;
        int index2;
        for (index2 = 0; index2 < functionType.Locations.Count; ++index2)
        {
          _array[index2] = info.values[index, index2];
          num2 += info.values[index, index2];
        }
        this.ExportText = this.ExportText + "\t" + string.Join<double>("\t", _array);
        if (flag3)
          this.ExportText = this.ExportText + "\t" + num2.ToString();
        this.ExportText += "\r\n";
      }
      this.ExportText += "\r\n";
      // Each registered file adds a line with its name and file date after the table.
      if (fileRegistry != null)
      {
        for (int index = 0; index < fileRegistry.FileTypes.Count; ++index)
          this.ExportText = this.ExportText + fileRegistry.FileTypes[index].Name + ", " + fileRegistry.FileTypes[index].FileDate.ToString() + "\r\n";
      }
      DateTime start;
      DateTime end;
      // The date-range text picks its unit by span: more than 72 hours is shown in days, 1 to 72
      // hours in hours, and under an hour in minutes, each rounded to two decimals. So 90 hours
      // becomes 3.75 days, and 45 minutes stays 45 minutes.
      GigaChart.GetDisplayDateRange(chart, timeRange, true, false, out start, out end);
      string str = string.Empty;
      if (functionIndex < functions.Count)
      {
        str = string.Format(Localizer2.GetLocalizedString("4656"), AppHelpers.FormatDateTime(start), AppHelpers.FormatDateTime(end));
        TimeSpan timeSpan = end - start;
        str = timeSpan.TotalHours <= 72.0 ? (timeSpan.TotalHours >= 1.0 ? str + string.Format(Localizer2.GetLocalizedString("4659"), Math.Round(timeSpan.TotalHours, 2)) : str + string.Format(Localizer2.GetLocalizedString("4658"), Math.Round(timeSpan.TotalMinutes, 2))) : str + string.Format(Localizer2.GetLocalizedString("4657"), Math.Round(timeSpan.TotalDays, 2));
        this.lblFnDate.Text = str;
        // The date label now holds real text, so the finally block must not clear it.
        flag1 = false;
        // The export block adds the lower and upper limits with the function's data units, then
        // the interval caption with its line breaks removed, followed by the interval value.
        str = str + "\r\n\r\n" + Localizer2.GetLocalizedString("5338") + AppConstants.WordSpacing() + "(" + functions[functionIndex].DataUnits + ")" + AppConstants.ColonSeparator() + "\t" + this.txtExceedance.Text + "\r\n" + Localizer2.GetLocalizedString("5339") + AppConstants.WordSpacing() + "(" + functions[functionIndex].DataUnits + ")" + AppConstants.ColonSeparator() + "\t" + this.txtDeficit.Text + "\r\n" + this.lblInterval.Text.Replace("\r\n", string.Empty) + "\t" + this.txtInterval.Text;
      }
      // The final export layout is the title and function name, the date and limit block, a blank
      // line, then the table and the file list.
      if (!string.IsNullOrEmpty(this.ExportText))
        this.ExportText = string.Format("{0}\r\n{1}\r\n\r\n{2}", this.lblTitle.Text + " " + functions[functionIndex].Name, str, this.ExportText);
      AppHelpers.StyleGridWithHeader(this.dgvObjFns, 23);
      this.RefreshPalette();
      this.dgvObjFns.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
      // Every row gets the same height: the visible body height divided by the row count, capped
      // at LayoutHelpers.ButtonHeight.
      int val1 = Math.Min((this.dgvObjFns.Height - this.dgvObjFns.ColumnHeadersHeight) / this.dgvObjFns.Rows.Count, LayoutHelpers.ButtonHeight);
      for (int index = 0; index < this.dgvObjFns.Rows.Count; ++index)
        this.dgvObjFns.Rows[index].Height = val1;
    }
    catch (Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, null);
    }
    finally
    {
      if (flag1)
        this.lblFnDate.Text = string.Empty;
      this.dgvObjFns.ResumeScrollSync();
    }
  }

  /// <summary>
  /// Shared TextChanged handler for all three boxes: it reads all three, stores the changed values
  /// into the selected graph style and asks the host to refresh. Empty text counts as 0. Text that
  /// fails to convert makes the handler return without storing anything, so a half-typed entry such
  /// as "-" leaves the style unchanged.
  /// </summary>
  private void txtExceedance_TextChanged(object sender, EventArgs e)
  {
    try
    {
      if (this.suppressEvents)
        return;
      float exceedance;
      float num1;
      float num2;
      try
      {
        num1 = string.IsNullOrEmpty(this.txtDeficit.Text) ? 0.0f : Convert.ToSingle(this.txtDeficit.Text);
        exceedance = string.IsNullOrEmpty(this.txtExceedance.Text) ? 0.0f : Convert.ToSingle(this.txtExceedance.Text);
        num2 = string.IsNullOrEmpty(this.txtInterval.Text) ? 0.0f : Convert.ToSingle(this.txtInterval.Text);
      }
      catch
      {
        return;
      }
      GraphStyleSet styleSet;
      if (this.isMainGraph)
        styleSet = this.formMain.Graph.graphStyleSet;
      else
        styleSet = this.sensitivityForm.graphStyleSet;
      // Only values that differ from the stored ones count, so retyping the same number causes no
      // refresh.
      bool flag = false;
      FunctionGraph graph = styleSet.GetGraphStyle(styleSet.selection.TypeName, styleSet.selection.Units);
      if (graph.RangeMin != exceedance)
      {
        graph.RangeMin = exceedance;
        flag = true;
      }
      if (graph.RangeMax != num1)
      {
        graph.RangeMax = num1;
        flag = true;
      }
      if (graph.Spacing != num2)
      {
        graph.Spacing = num2;
        flag = true;
      }
      // isEditing spans the refresh, so any FillInputs call during it restores the caret position
      // instead of leaving it at the start.
      this.isEditing = true;
      if (flag)
      {
        if (this.isMainGraph)
          this.formMain.Graph.RefreshView(false);
        else
          this.sensitivityForm.RefreshAllViews(false);
        // The sender is cast to NTextBox so that focus and the caret can be put back at the end of
        // the edited box after the refresh.
        NTextBox ntextBox = (NTextBox) sender;
        ntextBox.Focus();
        ntextBox.DeselectAll();
        ntextBox.SelectionStart = ntextBox.Text.Length;
      }
      this.isEditing = false;
    }
    catch (Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, null);
    }
  }

  /// <summary>
  /// Dispatches on the unit kind returned by info.LoadFunction: Option0 goes to rate statistics
  /// with entry.Rank as the divisor, Option1 goes to intensity statistics, and any other kind goes
  /// to level statistics. Returns false when info is null or the function has no locations, or
  /// after an exception has been shown in a dialog.
  /// </summary>
  internal static bool ComputeSeries(FunctionDisplayInfo info, FunctionType function, bool includeLast)
  {
    try
    {
      if (info != null && function.Locations != null && function.Locations.Count != 0)
      {
        ConfigEntry entry = info.LoadFunction(function, true);
        switch (entry.Kind)
        {
          case VisibilityKind.Option0:
            ObjFunction.ComputeRateStatistics(info, function, entry.Rank);
            break;
          case VisibilityKind.Option1:
            ObjFunction.ComputeIntensityStatistics(info, function, includeLast);
            break;
          default:
            ObjFunction.ComputeLevelStatistics(info, function);
            break;
        }
        return true;
      }
      return false;
    }
    catch (Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, null);
    }
    return false;
  }

  /// <summary>
  /// Looks the units up after lowercasing and trimming them, so " CFS " finds the cfs entry. Null
  /// or unknown units get a new Option2 entry carrying the original units, which ComputeSeries
  /// routes to level statistics, so the caller never receives null.
  /// </summary>
  internal static ConfigEntry GetUnitDefinition(string units)
  {
    string key = units;
    ConfigEntry entry = null;
    if (key != null)
    {
      key = key.ToLower().Trim();
      if (ObjFunction.GetUnitDefinitions().ContainsKey(key))
        ObjFunction.GetUnitDefinitions().TryGetValue(key, out entry);
    }
    return entry ?? new ConfigEntry(units, VisibilityKind.Option2, null, 1, 7);
  }

  /// <summary>
  /// Fills seven rows for each location: 0 peak, 1 minimum, 2 time-weighted mean, 3 hours at or
  /// above lowerLimit, 4 hours at or below upperLimit, and 5 and 6 the number of times each
  /// condition starts. info.startDate is shared by all locations and ends at the peak time of the
  /// last non-empty location processed. Locations with no values are skipped and keep whatever
  /// their column already held.
  /// </summary>
  private static void ComputeLevelStatistics(FunctionDisplayInfo info, FunctionType function)
  {
    // flag1 singles out functions whose type equals AppConstants.MessageTitleText. Those are
    // rounded to num1 decimal places instead of to significant digits: 2 places for units ft, feet
    // or AppConstants.CancelLabel, and 3 places otherwise.
    bool flag1 = AppHelpers.EqualsIgnoreCaseTrimmed(function.Type, AppConstants.MessageTitleText);
    int num1 = 3;
    if (flag1)
    {
      string str = function.DataUnits.ToLower();
      if (str == "ft" || str == "feet" || str == AppConstants.CancelLabel)
        num1 = 2;
    }
    for (int index1 = 0; index1 < function.Locations.Count; ++index1)
    {
      TimeSeriesType location = function.Locations[index1];
      if (location != null && location.Value != null && location.Value.Length != 0)
      {
        bool exceeding = false;
        bool deficient = false;
        // Rows 0 and 1 start at the first sample, so the scan only needs to compare; a first
        // sample that is already beyond a limit counts as the start of an episode.
        info.values[0, index1] = location.Value[0];
        info.values[1, index1] = location.Value[0];
        info.values[2, index1] = 0.0;
        info.values[3, index1] = 0.0;
        info.values[4, index1] = 0.0;
        info.values[5, index1] = 0.0;
        info.values[6, index1] = 0.0;
        float value = location.Value[0];
        info.values[0, index1] = value;
        info.startDate = location.Time[0];
        info.values[1, index1] = value;
        if (value >= info.lowerLimit)
        {
          exceeding = true;
          ++info.values[5, index1];
        }
        if (value <= info.upperLimit)
        {
          deficient = true;
          ++info.values[6, index1];
        }
        for (int index2 = 1; index2 < location.Time.Length; ++index2)
        {
          DateTime dateTime = location.Time[index2 - 1];
          TimeSpan timeSpan = location.Time[index2] - dateTime;
          float seconds = (float) timeSpan.TotalSeconds;
          value = location.Value[index2];
          float previous = location.Value[index2 - 1];
          if (value > info.values[0, index1])
          {
            info.values[0, index1] = value;
            info.startDate = location.Time[index2];
          }
          if (value < info.values[1, index1])
            info.values[1, index1] = value;
          // Row 2 accumulates the trapezoidal area: samples 2 and 4 taken 1800 s apart add (2+4)/2
          // × 1800 = 5400, which is later divided by the total span to give the mean.
          info.values[2, index1] += (previous + value) / 2f * seconds;
          // Inside an episode the whole step counts. On entry or exit, only the fraction of the
          // step past the limit, found by linear interpolation, is added. With previous 2, value
          // 5, lowerLimit 4 and a 600 s step, 600 × (5−4)/(5−2) = 200 s, about 0.056 h, is added
          // on entry.
          if (value >= info.lowerLimit)
          {
            if (exceeding)
            {
              info.values[3, index1] += seconds / 3600f;
            }
            else
            {
              exceeding = true;
              ++info.values[5, index1];
              float delta = value - previous;
              // A zero difference is replaced by 1, so the interpolation never divides by zero.
              if (delta == 0.0f)
                delta = 1f;
              float partial = seconds * ((value - info.lowerLimit) / delta);
              info.values[3, index1] += partial / 3600f;
            }
          }
          else if (exceeding)
          {
            // Leaving the episode adds the part of the step still above the limit: previous 5,
            // value 2 and lowerLimit 4 over 600 s give 600 × (5−4)/(5−2) = 200 s.
            exceeding = false;
            float delta = previous - value;
            if (delta == 0.0f)
              delta = 1f;
            float partial = seconds * ((previous - info.lowerLimit) / delta);
            info.values[3, index1] += partial / 3600f;
          }
          // The deficit side mirrors the exceedance side against upperLimit, counting time at or
          // below that limit.
          if (value <= info.upperLimit)
          {
            if (deficient)
            {
              info.values[4, index1] += seconds / 3600f;
            }
            else
            {
              deficient = true;
              ++info.values[6, index1];
              float delta = previous - value;
              if (delta == 0.0f)
                delta = 1f;
              float partial = seconds * ((info.upperLimit - value) / delta);
              info.values[4, index1] += partial / 3600f;
            }
          }
          else if (deficient)
          {
            deficient = false;
            float delta = value - previous;
            if (delta == 0.0f)
              delta = 1f;
            float partial = seconds * ((info.upperLimit - previous) / delta);
            info.values[4, index1] += partial / 3600f;
          }
        }
        try
        {
          // The mean divides the area by the span from the first to the last sample. A zero span
          // is treated as 1 s, and a single sample leaves row 2 at 0.
          if (location.Time.Length > 1)
          {
            DateTime time = location.Time[0];
            TimeSpan timeSpan = location.Time[location.Time.Length - 1] - time;
            float num30 = (float) timeSpan.TotalSeconds;
            if (num30 == 0.0f)
              num30 = 1f;
            info.values[2, index1] /= num30;
          }
        }
        catch
        {
          info.values[2, index1] = 0.0;
        }
        // Rounding happens before CountEvents, so the event counts written afterwards stay exact
        // integers.
        if (flag1)
        {
          for (int index2 = 0; index2 < 7; ++index2)
            info.values[index2, index1] = Math.Round(info.values[index2, index1], num1);
        }
        else
        {
          for (int index2 = 0; index2 < 7; ++index2)
            info.values[index2, index1] = ObjFunction.RoundSignificant(info.values[index2, index1]);
        }
        // A positive interval replaces the crossing counts in rows 5 and 6 with the counts from
        // CountEvents; with an interval of 0 or less, the counts from the scan stand.
        if (info.interval > 0.0f)
        {
          int on;
          int or;
          location.CountEvents(info, true, out on, out or);
          info.values[5, index1] = on;
          info.values[6, index1] = or;
        }
      }
    }
  }

  /// <summary>
  /// Fills ten rows per location: the seven rows of the level routine, plus 7 amount above
  /// lowerLimit, 8 amount short of upperLimit, and 9 total amount, each a trapezoidal integral over
  /// seconds. Every location's column is zeroed first, so an empty location shows zeros rather than
  /// stale values.
  /// </summary>
  private static void ComputeRateStatistics(FunctionDisplayInfo info, FunctionType function, int divisor)
  {
    for (int index1 = 0; index1 < function.Locations.Count; ++index1)
    {
      TimeSeriesType location = function.Locations[index1];
      info.values[0, index1] = 0.0;
      info.values[1, index1] = 0.0;
      info.values[2, index1] = 0.0;
      info.values[3, index1] = 0.0;
      info.values[4, index1] = 0.0;
      info.values[5, index1] = 0.0;
      info.values[6, index1] = 0.0;
      info.values[7, index1] = 0.0;
      info.values[8, index1] = 0.0;
      info.values[9, index1] = 0.0;
      if (location != null && location.Value != null && location.Value.Length != 0)
      {
        bool exceeding = false;
        bool deficient = false;
        float value = location.Value[0];
        info.values[0, index1] = value;
        info.startDate = location.Time[0];
        info.values[1, index1] = value;
        if (value >= info.lowerLimit)
        {
          exceeding = true;
          ++info.values[5, index1];
        }
        if (value <= info.upperLimit)
        {
          deficient = true;
          ++info.values[6, index1];
        }
        double num7 = 0.0;
        for (int index2 = 1; index2 < location.Time.Length; ++index2)
        {
          DateTime dateTime = location.Time[index2 - 1];
          TimeSpan timeSpan = location.Time[index2] - dateTime;
          float seconds = (float) timeSpan.TotalSeconds;
          value = location.Value[index2];
          float previous = location.Value[index2 - 1];
          if (value > info.values[0, index1])
          {
            info.values[0, index1] = value;
            info.startDate = location.Time[index2];
          }
          if (value < info.values[1, index1])
            info.values[1, index1] = value;
          info.values[9, index1] += (previous + value) / 2f * seconds;
          // num7 totals the seconds covered and is the denominator of the mean.
          num7 += seconds;
          if (value >= info.lowerLimit)
          {
            if (exceeding)
            {
              info.values[3, index1] += seconds / 3600f;
              // Inside an episode, the excess is the step's average above the limit times the step
              // length. On entry or exit it is a triangle: half of the interpolated time times the
              // excess at the sample that lies beyond the limit.
              info.values[7, index1] += seconds * ((previous + value) / 2f - info.lowerLimit);
            }
            else
            {
              exceeding = true;
              ++info.values[5, index1];
              float partial = seconds * ((value - info.lowerLimit) / (value - previous));
              info.values[3, index1] += partial / 3600f;
              info.values[7, index1] += partial * (value - info.lowerLimit) / 2f;
            }
          }
          else if (exceeding)
          {
            exceeding = false;
            float partial = seconds * ((previous - info.lowerLimit) / (previous - value));
            info.values[3, index1] += partial / 3600f;
            info.values[7, index1] += partial * (previous - info.lowerLimit) / 2f;
          }
          if (value <= info.upperLimit)
          {
            if (deficient)
            {
              info.values[4, index1] += seconds / 3600f;
              info.values[8, index1] += seconds * (info.upperLimit - (previous + value) / 2f);
            }
            else
            {
              deficient = true;
              ++info.values[6, index1];
              float partial = seconds * ((info.upperLimit - value) / (previous - value));
              info.values[4, index1] += partial / 3600f;
              info.values[8, index1] += partial * (info.upperLimit - value) / 2f;
            }
          }
          else if (deficient)
          {
            deficient = false;
            float delta = value - previous;
            if (delta == 0.0f)
              delta = 1f;
            float partial = seconds * ((info.upperLimit - previous) / delta);
            info.values[4, index1] += partial / 3600f;
            info.values[8, index1] += partial * (info.upperLimit - previous) / 2f;
          }
        }
        // The three integrals are divided by divisor; a steady 10 over 600 s integrates to 6000,
        // which becomes 100 with a divisor of 60.
        if (divisor > 1)
        {
          info.values[7, index1] /= divisor;
          info.values[8, index1] /= divisor;
          info.values[9, index1] /= divisor;
        }
        try
        {
          if (num7 > 0.0)
          {
            // The mean multiplies the divisor back in, so it stays the plain time-weighted mean:
            // 100 / 600 × 60 = 10 in the example above.
            if (divisor > 1)
              info.values[2, index1] = info.values[9, index1] / num7 * divisor;
            else
              info.values[2, index1] = info.values[9, index1] / num7;
          }
        }
        catch
        {
          info.values[2, index1] = 0.0;
        }
        if (info.interval > 0.0f)
        {
          int on;
          int or;
          location.CountEvents(info, true, out on, out or);
          info.values[5, index1] = on;
          info.values[6, index1] = or;
        }
        // Here rounding comes after CountEvents, unlike in the level routine.
        for (int index3 = 0; index3 < 10; ++index3)
          info.values[index3, index1] = ObjFunction.RoundSignificant(info.values[index3, index1]);
      }
    }
  }

  /// <summary>
  /// Treats each sample as a constant value lasting until the next sample, filling the same ten
  /// rows as the rate routine but with hours as the time unit and no interpolation. The last sample
  /// has no following time, so it is skipped unless includeLast is set. When it is included, it
  /// lasts as long as the shortest step seen (num3), or 0 hours if it is the only sample.
  /// </summary>
  private static void ComputeIntensityStatistics(FunctionDisplayInfo info, FunctionType function, bool includeLast)
  {
    for (int index1 = 0; index1 < function.Locations.Count; ++index1)
    {
      TimeSeriesType location = function.Locations[index1];
      if (location != null && location.Value != null && location.Time != null && location.Value.Length != 0)
      {
        double num1 = 0.0;
        bool exceeding = false;
        bool deficient = false;
        // num3 starts very large so that the first step sets it.
        float num3 = 1E+09f;
        info.values[0, index1] = location.Value[0];
        info.startDate = location.Time[0];
        info.values[1, index1] = location.Value[0];
        info.values[2, index1] = 0.0;
        info.values[3, index1] = 0.0;
        info.values[4, index1] = 0.0;
        info.values[5, index1] = 0.0;
        info.values[6, index1] = 0.0;
        info.values[7, index1] = 0.0;
        info.values[8, index1] = 0.0;
        info.values[9, index1] = 0.0;
        for (int index3 = 0; index3 < location.Time.Length; ++index3)
        {
          float hours;
          if (index3 == location.Time.Length - 1)
          {
            if (!includeLast)
              break;
            hours = location.Time.Length > 1 ? num3 : 0.0f;
          }
          else
          {
            DateTime dateTime = location.Time[index3];
            TimeSpan timeSpan = location.Time[index3 + 1] - dateTime;
            hours = (float) (timeSpan.TotalSeconds / 3600.0);
            if (hours < num3)
              num3 = hours;
          }
          float num4 = location.Value[index3];
          if (num4 > info.values[0, index1])
          {
            info.values[0, index1] = num4;
            info.startDate = location.Time[index3];
          }
          if (num4 < info.values[1, index1])
            info.values[1, index1] = num4;
          // Row 9 is the accumulated amount: samples 2, 4 and 6 at 0, 1 and 1.5 h with includeLast
          // give 2×1 + 4×0.5 + 6×0.5 = 7 over 2 h, a mean of 3.5.
          info.values[9, index1] += num4 * hours;
          num1 += hours;
          // An episode is counted when a sample first meets the limit. The hours of the final
          // sample are left out of rows 3 and 4, but its excess still goes into rows 7 and 8.
          if (num4 >= info.lowerLimit)
          {
            if (!exceeding)
            {
              exceeding = true;
              ++info.values[5, index1];
            }
            if (index3 < location.Time.Length - 1)
              info.values[3, index1] += hours;
            info.values[7, index1] += hours * (num4 - info.lowerLimit);
          }
          else
            exceeding = false;
          if (num4 <= info.upperLimit)
          {
            if (!deficient)
            {
              deficient = true;
              ++info.values[6, index1];
            }
            if (index3 < location.Time.Length - 1)
              info.values[4, index1] += hours;
            info.values[8, index1] += hours * (info.upperLimit - num4);
          }
          else
            deficient = false;
        }
        if (num1 > 0.0)
          info.values[2, index1] = info.values[9, index1] / num1;
        else
          info.values[2, index1] = 0.0;
        if (info.interval > 0.0f)
        {
          int on;
          int or;
          // CountEvents is passed false here, where the level and rate routines pass true.
          location.CountEvents(info, false, out on, out or);
          info.values[5, index1] = on;
          info.values[6, index1] = or;
        }
        int index4 = 0;
        while (index4 < 10)
        {
          info.values[index4, index1] = ObjFunction.RoundSignificant(info.values[index4, index1]);
          ++index4;
        }
      }
    }
  }

  /// <summary>
  /// Rounds to 4 significant digits, or 6 when the magnitude is at least one million, by scaling
  /// the value into [0.1, 1), rounding there away from zero, and scaling back. 0.012345678 becomes
  /// 0.1235 × 0.1 = 0.01235; 2345678 becomes 0.234568 × 10^7 = 2345680. NaN, infinities and 0 pass
  /// through unchanged.
  /// </summary>
  private static double RoundSignificant(double value)
  {
    if (double.IsNaN(value) || double.IsInfinity(value))
      return value;
    if (value == 0.0)
      return 0.0;
    int digits = 4;
    if (Math.Abs(value) >= 1000000.0)
      digits = 6;
    double scale = 1.0;
    double sign;
    // The sign is set aside so both scaling loops work on a positive magnitude.
    if (value < 0.0)
    {
      sign = -1.0;
      value = Math.Abs(value);
    }
    else
      sign = 1.0;
    // The first loop lifts small values up to at least 0.1, and the second divides large values
    // until they fall below 1; scale records the power of ten to restore afterwards.
    while (!(value >= 0.1))
    {
      value *= 10.0;
      scale /= 10.0;
    }
    for (; value >= 1.0; scale *= 10.0)
      value /= 10.0;
    double num = Math.Round(value, digits, MidpointRounding.AwayFromZero);
    return sign * num * scale;
  }

  /// <summary>
  /// Rebuilds the list from formMain.Graph.functionTypes, tagging each item with its FunctionType.
  /// The previous text is reselected by exact name without raising selection events, and
  /// SelectCurrentFunction may then override that with the graph's current selection. With no
  /// context or no loaded files, the list is left empty.
  /// </summary>
  public void RefreshFunctionList()
  {
    try
    {
      string text = this.cmbList.Text;
      this.cmbList.Text = null;
      this.cmbList.Items.Clear();
      if (this.formMain.GetContext() == null || this.formMain.GetContext().FileTypes.Count == 0)
        return;
      for (int index = 0; index < this.formMain.Graph.functionTypes.Count; ++index)
      {
        NListBoxItem nlistBoxItem = new NListBoxItem();
        nlistBoxItem.Tag = this.formMain.Graph.functionTypes[index];
        nlistBoxItem.Text = this.formMain.Graph.functionTypes[index].Name;
        this.cmbList.Items.Add(nlistBoxItem);
      }
      if (!string.IsNullOrEmpty(text))
      {
        int index1 = 0;
        while (index1 < this.cmbList.Items.Count)
        {
          if (!(this.cmbList.Items[index1].Text == text))
            ++index1;
          else
            break;
        }
        if (index1 < this.cmbList.Items.Count)
        {
          this.suppressEvents = true;
          this.cmbList.SelectedIndex = index1;
          this.suppressEvents = false;
        }
      }
      this.SelectCurrentFunction();
      this.cmbList.Refresh();
    }
    catch (Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, null);
    }
  }

  /// <summary>
  /// Points the list at the item whose function name equals the formatted label of the main graph's
  /// selected type and units, or shares a prefix with it. With no match, the selection and the date
  /// label are cleared. Selection changes are made with events suppressed so the tree is not
  /// touched, and errors only go to the console.
  /// </summary>
  public void SelectCurrentFunction()
  {
    try
    {
      if (this.formMain == null || this.formMain.Graph == null)
        return;
      string text = GigaChart.FormatLabel(this.formMain.Graph.graphStyleSet.selection.TypeName, this.formMain.Graph.graphStyleSet.selection.Units);
      int index;
      for (index = 0; index < this.cmbList.Items.Count; ++index)
      {
        if (this.cmbList.Items[index].Tag is FunctionType tag)
        {
          string name = tag.Name;
          if (name == text || this.formMain.Graph.BothStartWithPrefix(name, text))
            break;
        }
      }
      if (index < this.cmbList.Items.Count)
      {
        this.suppressEvents = true;
        this.cmbList.SelectedIndex = index;
        this.suppressEvents = false;
      }
      if (index < this.cmbList.Items.Count)
        return;
      this.suppressEvents = true;
      this.cmbList.SelectedIndex = -1;
      this.suppressEvents = false;
      this.lblFnDate.Text = string.Empty;
    }
    catch (Exception ex)
    {
      Console.Write(ex.ToString());
    }
  }

  /// <summary>
  /// Swaps the grid for the error label and clears the date text; the success path of
  /// TryFindFunction swaps them back.
  /// </summary>
  private void ShowError(string message)
  {
    this.lblError.Visible = true;
    this.dgvObjFns.Visible = false;
    this.lblError.Text = message;
    this.lblFnDate.Text = string.Empty;
  }

  /// <summary>
  /// A user choice in the list selects, in the main graph's file tree, the node of the chosen
  /// function's first location. Programmatic changes, out-of-range indices and items without a
  /// FunctionType tag are ignored.
  /// </summary>
  private void cmbList_SelectedIndexChanged(object sender, EventArgs e)
  {
    try
    {
      if (this.formMain == null || this.formMain.Graph == null || this.cmbList.SelectedIndex < 0 || this.cmbList.SelectedIndex >= this.cmbList.Items.Count || this.suppressEvents)
        return;
      if (!(this.cmbList.Items[this.cmbList.SelectedIndex].Tag is FunctionType tag))
        return;
      TimeSeriesType location = tag.Locations[0];
      TreeNode node;
      if (!this.formMain.Graph.TrySelectTimeSeriesNode(this.formMain.Graph.fileTree, location, false, out node))
        return;
      this.formMain.Graph.SelectNode(node, true);
    }
    catch (Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, null);
    }
  }

  /// <summary>
  /// Maps a unit string to its entry's Value using the same lowercased, trimmed key as
  /// GetUnitDefinition; unknown, null or empty units are returned exactly as passed, untrimmed.
  /// </summary>
  internal static string GetDisplayUnits(string units)
  {
    string key = units;
    if (!string.IsNullOrEmpty(units))
    {
      units = units.ToLower().Trim();
      if (ObjFunction.GetUnitDefinitions().ContainsKey(units))
      {
        ConfigEntry entry;
        ObjFunction.GetUnitDefinitions().TryGetValue(units, out entry);
        if (entry != null)
          key = entry.Value;
      }
    }
    return key;
  }

  /// <summary>
  /// Disposes the designer components only on an explicit dispose, then lets the base control
  /// release the rest.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
    if (disposing && this.components != null)
      this.components.Dispose();
    base.Dispose(disposing);
  }

  /// <summary>
  /// Designer layout: the positions and sizes here are starting values that ObjFunction_Load and
  /// LayoutInputs replace at run time. The grid is read-only, with no user row or column resizing.
  /// </summary>
  private void InitializeComponent()
  {
    DataGridViewCellStyle gridViewCellStyle1 = new DataGridViewCellStyle();
    DataGridViewCellStyle gridViewCellStyle2 = new DataGridViewCellStyle();
    DataGridViewCellStyle gridViewCellStyle3 = new DataGridViewCellStyle();
    this.lblError = new Label();
    this.dgvObjFns = new ScrollableDataGridView();
    this.lblFnDate = new Label();
    this.lblExceedance = new Label();
    this.lblDeficit = new Label();
    this.txtDeficit = new CaptionTextBox();
    this.txtExceedance = new CaptionTextBox();
    this.barObj = new StyledToolbar();
    this.pageCommandTwo = new NCommand();
    this.cmbList = new ComboBoxWithDefaultText();
    this.lblTitle = new Label();
    this.txtInterval = new CaptionTextBox();
    this.lblInterval = new Label();
    ((System.ComponentModel.ISupportInitialize) this.dgvObjFns).BeginInit();
    this.SuspendLayout();
    this.lblError.AutoSize = true;
    this.lblError.BackColor = Color.Transparent;
    this.lblError.Location = new Point(20, 92);
    this.lblError.Name = "lblError";
    this.lblError.Size = new Size(51, 13);
    this.lblError.TabIndex = 14;
    this.lblError.Text = "Error msg";
    this.dgvObjFns.AllowUserToAddRows = false;
    this.dgvObjFns.AllowUserToDeleteRows = false;
    this.dgvObjFns.AllowUserToResizeColumns = false;
    this.dgvObjFns.AllowUserToResizeRows = false;
    this.dgvObjFns.BackgroundColor = Color.White;
    this.dgvObjFns.BorderStyle = BorderStyle.None;
    gridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleLeft;
    gridViewCellStyle1.BackColor = SystemColors.Control;
    gridViewCellStyle1.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
    gridViewCellStyle1.ForeColor = SystemColors.WindowText;
    gridViewCellStyle1.SelectionBackColor = SystemColors.Highlight;
    gridViewCellStyle1.SelectionForeColor = SystemColors.HighlightText;
    gridViewCellStyle1.WrapMode = DataGridViewTriState.True;
    this.dgvObjFns.ColumnHeadersDefaultCellStyle = gridViewCellStyle1;
    this.dgvObjFns.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
    gridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleLeft;
    gridViewCellStyle2.BackColor = SystemColors.Window;
    gridViewCellStyle2.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
    gridViewCellStyle2.ForeColor = Color.FromArgb(0, 0, 0);
    gridViewCellStyle2.SelectionBackColor = SystemColors.Highlight;
    gridViewCellStyle2.SelectionForeColor = SystemColors.HighlightText;
    gridViewCellStyle2.WrapMode = DataGridViewTriState.False;
    this.dgvObjFns.DefaultCellStyle = gridViewCellStyle2;
    this.dgvObjFns.Location = new Point(23, 124);
    this.dgvObjFns.Name = "dgvObjFns";
    this.dgvObjFns.ReadOnly = true;
    gridViewCellStyle3.Alignment = DataGridViewContentAlignment.MiddleLeft;
    gridViewCellStyle3.BackColor = SystemColors.Control;
    gridViewCellStyle3.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
    gridViewCellStyle3.ForeColor = SystemColors.WindowText;
    gridViewCellStyle3.SelectionBackColor = SystemColors.Highlight;
    gridViewCellStyle3.SelectionForeColor = SystemColors.HighlightText;
    gridViewCellStyle3.WrapMode = DataGridViewTriState.True;
    this.dgvObjFns.RowHeadersDefaultCellStyle = gridViewCellStyle3;
    this.dgvObjFns.RowHeadersVisible = false;
    this.dgvObjFns.Size = new Size(498, 105);
    this.dgvObjFns.TabIndex = 1;
    this.lblFnDate.AutoSize = true;
    this.lblFnDate.BackColor = Color.Transparent;
    this.lblFnDate.Location = new Point(5, 29);
    this.lblFnDate.Name = "lblFnDate";
    this.lblFnDate.Size = new Size(65, 13);
    this.lblFnDate.TabIndex = 16;
    this.lblFnDate.Text = "place holder";
    this.lblExceedance.AutoSize = true;
    this.lblExceedance.BackColor = Color.Transparent;
    this.lblExceedance.Location = new Point(443, 26);
    this.lblExceedance.Name = "lblExceedance";
    this.lblExceedance.Size = new Size(70, 13);
    this.lblExceedance.TabIndex = 17;
    this.lblExceedance.Text = "Exceedance:";
    this.lblDeficit.AutoSize = true;
    this.lblDeficit.BackColor = Color.Transparent;
    this.lblDeficit.Location = new Point(443, 76);
    this.lblDeficit.Name = "lblDeficit";
    this.lblDeficit.Size = new Size(40, 13);
    this.lblDeficit.TabIndex = 18;
    this.lblDeficit.Text = "Deficit:";
    this.txtDeficit.Caption = null;
    this.txtDeficit.SetPasteFilterEnabled(false);
    this.txtDeficit.Location = new Point(446, 105);
    this.txtDeficit.Name = "txtDeficit";
    this.txtDeficit.Size = new Size(62, 18);
    this.txtDeficit.TabIndex = 3;
    this.txtDeficit.TextChanged += new EventHandler(this.txtExceedance_TextChanged);
    this.txtExceedance.Caption = null;
    this.txtExceedance.SetPasteFilterEnabled(false);
    this.txtExceedance.Location = new Point(446, 55);
    this.txtExceedance.Name = "txtExceedance";
    this.txtExceedance.Size = new Size(62, 18);
    this.txtExceedance.TabIndex = 2;
    this.txtExceedance.TextChanged += new EventHandler(this.txtExceedance_TextChanged);
    this.barObj.BackgroundType = BackgroundType.OfficeOptions;
    this.barObj.Commands.AddRange(new NCommand[1]
    {
      this.pageCommandTwo
    });
    this.barObj.Dock = DockStyle.Right;
    this.barObj.HasGripper = false;
    this.barObj.Location = new Point(559, 0);
    this.barObj.Name = "barObj";
    this.barObj.Size = new Size(26, 26);
    this.barObj.Text = "nToolbar1";
    this.pageCommandTwo.Properties.Text = "Options";
    this.cmbList.DefaultText = null;
    this.cmbList.ListProperties.CheckBoxDataMember = "";
    this.cmbList.ListProperties.DataSource = null;
    this.cmbList.ListProperties.DisplayMember = "";
    this.cmbList.Location = new Point(124, 2);
    this.cmbList.Name = "cmbList";
    this.cmbList.Size = new Size(269, 21);
    this.cmbList.TabIndex = 29;
    this.lblTitle.AutoSize = true;
    this.lblTitle.BackColor = Color.Transparent;
    this.lblTitle.Location = new Point(5, 5);
    this.lblTitle.Name = "lblTitle";
    this.lblTitle.Size = new Size(113, 13);
    this.lblTitle.TabIndex = 28;
    this.lblTitle.Text = "Objective functions for";
    this.txtInterval.Caption = null;
    this.txtInterval.SetPasteFilterEnabled(false);
    this.txtInterval.Location = new Point(446, 164);
    this.txtInterval.Name = "txtInterval";
    this.txtInterval.Size = new Size(62, 18);
    this.txtInterval.TabIndex = 31;
    this.lblInterval.AutoSize = true;
    this.lblInterval.BackColor = Color.Transparent;
    this.lblInterval.Location = new Point(443, 135);
    this.lblInterval.Name = "lblInterval";
    this.lblInterval.Size = new Size(40, 13);
    this.lblInterval.TabIndex = 32;
    this.lblInterval.Text = "Deficit:";
    this.AutoScaleDimensions = new SizeF(6f, 13f);
    this.AutoScaleMode = AutoScaleMode.Font;
    this.Controls.Add(this.txtInterval);
    this.Controls.Add(this.lblInterval);
    this.Controls.Add(this.cmbList);
    this.Controls.Add(this.lblTitle);
    this.Controls.Add(this.barObj);
    this.Controls.Add(this.txtExceedance);
    this.Controls.Add(this.txtDeficit);
    this.Controls.Add(this.lblDeficit);
    this.Controls.Add(this.lblExceedance);
    this.Controls.Add(this.lblFnDate);
    this.Controls.Add(this.lblError);
    this.Controls.Add(this.dgvObjFns);
    this.Name = nameof (ObjFunction);
    this.Size = new Size(585, 299);
    this.Load += new EventHandler(this.ObjFunction_Load);
    this.Resize += new EventHandler(this.ObjFunction_Resize);
    ((System.ComponentModel.ISupportInitialize) this.dgvObjFns).EndInit();
    this.ResumeLayout(false);
    this.PerformLayout();
  }
}
