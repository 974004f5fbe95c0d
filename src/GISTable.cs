/*
 * A Windows Forms user control that shows a table in a grid next to a gallery panel, and moves a
 * list control (the layer gallery by default) between a docked left panel and an outside host
 * control. DockList and HostList switch between those two placements and record the result in a
 * flag that IsListDocked returns. Favorites are kept in the main form's default-settings
 * dictionary. TryAdd admits only FavoriteTable entries, Save settles name clashes with a yes/no
 * prompt, and LoadList confirms a batch removal, then reopens the table and saves. Localized
 * captions load lazily into static fields, and ResetCachedStrings clears them all together.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Data.SQLite;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.Utility;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;

public partial class GISTable: System.Windows.Forms.UserControl, ITabHost, IListHost, IFavoriteStore {
    /// <summary>
    /// The tab hosting this tool
    /// </summary>
    private DraggableTab tab;
    public DraggableTab Tab {
        get {
            return tab;
        }
        set {
            tab = value;
        }
    }

    /// <summary>
    /// The constructor sets this to the layer gallery. DockList and HostList move whichever control
    /// is stored here between pnlLeft and Host.
    /// </summary>
    private Control listControl;
    /// <summary>
    /// The control to display as a dockable panel
    /// </summary>
    public Control List {
        get {
            return listControl;
        }
        set {
            listControl = value;
        }
    }

    /// <summary>
    /// HostList moves the list into this control. If it is null, HostList only runs its showPanel
    /// callback.
    /// </summary>
    private Control hostControl;
    /// <summary>
    /// The host for this tool
    /// </summary>
    public Control Host {
        get {
            return hostControl;
        }
        set {
            hostControl = value;
        }
    }

    /// <summary>
    /// DockList sets this to true once the list is placed in pnlLeft, and HostList sets it back to
    /// false. IsListDocked returns it unchanged.
    /// </summary>
    private Boolean hasPendingChanges;

    /// <summary>
    /// Gets if this tool host is docked
    /// </summary>
    internal Boolean IsListDocked() {
        return hasPendingChanges;
    }

    /// <summary>
    /// Utility method to default formatting needed when docking this tool host
    /// </summary>
    public void DockList(System.Action hidePanel, int width) {
        //If the host for this tool is the main form, hide all tools first
        if (this.TopLevelControl == mainForm && hidePanel != null) {
            hidePanel();
        }

        // This check comes after the hide callback, so other tools are hidden even when there is
        // no list to dock.
        if (List == null) {
            return;
        }
        // The docked flag and the gallery's docked state are set together here. HostList clears
        // both together.
        hasPendingChanges = true;
        layerGallery.SetDocked(true);

        // The list is reparented only when it is not already in pnlLeft. Dock is reset to None so
        // fill docking does not override the explicit widths set below.
        if (List.Parent != pnlLeft) {
            if (List.Parent != null) {
                List.Parent.Controls.Remove(List);
            }
            List.Dock = DockStyle.None;
            pnlLeft.Controls.Add(List);
        }
        // The panel takes the full width and its children are one pixel narrower. For example, a
        // width of 250 gives pnlLeft 250 and both the list and the gallery host 249.
        pnlLeft.Width = width;

        pnlLeft.Visible = true;
        List.Width = width - 1;
        galleryPanelHost.Width = width - 1;

        galleryPanelHost.SetUseHeaderOffset(true);
        galleryPanelHost.GetHeader().UseDarkBackground = false;
        layerGallery.GetHeader().UseDarkBackground = false;
        pnlMain.Border.Style = BorderStyle3D.Raised1;
        pnlMain.GetHeader().ShowTopBorder = false;

        // The gallery is filled only when it has no items, normally on the first dock. Later docks
        // keep the items it already has.
        if (galleryPanel.Items.Count == 0) {
            RefreshGallery(isPanelVisible);
        }

        // Layout runs only after all sizes and header styles are set. The gallery is then raised
        // above its sibling controls.
        LayoutPanels();

        layerGallery.BringToFront();

        // A negative table id means no table is open, so the tab strip stays hidden while docked.
        if (this.currentTableId < 0) {
            tabControl.Visible = false;
        }
    }

    /// <summary>
    /// Utility method to default formatting needed when hosting this tool
    /// </summary>
    public void HostList(System.Action showPanel) {
        // The show callback runs before the null checks, so it runs even when List or Host is
        // missing.
        if (showPanel != null) {
            showPanel();
        }

        // Both a list and a host are required. Without them the docked flag, panel visibility and
        // borders are left unchanged.
        if (List != null && Host != null) {
            hasPendingChanges = false;
            layerGallery.SetDocked(false);
            pnlLeft.Visible = false;
            pnlMain.Border.Style = BorderStyle3D.Default;
            pnlMain.GetHeader().ShowTopBorder = true;

            // The list is moved and set to fill only when it is not already in Host. The project
            // control's layout is refreshed only in that case.
            if (List.Parent != Host) {
                if (List.Parent != null) {
                    List.Parent.Controls.Remove(List);
                }
                Host.Controls.Add(List);
                List.Dock = DockStyle.Fill;
                mainForm.ProjectCtrl.RefreshLayout();
            }

            List.BringToFront();
            layerGallery.GetHeader().UseDarkBackground = true;
            LayoutPanels();
        }
    }
                                    
    /// <summary>
    /// Utility method for adding favorites to this tool, this tool filters out certain types
    /// </summary>
    public Boolean TryAdd(PCSWMM.BaseFavorite favorite) {
        // The name check comes before the type check. The result is false for null, for a name
        // already in the default settings, or for a favorite that is not a FavoriteTable. Only in
        // the remaining case is the favorite added.
        if (favorite == null) return false;

        if (mainForm.GetDefaultSettings().ContainsKey(favorite.Name)) return false;

        FavoriteTable table = favorite as FavoriteTable;
        if (table == null) return false;

        mainForm.GetDefaultSettings().Add(favorite.Name, table);
        return true;
    }

    /// <summary>
    /// Triggers when a focus change in the favorite list occurs
    /// </summary>
    public void Rename(string name) {
        // Only opens the table with the given name. No stored favorite is changed.
        OpenTable(name);
	}

    /// <summary>
    /// Triggers when a new favorite is added to this tool
    /// </summary>
    public void Delete(string name) {
        // A null or empty name falls back to the help caption. The name is recorded once in the
        // registered names, and repeats are ignored.
        if (String.IsNullOrEmpty(name)) {
            name = FormMain.HelpCaption();
        }
        if (mainForm.GetRegisteredNames().ContainsKey(name)) return;

        mainForm.GetRegisteredNames().Add(name, true);
    }

    /// <summary>
    /// Triggers right before a delete event, return null for default behavior
    /// </summary>
    public string GetName() {
        // Save uses this text as the prompt caption when adding a new favorite meets an existing
        // name.
        return Localizer2.GetLocalizedString("7796");
    }

    /// <summary>
    /// Triggers right before a rename event, return null for default behavior
    /// </summary>
    public string GetPath() {
        // Save uses this text as the prompt caption when a rename meets an existing name.
        return Localizer2.GetLocalizedString("7799");
    }

    /// <summary>
    /// Triggered by various events, when something is being changed, added, or removed
    /// </summary>
    public Boolean Save(string name, string newName, Boolean isNew) {
        // Holds the caption chosen below, which depends on whether this is an add or a rename.
        string query = null;

        Boolean nameExists = false;
        //Check to see if the name already exists
        nameExists = mainForm.GetDefaultSettings().ContainsKey(newName);

        // Examples: renaming A to B when B exists prompts, and Yes removes both A and B. Adding B
        // when B exists prompts, and Yes removes B. Renaming A to B when B is absent removes A
        // without a prompt. Saving A under its own name returns true and changes nothing.
        if (nameExists) {
            //If this is a rename event... handle the conflict with a prompt
            if (isNew || name != newName) {
                string message = string.Format(Localizer2.GetLocalizedString("1302"), newName);

                if (isNew) query = GetName();
                else query = GetPath();

                // Any answer other than Yes returns false and leaves the dictionary untouched.
                if (FormMessage.ShowTextWithKindCaption(message, query, MessageButtons.YesNo, MessageBoxIcon.Question) != PCSWMM.Utility.DlgResult.Yes) {
                    return false;
                }
                // Entries are only removed here. This method never adds anything under newName.
                if (isNew) {                    
                    mainForm.GetDefaultSettings().Remove(newName);
                } else {
                    mainForm.GetDefaultSettings().Remove(name);
                    mainForm.GetDefaultSettings().Remove(newName);
                }
            }
        }
        else if(!isNew && name != newName) {
            //renaming when new name does not exists, just remove dictionary names
            mainForm.GetDefaultSettings().Remove(name);
        }
        // True tells the caller to go ahead, which includes the case where there was no clash.
        return true;
    }

    /// <summary>
    /// Triggers in the middle of the deletion of a list of favorites
    /// </summary>
    public Boolean LoadList(List<PCSWMM.BaseFavorite> favorites) {
        // The caption comes from the profile selector's manager title, but only when that manager
        // is a FavoriteManager. Otherwise the caption stays null.
        string message = null;
        string query = null;
        if (profileSelector.GetManager() != null) {
            FavoriteManager manager = profileSelector.GetManager() as FavoriteManager;
            if (manager != null) {
                query = manager.Title;
            }
        }
        // A single favorite gives a message with its name. Any other count, zero included, gives a
        // message with the count.
        if (favorites.Count == 1) message = string.Format(Localizer2.GetLocalizedString("7823"), favorites[0].Name);
        else message = string.Format(Localizer2.GetLocalizedString("7824"), favorites.Count);

        // Declining returns false before anything is removed.
        if (FormMessage.ShowTopMostWithCaption(message, query, MessageButtons.YesNo, MessageBoxIcon.Question, true) != PCSWMM.Utility.DlgResult.Yes) {
            return false;
        }

        // Names not found in the default settings are skipped. A name listed twice is removed on
        // its first occurrence and skipped on the second.
        for (int i = 0; i < favorites.Count; i++) {
            //Remove this static label
            if (mainForm.GetDefaultSettings().ContainsKey(favorites[i].Name)) {
                mainForm.GetDefaultSettings().Remove(favorites[i].Name);
            }
        }

        //Close the current table
        mainForm.GIStable.OpenTable(profileSelector.Text);
        // This runs after the table named by the profile selector's text has been reopened.
        // SaveAll runs only after both the removals and the reopen.
        mainForm.SaveAll();

        return true;
    }

    /// <summary>
    /// Triggers before a new favorite is added, return false to disallow
    /// </summary>
    public Boolean IsEmpty() {
        // Returns true unconditionally, so no new favorite is ever refused here.
        return true;
    }

    /// <summary>
    /// Triggers before a favorite is renamed, return false to disallow
    /// </summary>
    public Boolean IsValid() {
        // Returns true unconditionally, so no rename is ever refused here.
        return true;
    }

    /// <summary>
    /// This method returns a duplicated instance of the favorite for display
    /// </summary>
    public PCSWMM.BaseFavorite GetSelected() {
        // Each call builds a fresh favorite through CreateFavorite, not a stored instance.
        return CreateFavorite();
    }

    //global constants
    private static int HeaderHeightLarge;
    /// <summary>
    /// Each cached text and text array starts as null and is filled the first time its getter is
    /// called. ResetCachedStrings sets every one back to null.
    /// </summary>
    private static string CachedTextA;
    private static string cachedFilterText;
    private static string cachedHeaderCaption;
    private static string CachedTextB;
    private static string cachedCancelCaption;
    private static string CachedTextC;
    private static string CachedTextD;
    private static string cachedGroupLabel;
    private static string cachedMessageText;
    private static string cachedFilterLabel;
    private static string CachedTextE;
    private static string cachedTableName;
    private static string CachedTextF;
    private static string cachedExportLabel;
    private const string CenterSelectionLabel = "Center Selection";
    private const string SynchronizeTableCaption = "Synchronize Table";
    private static string[] cachedColumnTitles;
    private static string[] SharedNames;
    private static string[] cachedMenuItemTexts;
    private const int DefaultPrecision = 3;
    private const int MinimumIndex = 0;
    private const int ColumnBandCount = 4;
    internal const int HeaderPadding = 5;
    private static string[] cachedToolTipTexts;
    /// <summary>
    /// These tab indices run from 0 to 5, matching the six slots of LastTabIndexes.
    /// </summary>
    internal const int TabIndexGrid = 0;
    internal const int TabIndexList = 1;
    internal const int TabIndexMap = 2;
    internal const int TabIndexChart = 3;
    internal const int TabIndexTable = 4;
    internal const int TabIndexSummary = 5;
    private const int ColumnCount = 6;

    /// <summary>
    /// The constructor creates this with six entries, all set to -1.
    /// </summary>
    private int[] LastTabIndexes;
    private static string cachedWarningLabel;
    private static string cachedInfoLabel;
    private static string cachedDeleteHelpHtml;
    private static string cachedRemoveHelpHtml;
    private static string cachedPromptLabel;
    private static string cachedConfirmLabel;
    private static string cachedErrorLabel;
    private static string cachedStatusLabel;
    private static string cachedHintLabel;

    private TGIS_Layer currentLayer;

    //form main
    private FormMain mainForm;

    //local variables
    private Boolean isEditing;
    internal string baseViewName;
    internal Boolean isSynchronized;

    private Dictionary<string, int> columnIndexByName;
    private object contextObject;
    /// <summary>
    /// A negative value makes DockList hide the tab control.
    /// </summary>
    internal int currentTableId;

    private TTransect selectedTransect;
    private THydrograph hydrograph;
    private TLanduse landuse;
    private TAquifer aquifer;
    private TRaingage raingage;
    private TSnowpack selectedSnowpack;
    private TCurve curve;
    private TPollutant pollutant;
    private TPattern pattern;
    private TStreet selectedStreet;
    private TInlet inlet;

    private LidSection.TLID lid;

    private int firstUnitColumn;
    private int filterColumnIndex;
    private int itemHeight;
    private int fourthUnitColumn;
    private int fifthUnitColumn;
    internal int pendingRowIndex;
    internal int lastColumnIndex;

    private string[] columnNames;
    private Boolean isEditing2;

    private DataTable dataTable;
    private List<int> selectedRowIndexes;

    private DataGridViewCellStyle headerCellStyle;
    private DataGridViewCellStyle highlightHeaderStyle;
    internal DataGridViewCellStyle alternateCellStyle;

    private Boolean columnSelectionActive;

    /// <summary>
    /// The constructor creates these with case-insensitive invariant-culture comparers, so names
    /// that differ only in letter case map to the same entry.
    /// </summary>
    internal Dictionary<string, int> columnIndexes;
    internal Dictionary<string, int> ColumnOrder;
    internal Dictionary<string, int> FullColumnIndexByName;

    private NCommand commandOpen;
    private NCommand commandSave;
    private NCommand commandClose;

    private StyledToolbar mainToolbar;
    private NCommand commandMenu;
    private NCommand commandPanelRight;
    private NCommand commandPanelDouble;
    private NCommand centerSelectionCommand;
    private NCommand commandDeleteRow;
    private NCommand beginGroupCommand;
    private NCommand commandMoveDown;
    private NCommand commandCopy;
    private NCommand commandPaste;
    private NCommand commandExport;
    private NCommand addRecordCommand;
    private NCommand cellAlignCommand;
    private NCommand commandSynchronize;
    private NCommand commandRefresh;
    private NCommand commandFilter;
    private NCommand commandSort;

    private Label headerLabel;
    private CellColorPalette cellColorPalette;

    private ToolbarDecorator headerPanel;
    private Label secondaryInfoLabel;

    private DataSourcePicker rowLayout;
    private AlignMode displayMode;
    private FavoritePage summaryStyle;

    private TimedContextMenu contextMenu;

    private NCommand commandAddFavorite;
    private NCommand commandRemoveFavorite;
    private NCommand commandRenameFavorite;
    private NCommand centerViewCommand;

    /// <summary>
    /// Keys ignore case, so two favorite names that differ only in letter case collide.
    /// </summary>
    private Dictionary<string, FavoriteTable> favoritesByName;
    private Dictionary<string, FavoriteTable> favoritesBackup;

    private ProfileSelector profileSelector;
    private Label centerLabel;

    private Boolean isFavoritesVisible;
    private int favoriteCount;
    private bool isExporting;

    /// <summary>
    /// Starts as true. DockList passes it to RefreshGallery when the gallery has no items.
    /// </summary>
    private Boolean isPanelVisible = true;

    private FavoriteTable currentFavorite;
    private int activeGroupIndex = -1;

    private StyledToolbar secondToolbar;
    private StyledToolbar thirdToolbar;
    private StyledToolbar fourthToolbar;
    private StyledToolbar fifthToolbar;
    private NLineControl leftSeparator;
    private Panel leftPanelHost;
    private NLineControl bottomSeparator;
    private Panel rightPanelHost;
    private CollapsiblePanel galleryPanelHost;
    internal NGalleryPanel galleryPanel;
    private LayerGallery layerGallery;

    private String[] rowKeys;
    private string[] columnKeys;

    private Boolean hasCellError;

    private string keyColumnName;
    private string pendingText;
    private int lastWidth;
    private int lastHeight;
    private FormMain.ExportMode exportMode;

    private IContainer components;
    internal ScrollableDataGridView grid;
    private Control4 tabControl;
    private NRichTextLabel lblNoDataSet;
    private CollapsiblePanel pnlMain;
    private ContentHost pnlLeft;

    /// <summary>
    /// Runs once per process. It scales the 33-pixel header height for the display, then clears
    /// every cached text.
    /// </summary>
    static GISTable() {
        HeaderHeightLarge = AppHelpers.ScaleVertical(33);
        ResetCachedStrings();
    }

    /// <summary>
    /// Clears the cached localized texts so they are reloaded on next use
    /// </summary>
    public static void ResetCachedStrings() {
        // Nulling each cache makes its getter fetch the text again on the next call. The header's
        // selected-only label is also re-initialized at the end.
        CachedTextA = null;
        cachedFilterText = null;
        cachedHeaderCaption = null;
        CachedTextB = null;
        cachedCancelCaption = null;
        CachedTextC = null;
        cachedFilterLabel = null;
        CachedTextE = null;
        CachedTextD = null;
        cachedGroupLabel = null;
        cachedMessageText = null;
        cachedTableName = null;
        cachedExportLabel = null;
        CachedTextF = null;
        cachedWarningLabel = null;
        cachedInfoLabel = null;
        cachedDeleteHelpHtml = null;
        cachedRemoveHelpHtml = null;
        cachedPromptLabel = null;
        cachedConfirmLabel = null;
        cachedErrorLabel = null;
        cachedStatusLabel = null;
        cachedHintLabel = null;
        cachedColumnTitles = null;
        SharedNames = null;
        cachedMenuItemTexts = null;
        cachedToolTipTexts = null;
        PanelHeader.InitializeSelectedOnlyLabel();
    }

    /// <summary>
    /// Each getter below looks up its text once and returns the same string until
    /// ResetCachedStrings runs. Some use GetLocalizedString and others use GetLocalizedName, each
    /// as written.
    /// </summary>
    private static string GetSettingsLabel() {
        if (CachedTextA == null) {
            CachedTextA = Localizer2.GetLocalizedString("5710");
        }
        return CachedTextA;
    }

    private static string GetSettingsHint() {
        if (cachedFilterText == null) {
            cachedFilterText = Localizer2.GetLocalizedString("5711");
        }
        return cachedFilterText;
    }

    private static string GetHeaderCaption() {
        if (cachedHeaderCaption == null) {
            cachedHeaderCaption = Localizer2.GetLocalizedString("472");
        }
        return cachedHeaderCaption;
    }

    private static string GetDialogTitle() {
        if (CachedTextB == null) {
            CachedTextB = Localizer2.GetLocalizedString("7829");
        }
        return CachedTextB;
    }

    private static string GetCancelCaption() {
        if (cachedCancelCaption == null) {
            cachedCancelCaption = Localizer2.GetLocalizedName("1811");
        }
        return cachedCancelCaption;
    }

    private static string GetApplyCaption() {
        if (CachedTextC == null) {
            CachedTextC = Localizer2.GetLocalizedName("7830");
        }
        return CachedTextC;
    }

    private static string GetFilterLabel() {
        if (cachedFilterLabel == null) {
            cachedFilterLabel = Localizer2.GetLocalizedName("1158");
        }
        return cachedFilterLabel;
    }

    private static string GetSortLabel() {
        if (CachedTextE == null) {
            CachedTextE = Localizer2.GetLocalizedString("4990");
        }
        return CachedTextE;
    }

    internal static string GetDefaultName() {
        if (CachedTextD == null) {
            CachedTextD = Localizer2.GetLocalizedString("599");
        }
        return CachedTextD;
    }

    private static string GetGroupLabel() {
        if (cachedGroupLabel == null) {
            cachedGroupLabel = Localizer2.GetLocalizedString("7832");
        }
        return cachedGroupLabel;
    }

    private static string GetMessageText() {
        if (cachedMessageText == null) {
            cachedMessageText = Localizer2.GetLocalizedString("7833");
        }
        return cachedMessageText;
    }

    internal static string GetTableName() {
        if (cachedTableName == null) {
            cachedTableName = Localizer2.GetLocalizedName("119");
        }
        return cachedTableName;
    }

    internal static string GetFileLabel() {
        if (CachedTextF == null) {
            CachedTextF = Localizer2.GetLocalizedName("7831");
        }
        return CachedTextF;
    }

    internal static string GetExportLabel() {
        if (cachedExportLabel == null) {
            cachedExportLabel = Localizer2.GetLocalizedName("10769");
        }
        return cachedExportLabel;
    }

    /// <summary>
    /// The cached array is returned to every caller as the same instance, so changing an element
    /// changes it for all callers until the next reset.
    /// </summary>
    internal static string[] GetColumnTitles() {
        if (cachedColumnTitles == null) {
            cachedColumnTitles = new string[] {
                Localizer2.GetLocalizedString("4957"),
                Localizer2.GetLocalizedString("7834"),
                Localizer2.GetLocalizedString("7835"),
                Localizer2.GetLocalizedString("7836")
            };
        }
        return cachedColumnTitles;
    }

    internal static string[] GetColumnNames() {
        if (SharedNames == null) {
            SharedNames = new string[] {
                Localizer2.GetLocalizedString("1811"),
                Localizer2.GetLocalizedString("7837"),
                Localizer2.GetLocalizedString("7838"),
                Localizer2.GetLocalizedString("4042")
            };
        }
        return SharedNames;
    }

    /// <summary>
    /// Two entries join two texts in the form "first (second)". The others are single texts.
    /// </summary>
    internal static string[] GetMenuItemTexts() {
        if (cachedMenuItemTexts == null) {
            cachedMenuItemTexts = new string[] {
                Localizer2.GetLocalizedString("7839"),
                Localizer2.GetLocalizedString("4044"),
                Localizer2.GetLocalizedString("7840") + " (" + Localizer2.GetLocalizedString("4048") + ")",
                Localizer2.GetLocalizedString("7841") + " (" + Localizer2.GetLocalizedString("299") + ")",
                Localizer2.GetLocalizedString("7842"),
                Localizer2.GetLocalizedString("7843"),
                Localizer2.GetLocalizedString("7844"),
                Localizer2.GetLocalizedString("7845"),
                Localizer2.GetLocalizedString("7846"),
                Localizer2.GetLocalizedString("7847")
            };
        }
        return cachedMenuItemTexts;
    }

    internal static string[] GetToolTipTexts() {
        if (cachedToolTipTexts == null) {
            cachedToolTipTexts = new string[] {
                Localizer2.GetLocalizedName("7848"),
                Localizer2.GetLocalizedName("7849"),
                Localizer2.GetLocalizedName("7850"),
                Localizer2.GetLocalizedName("7851"),
                Localizer2.GetLocalizedName("7852"),
                Localizer2.GetLocalizedName("7853"),
                Localizer2.GetLocalizedName("6722")
            };
        }
        return cachedToolTipTexts;
    }

    private static string GetWarningLabel() {
        if (cachedWarningLabel == null) {
            cachedWarningLabel = Localizer2.GetLocalizedString("7854");
        }
        return cachedWarningLabel;
    }

    private static string GetInfoLabel() {
        if (cachedInfoLabel == null) {
            cachedInfoLabel = Localizer2.GetLocalizedString("7855");
        }
        return cachedInfoLabel;
    }

    /// <summary>
    /// Puts a bold heading and two line breaks before the body text, then formats the result with
    /// TaskDialog.FormatContent once and caches it.
    /// </summary>
    private static string GetDeleteHelpHtml() {
        if (cachedDeleteHelpHtml == null) {
            cachedDeleteHelpHtml = TaskDialog.FormatContent(string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("7900")) + Localizer2.GetLocalizedString("7856"));
        }
        return cachedDeleteHelpHtml;
    }

    /// <summary>
    /// Same layout as GetDeleteHelpHtml, differing only in the body text.
    /// </summary>
    private static string GetRemoveHelpHtml() {
        if (cachedRemoveHelpHtml == null) {
            cachedRemoveHelpHtml = TaskDialog.FormatContent(string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("7900")) + Localizer2.GetLocalizedString("7640"));
        }
        return cachedRemoveHelpHtml;
    }

    private static string GetPromptLabel() {
        if (cachedPromptLabel == null) {
            cachedPromptLabel = Localizer2.GetLocalizedString("7857");
        }
        return cachedPromptLabel;
    }

    private static string GetConfirmLabel() {
        if (cachedConfirmLabel == null) {
            cachedConfirmLabel = Localizer2.GetLocalizedString("7859");
        }
        return cachedConfirmLabel;
    }

    private static string GetErrorLabel() {
        if (cachedErrorLabel == null) {
            cachedErrorLabel = Localizer2.GetLocalizedString("7860");
        }
        return cachedErrorLabel;
    }

    private static string GetStatusLabel() {
        if (cachedStatusLabel == null) {
            cachedStatusLabel = Localizer2.GetLocalizedString("7861");
        }
        return cachedStatusLabel;
    }

    private static string GetHintLabel() {
        if (cachedHintLabel == null) {
            cachedHintLabel = Localizer2.GetLocalizedString("7862");
        }
        return cachedHintLabel;
    }

    internal Boolean IsSingleMode() {
        return GetDisplayMode() == AlignMode.Value1;
    }

    private Boolean IsLargeIconSize() {
        // Tab must be set before this is called. It compares the tab's icon size with the
        // Alternate export mode value.
        return Tab.IconSize == FormMain.ExportMode.Alternate;
    }

    internal Boolean IsCommand17On() {
        // Returns false when the command has not been created yet, rather than reading Checked on
        // null.
        return commandFilter != null && commandFilter.Checked;
    }

    /// <summary>
    /// Returns false while the command is null, the same way as the filter check.
    /// </summary>
    internal Boolean IsCommand4On() {
        return commandPanelRight != null && commandPanelRight.Checked;
    }

    /// <summary>
    /// Returns false while the command is null, the same way as the filter check.
    /// </summary>
    internal Boolean IsCommand5On() {
        return commandPanelDouble != null && commandPanelDouble.Checked;
    }

    internal AlignMode GetDisplayMode() {
        return displayMode;
    }

    private void SetDisplayMode(AlignMode mode) {
        displayMode = mode;
    }

    internal FavoritePage GetViewModel() {
        return summaryStyle;
    }

    public GISTable() {
        // Registers this instance on the main form before any other setup runs.
        AppContext.MainForm.GIStable = this;

        columnIndexes = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        ColumnOrder = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        FullColumnIndexByName = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        selectedRowIndexes = new List<int>();

        favoritesByName = new Dictionary<string, FavoriteTable>(StringComparer.InvariantCultureIgnoreCase);
        favoritesBackup = new Dictionary<string, FavoriteTable>(StringComparer.InvariantCultureIgnoreCase);

        InitializeComponent();

        //Init fields and controls that require intialize component to run first
        InitializeComponents();

        //initialize data control
        DisableInfo();

        // Starts empty, apart from any table loaded later.
        dataTable = new DataTable();

        LastTabIndexes = new int[6];
        for (int i = 0; i < this.LastTabIndexes.Length; i++) {
            LastTabIndexes[i] = -1;
        }

        //setup grid and initialize its header
        grid.ColumnHeadersHeight = HeaderHeightLarge;
        // Users cannot reorder columns, so display order stays under the control's own
        // dictionaries.
        grid.CellBorderStyle = DataGridViewCellBorderStyle.Single;
        grid.AllowUserToOrderColumns = false;
        // Double buffering the grid reduces flicker when it repaints.
        SetControlDoubleBuffered(grid, true);
        tabControl.Visible = false;
        grid.Visible = false;

        columnIndexByName = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);

        //setup Events
        grid.CellBeginEdit += grid_CellBeginEdit;
        grid.ColumnHeaderMouseClick += grid_ColumnHeaderMouseClick;
        grid.MouseUp += grid_MouseUp;
        grid.CellEndEdit += grid_CellEndEdit;
        grid.DataError += grid_DataError;
        grid.SelectionChanged += grid_SelectionChanged;
        grid.KeyUp += grid_KeyUp;
        grid.CellContentClick += grid_CellContentClick;
        grid.ColumnHeaderMouseDoubleClick += grid_ColumnHeaderMouseDoubleClick;

        // The shared factory builds the gallery, which is wired to item clicks and wrapped in a
        // collapsible host inside pnlLeft at (-1, -1). DockList later sizes that host one pixel
        // narrower than pnlLeft.
        galleryPanel = GISTable.CreateGalleryPanel();
        galleryPanel.ItemClick += new NGalleryItemEventHandler(this.galleryPanel_ItemClick);
        galleryPanelHost = new CollapsiblePanel();
        galleryPanelHost.SetUseHeaderOffset(true);
        galleryPanelHost.SetContent(galleryPanel);

        pnlLeft.Controls.Add(galleryPanelHost);
        galleryPanelHost.Location = new Point(-1, -1);

        layerGallery = new LayerGallery();
        //Only one can be docked at once
        listControl = layerGallery;

        tabControl.Renderer = new StyledTabRenderer(tabControl);

        // Each of the three header label clicks goes to its own handler. Each handler removes one
        // filter or view restriction.
        pnlMain.GetHeader().UseDarkBackground = false;
        pnlMain.GetHeader().ActionClicked += this.OnPanelMouseDown;
        pnlMain.GetHeader().SelectedOnlyClicked += this.OnPanelRightClick;
        pnlMain.GetHeader().ProfileOnlyClicked += this.OnPanelDoubleClick;
        pnlMain.FillInfo.FillStyle = FillStyle.None;

        // The view reloads last, after all controls, events and dictionaries exist.
        ReloadView(false);
    }

    /// <summary>
    /// Behavior when clicking the header's selected-only label
    /// </summary>
    private void OnPanelRightClick(object sender, MouseEventArgs e) {
        // Unchecks the selected-only command and hides its header label, then reloads the main
        // form's current layer without that restriction.
        commandPanelRight.Checked = false;
        pnlMain.GetHeader().ShowSelectedOnly = false;
        this.RefreshLayerAsync(mainForm.GetCurrentLayer());
    }

    /// <summary>
    /// Behavior when clicking the header's profile-only label
    /// </summary>
    private void OnPanelDoubleClick(object sender, MouseEventArgs e) {
        // Works like the selected-only handler, but also clears the pending value before reloading
        // the layer.
        commandPanelDouble.Checked = false;
        pnlMain.GetHeader().ShowProfileOnly = false;
        this.ClearPendingValue();
        this.RefreshLayerAsync(mainForm.GetCurrentLayer());
    }

    /// <summary>
    /// Behavior when clicking the header's action label
    /// </summary>
    private void OnPanelMouseDown(object sender, MouseEventArgs e) {
        // Clears the grid filter first. If a favorite is active, its stored filter text is dropped
        // and the cell-align command's check is set from whether the favorite still needs a column
        // filter on the grid.
        ApplyFilter(null);
        if (currentFavorite != null) {
            currentFavorite.FilterText = null;
            cellAlignCommand.Checked = currentFavorite.NeedsColumnFilter(grid);
        }
    }

    internal static NGalleryPanel CreateGalleryPanel() {
        // Each call returns a new single-select vertical gallery with focus rectangle, fill,
        // shadow and stroke drawing turned off.
        SeparatedGalleryPanel panel = new SeparatedGalleryPanel();

        panel.Location = new System.Drawing.Point(0, 0);
        panel.SelectionMode = GalleryPanelSelectionMode.One;
        panel.ItemLayout = GalleryPanelLayout.Vertical;
        panel.Visible = true;
        panel.ShowFocusRect = false;
        panel.Dock = DockStyle.None;
        panel.FillInfo.Draw = false;
        panel.ShadowInfo.Draw = false;
        panel.StrokeInfo.Draw = false;

        return panel;
    }

    private void OnEditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e) {
        // Only combo-box editors whose item height is below the main form's list item height are
        // changed. Owner-draw fixed mode is set because a combo box ignores ItemHeight in normal
        // draw mode.
        try {
            ComboBox comboBox = e.Control as ComboBox;
            if (comboBox != null) {
                if (comboBox.ItemHeight < mainForm.ListItemHeight) {
                    comboBox.DrawMode = DrawMode.OwnerDrawFixed;
                    comboBox.ItemHeight = mainForm.ListItemHeight;
                }
            }
        } catch (Exception ex) {
            // Any exception is written to the console and swallowed, so the editor is still shown.
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Hack for showing the menu
    /// </summary>
    public void ShowMenu() {
        // Runs commandMenu through AppHelpers.ClickToolbarCommand rather than opening a menu
        // directly.
        AppHelpers.ClickToolbarCommand(commandMenu);
    }
}
