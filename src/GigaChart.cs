/*
 * A WinForms user control that hosts the chart, its functions panel and a list control, and stores
 * graph favorites. DockList and HostList move the one list control between the left panel and an
 * external host, with IsBusy recording which side last took it. The favorite-store methods read
 * and change the name-keyed graph favorites dictionary owned by mainForm, and Save only clears
 * slots for the caller to fill. Localized labels are built lazily into static fields and cleared
 * together by ResetStaticStrings, so the next call reads them again. The remaining members are
 * accessors over child controls and flags.
 */
using Gigasoft.ProEssentials;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Utility;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

public partial class GigaChart : UserControl, ITabHost, IListHost, IFavoriteStore
{
    private const int DefaultIndex = 0;
    private const int ModeLine = 1;
    private const int ModePoint = 2;
    private DraggableTab tab;
    private Control CurrentControl;
    private Control hostControl;
    /// <summary>
    /// Set true by DockList and false by HostList, so it tracks whether the list sits in pnlLeft;
    /// the separate isBusy field is not touched by either.
    /// </summary>
    internal bool IsBusy;
    /// <summary>
    /// Four-entry cache filled by RateUnitNames; entries 1 and 2 count as inch units, entries 0 and
    /// 3 as millimetre units.
    /// </summary>
    private static string[] CachedNames;
    /// <summary>
    /// Cache behind InchUnitLabel; null means not yet loaded.
    /// </summary>
    private static string CachedName;
    /// <summary>
    /// Cache behind MmUnitLabel; null means not yet loaded.
    /// </summary>
    private static string FooterText;
    /// <summary>
    /// Cache behind RateLabel; null means not yet loaded.
    /// </summary>
    private static string LabelText;
    /// <summary>
    /// Cache behind TimeLabel; null means not yet loaded.
    /// </summary>
    private static string DefaultSeriesPath;
    private const int DefaultStep = 1;
    /// <summary>
    /// Cache behind UnitsLabel, whose value Save rejects as a favorite name.
    /// </summary>
    private static string defaultFunctionPath;
    internal const int AxisLeft = 0;
    internal const int AxisRight = 1;
    internal const int AxisTop = 2;
    internal const int AxisBottom = 3;
    private static string dataLabel;
    public const string GraphSection = "Graph";
    public const string GeneralGroup = "General";
    public const string FunctionsFolderName = "Functions\\";
    internal const string ScatterPlotName = "Scatter Plot";
    public const string MainTitleKey = "Main Title";
    public const string SubTitleKey = "Sub Title";
    public const string FontSizeKey = "Font Size";
    public const string GridLineKey = "Grid Line";
    public const string SeparateYAxisKey = "Separate YAxis";
    public const string LockYAxisKey = "Lock YAxis";
    public const string DataPointsKey = "Data Points";
    public const string InvertRainfallKey = "Invert Rainfall";
    public const string PlaybackKey = "Playback";
    public const string AntiAliasKey = "Anti Alias";
    public const string ZoomStyleKey = "Zoom Style";
    public const string ZoomWindowKey = "Zoom Window";
    public const string LegendStyleKey = "Legend Style";
    public const string PointOutlineKey = "Point Outline";
    public const string PointFillKey = "Point Fill";
    public const string GridStyleKey = "Grid Style";
    public const string GridBandsKey = "Grid Bands";
    public const string MinorTicksKey = "Minor Ticks";
    private const string ShowScenariosSetting = "ShowScenarios";
    private const string ShowFnPanelSetting = "ShowFnPanel";
    private const string ShowEventAnnotationsSetting = "ShowEventsAnnotations";
    private const string ShowEventTitleSetting = "Show Event Title";
    private const string AutoRefreshSetting = "Auto Refresh";
    private const string ImageFormatKey = "Image Format";
    internal const string ImageWidthSetting = "Image Width";
    internal const string ImageHeightSetting = "Image Height";
    internal const string ImageUnitsSetting = "Image Units";
    private const string EditTabName = "Edit tab";
    private const string ShowErrorAnnotationSetting = "Show Error Annotation";
    internal const string ShowFileNameKey = "Show File Name";
    internal const string ShowFileDateKey = "Show File Date";
    private const string DefaultLineStyleSetting = "Def Line Style";
    private const string DefaultPointStyleSetting = "Def Point Style";
    private const string Show5EnvelopeSetting = "Show 5 Envelope";
    private const string ShowEnvelopeSetting = "Show Envelope";
    private const string Show15EnvelopeSetting = "Show 15 Envelope";
    private const string Show20EnvelopeSetting = "Show 20 Envelope";
    private const string Show30EnvelopeSetting = "Show 30 Envelope";
    private const string ShowObjectiveSetting = "Show Objective";
    private const string IgnoreZeroKey = "Ignore Zero";
    private const string TrendLineSetting = "Trend line";
    private const string HighlightTypeSetting = "Highlight type";
    private const string HighlightColorSetting = "Highlight color";
    internal const float MissingValue = -99999f;
    private static string sectionLabelA;
    private static string sectionLabelB;
    /// <summary>
    /// Set once in the static constructor from 305 passed through AppHelpers.ScaleVertical.
    /// </summary>
    internal static int FunctionsPanelHeight;
    private static string sectionLabelC;
    internal const string UnselectedKey = "Unselected";
    internal const string SelectedKey = "Selected";
    internal const string ExpandedImageKey = "Expanded";
    internal const string CollapsedKey = "Collapsed";
    internal const string EmptyImageName = "Empty";
    internal const string ChangedFileImage = "FileChanged";
    internal const string FileImage = "File";
    private static string defaultFileLabel;
    internal const string DatabaseSourceName = "Database";
    internal const string PcswmmDatabaseSourceName = "PCSWMM Database";
    internal const string ColumbusSourceName = "Columbus";
    internal const string BinaryTsSourceName = "BinaryTS";
    internal const string DesbordesSourceName = "Desbordes";
    /// <summary>
    /// Eleven-entry cache filled by SourceNames and indexed by FileDialogFilter.
    /// </summary>
    private static string[] sourceNames;
    /// <summary>
    /// Eleven wildcard patterns set in the static constructor; "*.dat" appears at both index 2 and
    /// index 5, and ResetStaticStrings does not clear this array.
    /// </summary>
    internal static string[] FilterExtensions;
    internal const int SourceKindOne = 1;
    internal const int SourceKindTwo = 2;
    private const int SourceKindThree = 3;
    internal const int SourceKindFour = 4;
    private const int SourceKindFive = 5;
    private const int SourceKindSix = 6;
    private const int SourceKindSeven = 7;
    private const int SourceKindEight = 8;
    internal const int SourceKindNine = 9;
    private const int EventGridRightMargin = 10;
    internal const int ExportDirectoryIndex = 11;
    private static string fileDialogFilter;
    private static string unitsHeaderText;
    private static string rainfallHeaderText;
    internal FormMain mainForm;
    internal int annotationCount;
    private bool ScrollFlag;
    private bool hasPendingSelection;
    private int zoomLevel;
    private bool AutoScrollEnabled;
    private double AutoScrollHours;
    internal bool IsRefreshing;
    internal bool IsPaused;
    internal GraphStyleSet graphStyles;
    internal TimeRange timeRange;
    private int firstIndex;
    private int dividerX;
    internal ProjectTreeView fileTree;
    internal System.Collections.Generic.List<TimeSeriesType> timeSeriesTypes;
    internal System.Collections.Generic.List<TimeSeriesType> ExtraSeries;
    internal System.Collections.Generic.List<FunctionType> functionTypes;
    internal bool HasEvents;
    /// <summary>
    /// Backing flag for GetHideFunctionPanel and SetHideFunctionPanel.
    /// </summary>
    private bool hasPendingUpdate;
    private Image hideFnImageShown;
    private Image hideFnImageHidden;
    private NTabPage activeTab;
    private ImageList tabImages;
    private TimedContextMenu contextMenu;
    /// <summary>
    /// Read and written only through GetIsRefreshing and SetIsRefreshing; it is separate from the
    /// IsRefreshing field.
    /// </summary>
    private bool IsSelectionSuppressed;
    private bool isPlaying;
    internal bool ForceRedraw;
    private bool isBusy;
    private Thread workerThread;
    public double MarkerX;
    public Color ChartBackColor;
    private System.Collections.Generic.List<EnvelopePoint> envelopeList;
    private int envelopeStart;
    private System.Collections.Generic.List<EnvelopePoint> envelopeListSecondary;
    private int envelopeEnd;
    private System.Windows.Forms.Timer refreshTimer;
    private System.Windows.Forms.Timer delayTimer;
    private StyledToolbar toolbarMain;
    private StyledToolbar toolbarFunctions;
    private NLineControl lineControl;
    private Panel chartPanel;
    private ToolbarDecorator headerPanel;
    private StyledToolbar toolbarHeader;
    private NCommand CommandOpen;
    private NCommand CommandSave;
    private NCommand CommandNew;
    private NCommand CommandClose;
    private NCommand CommandCopy;
    private NCommand CommandPaste;
    private NCommand CommandPrint;
    private NCommand CommandExport;
    private NCommand CommandRefresh;
    private NCommand CommandZoomIn;
    private NCommand CommandZoomOut;
    private NCommand CommandZoomReset;
    private NCommand CommandPan;
    private NCommand CommandSelect;
    private NCommand PropertiesCommand;
    private ProfileSelector favoriteSelector;
    private Label titleLabel;
    private NCommand CommandOptions;
    private NCommand CommandHelp;
    private NCommand AutoRefreshCommand;
    private NCommand CommandAddFunction;
    private NCommand CommandRemoveFunction;
    private NCommand CommandMoveUp;
    private NCommand CommandMoveDown;
    private NCommand CommandShowAll;
    private NCommand CommandHideAll;
    private NCommand CommandEnableAll;
    private NCommand CommandDisableAll;
    private NCommand CommandRename;
    private NCommand AutoScrollCommand;
    private NCommand CommandImport;
    private NCommand CommandExportData;
    private NCommand CommandFilter;
    private NCommand CommandSort;
    private NCommand CommandGroup;
    private NCommand CommandUngroup;
    private NCommand CommandLock;
    private NCommand CommandUnlock;
    private NCommand CommandPlay;
    private NCommand CommandPause;
    private NCommand CommandStop;
    private NCommand CommandRewind;
    private NCommand CommandForward;
    private NCommand CommandCalibrate;
    private NCommand CommandAnalyze;
    private NCommand CommandCompare;
    private NCommand CommandReport;
    private NCommand CommandArchive;
    private NCommand CommandRestore;
    private NCommand CommandValidate;
    internal string currentGraphTitle;
    internal Color EventColor;
    private Color accentColor;
    internal int selectionIndex;
    internal PatternCreator patternCreator;
    internal ExceedancePlot exceedancePlot;
    /// <summary>
    /// Returned by GetMainGraph.
    /// </summary>
    private Pesgo SecondaryChart;
    /// <summary>
    /// Returned by GetIsScatterEnabled.
    /// </summary>
    private bool IsTreeReset;
    private Label deltaUnitsLabel;
    private ComboBoxWithDefaultText unitsCombo;
    private NCommand CommandDataImport;
    private NCommand CommandDataExport;
    private NCommand CommandDataClear;
    private NCommand CommandDataRefresh;
    private NTabPage dataTab;
    private DataTreatment treatmentPanel;
    private NTabPage deriveTab;
    private Derive derivePanel;
    private bool isDeriveEnabled;
    private CollapsiblePanel listPanel;
    private SeparatorLine listSeparator;
    private Point lastMouseLocation;
    internal int hiddenAnnotationStart;
    private double ScaleMin;
    private double ScaleMax;
    internal bool SuppressRefresh;
    private int narrowWidthThreshold;
    private int gridDivisions;
    private int bandCount;
    private bool IsDirty;
    private bool isMinorTicksVisible;
    private int legendPosition;
    private bool isAntiAliased;
    private ChartStatus status;
    private bool isHandlingSelection;
    private GraphFavorite ActiveSlot;
    internal bool isFavoriteModified;
    private ScatterChartSeries Renderer;
    private NCommand CommandFavoriteNew;
    private NCommand CommandFavoriteOpen;
    private NCommand CommandFavoriteSave;
    private NCommand CommandFavoriteDelete;
    private NCommand CommandFavoriteRename;
    private NCommand CommandFavoriteCopy;
    private NCommand CommandFavoriteMove;
    private NCommand CommandFavoriteExport;
    private NCommand CommandFavoriteImport;
    private NCommand CommandFavoriteShare;
    private NCommand CommandFavoriteLock;
    private NCommand CommandFavoriteUnlock;
    private NCommand CommandFavoriteSort;
    private NCommand CommandFavoriteFilter;
    private NCommand CommandFavoriteGroup;
    private NCommand CommandFavoriteUngroup;
    private NCommand CommandFavoriteReset;
    private NCommand CommandFavoriteApply;
    private NCommand CommandFavoriteCancel;
    private NCommand CommandFavoriteDefault;
    private NCommand CommandFavoriteHelp;
    private bool dataEditMode;
    private double scaleFactor;
    private IContainer components;
    internal GraphImageCache Graph;
    private Control4 functionTabs;
    private NTabPage ntpObjective;
    private NTabPage ntpError;
    private NTabPage ntpStorage;
    private NTabPage ntpEdit;
    private NButton btnHideFn;
    private NTabPage ntpPattern;
    private ItemGridControl cmbScatterType;
    private Label lblScatterType;
    internal ItemGridControl cmbScatter;
    private Label lblScatter;
    internal Pesgo graphScatter;
    private ObjFunction objFn;
    internal ErrFunction errFn;
    private Label label22;
    private NTabPage ntpEvents;
    public EventsManager EventsManager;
    private NUIPanel pnlMain;
    private NUIPanel functionsPanel;
    private NTabPage ntpScatter;
    private StyledToolbar barSRTC;
    private NCommand CommandSrtcRun;
    private Label lblCalibration;
    private ScrollableDataGridView dgvEvents;
    private Label lblError;
    private NCommand CommandEventsRefresh;
    internal EditControl editControl;
    private StorageFunction storageFn;
    internal NTabPage ntpDuration;
    private NUIPanel pnlLeft;
    private NTabPage ntpData;
    private DataTab data;
    private ItemGridControl cmbDelta;
    private Label lblDelta;
    private NTabPage idfTab2;
    private IDFTab idfTab;

