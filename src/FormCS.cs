/*
 * Lets the user pick a map coordinate system from five pages chosen in the left list: recent
 * systems, projected, geographic, custom (an EPSG code or Well Known Text) and unknown with
 * explicit map units. The constructor localizes texts and stacks all page panels at one spot
 * beside the list. FormCS_Shown then loads the TatukGIS projected and geographic catalogues, fills
 * the filter combos, rebuilds the recent list from .wkt files in the app-data Projections folder
 * in order.txt order, and opens the page that matches the initial system. OK turns the active page
 * into selectedSystem and selectedUnits, records projected or geographic choices as recent files,
 * and sets accepted, which FormClosing turns into the DialogResult. Static fields carry filter
 * choices and the recent selection from one opening of the dialog to the next.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;
using PCSWMM;

/// <summary>
/// Modal picker; callers read selectedSystem, selectedUnits and applyToAllLayers once the dialog
/// returns OK.
/// </summary>
public class FormCS : HelpAwareForm
{
  /// <summary>
  /// Captions for the five pages, in page-index order; null until GetItemCaptions first runs and
  /// again after ResetCache.
  /// </summary>
  private static string[] itemCaptions;
  /// <summary>
  /// Page indexes into lstItems. The handlers compare SelectedIndex with the literal values 0 to 4
  /// rather than with these constants, so both must change together.
  /// </summary>
  private const int RecentPage = 0;
  private const int ProjectedPage = 1;
  private const int GeographicPage = 2;
  private const int CustomPage = 3;
  private const int UnknownPage = 4;
  /// <summary>
  /// Substrings matched against projected system descriptions. Entry 0 is the localized caption
  /// written by ResetCache, and selecting index 0 lists every system without filtering.
  /// </summary>
  private static string[] projectedFilters;
  private const int AllFilter = 0;
  /// <summary>
  /// Same scheme as projectedFilters, but FilterGeographic matches case-sensitively.
  /// </summary>
  private static string[] geographicFilters;
  /// <summary>
  /// Filter indexes saved by btnOK_Click and restored in FormCS_Shown. They are static, so they
  /// survive between openings of the dialog.
  /// </summary>
  private static int projectedFilterIndex;
  private static int geographicFilterIndex;
  /// <summary>
  /// Row of lstRecent chosen at the last OK on the recent page; LoadRecentSystems resets it to 0
  /// when it falls outside the list.
  /// </summary>
  private static int selectedIndex;
  private static string fileFilter;
  private FormMain formMain;
  /// <summary>
  /// Starts as the initial system and is replaced by the Advanced dialog or by OK. Callers read it
  /// after the dialog closes.
  /// </summary>
  internal TGIS_CSCoordinateSystem selectedSystem;
  /// <summary>
  /// Assigned in the finally block of btnOK_Click, so it is written on every pass through that
  /// handler.
  /// </summary>
  internal FieldCatalog.MapUnitKind selectedUnits;
  internal bool applyToAllLayers;
  /// <summary>
  /// Set true only after OK has succeeded; FormCS_FormClosing maps it to DialogResult.
  /// </summary>
  private bool accepted;
  /// <summary>
  /// Both catalogue arrays are filled in FormCS_Shown and read by FilterProjected and
  /// FilterGeographic.
  /// </summary>
  private TGIS_CSProjectedCoordinateSystem[] projectedSystems;
  private TGIS_CSGeographicCoordinateSystem[] geographicSystems;
  /// <summary>
  /// Ends with a backslash, because the recent-file paths are built by plain concatenation of this
  /// folder, the name and ".wkt".
  /// </summary>
  private string projectionsFolder;
  /// <summary>
  /// Time of the last FilterProjected run. FormCS_KeyPress ignores an Enter that arrives within
  /// 0.01 s of it.
  /// </summary>
  private DateTime timeArray;
  private IContainer components;
  private NButton btnOK;
  private NButton btnCancel;
  private NButton btnAdvanced;
  private Label lblUnits;
  private NCheckBox chkAllLayers;
  private ThemedListBox lstItems;
  private Panel pnlProjected;
  private Label label7;
  private ComboBoxWithDefaultText cmbProjected;
  private Label label8;
  private Panel pnlGeographic;
  private ComboBoxWithDefaultText cmbGeographic;
  private Label label1;
  private Label label2;
  private ItemGrid lstGeographic;
  private Panel pnlUnkown;
  private ComboBoxWithDefaultText cmbMapunits;
  private Label label3;
  private ItemGrid lstProjected;
  private NButton btnFind;
  private Panel pnlCustom;
  private CaptionTextBox txtCustom;
  private NRadioButton optWKT;
  private NRadioButton optEPSG;
  private CaptionTextBox txtEPSG;
  private StyledToolbar barCustom;
  private NCommand optionsPopupCommand;
  private NCommand pageCommandOne;
  private Panel pnlRecent;
  private ThemedListBox lstRecent;
  private Label label4;
  private StyledToolbar barRecent;
  private NCommand pageCommandTwo;
  private NCommand pageCommandThree;
  private SerializableTextColumn tColumn2;
  private SerializableTextColumn tColumn1;

  /// <summary>
  /// The filter arrays must exist before ResetCache runs, because ResetCache writes their first
  /// entries.
  /// </summary>
  static FormCS()
  {
    FormCS.projectedFilters = new string[11]
    {
      string.Empty,
      "UTM",
      "WGS",
      "WGS 72",
      "WGS 84",
      "WGS 84 UTM",
      "NAD27",
      "NAD27 UTM",
      "NAD83",
      "NAD83 UTM",
      "NAD83 NSRS2007"
    };
    FormCS.geographicFilters = new string[3]
    {
      string.Empty,
      "NAD",
      "WGS"
    };
    FormCS.projectedFilterIndex = 0;
    FormCS.geographicFilterIndex = 0;
    FormCS.selectedIndex = 0;
    FormCS.ResetCache();
  }

  /// <summary>
  /// Clears the lazily built caption and file-filter caches so the next getter reads them again. It
  /// also rewrites the shared "all" entry at index 0 of both filter arrays.
  /// </summary>
  public static void ResetCache()
  {
    FormCS.itemCaptions = (string[]) null;
    FormCS.fileFilter = (string) null;
    // The chained assignment gives both arrays the same caption at index 0.
    FormCS.projectedFilters[0] = FormCS.geographicFilters[0] = Localizer2.GetLocalizedString("2048");
  }

  /// <summary>
  /// Builds the captions on first use. Their order must match the page indexes: recent, projected,
  /// geographic, custom, unknown.
  /// </summary>
  private static string[] GetItemCaptions()
  {
    if (FormCS.itemCaptions == null)
      FormCS.itemCaptions = new string[5]
      {
        Localizer2.GetLocalizedString("2044"),
        Localizer2.GetLocalizedString("2045"),
        Localizer2.GetLocalizedString("2046"),
        Localizer2.GetLocalizedString("110"),
        Localizer2.GetLocalizedString("2047")
      };
    return FormCS.itemCaptions;
  }

  /// <summary>
  /// Caches the localized save/open filter string the first time it is needed.
  /// </summary>
  private static string GetFileFilter()
  {
    if (FormCS.fileFilter == null)
      FormCS.fileFilter = Localizer2.GetLocalizedString("2049");
    return FormCS.fileFilter;
  }

  /// <summary>
  /// InitializeComponent must run before any control text is set. Dialog scaling must run before
  /// the client size is taken from btnCancel's bounds.
  /// </summary>
  public FormCS( FormMain mainForm, TGIS_CSCoordinateSystem initialSystem, bool showAllLayers )
  {
    this.HelpTopic = 30;
    this.accepted = false;
    this.selectedSystem = initialSystem;
    this.formMain = mainForm;
    this.Owner = ( Form ) mainForm;
    this.InitializeComponent();
    this.btnOK.Text = Localizer2.GetLocalizedString( "4" );
    this.btnCancel.Text = Localizer2.GetLocalizedString( "3" );
    this.btnAdvanced.Text = Localizer2.GetLocalizedString( "871" );
    this.lblUnits.Text = Localizer2.GetLocalizedString( "2050" );
    this.chkAllLayers.Text = Localizer2.GetLocalizedString( "2051" );
    this.btnFind.Text = Localizer2.GetLocalizedString( "2052" );
    this.label7.Text = Localizer2.GetLocalizedString( "2053" );
    this.label8.Text = this.label1.Text = Localizer2.GetLocalizedString( "3787" ) + AppConstants.ColonSeparator();
    this.label2.Text = Localizer2.GetLocalizedString( "2054" );
    this.label3.Text = Localizer2.GetLocalizedString( "854" );
    this.optEPSG.Text = Localizer2.GetLocalizedString( "2055" );
    this.optWKT.Text = Localizer2.GetLocalizedString( "2056" );
    this.label4.Text = Localizer2.GetLocalizedString( "2057" );
    this.Text = Localizer2.GetLocalizedString( "2058" );
    FormMain.ApplyDialogScaling( ( Form ) this );
    // Leaves a 12-pixel margin to the right of and below the Cancel button.
    this.ClientSize = new System.Drawing.Size( this.btnCancel.Bounds.Right + 12, this.btnCancel.Bounds.Bottom + 12 );
    // Every page panel is moved to one point just right of lstItems, so only visibility decides
    // which page shows. The recent panel goes to Y 0 instead of the shared Y.
    Point point = new Point( this.lstItems.Bounds.Right + 6, this.pnlProjected.Location.Y );
    this.pnlRecent.Location = new Point( point.X, 0 );
    this.pnlGeographic.Location = point;
    this.pnlProjected.Location = point;
    this.pnlUnkown.Location = point;
    this.pnlCustom.Location = point;
    NUIManager.ApplyPalette( ( Control ) this );
    this.BackColor = NUIManager.Palette.Control;
    this.Shown += new EventHandler( this.FormCS_Shown );
    // These four panels start hidden and pnlRecent stays visible. The page chosen in FormCS_Shown
    // then sets the final visibility through lstItems_SelectedIndexChanged.
    this.pnlGeographic.Visible = false;
    this.pnlProjected.Visible = false;
    this.pnlUnkown.Visible = false;
    this.pnlCustom.Visible = false;
    this.txtCustom.ScrollBars = ScrollBars.Both;
    // WKT is the default custom mode. The Enter handlers switch the mode when the user focuses
    // either text box.
    this.optWKT.Checked = true;
    this.txtEPSG.Enter += new EventHandler( this.txtEPSG_Enter );
    this.txtEPSG.KeyPress += new KeyPressEventHandler( AppHelpers.HandleIntegerKeyPress );
    this.txtCustom.Enter += new EventHandler( this.txtCustom_Enter );
    this.lstItems.AddItems( FormCS.GetItemCaptions() );
    this.lstItems.SelectedIndexChanged += new EventHandler( this.lstItems_SelectedIndexChanged );
    this.cmbProjected.SelectedIndexChanged += new EventHandler( this.cmbProjected_SelectedIndexChanged );
    this.cmbGeographic.SelectedIndexChanged += new EventHandler( this.cmbGeographic_SelectedIndexChanged );
    this.optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString( "2059" );
    this.optionsPopupCommand.Properties.TooltipText = Localizer2.GetLocalizedString( "2060" );
    this.pageCommandOne.Properties.Text = Localizer2.GetLocalizedString( "1163" );
    this.pageCommandOne.Properties.TooltipText = Localizer2.GetLocalizedString( "2061" );
    this.optionsPopupCommand.Click += new CommandEventHandler( this.optionsPopupCommand_Click );
    this.pageCommandOne.Click += new CommandEventHandler( this.pageCommandOne_Click );
    this.FormClosing += new FormClosingEventHandler( this.FormCS_FormClosing );
    this.Load += new EventHandler( this.FormCS_Load );
    AppHelpers.ResizeCheckAndRadioButtons( ( Control ) this );
    AppHelpers.ResizeCheckAndRadioButtons( ( Control ) this.pnlCustom );
    this.pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString( "111" );
    this.pageCommandTwo.Properties.TooltipHeading = false;
    // The tooltip heading is turned off, so the command text is placed in bold at the top of the
    // tooltip body instead.
    this.pageCommandTwo.Properties.TooltipText = string.Format( "<b>{0}</b><br/><br/>", ( object ) this.pageCommandTwo.Properties.Text ) + Localizer2.GetLocalizedString( "2062" );
    this.pageCommandTwo.Properties.ImageInfo.Image = ( Image ) PCSWMM.Properties.Resources.renameProject16;
    this.pageCommandTwo.Click += new CommandEventHandler( this.pageCommandTwo_Click );
    this.barRecent.Commands.Add( (NCommand) this.pageCommandTwo );
    this.pageCommandThree.Properties.Text = Localizer2.GetLocalizedString( "244" );
    this.pageCommandThree.Properties.TooltipHeading = false;
    this.pageCommandThree.Properties.TooltipText = string.Format( "<b>{0}</b><br/><br/>", ( object ) this.pageCommandThree.Properties.Text ) + Localizer2.GetLocalizedString( "2063" );
    this.pageCommandThree.Properties.ImageInfo.Image = ( Image ) PCSWMM.Properties.Resources._16_deleteShape;
    this.pageCommandThree.Click += new CommandEventHandler( this.pageCommandThree_Click );
    this.barRecent.Commands.Add( (NCommand) this.pageCommandThree );
    this.lstRecent.SelectedIndexChanged += new EventHandler( this.lstRecent_SelectedIndexChanged );
    this.lstRecent.Sorted = false;
    this.lstRecent.SelectionMode = SelectionMode.One;
    this.lstGeographic.SetRowHeight( LayoutHelpers.ButtonHeight );
    this.lstProjected.SetRowHeight( LayoutHelpers.ButtonHeight );
    this.lstItems.ItemHeight = LayoutHelpers.RowHeight;
    this.lstRecent.ShowFocusRect = false;
    // Combining with "Projections\\" keeps a trailing separator on the folder path, which the
    // later string concatenations rely on.
    this.projectionsFolder = Path.Combine( AppHelpers.GetAppDataDirectory(), "Projections\\" );
    if ( !Directory.Exists( this.projectionsFolder ) )
      Directory.CreateDirectory( this.projectionsFolder );
    // The order of these items fixes the indexes used by the switch below: Undefined 0, Foot 1,
    // Meter 2, DegreeDecimal 3.
    this.cmbMapunits.Items.Add(  (object) "Undefined" );
    this.cmbMapunits.Items.Add( (object) "Foot" );
    this.cmbMapunits.Items.Add(  (object) "Meter" );
    this.cmbMapunits.Items.Add(  (object) "DegreeDecimal" );
    // Units are preset only for a SWMM or EPANET engine with an active project. Otherwise the
    // combo is disabled, and btnOK_Click then skips its units check.
    if ( ( this.formMain.IsSwmmEngine() || this.formMain.IsEpanetEngine() ) && this.formMain.GetActiveProject() != null )
    {
      switch ( this.formMain.GetActiveProject().MapDimension.Units )
      {
        case FieldCatalog.MapUnitKind.Foot:
          this.cmbMapunits.SelectedIndex = 1;
          break;
        case FieldCatalog.MapUnitKind.Meter:
          this.cmbMapunits.SelectedIndex = 2;
          break;
        case FieldCatalog.MapUnitKind.DegreeDecimal:
          this.cmbMapunits.SelectedIndex = 3;
          break;
        default:
          this.cmbMapunits.SelectedIndex = 0;
          break;
      }
    }
    else
      this.cmbMapunits.Enabled = false;
    // Fills both custom inputs from the initial system so the custom page opens with its WKT and
    // EPSG code.
    if ( this.selectedSystem == null )
    {
      this.txtCustom.Text = ( string ) null;
      this.txtEPSG.Text = ( string ) null;
    }
    else
    {
      this.txtCustom.Text = this.selectedSystem.PrettyWKT;
      this.txtEPSG.Text = this.selectedSystem.EPSG.ToString();
    }
    // Without the all-layers option, the dialog uses a different title and prompt.
    this.chkAllLayers.Visible = showAllLayers;
    if ( !showAllLayers )
    {
      this.Text = Localizer2.GetLocalizedString( "2064" );
      this.lblUnits.Text = Localizer2.GetLocalizedString( "2065" );
    }
    // For a projected or geographic system the title becomes "title: description (EPSG)"; for EPSG
    // 32617 the suffix is " (32617)". Any other system shows the unknown-page caption instead of a
    // description.
    this.Text += ": ";
    if ( CoordinateHelper.IsProjectedOrGeographic( this.selectedSystem ) )
      this.Text += this.formMain.GetCsDescription( this.selectedSystem );
    else
      this.Text += FormCS.GetItemCaptions()[4];
    if ( CoordinateHelper.IsProjectedOrGeographic( this.selectedSystem ) )
    {
      FormCS formCs = this;
      string text = this.Text;
      string str = " (";
      int num = this.selectedSystem.EPSG;
      string newValue = num.ToString();
      string str1 = str + newValue + ")";
      formCs.Text = text + str1;
    }
    else if ( showAllLayers && this.formMain.IsSwmmEngine() && !string.IsNullOrEmpty( this.cmbMapunits.Text ) )
      this.Text = this.Text + " (" + this.cmbMapunits.Text + ")";
    LayoutHelpers.AlignAboveRight( this.barRecent, (Control) this.lstRecent );
    LayoutHelpers.AlignAboveRight( this.barCustom, (Control) this.txtCustom );
  }

  /// <summary>
  /// Creates and lays out every control. The constructor later replaces the page panels' spread-out
  /// locations and the large ClientSize set here.
  /// </summary>
  private void InitializeComponent()
  {
    this.btnOK = new NButton();
    this.btnCancel = new NButton();
    this.btnAdvanced = new NButton();
    this.lblUnits = new Label();
    this.chkAllLayers = new NCheckBox();
    this.lstItems = new ThemedListBox();
    this.pnlProjected = new Panel();
    this.btnFind = new NButton();
    this.lstProjected = new ItemGrid();
    this.tColumn2 = new SerializableTextColumn();
    this.cmbProjected = new ComboBoxWithDefaultText();
    this.label8 = new Label();
    this.label7 = new Label();
    this.pnlGeographic = new Panel();
    this.cmbGeographic = new ComboBoxWithDefaultText();
    this.label1 = new Label();
    this.label2 = new Label();
    this.lstGeographic = new ItemGrid();
    this.tColumn1 = new SerializableTextColumn();
    this.pnlUnkown = new Panel();
    this.cmbMapunits = new ComboBoxWithDefaultText();
    this.label3 = new Label();
    this.pnlCustom = new Panel();
    this.txtCustom = new CaptionTextBox();
    this.barCustom = new StyledToolbar();
    this.optionsPopupCommand = new NCommand();
    this.pageCommandOne = new NCommand();
    this.txtEPSG = new CaptionTextBox();
    this.optEPSG = new NRadioButton();
    this.optWKT = new NRadioButton();
    this.pnlRecent = new Panel();
    this.lstRecent = new ThemedListBox();
    this.barRecent = new StyledToolbar();
    this.pageCommandTwo = new NCommand();
    this.pageCommandThree = new NCommand();
    this.label4 = new Label();
    this.pnlProjected.SuspendLayout();
    ( (ISupportInitialize) this.lstProjected ).BeginInit();
    this.pnlGeographic.SuspendLayout();
    ( (ISupportInitialize) this.lstGeographic ).BeginInit();
    this.pnlUnkown.SuspendLayout();
    this.pnlCustom.SuspendLayout();
    this.pnlRecent.SuspendLayout();
    this.SuspendLayout();
    this.btnOK.Location = new Point( 445, 382 );
    this.btnOK.Name = "btnOK";
    this.btnOK.Size = new Size( 75, 23 );
    this.btnOK.TabIndex = 8;
    this.btnOK.Text = "&OK";
    this.btnOK.UseVisualStyleBackColor = false;
    this.btnOK.Click += new EventHandler( this.btnOK_Click );
    this.btnCancel.DialogResult = DialogResult.Cancel;
    this.btnCancel.Location = new Point( 526, 382 );
    this.btnCancel.Name = "btnCancel";
    this.btnCancel.Size = new Size( 75, 23 );
    this.btnCancel.TabIndex = 9;
    this.btnCancel.Text = "&Cancel";
    this.btnCancel.UseVisualStyleBackColor = false;
    this.btnCancel.Click += new EventHandler( this.btnCancel_Click );
    this.btnAdvanced.Location = new Point( 20, 339 );
    this.btnAdvanced.Name = "btnAdvanced";
    this.btnAdvanced.Size = new Size( 87, 23 );
    this.btnAdvanced.TabIndex = 8;
    this.btnAdvanced.Text = "Advanced...";
    this.btnAdvanced.Click += new EventHandler( this.btnAdvanced_Click );
    this.lblUnits.AutoSize = true;
    this.lblUnits.Location = new Point( 12, 10 );
    this.lblUnits.Name = "lblUnits";
    this.lblUnits.Size = new Size( 151, 13 );
    this.lblUnits.TabIndex = 114;
    this.lblUnits.Text = "Select map coordinate system:";
    this.chkAllLayers.ButtonProperties.BorderOffset = 2;
    this.chkAllLayers.Location = new Point( 15, 382 );
    this.chkAllLayers.Name = "chkAllLayers";
    this.chkAllLayers.Size = new Size( 259, 17 );
    this.chkAllLayers.TabIndex = 2;
    this.chkAllLayers.Text = "Apply to all layers";
    this.lstItems.CheckBoxDataMember = "";
    this.lstItems.IntegralHeight = false;
    this.lstItems.Location = new Point( 15, 25 );
    this.lstItems.Name = "lstItems";
    this.lstItems.Size = new Size( 218, 345 );
    this.lstItems.TabIndex = 1;
    this.pnlProjected.Controls.Add( ( Control ) this.btnFind );
    this.pnlProjected.Controls.Add( ( Control ) this.lstProjected );
    this.pnlProjected.Controls.Add( ( Control ) this.cmbProjected );
    this.pnlProjected.Controls.Add( ( Control ) this.label8 );
    this.pnlProjected.Controls.Add( ( Control ) this.label7 );
    this.pnlProjected.Location = new Point( 239, 8 );
    this.pnlProjected.Name = "pnlProjected";
    this.pnlProjected.Size = new Size( 367, 371 );
    this.pnlProjected.TabIndex = 118;
    this.btnFind.Location = new Point( 184, 16 );
    this.btnFind.Name = "btnFind";
    this.btnFind.Size = new Size( 75, 23 );
    this.btnFind.TabIndex = 4;
    this.btnFind.Text = "Find";
    this.btnFind.Click += new EventHandler( this.btnFind_Click );
    this.lstProjected.AllowUserToAddRows = false;
    this.lstProjected.AllowUserToDeleteRows = false;
    this.lstProjected.AllowUserToResizeColumns = false;
    this.lstProjected.AllowUserToResizeRows = false;
    this.lstProjected.BackgroundColor = Color.White;
    this.lstProjected.CausesValidation = false;
    this.lstProjected.ColumnHeadersVisible = false;
    this.lstProjected.GetColumnCollection().AddRange( new DataGridViewColumn[1]
    {
      (DataGridViewColumn) this.tColumn2
    } );
    this.lstProjected.GridColor = Color.White;
    this.lstProjected.SetRowHeight( 22 );
    this.lstProjected.Location = new Point( 3, 56 );
    this.lstProjected.Name = "lstProjected";
    this.lstProjected.ReadOnly = true;
    this.lstProjected.RowHeadersVisible = false;
    this.lstProjected.ScrollBars = ScrollBars.Vertical;
    this.lstProjected.SetSelectedRow( -1);
    this.lstProjected.SelectionMode = DataGridViewSelectionMode.CellSelect;
    this.lstProjected.SetSingleSelection( true );
    this.lstProjected.Size = new Size( 359, 306 );
    this.lstProjected.TabIndex = 5;
    this.tColumn2.HeaderText = "Name";
    this.tColumn2.Name = "tColumn2";
    this.tColumn2.ReadOnly = true;
    this.tColumn2.Width = 359;
    this.cmbProjected.DefaultText = ( string ) null;
    this.cmbProjected.Editable = true;
    this.cmbProjected.ListProperties.CheckBoxDataMember = "";
    this.cmbProjected.ListProperties.DataSource = ( object ) null;
    this.cmbProjected.ListProperties.DisplayMember = "";
    this.cmbProjected.Location = new Point( 3, 17 );
    this.cmbProjected.Name = "cmbProjected";
    this.cmbProjected.SetDropDownOffset( 0);
    this.cmbProjected.Size = new Size( 175, 20 );
    this.cmbProjected.TabIndex = 3;
    this.label8.AutoSize = true;
    this.label8.Location = new Point( 0, 2 );
    this.label8.Name = "label8";
    this.label8.Size = new Size( 32, 13 );
    this.label8.TabIndex = 52;
    this.label8.Text = "Filter:";
    this.label7.AutoSize = true;
    this.label7.Location = new Point( 0, 40 );
    this.label7.Name = "label7";
    this.label7.Size = new Size( 128, 13 );
    this.label7.TabIndex = 44;
    this.label7.Text = "Choose projected system:";
    this.pnlGeographic.Controls.Add( ( Control ) this.cmbGeographic );
    this.pnlGeographic.Controls.Add( ( Control ) this.label1 );
    this.pnlGeographic.Controls.Add( ( Control ) this.label2 );
    this.pnlGeographic.Controls.Add( ( Control ) this.lstGeographic );
    this.pnlGeographic.Location = new Point( 655, 28 );
    this.pnlGeographic.Name = "pnlGeographic";
    this.pnlGeographic.Size = new Size( 367, 371 );
    this.pnlGeographic.TabIndex = 119;
    this.cmbGeographic.DefaultText = ( string ) null;
    this.cmbGeographic.ListProperties.CheckBoxDataMember = "";
    this.cmbGeographic.ListProperties.DataSource = ( object ) null;
    this.cmbGeographic.ListProperties.DisplayMember = "";
    this.cmbGeographic.Location = new Point( 3, 17 );
    this.cmbGeographic.Name = "cmbGeographic";
    this.cmbGeographic.SetDropDownOffset( 0);
    this.cmbGeographic.Size = new Size( 175, 20 );
    this.cmbGeographic.TabIndex = 3;
    this.label1.AutoSize = true;
    this.label1.Location = new Point( 0, 2 );
    this.label1.Name = "label1";
    this.label1.Size = new Size( 32, 13 );
    this.label1.TabIndex = 52;
    this.label1.Text = "Filter:";
    this.label2.AutoSize = true;
    this.label2.Location = new Point( 0, 40 );
    this.label2.Name = "label2";
    this.label2.Size = new Size( 137, 13 );
    this.label2.TabIndex = 44;
    this.label2.Text = "Choose geographic system:";
    this.lstGeographic.AllowUserToAddRows = false;
    this.lstGeographic.AllowUserToDeleteRows = false;
    this.lstGeographic.AllowUserToResizeColumns = false;
    this.lstGeographic.AllowUserToResizeRows = false;
    this.lstGeographic.BackgroundColor = Color.White;
    this.lstGeographic.ColumnHeadersVisible = false;
    this.lstGeographic.GetColumnCollection().AddRange( new DataGridViewColumn[1]
    {
      (DataGridViewColumn) this.tColumn1
    } );
    this.lstGeographic.GridColor = Color.White;
    this.lstGeographic.SetRowHeight( 22 );
    this.lstGeographic.Location = new Point( 3, 56 );
    this.lstGeographic.Name = "lstGeographic";
    this.lstGeographic.ReadOnly = true;
    this.lstGeographic.RowHeadersVisible = false;
    this.lstGeographic.ScrollBars = ScrollBars.Vertical;
    this.lstGeographic.SetSelectedRow( -1);
    this.lstGeographic.SelectionMode = DataGridViewSelectionMode.CellSelect;
    this.lstGeographic.SetSingleSelection( true );
    this.lstGeographic.Size = new Size( 359, 306 );
    this.lstGeographic.TabIndex = 4;
    this.tColumn1.HeaderText = "Name";
    this.tColumn1.Name = "tColumn1";
    this.tColumn1.ReadOnly = true;
    this.tColumn1.Width = 359;
    this.pnlUnkown.Controls.Add( ( Control ) this.cmbMapunits );
    this.pnlUnkown.Controls.Add( ( Control ) this.label3 );
    this.pnlUnkown.Location = new Point( 680, 434 );
    this.pnlUnkown.Name = "pnlUnkown";
    this.pnlUnkown.Size = new Size( 267, 100 );
    this.pnlUnkown.TabIndex = 120;
    this.cmbMapunits.DefaultText = ( string ) null;
    this.cmbMapunits.ListProperties.CheckBoxDataMember = "";
    this.cmbMapunits.ListProperties.DataSource = ( object ) null;
    this.cmbMapunits.ListProperties.DisplayMember = "";
    this.cmbMapunits.Location = new Point( 3, 17 );
    this.cmbMapunits.Name = "cmbMapunits";
    this.cmbMapunits.SetDropDownOffset( 0);
    this.cmbMapunits.Size = new Size( 256, 20 );
    this.cmbMapunits.TabIndex = 3;
    this.label3.AutoSize = true;
    this.label3.Location = new Point( 0, 2 );
    this.label3.Name = "label3";
    this.label3.Size = new Size( 56, 13 );
    this.label3.TabIndex = 52;
    this.label3.Text = "Map units:";
    this.pnlCustom.Controls.Add( ( Control ) this.txtCustom );
    this.pnlCustom.Controls.Add( ( Control ) this.barCustom );
    this.pnlCustom.Controls.Add( ( Control ) this.txtEPSG );
    this.pnlCustom.Controls.Add( ( Control ) this.optEPSG );
    this.pnlCustom.Controls.Add( ( Control ) this.btnAdvanced );
    this.pnlCustom.Controls.Add( ( Control ) this.optWKT );
    this.pnlCustom.Location = new Point( 956, 8 );
    this.pnlCustom.Name = "pnlCustom";
    this.pnlCustom.Size = new Size( 367, 371 );
    this.pnlCustom.TabIndex = 121;
    this.txtCustom.Caption = ( string ) null;
    this.txtCustom.SetPasteFilterEnabled( false );
    this.txtCustom.Location = new Point( 20, 56 );
    this.txtCustom.Multiline = true;
    this.txtCustom.Name = "txtCustom";
    this.txtCustom.Size = new Size( 342, 277 );
    this.txtCustom.TabIndex = 5;
    this.barCustom.BackgroundType = BackgroundType.Linear;
    this.barCustom.Commands.AddRange( new NCommand[2]
    {
      this.optionsPopupCommand,
      this.pageCommandOne
    } );
    this.barCustom.HasGripper = false;
    this.barCustom.Location = new Point( 314, 31 );
    this.barCustom.Name = "barCustom";
    this.barCustom.Size = new Size( 48, 26 );
    this.barCustom.Text = "nToolbar1";
    this.optionsPopupCommand.Properties.ImageInfo.Image = ( Image ) PCSWMM.Properties.Resources._16_openProject;
    this.pageCommandOne.Properties.ImageInfo.Image = ( Image ) PCSWMM.Properties.Resources._16_save;
    this.txtEPSG.Caption = ( string ) null;
    this.txtEPSG.SetPasteFilterEnabled( false );
    this.txtEPSG.Location = new Point( 20, 19 );
    this.txtEPSG.Name = "txtEPSG";
    this.txtEPSG.Size = new Size( 100, 18 );
    this.txtEPSG.TabIndex = 55;
    this.optEPSG.ButtonProperties.BorderOffset = 2;
    this.optEPSG.Location = new Point( 3, 2 );
    this.optEPSG.Name = "optEPSG";
    this.optEPSG.Size = new Size( 104, 17 );
    this.optEPSG.TabIndex = 53;
    this.optEPSG.Text = "EPSG";
    this.optWKT.ButtonProperties.BorderOffset = 2;
    this.optWKT.Location = new Point( 3, 40 );
    this.optWKT.Name = "optWKT";
    this.optWKT.Size = new Size( 104, 17 );
    this.optWKT.TabIndex = 54;
    this.optWKT.Text = "Well Known Text";
    this.pnlRecent.Controls.Add( ( Control ) this.lstRecent );
    this.pnlRecent.Controls.Add( ( Control ) this.barRecent );
    this.pnlRecent.Controls.Add( ( Control ) this.label4 );
    this.pnlRecent.Location = new Point( 1329, 8 );
    this.pnlRecent.Name = "pnlRecent";
    this.pnlRecent.Size = new Size( 367, 378 );
    this.pnlRecent.TabIndex = 122;
    this.lstRecent.CausesValidation = false;
    this.lstRecent.CheckBoxDataMember = "";
    this.lstRecent.IntegralHeight = false;
    this.lstRecent.Location = new Point( 3, 25 );
    this.lstRecent.Name = "lstRecent";
    this.lstRecent.Size = new Size( 359, 345 );
    this.lstRecent.Sorted = true;
    this.lstRecent.TabIndex = 54;
    this.barRecent.BackgroundType = BackgroundType.Linear;
    this.barRecent.Commands.AddRange( new NCommand[2]
    {
      this.pageCommandTwo,
      this.pageCommandThree
    } );
    this.barRecent.HasGripper = false;
    this.barRecent.Location = new Point( 314, 1 );
    this.barRecent.Name = "barRecent";
    this.barRecent.Size = new Size( 48, 26 );
    this.barRecent.Text = "nToolbar1";
    this.pageCommandTwo.Properties.ImageInfo.Image = ( Image ) PCSWMM.Properties.Resources._16_openProject;
    this.pageCommandThree.Properties.ImageInfo.Image = ( Image ) PCSWMM.Properties.Resources._16_save;
    this.label4.AutoSize = true;
    this.label4.Location = new Point( 3, 10 );
    this.label4.Name = "label4";
    this.label4.Size = new Size( 85, 13 );
    this.label4.TabIndex = 53;
    this.label4.Text = "Recent systems:";
    this.AutoScaleDimensions = new SizeF( 6f, 13f );
    this.AutoScaleMode = AutoScaleMode.Font;
    this.CancelButton = (IButtonControl) this.btnCancel;
    this.ClientSize = new Size( 1696, 567 );
    this.Controls.Add( (Control) this.pnlRecent );
    this.Controls.Add( (Control) this.pnlCustom );
    this.Controls.Add( (Control) this.chkAllLayers );
    this.Controls.Add( (Control) this.pnlUnkown );
    this.Controls.Add( (Control) this.pnlGeographic );
    this.Controls.Add( (Control) this.pnlProjected );
    this.Controls.Add( (Control) this.lstItems );
    this.Controls.Add( (Control) this.lblUnits );
    this.Controls.Add( (Control) this.btnOK );
    this.Controls.Add( (Control) this.btnCancel );
    this.KeyPreview = true;
    this.Name = "FormCS";
    this.Text = "Map Coordinate System";
    this.KeyPress += new KeyPressEventHandler( this.FormCS_KeyPress );
    this.pnlProjected.ResumeLayout( false );
    this.pnlProjected.PerformLayout();
    ( (ISupportInitialize) this.lstProjected ).EndInit();
    this.pnlGeographic.ResumeLayout( false );
    this.pnlGeographic.PerformLayout();
    ( (ISupportInitialize) this.lstGeographic ).EndInit();
    this.pnlUnkown.ResumeLayout( false );
    this.pnlUnkown.PerformLayout();
    this.pnlCustom.ResumeLayout( false );
    this.pnlCustom.PerformLayout();
    this.pnlRecent.ResumeLayout( false );
    this.pnlRecent.PerformLayout();
    this.ResumeLayout( false );
    this.PerformLayout();
  }

  /// <summary>
  /// After scaling, this keeps the OK button 12 px above the bottom edge. Example: height 420 with
  /// a 23-px button at Y 382 gives 420-12-23 = 385, not 382, so the height becomes 382+23+12 = 417.
  /// </summary>
  private void FormCS_Load( object sender, EventArgs e )
  {
    int num = this.ClientSize.Height - 12 - this.btnOK.Height;
    if ( num == this.btnOK.Location.Y )
      return;
    int bottom = this.btnOK.Bounds.Bottom;
    this.ClientSize = new Size( this.ClientSize.Width, bottom + 12 );
  }

  /// <summary>
  /// Every close other than a successful OK, including Cancel, Escape and the title-bar button,
  /// ends as Cancel.
  /// </summary>
  private void FormCS_FormClosing( object sender, FormClosingEventArgs e )
  {
    this.DialogResult = this.accepted ? DialogResult.OK : DialogResult.Cancel;
  }

  /// <summary>
  /// KeyPreview routes every key here first. Enter in the projected filter's edit box runs Find;
  /// anywhere else it runs OK, unless FilterProjected ran less than 0.01 s earlier.
  /// </summary>
  private void FormCS_KeyPress( object sender, KeyPressEventArgs e )
  {
    if ( e.KeyChar != '\r' )
      return;
    TimeSpan timeSpan = DateTime.Now - this.timeArray;
    if ( this.cmbProjected.EditControl.Focused )
      this.btnFind_Click( ( object ) null, ( EventArgs ) null );
    else
    {
      if ( timeSpan.TotalSeconds <= 0.01 )
        return;
      this.btnOK_Click( ( object ) null, ( EventArgs ) null );
    }
  }

  /// <summary>
  /// The catalogues are loaded after the form is shown, and Refresh paints the dialog before this
  /// slow work starts.
  /// </summary>
  private void FormCS_Shown( object sender, EventArgs e )
  {
    try
    {
      this.Refresh();
      // Only entries that are projected systems are kept; any other kind of catalogue object is
      // skipped.
      TGIS_CSProjectedCoordinateSystemList coordinateSystemList1 = new TGIS_CSProjectedCoordinateSystemList();
      int num1 = coordinateSystemList1.Count();
      List<TGIS_CSProjectedCoordinateSystem> coordinateSystemList2 = new List<TGIS_CSProjectedCoordinateSystem>();
      for ( int index = 0; index < num1; ++index )
      {
        if ( coordinateSystemList1.get_WKTObject( index ) is TGIS_CSProjectedCoordinateSystem coordinateSystemObject )
          coordinateSystemList2.Add( coordinateSystemObject );
      }
      this.projectedSystems = coordinateSystemList2.ToArray();
      TGIS_CSGeographicCoordinateSystemList coordinateSystemList3 = new TGIS_CSGeographicCoordinateSystemList();
      int num2 = coordinateSystemList3.Count();
      List<TGIS_CSGeographicCoordinateSystem> coordinateSystemList4 = new List<TGIS_CSGeographicCoordinateSystem>();
      for ( int index = 0; index < num2; ++index )
      {
        if ( coordinateSystemList3.get_WKTObject( index ) is TGIS_CSGeographicCoordinateSystem coordinateSystemObject )
          coordinateSystemList4.Add( coordinateSystemObject );
      }
      this.geographicSystems = coordinateSystemList4.ToArray();
      // Both catalogue arrays must be assigned before the combos get an index, because setting
      // SelectedIndex raises the handler that filters them.
      this.cmbProjected.AddItems( (object[]) FormCS.projectedFilters );
      this.cmbProjected.DropDownItems = FormCS.projectedFilters.Length;
      // An editable combo can report -1 when text was typed, and OK may have saved that value; it
      // is reset to the "all" entry.
      if ( FormCS.projectedFilterIndex < 0 )
        FormCS.projectedFilterIndex = 0;
      this.cmbProjected.SelectedIndex = FormCS.projectedFilterIndex;
      this.cmbGeographic.AddItems( (object[]) FormCS.geographicFilters );
      this.cmbGeographic.SelectedIndex = FormCS.geographicFilterIndex;
      // Builds the recent list in order: files in saved order, then the systems of open layers and
      // the viewer, then the initial system through AddToRecent.
      List<string> list = this.GetOrderedNames();
      Dictionary<int, int> dictionary = this.LoadRecentSystems( list );
      this.AddLayerSystems( dictionary );
      bool flag = false;
      this.AddToRecent( this.selectedSystem, true );
      int index1;
      // Looks for the initial system in the recent list by EPSG code.
      for ( index1 = 0; index1 < this.lstRecent.Items.Count; ++index1 )
      {
        if ( this.selectedSystem != null && ( ( TGIS_CSCoordinateSystem ) this.lstRecent.Items[index1].Tag ).EPSG == this.selectedSystem.EPSG )
          break;
      }
      if ( index1 < this.lstRecent.Items.Count )
        this.lstRecent.SelectedIndex = index1;
      // If the initial system is in the recent list, the recent page opens. Otherwise the
      // projected or geographic page opens and the row with the same EPSG is looked up among the
      // rows left after the restored filter.
      if ( index1 < this.lstRecent.Items.Count )
      {
        this.lstItems.SelectedIndex = 0;
        flag = false;
      }
      else if ( this.selectedSystem is TGIS_CSProjectedCoordinateSystem )
      {
        this.lstItems.SelectedIndex = 1;
        for ( index1 = 0; index1 < this.lstProjected.Items.GetCount(); ++index1 )
        {
          if ( ( ( TGIS_CSAbstract ) ( TGIS_CSCoordinateSystem ) this.lstProjected.Items.GetItem( index1 ).Value ).EPSG == this.selectedSystem.EPSG )
            break;
        }
        if ( index1 < this.lstProjected.Items.GetCount() )
          this.lstProjected.SetSelectedRow( index1 );
        // When no row matches, for example because the saved filter hides the system, the flag
        // sends the user to the custom page. That page already shows the system's WKT.
        flag = index1 >= this.lstProjected.Items.GetCount();
      }
      else if ( this.selectedSystem is TGIS_CSGeographicCoordinateSystem )
      {
        this.lstItems.SelectedIndex = 2;
        for ( index1 = 0; index1 < this.lstGeographic.Items.GetCount(); ++index1 )
        {
          if ( ( ( TGIS_CSAbstract ) ( TGIS_CSCoordinateSystem ) this.lstGeographic.Items.GetItem( index1 ).Value ).EPSG == this.selectedSystem.EPSG )
            break;
        }
        if ( index1 < this.lstGeographic.Items.GetCount() )
          this.lstGeographic.SetSelectedRow( index1 );
        flag = index1 >= this.lstGeographic.Items.GetCount();
      }
      else
      {
        // Reached when there is no projected or geographic initial system.
        if ( this.lstItems.Items.Count > 0 )
          this.lstItems.SelectedIndex = 0;
        else
          this.lstItems.SelectedIndex = 4;
        flag = false;
      }
      if ( !flag )
        return;
      this.lstItems.SelectedIndex = 3;
    }
    catch ( Exception ex )
    {
      AppHelpers.ShowErrorDialog( ex, null );
    }
  }

  /// <summary>
  /// Adds each projected or geographic layer or viewer system whose EPSG is not yet listed,
  /// inserting it at the top of the list under its description. Each added code goes into
  /// knownCodes so that two layers sharing a code add one entry. Nothing here is written to disk.
  /// </summary>
  private void AddLayerSystems( Dictionary<int, int> knownCodes )
  {
    foreach ( TGIS_CSCoordinateSystem coordinateSystem in this.GetLayerSystems() )
    {
      if ( coordinateSystem != null && CoordinateHelper.IsProjectedOrGeographic( coordinateSystem ) && !knownCodes.ContainsKey( coordinateSystem.EPSG ) )
      {
        knownCodes.Add( coordinateSystem.EPSG, 8 );
        NListBoxItem nlistBoxItem = new NListBoxItem();
        nlistBoxItem.Text = coordinateSystem.Description;
        nlistBoxItem.Tag = ( object ) coordinateSystem;
        this.lstRecent.Items.Insert( 0, nlistBoxItem );
      }
    }
  }

  /// <summary>
  /// May contain null entries for layers without a CS. The viewer's own system is appended last, so
  /// AddLayerSystems inserts it at the very top.
  /// </summary>
  private List<TGIS_CSCoordinateSystem> GetLayerSystems()
  {
    List<TGIS_CSCoordinateSystem> coordinateSystemList = new List<TGIS_CSCoordinateSystem>();
    for ( int index = 0; index < this.formMain.GisViewer.Items.Count; ++index )
    {
      if ( this.formMain.GisViewer.Items.get_Items( index ) is TGIS_Layer tgisLayer )
        coordinateSystemList.Add( tgisLayer.CS );
    }
    coordinateSystemList.Add( this.formMain.GisViewer.CS );
    return coordinateSystemList;
  }

  /// <summary>
  /// True when no catalogue entry of the same kind shares the system's EPSG code, or when the code
  /// lies outside the range checked for that kind. For a projected system with EPSG 1500 found in
  /// the catalogue, 1500 &lt; 2000 gives true. Null systems and systems of any other kind give
  /// false.
  /// </summary>
  public static bool IsCustomSystem( TGIS_CSCoordinateSystem coordinateSystem )
  {
    if ( coordinateSystem != null )
    {
      int num;
      if ( coordinateSystem is TGIS_CSProjectedCoordinateSystem )
      {
        TGIS_CSProjectedCoordinateSystemList coordinateSystemList = new TGIS_CSProjectedCoordinateSystemList();
        int count = coordinateSystemList.Count();
        for ( num = 0; num < count; ++num )
        {
          if ( coordinateSystemList.get_WKTObject( num ) is TGIS_CSProjectedCoordinateSystem coordinateSystemObject && coordinateSystemObject.EPSG == coordinateSystem.EPSG )
            break;
        }
        if ( num >= count )
          return true;
        return coordinateSystem.EPSG < 2000 || coordinateSystem.EPSG > 902001;
      }
      if ( coordinateSystem is TGIS_CSGeographicCoordinateSystem )
      {
        TGIS_CSGeographicCoordinateSystemList coordinateSystemList = new TGIS_CSGeographicCoordinateSystemList();
        int count = coordinateSystemList.Count();
        for ( num = 0; num < count; ++num )
        {
          if ( coordinateSystemList.get_WKTObject( num ) is TGIS_CSGeographicCoordinateSystem coordinateSystemObject && coordinateSystemObject.EPSG == coordinateSystem.EPSG )
            break;
        }
        if ( num >= count )
          return true;
        return coordinateSystem.EPSG < 3819 || coordinateSystem.EPSG > 104106;
      }
    }
    return false;
  }

  /// <summary>
  /// Opens the library's coordinate system dialog on the current system. On OK it replaces
  /// selectedSystem and refreshes both custom inputs, but the page does not change.
  /// </summary>
  private void btnAdvanced_Click( object sender, EventArgs e )
  {
    try
    {
      TGIS_ControlCSSystem controlCsSystem = new TGIS_ControlCSSystem();
      if ( controlCsSystem.Execute( this.selectedSystem, (TGIS_HelpEvent) null ) != DialogResult.OK )
        return;
      this.selectedSystem = controlCsSystem.CS;
      if ( this.selectedSystem == null )
      {
        this.txtCustom.Text = string.Empty;
        this.txtEPSG.Text = string.Empty;
      }
      else
      {
        this.txtCustom.Text = this.selectedSystem.PrettyWKT;
        this.txtEPSG.Text = this.selectedSystem.EPSG.ToString();
      }
    }
    catch ( Exception ex )
    {
      AppHelpers.ShowErrorDialog( ex, null );
    }
  }

  /// <summary>
  /// Units are taken from the projected system's unit WKT. A trimmed, case-insensitive "Meter"
  /// gives Meter, any text containing "foot" in any case gives Foot, and other units keep the
  /// default. Geographic systems give DegreeDecimal. Errors are shown and the default is returned.
  /// </summary>
  internal static FieldCatalog.MapUnitKind GetMapUnits( TGIS_CSCoordinateSystem coordinateSystem, FieldCatalog.MapUnitKind defaultUnits = FieldCatalog.MapUnitKind.Undefined )
  {
    FieldCatalog.MapUnitKind units = defaultUnits;
    try
    {
      if ( coordinateSystem != null )
      {
        if ( coordinateSystem is TGIS_CSProjectedCoordinateSystem coordinateSystemSystem )
        {
          string wkt = coordinateSystemSystem.Units.WKT;
          if ( AppHelpers.EqualsIgnoreCaseTrimmed( wkt, "Meter" ) )
            units = FieldCatalog.MapUnitKind.Meter;
          else if ( wkt.IndexOf( "Foot", StringComparison.InvariantCultureIgnoreCase ) >= 0 )
            units = FieldCatalog.MapUnitKind.Foot;
        }
        else if ( coordinateSystem is TGIS_CSGeographicCoordinateSystem )
          units = FieldCatalog.MapUnitKind.DegreeDecimal;
      }
    }
    catch ( Exception ex )
    {
      AppHelpers.ShowErrorDialog( ex, null );
    }
    return units;
  }

  /// <summary>
  /// Resolves the active page into selectedSystem and units. Each validation failure shows a
  /// message, focuses the control at fault and returns with the dialog still open.
  /// </summary>
  private void btnOK_Click( object sender, EventArgs e )
  {
    FieldCatalog.MapUnitKind mapDimensionUnits = FieldCatalog.MapUnitKind.Undefined;
    try
    {
      if ( this.lstItems.SelectedIndex == 0 )
      {
        if ( this.lstRecent.SelectedIndex < 0 )
        {
          FormMessage.ShowTextWithIcon( Localizer2.GetLocalizedString( "2066" ), MessageBoxIcon.Hand );
          this.lstRecent.Focus();
          return;
        }
        NListBoxItem nlistBoxItem = this.lstRecent.Items[this.lstRecent.SelectedIndex];
        // Remembers the row statically so the next opening reselects it.
        FormCS.selectedIndex = this.lstRecent.SelectedIndex;
        this.selectedSystem = ( TGIS_CSCoordinateSystem ) nlistBoxItem.Tag;
        mapDimensionUnits = FormCS.GetMapUnits( this.selectedSystem );
        // A system loaded from a file may lack an extended description; the recent entry's name is
        // used for it.
        if ( string.IsNullOrEmpty( this.selectedSystem.DescriptionEx ) )
          this.selectedSystem.DescriptionEx = nlistBoxItem.Text;
      }
      else if ( this.lstItems.SelectedIndex == 1 )
      {
        if ( this.lstProjected.GetSelectedRow() < 0 )
        {
          FormMessage.ShowTextWithIcon( Localizer2.GetLocalizedString( "2066" ), MessageBoxIcon.Hand );
          this.lstProjected.Focus();
          return;
        }
        ListItem row = this.lstProjected.Items.GetItem( this.lstProjected.GetSelectedRow() );
        this.selectedSystem = ( TGIS_CSCoordinateSystem ) row.Value;
        mapDimensionUnits = FormCS.GetMapUnits( this.selectedSystem );
        // The filter index is saved only when OK succeeds on this page.
        FormCS.projectedFilterIndex = this.cmbProjected.SelectedIndex;
      }
      else if ( this.lstItems.SelectedIndex == 2 )
      {
        if ( this.lstGeographic.GetSelectedRow() < 0 )
        {
          FormMessage.ShowTextWithIcon( Localizer2.GetLocalizedString( "2066" ), MessageBoxIcon.Hand );
          this.lstGeographic.Focus();
          return;
        }
        this.selectedSystem = ( TGIS_CSCoordinateSystem ) this.lstGeographic.Items.GetItem( this.lstGeographic.GetSelectedRow() ).Value;
        mapDimensionUnits = FieldCatalog.MapUnitKind.DegreeDecimal;
        FormCS.geographicFilterIndex = this.cmbGeographic.SelectedIndex;
      }
      else if ( this.lstItems.SelectedIndex == 4 )
      {
        // The unknown page always yields a new unknown system. Units must be chosen only while the
        // combo is enabled, and the combo's text is parsed into the unit kind.
        this.selectedSystem = ( TGIS_CSCoordinateSystem ) new TGIS_CSUnknownCoordinateSystem();
        if (this.cmbMapunits.SelectedIndex < 0 && this.cmbMapunits.Enabled)
        {
          FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2067"), MessageBoxIcon.Hand);
          this.cmbMapunits.Focus();
          return;
        }
        mapDimensionUnits = this.formMain.ParseUnit(this.cmbMapunits.Text);
      }
      else if ( this.lstItems.SelectedIndex == 3 )
      {
        int num = 0;
        if ( this.optEPSG.Checked )
        {
          if ( string.IsNullOrEmpty( this.txtEPSG.Text ) )
          {
            FormMessage.ShowTextWithIcon( Localizer2.GetLocalizedString( "2068" ), MessageBoxIcon.Hand);
            this.txtEPSG.Focus();
            return;
          }
          // Text that does not convert becomes code 0.
          num = AppHelpers.ToIntOrZero( this.txtEPSG.Text );
        }
        try
        {
          if ( this.optWKT.Checked )
          {
            this.selectedSystem = TGIS_CSFactory.ByWKT( this.txtCustom.Text);
            if ( this.selectedSystem is TGIS_CSUnknownCoordinateSystem )
            {
              FormMessage.ShowTextWithIcon( "Invalid Well Known Text.", MessageBoxIcon.Hand );
              return;
            }
          }
          else
          {
            this.selectedSystem = TGIS_CSFactory.ByEPSG( num );
            if ( this.selectedSystem is TGIS_CSUnknownCoordinateSystem )
            {
              FormMessage.ShowTextWithIcon( "Invalid EPSG code.", MessageBoxIcon.Hand );
              return;
            }
          }
        }
        catch
        {
          // Any exception from either factory call is reported as invalid WKT, including in EPSG
          // mode.
          FormMessage.ShowTextWithIcon( "Invalid Well Known Text.", MessageBoxIcon.Hand );
          return;
        }
        mapDimensionUnits = FormCS.GetMapUnits( this.selectedSystem );
      }
      this.applyToAllLayers = this.chkAllLayers.Checked;
      // Only projected or geographic results are recorded. addToList is false because the dialog
      // is closing, but the .wkt and order files are still written.
      if ( CoordinateHelper.IsProjectedOrGeographic( this.selectedSystem ) )
        this.AddToRecent( this.selectedSystem, false );
      // accepted must be set before Close, because FormCS_FormClosing reads it.
      this.accepted = true;
      this.Close();
    }
    catch ( Exception ex )
    {
      AppHelpers.ShowErrorDialog( ex, null );
    }
    finally
    {
      // Runs on every exit, including the validation returns, so selectedUnits and the main form's
      // description are updated even when the dialog stays open.
      this.selectedUnits = mapDimensionUnits;
      this.formMain.SetCsDescription( this.selectedSystem, mapDimensionUnits );
    }
  }

  private void btnCancel_Click( object sender, EventArgs e ) => this.Close();

  /// <summary>
  /// Saves the current selectedSystem, meaning the initial system or the one from the Advanced
  /// dialog, not the text in txtCustom, as a WKT file. The project title is the default file name
  /// and the chosen folder is stored in settings.
  /// </summary>
  private void pageCommandOne_Click( object sender, CommandEventArgs e )
  {
    SaveFileDialog saveFileDialog = ( SaveFileDialog ) null;
    try
    {
      saveFileDialog = new SaveFileDialog();
      saveFileDialog.Title = Localizer2.GetLocalizedString( "2069" );
      if ( this.formMain.ProjectFile != null )
        saveFileDialog.FileName = this.formMain.ProjectFile.FileTitle + ".prj";
      saveFileDialog.InitialDirectory = this.formMain.GetSettings().GetFolder( 40);
      saveFileDialog.Filter = FormCS.GetFileFilter();
      if ( saveFileDialog.ShowDialog() == DialogResult.OK )
      {
        string fileName = saveFileDialog.FileName;
        this.formMain.GetSettings().SetFolder( 40, Path.GetDirectoryName( fileName ) );
        this.selectedSystem.SaveAsWKTFile( fileName );
      }
     }
    catch ( Exception ex )
    {
      AppHelpers.ShowErrorDialog( ex, null );
    }
    finally
    {
      if ( saveFileDialog != null )
        saveFileDialog.Dispose();
      saveFileDialog = ( SaveFileDialog ) null;
    }
  }

  /// <summary>
  /// Loads a text file into txtCustom without parsing it; parsing happens only when OK runs on the
  /// custom page.
  /// </summary>
  private void optionsPopupCommand_Click( object sender, CommandEventArgs e )
  {
    OpenFileDialog openFileDialog = new OpenFileDialog();
    try
    {
      openFileDialog.InitialDirectory = this.formMain.GetSettings().GetFolder( 40);
      openFileDialog.Filter = FormCS.GetFileFilter();
      openFileDialog.Title = Localizer2.GetLocalizedString( "2070" );
      if ( openFileDialog.ShowDialog() != DialogResult.OK )
        return;
      AppHelpers.ShowWaitCursor();
      string str = openFileDialog.FileName;
      this.formMain.GetSettings().SetFolder( 40, Path.GetDirectoryName( str ) );
      this.txtCustom.Text = AppHelpers.ReadTextFile( str );
    }
    catch ( Exception ex )
    {
      AppHelpers.ShowErrorDialog( ex, null );
    }
    finally
    {
      AppHelpers.ResetCursor();
      openFileDialog.Dispose();
      openFileDialog = ( OpenFileDialog ) null;
    }
  }

  /// <summary>
  /// A negative index means the user typed text rather than picking an entry, so the list is left
  /// unchanged.
  /// </summary>
  private void cmbGeographic_SelectedIndexChanged( object sender, EventArgs e )
  {
    if ( this.cmbGeographic.SelectedIndex < 0 )
      return;
    this.FilterGeographic( this.cmbGeographic.Text );
  }

  /// <summary>
  /// Index 0 lists every geographic system. Otherwise the match is a case-sensitive substring test,
  /// so "NAD" matches "NAD83" but not "nad83".
  /// </summary>
  private void FilterGeographic( string filter )
  {
    List<ListItem> list = new List<ListItem>();
    if ( this.cmbGeographic.SelectedIndex == 0 )
    {
      for ( int index = 0; index < this.geographicSystems.Length; ++index )
        list.Add( new ListItem( ( object ) this.geographicSystems[ index ] ) );
    }
    else
    {
      for ( int index = 0; index < this.geographicSystems.Length; ++index )
      {
        if ( this.geographicSystems[ index ].Description.Contains( filter ) )
          list.Add( new ListItem( ( object ) this.geographicSystems[ index ] ) );
      }
    }
    this.lstGeographic.Items.Clear();
    this.lstGeographic.Items.AddRange( list.ToArray() );
  }

  private void cmbProjected_SelectedIndexChanged( object sender, EventArgs e )
  {
    if ( this.cmbProjected.SelectedIndex < 0 )
      return;
    this.FilterProjected( this.cmbProjected.Text );
  }

  /// <summary>
  /// Clears the grid first. With empty text and no selection, it selects the "all" entry, and the
  /// resulting SelectedIndexChanged calls back into this method to fill the grid. Typed text
  /// usually leaves SelectedIndex at -1 and takes the substring branch.
  /// </summary>
  private void FilterProjected( string filter )
  {
    List<ListItem> list = new List<ListItem>();
    this.lstProjected.Items.Clear();
    if ( string.IsNullOrEmpty( filter ) && this.cmbProjected.SelectedIndex < 0 )
    {
      this.cmbProjected.SelectedIndex = 0;
    }
    else
    {
      if ( this.cmbProjected.SelectedIndex == 0 )
      {
        for ( int index = 0; index < this.projectedSystems.Length; ++index )
          list.Add( new ListItem( ( object ) this.projectedSystems[ index ] ) );
      }
      else
      {
        for ( int index = 0; index < this.projectedSystems.Length; ++index )
        {
          // Case-insensitive substring match, so both "utm" and "UTM" match "WGS 84 / UTM zone
          // 17N".
          if ( this.projectedSystems[ index ].Description.IndexOf( filter, StringComparison.CurrentCultureIgnoreCase ) >= 0 )
            list.Add( new ListItem( ( object ) this.projectedSystems[ index ] ) );
        }
      }
      this.lstProjected.Items.AddRange( list.ToArray() );
      this.lstProjected.Focus();
      // The timestamp lets FormCS_KeyPress ignore an Enter that arrives right after filtering.
      this.timeArray = DateTime.Now;
    }
  }

  /// <summary>
  /// Shows exactly one page panel for indexes 0 to 4 and hides all of them for any other index.
  /// </summary>
  private void lstItems_SelectedIndexChanged( object sender, EventArgs e )
  {
    if ( this.lstItems.SelectedIndex == 0 )
    {
      this.pnlRecent.Visible = true;
      this.pnlProjected.Visible = false;
      this.pnlGeographic.Visible = false;
      this.pnlUnkown.Visible = false;
      this.pnlCustom.Visible = false;
    }
    else if ( this.lstItems.SelectedIndex == 1 )
    {
      this.pnlRecent.Visible = false;
      this.pnlProjected.Visible = true;
      this.pnlGeographic.Visible = false;
      this.pnlUnkown.Visible = false;
      this.pnlCustom.Visible = false;
      // The grid was filled while hidden, so its scroll range is recomputed when it becomes
      // visible.
      this.lstProjected.UpdateVerticalScrollRange();
    }
    else if ( this.lstItems.SelectedIndex == 2 )
    {
      this.pnlRecent.Visible = false;
      this.pnlProjected.Visible = false;
      this.pnlGeographic.Visible = true;
      this.pnlUnkown.Visible = false;
      this.pnlCustom.Visible = false;
      this.lstGeographic.UpdateVerticalScrollRange();
    }
    else if ( this.lstItems.SelectedIndex == 4 )
    {
      this.pnlRecent.Visible = false;
      this.pnlProjected.Visible = false;
      this.pnlGeographic.Visible = false;
      this.pnlUnkown.Visible = true;
      this.pnlCustom.Visible = false;
    }
    else if ( this.lstItems.SelectedIndex == 3 )
    {
      this.pnlRecent.Visible = false;
      this.pnlProjected.Visible = false;
      this.pnlGeographic.Visible = false;
      this.pnlUnkown.Visible = false;
      this.pnlCustom.Visible = true;
    }
    else
    {
      this.pnlRecent.Visible = false;
      this.pnlProjected.Visible = false;
      this.pnlGeographic.Visible = false;
      this.pnlUnkown.Visible = false;
      this.pnlCustom.Visible = false;
    }
  }

  private void btnFind_Click( object sender, EventArgs e )
  {
    this.FilterProjected( this.cmbProjected.Text );
  }

  /// <summary>
  /// Focusing either input box selects the matching custom mode, so OK uses what the user just
  /// edited.
  /// </summary>
  private void txtEPSG_Enter( object sender, EventArgs e ) => this.optEPSG.Checked = true;

  private void txtCustom_Enter( object sender, EventArgs e ) => this.optWKT.Checked = true;

  private void lstRecent_SelectedIndexChanged( object sender, EventArgs e )
  {
    // Rename and delete are enabled only while exactly one recent entry is selected.
    this.pageCommandTwo.Enabled = this.pageCommandThree.Enabled = this.lstRecent.SelectedItems != null && this.lstRecent.SelectedItems.Count == 1;
  }

  /// <summary>
  /// Renames the recent entry and its .wkt file, replacing any file that already has the new name,
  /// and then saves the new order. Changes that differ only in case or surrounding spaces are
  /// ignored.
  /// </summary>
  private void pageCommandTwo_Click( object sender, CommandEventArgs e )
  {
    try
    {
      if ( this.lstItems.SelectedIndex != 0 || this.lstRecent.SelectedItems == null || this.lstRecent.SelectedItems.Count != 1 )
        return;
      NListBoxItem selectedItem = ( NListBoxItem ) this.lstRecent.SelectedItems[ 0 ];
      string text = selectedItem.Text;
      string newName;
      if ( !this.PromptForName( out newName, text ) || AppHelpers.EqualsIgnoreCaseTrimmed( newName, text ) )
        return;
      string str1 = this.projectionsFolder + text + ".wkt";
      string str2 = this.projectionsFolder + newName + ".wkt";
      if ( File.Exists( str1 ) )
      {
        if ( File.Exists( str2 ) )
          File.Delete( str2 );
        File.Move( str1, str2 );
      }
      ( ( TGIS_CSAbstract ) selectedItem.Tag ).DescriptionEx = newName;
      selectedItem.Text = newName;
      this.lstRecent.Update();
      this.lstRecent.Refresh();
      this.SaveOrder();
    }
    catch ( Exception ex )
    {
      AppHelpers.ShowErrorDialog( ex, null );
    }
  }

  /// <summary>
  /// Writes one entry name per line in list order; GetOrderedNames reads this same format.
  /// </summary>
  private void SaveOrder()
  {
    StringBuilder stringBuilder = new StringBuilder();
    for ( int index = 0; index < this.lstRecent.Items.Count; ++index )
      stringBuilder.AppendLine(this.lstRecent.Items[ index ].Text);
    File.WriteAllText( this.GetOrderFilePath(), stringBuilder.ToString() );
  }

  /// <summary>
  /// Returns false on cancel, on an empty name, on a name already in the recent list (ignoring
  /// case) or on characters invalid in a file name. An unchanged name returns true, and the caller
  /// then treats it as no change.
  /// </summary>
  private bool PromptForName( out string newName, string oldName )
  {
    newName = ( string ) null;
    int index;
    string str = Localizer2.GetLocalizedString( "2071" );
    FormInput formInput = new FormInput( AppContext.MainForm, str, Localizer2.GetLocalizedString( "2072" ) );
    formInput.IsRequired = true;
    formInput.InputText = oldName;
    if ( formInput.ShowDialog() != DialogResult.OK )
      return false;
    newName = formInput.InputText.Trim();
    if ( string.IsNullOrEmpty( newName ) )
      return false;
    if ( AppHelpers.EqualsIgnoreCaseTrimmed( newName, oldName ) )
      return true;
    for ( index = 0; index < this.lstRecent.Items.Count && !AppHelpers.EqualsIgnoreCaseTrimmed( this.lstRecent.Items[ index ].Text, newName ); ++index )
      ;
    if ( index < this.lstRecent.Items.Count )
    {
      FormMessage.ShowTextWithCaptionAndIcon( string.Format( Localizer2.GetLocalizedString( "2073" ), ( object ) newName ), str, MessageBoxIcon.Hand);
      return false;
    }
    if ( AppHelpers.HasInvalidFileNameChars( newName ) )
    {
      FormMessage.ShowTextWithIcon( string.Format( KeyStore.ThirdKey, ( object ) newName ), MessageBoxIcon.Hand);
      return false;
    }
    return true;
  }

  /// <summary>
  /// After confirmation, deletes the entry's .wkt file and the list item and selects the row now at
  /// the same index, or the last row. In an empty list that index is -1. The order file is then
  /// rewritten.
  /// </summary>
  private void pageCommandThree_Click( object sender, CommandEventArgs e )
  {
    try
    {
      if ( this.lstItems.SelectedIndex != 0 || this.lstRecent.SelectedItems == null || this.lstRecent.SelectedItems.Count != 1 )
        return;
      NListBoxItem selectedItem = (NListBoxItem) this.lstRecent.SelectedItems[ 0 ];
      int index = selectedItem.Index;
      string text = selectedItem.Text;
      FormMessage formMessage = new FormMessage( string.Format( Localizer2.GetLocalizedString( "2074" ), (object) text ), Localizer2.GetLocalizedString( "2075" ), MessageButtons.YesNo, MessageBoxIcon.Question );
      formMessage.SetYesText( Localizer2.GetLocalizedString( "244" ) );
      formMessage.SetCancelText( Localizer2.GetLocalizedString( "32" ), true );
      formMessage.ShowDialog();
      PCSWMM.Utility.DlgResult dlgResult = FormMessage.LastResult;
      formMessage.Dispose();
      if (dlgResult == PCSWMM.Utility.DlgResult.Yes )
      {
        string str = this.projectionsFolder + text + ".wkt";
        if ( File.Exists( str ) )
          File.Delete( str );
        this.lstRecent.Items.RemoveAt( index );
        if ( index >= this.lstRecent.Items.Count )
          index = this.lstRecent.Items.Count - 1;
        this.lstRecent.SelectedIndex = index;
        this.lstRecent.Refresh();
        this.SaveOrder();
      }
    }
    catch ( Exception ex )
    {
      AppHelpers.ShowErrorDialog( ex, null );
    }
  }

  /// <summary>
  /// Returns the names of the .wkt files, first in the order listed in order.txt using exact,
  /// case-sensitive matches, then the rest in directory order. Example: files a, b, c with order
  /// lines "c", "x", "a" give c, a, b; "x" has no file and is dropped.
  /// </summary>
  private List<string> GetOrderedNames()
  {
    List<string> stringList = new List<string>();
    string[] files = Directory.GetFiles( this.projectionsFolder, "*.wkt", SearchOption.TopDirectoryOnly );
    List<string> values = new List<string>();
    for ( int index = 0; index < files.Length; ++index )
    {
      string path = files[ index ];
      string withoutExtension = Path.GetFileNameWithoutExtension( path );
      values.Add( withoutExtension );
    }
    string path1 = this.GetOrderFilePath();
    if ( File.Exists( path1 ) )
    {
      foreach ( string line in AppHelpers.ReadTextLines( path1 ) )
      {
        if ( !string.IsNullOrEmpty( line ) )
        {
          for ( int index = 0; index < values.Count; ++index )
          {
            if ( values[ index ] == line )
            {
              stringList.Add( values[ index ] );
              values.RemoveAt( index );
              break;
            }
          }
        }
      }
    }
    if ( values.Count > 0 )
      stringList.AddRange(values);
    return stringList;
  }

  /// <summary>
  /// Parses each named file, retrying with the text stripped of CRLF when the file-based parse
  /// returns null. Unknown systems are skipped, and for duplicate EPSG codes the first file wins.
  /// Returns a map from EPSG code to name index, which AddLayerSystems uses to avoid duplicates.
  /// </summary>
  private Dictionary<int, int> LoadRecentSystems( List<string> names )
  {
    List<NListBoxItem> nlistBoxItemList = new List<NListBoxItem>();
    Dictionary<int, int> dictionary = new Dictionary<int, int>();
    try
    {
      this.lstRecent.Items.Clear();
      this.lstRecent.SuspendLayout();
      for ( int index = 0; index < names.Count; ++index )
      {
        string path = this.projectionsFolder + names[ index ] + ".wkt";
        if ( File.Exists( path ) )
        {
          TGIS_CSCoordinateSystem coordinateSystemSystem = TGIS_CSFactory.ByWKTFile(path);
          if ( coordinateSystemSystem == null )
            coordinateSystemSystem = TGIS_CSFactory.ByWKT( File.ReadAllText( path ).Replace( "\r\n", string.Empty));
          if ( coordinateSystemSystem != null && !( coordinateSystemSystem is TGIS_CSUnknownCoordinateSystem ) && !dictionary.ContainsKey( coordinateSystemSystem.EPSG ) )
          {
            dictionary.Add(coordinateSystemSystem.EPSG, index);
            NListBoxItem nlistBoxItem = new NListBoxItem();
            nlistBoxItem.Text = names[ index ];
            nlistBoxItem.Tag = (object) coordinateSystemSystem;
            // The entry that matches the initial system is moved to the front of the list.
            if ( this.selectedSystem != null && coordinateSystemSystem.EPSG == this.selectedSystem.EPSG )
            {
              if ( nlistBoxItemList.Count > 0 )
                nlistBoxItemList.Insert( 0, nlistBoxItem );
              else
                nlistBoxItemList.Add( nlistBoxItem );
            }
            else
              nlistBoxItemList.Add(nlistBoxItem);
          }
        }
      }
      this.lstRecent.AddItems( (object[]) nlistBoxItemList.ToArray() );
      this.lstRecent.ResumeLayout();
      // The remembered row is clamped to the rebuilt list before it is reselected.
      if ( FormCS.selectedIndex < 0 || FormCS.selectedIndex >= this.lstRecent.Items.Count )
        FormCS.selectedIndex = 0;
      if ( this.lstRecent.Items.Count > 0 )
        this.lstRecent.SelectedIndex = FormCS.selectedIndex;
    }
    catch ( Exception ex )
    {
      AppHelpers.ShowErrorDialog( ex, null );
    }
    return dictionary;
  }

  private string GetOrderFilePath()
  {
    string path = this.projectionsFolder;
    if ( !path.EndsWith( "\\"  ) )
      path += "\\" ;
    return path + "order.txt";
  }

  /// <summary>
  /// If an entry with the same EPSG exists, it moves to the top of order.txt while the displayed
  /// list keeps its order. Otherwise it writes &lt;Description&gt;.wkt and puts the new name first
  /// in order.txt. With addToList it also shows the entry at the top. Example: list A, B, C with a
  /// match on B writes "B", "A", "C".
  /// </summary>
  private void AddToRecent(
    TGIS_CSCoordinateSystem coordinateSystem,
    bool addToList )
  {
    NListBoxItem nlistBoxItem1 = (NListBoxItem) null;
    StringBuilder stringBuilder = new StringBuilder();
    if ( coordinateSystem == null )
      return;
    if ( CoordinateHelper.IsProjectedOrGeographic( coordinateSystem ) )
    {
      for ( int index = 0; index < this.lstRecent.Items.Count; ++index )
      {
        if ( ( ( TGIS_CSCoordinateSystem ) this.lstRecent.Items[ index ].Tag ).EPSG == coordinateSystem.EPSG )
          nlistBoxItem1 = this.lstRecent.Items[ index ];
        else
          stringBuilder.AppendLine(this.lstRecent.Items[ index ].Text);
      }
      if ( nlistBoxItem1 != null )
      {
        stringBuilder.Insert( 0, nlistBoxItem1.Text + "\r\n" );
      }
      else
      {
        NListBoxItem nlistBoxItem2 = new NListBoxItem();
        nlistBoxItem2.Text = coordinateSystem.Description;
        nlistBoxItem2.Tag = ( object ) coordinateSystem;
        if ( addToList )
        {
          int count = this.lstRecent.Items.Count;
          this.lstRecent.Items.Add( (object) nlistBoxItem2 );
          if ( count > 0 )
            this.lstRecent.Items.SetIndex( count, 0 );
        }
        File.WriteAllText( this.projectionsFolder + nlistBoxItem2.Text + ".wkt", coordinateSystem.PrettyWKT );
        if ( stringBuilder.Length > 0 )
        {
          stringBuilder.Insert( 0, nlistBoxItem2.Text + "\r\n" );
        }
        else
        {
          stringBuilder.AppendLine(nlistBoxItem2.Text);
        }
      }
      File.WriteAllText( this.GetOrderFilePath(), stringBuilder.ToString() );
    }
  }

  /// <summary>
  /// Unchecking as well as hiding makes applyToAllLayers false when OK is pressed.
  /// </summary>
  internal void HideAllLayersOption()
  {
    this.chkAllLayers.Checked = false;
    this.chkAllLayers.Visible = false;
  }

  protected override void Dispose( bool disposing )
  {
    if ( disposing && this.components != null )
      this.components.Dispose();
    base.Dispose( disposing );
  }
}