    public DraggableTab Tab
    {
        get
        {
            return this.tab;
        }
        set
        {
            this.tab = value;
        }
    }

    /// <summary>
    /// The list control that DockList and HostList re-parent; both return early while it is null.
    /// </summary>
    public Control List
    {
        get
        {
            return this.CurrentControl;
        }
        set
        {
            this.CurrentControl = value;
        }
    }

    /// <summary>
    /// External container that HostList fills with the list; HostList does nothing else while it is
    /// null.
    /// </summary>
    public Control Host
    {
        get
        {
            return this.hostControl;
        }
        set
        {
            this.hostControl = value;
        }
    }

    /// <summary>
    /// Moves the list into pnlLeft at the given width and lays out the panels; calling it again
    /// while docked only resizes and re-lays out.
    /// </summary>
    public void DockList(Action hidePanel, int width)
    {
        // The hide callback runs only when this control's top-level window is the main form, and
        // it runs before the null check on List.
        if (this.TopLevelControl == this.mainForm && hidePanel != null)
            hidePanel();
        if (this.List == null)
            return;
        // Marks the list as docked here; HostList clears it.
        this.IsBusy = true;
        // Re-parenting happens only when the list is elsewhere, so the removal and add below run
        // once per move.
        if (this.List.Parent != this.pnlLeft)
        {
            if (this.List.Parent != null)
                this.List.Parent.Controls.Remove(this.List);
            // Docking is switched off so the explicit width and location set below decide the
            // list's bounds.
            this.List.Dock = DockStyle.None;
            this.pnlLeft.Controls.Add(this.List);
        }
        this.pnlLeft.Width = width;
        this.List.Width = width;
        // Places the list one pixel above and left of the panel origin.
        this.List.Location = new Point(-1, -1);
        // The header drops the dark background while docked; HostList turns it back on.
        this.listPanel.GetHeader().UseDarkBackground = false;
        this.listSeparator.Visible = true;
        // Runs after every size and visibility change above, so the layout sees the final widths.
        this.LayoutPanels();
    }

    /// <summary>
    /// Reverse of DockList: moves the list into Host, fills it and lays out the panels.
    /// </summary>
    public void HostList(Action showPanel)
    {
        // The show callback runs even when List or Host is null and the rest of the method is
        // skipped.
        if (showPanel != null)
            showPanel();
        if (this.List == null || this.Host == null)
            return;
        this.IsBusy = false;
        if (this.List.Parent != this.Host)
        {
            if (this.List.Parent != null)
                this.List.Parent.Controls.Remove(this.List);
            this.Host.Controls.Add(this.List);
            // Fill is set after the control joins Host's collection, so it sizes to Host rather
            // than to its old parent.
            this.List.Dock = DockStyle.Fill;
            // Host layout is synced only when the list actually changed parent.
            this.mainForm.ProjectCtrl.SyncHostLayout();
        }
        // Runs on every call so the list stays above any sibling in Host.
        this.List.BringToFront();
        this.listPanel.GetHeader().UseDarkBackground = true;
        this.listSeparator.Visible = false;
        this.LayoutPanels();
    }

    /// <summary>
    /// Adds the favorite under its Name only when that name is free and the object is a
    /// GraphFavorite. Returns false for null, for a taken name and for any other favorite type, so
    /// an existing entry is never overwritten.
    /// </summary>
    public bool TryAdd(BaseFavorite favorite)
    {
        if (favorite == null)
            return false;
        if (!this.mainForm.GetGraphFavorites().ContainsKey(favorite.Name))
        {
            GraphFavorite graphFavorite = favorite as GraphFavorite;
            if (graphFavorite != null)
            {
                this.mainForm.GetGraphFavorites().Add(favorite.Name, graphFavorite);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Does not rename anything itself; it reloads the favorite stored under the given name.
    /// </summary>
    public void Rename(string oldName)
    {
        this.LoadFavoriteByName(oldName);
    }

    /// <summary>
    /// Records the key in mainForm's visibility-by-name map with value true. A null or empty key is
    /// replaced by FormMain.HelpCaption(), and a key already present keeps its existing value.
    /// </summary>
    public void Delete(string favoriteSetKey)
    {
        if (string.IsNullOrEmpty(favoriteSetKey))
            favoriteSetKey = FormMain.HelpCaption();
        if (this.mainForm.GetVisibilityByName().ContainsKey(favoriteSetKey))
            return;
        this.mainForm.GetVisibilityByName().Add(favoriteSetKey, true);
    }

    public string GetName()
    {
        return Localizer2.GetLocalizedString("7795");
    }

    public string GetPath()
    {
        return Localizer2.GetLocalizedString("7798");
    }

    /// <summary>
    /// Clears the dictionary slots a store under newName needs and returns whether the caller may
    /// go on; it never adds the new favorite. For example, renaming "A" to "B" while "B" exists
    /// asks first and on Yes removes both; save-as "B" removes only "B" and keeps "A"; renaming "A"
    /// to a free "B" removes "A" with no prompt; saving "A" over itself removes nothing and returns
    /// true.
    /// </summary>
    public bool Save(string oldName, string newName, bool saveAs)
    {
        bool flag = false;
        string message;
        // The name returned by UnitsLabel is reserved; a case-insensitive, trimmed match is
        // refused with a message.
        if (AppHelpers.EqualsIgnoreCaseTrimmed(newName, GigaChart.UnitsLabel()))
        {
            FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("7801"), (object)newName), MessageBoxIcon.Hand);
            return false;
        }
        if (this.mainForm.GetGraphFavorites().ContainsKey(newName))
            flag = true;
        if (flag)
        {
            // An existing name only needs confirmation when it would be replaced; saving a
            // favorite under its own name skips the prompt.
            if (saveAs || oldName != newName)
            {
                string prompt = string.Format(Localizer2.GetLocalizedString("1302"), (object)newName);
                // The caption comes from GetName for save-as and from GetPath for a rename.
                if (saveAs)
                    message = this.GetName();
                else
                    message = this.GetPath();
                // Any answer but Yes returns false with the dictionary unchanged.
                if (FormMessage.ShowTextWithKindCaption(prompt, message, MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
                    return false;
                if (saveAs)
                    this.mainForm.GetGraphFavorites().Remove(newName);
                else
                {
                    this.mainForm.GetGraphFavorites().Remove(oldName);
                    this.mainForm.GetGraphFavorites().Remove(newName);
                }
            }
        }
        else if (!saveAs && oldName != newName)
            this.mainForm.GetGraphFavorites().Remove(oldName);
        return true;
    }

    /// <summary>
    /// Despite the name, asks to delete the given favorites, removes them from mainForm's
    /// dictionary, then reloads whatever name the selector shows and refreshes status. Returns
    /// false if the user declines.
    /// </summary>
    public bool LoadList(System.Collections.Generic.List<BaseFavorite> favoritesToDelete)
    {
        // The caption stays null unless the selector hosts a FavoriteManager, whose Title is used
        // instead.
        string caption = (string)null;
        if (this.favoriteSelector.HostedControl() != null)
        {
            FavoriteManager manager = this.favoriteSelector.HostedControl() as FavoriteManager;
            if (manager != null)
                caption = manager.Title;
        }
        string question;
        // One item gets a message naming it; any other count, zero included, gets the message with
        // the count.
        if (favoritesToDelete.Count == 1)
            question = string.Format(Localizer2.GetLocalizedString("7821"), (object)favoritesToDelete[0].Name);
        else
            question = string.Format(Localizer2.GetLocalizedString("7822"), (object)favoritesToDelete.Count);
        if (FormMessage.ShowTextWithKindCaption(question, caption, MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
            return false;
        for (int index = 0; index < favoritesToDelete.Count; ++index)
        {
            // Names no longer in the dictionary are skipped.
            if (this.mainForm.GetGraphFavorites().ContainsKey(favoritesToDelete[index].Name))
                this.mainForm.GetGraphFavorites().Remove(favoritesToDelete[index].Name);
        }
        // Reloading by the selector's text lets the view follow a selection that may have just
        // been removed.
        this.LoadFavoriteByName(this.favoriteSelector.Text);
        this.mainForm.RefreshStatusSafe(false);
        return true;
    }

    public bool IsEmpty()
    {
        return true;
    }

    public bool IsValid()
    {
        return true;
    }

    /// <summary>
    /// Returns null when any series reads from a temporary file; otherwise returns a snapshot built
    /// with an empty name.
    /// </summary>
    public BaseFavorite GetSelected()
    {
        return this.HasMissingTimeSeriesFiles() ? (BaseFavorite)null : this.CreateGraphSnapshot(string.Empty, true);
    }

    /// <summary>
    /// Stops at the first series whose file IsTemporaryFile flags and shows a single message. Any
    /// exception is swallowed and the current flag is returned, so a failure before a match reports
    /// false.
    /// </summary>
    private bool HasMissingTimeSeriesFiles()
    {
        bool missing = false;
        try
        {
            for (int index = 0; index < this.timeSeriesTypes.Count; ++index)
            {
                if (GigaChart.IsTemporaryFile(this.timeSeriesTypes[index].Fn.TSFile))
                {
                    missing = true;
                    break;
                }
            }
            if (missing)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("10168") + "\r\n\r\n" + Localizer2.GetLocalizedString("10169"), MessageBoxIcon.Hand);
            }
        }
        catch
        {
        }
        return missing;
    }

    /// <summary>
    /// The static fields are set before any instance exists; ResetStaticStrings runs last so every
    /// lazy label cache starts empty.
    /// </summary>
    static GigaChart()
    {
        GigaChart.FunctionsPanelHeight = AppHelpers.ScaleVertical(305);
        GigaChart.FilterExtensions = new string[11]
        {
            "*.tsb",
            "*.tsf",
            "*.dat",
            "*.mdb",
            "*.ndc",
            "*.dat",
            "*.dss",
            "*.txt",
            "*.xls;*.xlsx",
            "*.stm",
            "*.xml"
        };
        GigaChart.ResetStaticStrings();
    }

    /// <summary>
    /// Nulls each lazily built label of this class and resets the matching caches of related
    /// classes, so the next getter call reloads from Localizer2. CachedNames, FilterExtensions and
    /// FunctionsPanelHeight are not among the fields cleared here, so RateUnitNames keeps the array
    /// it first built.
    /// </summary>
    public static void ResetStaticStrings()
    {
        GigaChart.DefaultSeriesPath = (string)null;
        GigaChart.defaultFunctionPath = (string)null;
        GigaChart.dataLabel = (string)null;
        GigaChart.defaultFileLabel = (string)null;
        GigaChart.sectionLabelA = (string)null;
        GigaChart.sectionLabelB = (string)null;
        GigaChart.sectionLabelC = (string)null;
        GigaChart.sourceNames = (string[])null;
        GigaChart.fileDialogFilter = (string)null;
        GigaChart.unitsHeaderText = (string)null;
        GigaChart.rainfallHeaderText = (string)null;
        GigaChart.LabelText = (string)null;
        GigaChart.FooterText = (string)null;
        GigaChart.CachedName = (string)null;
        global::EventsManager.ResetStaticCaches();
        DataTreatment.ResetStaticCaches();
        EditControl.ResetCaches();
        FormGraphProperties.ClearCachedNames();
        FormEventDurationAnalysis.ResetCaches();
        ErrFunction.ResetCachedLabels();
        ChartLabels.ResetCache();
    }

    /// <summary>
    /// Builds the four localized rate-unit names on first use and returns the same array after
    /// that.
    /// </summary>
    internal static string[] RateUnitNames()
    {
        if (GigaChart.CachedNames == null)
            GigaChart.CachedNames = new string[4]
            {
                Localizer2.GetLocalizedString("2783"),
                Localizer2.GetLocalizedString("6367"),
                Localizer2.GetLocalizedString("1605"),
                Localizer2.GetLocalizedString("1602")
            };
        return GigaChart.CachedNames;
    }

    /// <summary>
    /// Exact, case-sensitive matches against the literals "in" and "in/hr" and entries 1 and 2 of
    /// RateUnitNames; for example "in/hr" is true here, while "mm/hr" is false here and true in
    /// IsMmRateUnit.
    /// </summary>
    internal static bool IsInchRateUnit(string units)
    {
        return units == "in" || units == "in/hr" || units == GigaChart.RateUnitNames()[1] || units == GigaChart.RateUnitNames()[2];
    }

    /// <summary>
    /// Same test as IsInchRateUnit with "mm", "mm/hr" and entries 0 and 3 of RateUnitNames.
    /// </summary>
    internal static bool IsMmRateUnit(string units)
    {
        return units == "mm" || units == "mm/hr" || units == GigaChart.RateUnitNames()[0] || units == GigaChart.RateUnitNames()[3];
    }

    /// <summary>
    /// Like the other label getters below, it loads once on a null cache and returns the cached
    /// string until ResetStaticStrings clears it.
    /// </summary>
    internal static string InchUnitLabel()
    {
        if (GigaChart.CachedName == null)
            GigaChart.CachedName = Localizer2.GetLocalizedString("6225");
        return GigaChart.CachedName;
    }

    internal static string MmUnitLabel()
    {
        if (GigaChart.FooterText == null)
            GigaChart.FooterText = Localizer2.GetLocalizedString("6226");
        return GigaChart.FooterText;
    }

    internal static string RateLabel()
    {
        // Loaded through GetLocalizedName rather than GetLocalizedString.
        if (GigaChart.LabelText == null)
            GigaChart.LabelText = Localizer2.GetLocalizedName("6319");
        return GigaChart.LabelText;
    }

    internal static string TimeLabel()
    {
        if (GigaChart.DefaultSeriesPath == null)
            GigaChart.DefaultSeriesPath = Localizer2.GetLocalizedString("905");
        return GigaChart.DefaultSeriesPath;
    }

    /// <summary>
    /// Save compares new favorite names against this value.
    /// </summary>
    internal static string UnitsLabel()
    {
        if (GigaChart.defaultFunctionPath == null)
            GigaChart.defaultFunctionPath = Localizer2.GetLocalizedString("5071");
        return GigaChart.defaultFunctionPath;
    }

    private static string DataLabel()
    {
        if (GigaChart.dataLabel == null)
            GigaChart.dataLabel = Localizer2.GetLocalizedString("473");
        return GigaChart.dataLabel;
    }

    internal static string SectionLabelA()
    {
        if (GigaChart.sectionLabelA == null)
            GigaChart.sectionLabelA = Localizer2.GetLocalizedString("5072");
        return GigaChart.sectionLabelA;
    }

    internal static string SectionLabelB()
    {
        if (GigaChart.sectionLabelB == null)
            GigaChart.sectionLabelB = Localizer2.GetLocalizedString("5073");
        return GigaChart.sectionLabelB;
    }

    internal static string SectionLabelC()
    {
        if (GigaChart.sectionLabelC == null)
            GigaChart.sectionLabelC = Localizer2.GetLocalizedString("5076");
        return GigaChart.sectionLabelC;
    }

    internal static string DefaultFileLabel()
    {
        if (GigaChart.defaultFileLabel == null)
            GigaChart.defaultFileLabel = Localizer2.GetLocalizedName("2179");
        return GigaChart.defaultFileLabel;
    }

    /// <summary>
    /// Ten localized names plus one fixed English entry at index 10; FileDialogFilter indexes into
    /// this array.
    /// </summary>
    internal static string[] SourceNames()
    {
        if (GigaChart.sourceNames == null)
            GigaChart.sourceNames = new string[11]
            {
                Localizer2.GetLocalizedString("5077"),
                Localizer2.GetLocalizedString("5078"),
                Localizer2.GetLocalizedString("5079"),
                Localizer2.GetLocalizedString("5080"),
                Localizer2.GetLocalizedString("5081"),
                Localizer2.GetLocalizedString("5082"),
                Localizer2.GetLocalizedString("5083"),
                Localizer2.GetLocalizedString("5084"),
                Localizer2.GetLocalizedString("5085"),
                Localizer2.GetLocalizedString("5090"),
                "IBM Water XML"
            };
        return GigaChart.sourceNames;
    }

    /// <summary>
    /// Concatenates description and pattern pairs separated by '|', as FileDialog.Filter expects,
    /// using source names at indices 0, 1, 4, 5, 7, 6 and, through EventGridRightMargin whose value
    /// is 10, the last entry. The result is cached, and ResetStaticStrings clears it along with the
    /// source names.
    /// </summary>
    internal static string FileDialogFilter()
    {
        if (GigaChart.fileDialogFilter == null)
            GigaChart.fileDialogFilter = Localizer2.GetLocalizedString("5086") + "; *.xml|" + GigaChart.SourceNames()[0] + " (*.tsb)|*.tsb;*.desbordes|" + GigaChart.SourceNames()[1] + " (*.tsf)|*.tsf|" + Localizer2.GetLocalizedString("4774") + "|" + Localizer2.GetLocalizedString("256") + "|" + GigaChart.SourceNames()[4] + " (*.ndc)|*.ndc|" + Localizer2.GetLocalizedString("260") + "|" + Localizer2.GetLocalizedString("5212") + "|" + Localizer2.GetLocalizedString("6173") + "|" + GigaChart.SourceNames()[5] + " (*.dat)|*.dat|" + GigaChart.SourceNames()[7] + " (*.txt)|*.txt|" + Localizer2.GetLocalizedString("4773") + "|" + Localizer2.GetLocalizedString("1647") + "|" + Localizer2.GetLocalizedString("6174") + "|" + GigaChart.SourceNames()[6] + " (*.dss)|*.dss|" + GigaChart.SourceNames()[GigaChart.EventGridRightMargin] + " (*.xml)|*.xml|" + Localizer2.GetLocalizedString("485");
        return GigaChart.fileDialogFilter;
    }

    private static string UnitsHeader()
    {
        if (GigaChart.unitsHeaderText == null)
            GigaChart.unitsHeaderText = Localizer2.GetLocalizedString("2389");
        return GigaChart.unitsHeaderText;
    }

    internal static string RainfallHeader()
    {
        if (GigaChart.rainfallHeaderText == null)
            GigaChart.rainfallHeaderText = Localizer2.GetLocalizedString("4607");
        return GigaChart.rainfallHeaderText;
    }

    internal FileRegistry GetProjectModel()
    {
        // Null when mainForm has not been set.
        return this.mainForm?.GetContext();
    }

    internal bool IsTimeRangeSet()
    {
        return this.timeRange != null && this.timeRange.IsValid;
    }

    /// <summary>
    /// Builds a new event from timeRange on every call with Label "1". Unlike IsTimeRangeSet, it
    /// checks only for null, not IsValid.
    /// </summary>
    internal DisaggregationEngine.StormEvent GetTimeRange()
    {
        return this.timeRange == null ? (DisaggregationEngine.StormEvent)null : new DisaggregationEngine.StormEvent()
        {
            StartTime = this.timeRange.StartTime,
            EndTime = this.timeRange.EndTime,
            Label = "1"
        };
    }

    internal TreeNode GetSelectedTreeNode()
    {
        return this.fileTree.SelectedNode;
    }

    /// <summary>
    /// Text comes back only while the objective tab is selected; otherwise null. The error and
    /// events getters follow the same rule for their tabs.
    /// </summary>
    internal string GetObjectiveText()
    {
        return this.functionTabs.SelectedTab != this.ntpObjective ? (string)null : this.objFn.ExportText;
    }

    internal string GetErrorText()
    {
        return this.functionTabs.SelectedTab != this.ntpError ? (string)null : this.errFn.exportText;
    }

    internal string GetEventsText()
    {
        if (this.functionTabs.SelectedTab != this.ntpEvents)
            return (string)null;
        // The clipboard text is built once and cached in LastSelectedKey; later calls reuse it
        // until something sets that property back to null.
        if (this.EventsManager.LastSelectedKey == null)
            this.EventsManager.LastSelectedKey = this.EventsManager.BuildClipboardText();
        return this.EventsManager.LastSelectedKey;
    }

    private bool GetHideFunctionPanel()
    {
        return this.hasPendingUpdate;
    }

    /// <summary>
    /// Stores the flag, swaps the button image and re-lays out the panels. Duration annotations are
    /// redrawn only when the duration tab is selected and exceedancePlot exists.
    /// </summary>
    private void SetHideFunctionPanel(bool hidden)
    {
        this.hasPendingUpdate = hidden;
        if (this.hasPendingUpdate)
            this.btnHideFn.Image = this.hideFnImageShown;
        else
            this.btnHideFn.Image = this.hideFnImageHidden;
        this.LayoutPanels();
        if (!this.IsDurationTabSelected())
            return;
        this.exceedancePlot?.RedrawAnnotations();
    }

    internal bool GetIsRefreshing()
    {
        return this.IsSelectionSuppressed;
    }

    internal void SetIsRefreshing(bool value)
    {
        this.IsSelectionSuppressed = value;
    }

    internal bool IsAutoRefreshChecked()
    {
        return this.PropertiesCommand.Checked;
    }

    internal bool IsShowScenariosChecked()
    {
        return this.AutoRefreshCommand.Checked;
    }

    /// <summary>
    /// Updates the toolbar check, the refresh timer and the stored setting under the Graph section
    /// and General group, keyed by the Auto Refresh setting name.
    /// </summary>
    internal void SetAutoRefresh(bool value)
    {
        this.AutoRefreshCommand.Checked = value;
        this.SetRefreshTimerEnabled(value);
        AppHelpers.WriteRegistryObject(GigaChart.GraphSection, GigaChart.GeneralGroup, GigaChart.AutoRefreshSetting, (object)this.AutoRefreshCommand.Checked);
    }

    internal Color GetPrimaryColor()
    {
        return this.accentColor;
    }

    internal Pesgo GetMainGraph()
    {
        return this.SecondaryChart;
    }

    internal Pesgo GetScatterGraph()
    {
        return this.graphScatter;
    }

    internal bool GetIsScatterEnabled()
    {
        return this.IsTreeReset;
    }

    internal Derive GetDeriveTool()
    {
        return this.derivePanel;
    }

    internal bool GetIsDeriveEnabled()
    {
        return this.isDeriveEnabled;
    }

    /// <summary>
    /// The IDF members delegate directly to idfTab, which must already exist.
    /// </summary>
    internal bool IsIdfEnabled()
    {
        return this.idfTab.CanRateEvents();
    }

    internal bool IsIdfActive()
    {
        return this.idfTab.IsActive();
    }

    internal void SetIdfActive(bool value)
    {
        this.idfTab.SetActive(value);
    }
}
