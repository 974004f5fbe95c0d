/*
 * A user control that imports data into the project's vector layers from other GIS layers, from
 * data files or from a database connection. ApplyTheme builds one LayerImportItem for each
 * destination vector layer and lists them in a gallery. Selecting a gallery entry makes that item
 * currentItem, and ShowCurrentItem copies its options into the checkboxes and fills the two-column
 * field-matching grid. Checkbox, combo and grid handlers write each change back into currentItem.
 * ApplyImport depends on the mode set by one of the Show...Mode methods: it either runs
 * ImportShapes on every item or reads each item's table through OLE DB, ODBC or a text reader, and
 * both paths write to one shared report StringBuilder. Favorites save and restore the whole page
 * as ImportLayerSettings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.Enums;
using PCSWMM.LyrProp;
using PCSWMM.Utility;
using TatukGIS.NDK;

using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;

/// <summary>
/// Also serves as the IFavoriteStore for its favorites control. The interface members near the end
/// pass saving, renaming and the selected favorite through to that control and its manager.
/// </summary>
public class ImportToLayers : UserControl, IFavoriteStore
{
    /// <summary>
    /// Static, so the "remember settings" choice outlives this control. LocalizeTexts copies it
    /// into chkRememberSettings, and ApplyImport copies the checkbox back.
    /// </summary>
    private static bool rememberSettings;
    internal const int SourceModeGis = 0;
    internal const int SourceModeDataFile = 1;
    /// <summary>
    /// GetSearchTolerance converts this many screen pixels into map units along X. ImportTable
    /// passes that distance to each item's ImportRows.
    /// </summary>
    private const int ToleranceInPixels = 9;
    /// <summary>
    /// Filter for OpenSourceDataFile. The localized pieces are joined with '|', which
    /// OpenFileDialog reads as alternating description and pattern parts.
    /// </summary>
    private readonly string dataFileFilter = Localizer2.GetLocalizedString("255") + Localizer2.GetLocalizedString("1647") + "|" + Localizer2.GetLocalizedString("4773") + "|" + Localizer2.GetLocalizedString("6174") + "|" + Localizer2.GetLocalizedString("485");
    private readonly string sourceDataFileText = Localizer2.GetLocalizedString("268");
    internal readonly string ReportTitleText = Localizer2.GetLocalizedString("269");
    internal readonly string ReportHeaderText = Localizer2.GetLocalizedString("270");
    internal readonly string ConfirmationText = Localizer2.GetLocalizedString("119");
    /// <summary>
    /// btnClearAll_Click writes this text into every mapping. UpdateSummary compares cell text to
    /// it, ignoring case and surrounding spaces, and counts an equal value as unmatched.
    /// </summary>
    internal readonly string NoMatchValue = Localizer2.GetLocalizedString("202");
    /// <summary>
    /// Format string whose {0} is filled with the destination layer's name. Its result is used as
    /// the header of grid column 0.
    /// </summary>
    private string destinationHeaderFormat = Localizer2.GetLocalizedString("9570");
    internal readonly string ValueColumnHeader = Localizer2.GetLocalizedString("266");
    /// <summary>
    /// Label format for GIS mode. UpdateSourceLabels fills it with the destination layer name.
    /// </summary>
    private string gisSourceFormat = Localizer2.GetLocalizedString("9571") + AppConstants.ColonSeparator();
    /// <summary>
    /// Although the name says otherwise, UpdateSourceLabels uses this as the lblSource format in
    /// data-file mode, with the destination layer name as {0}.
    /// </summary>
    private string flagSettingKey = Localizer2.GetLocalizedString("9572") + AppConstants.ColonSeparator();
    /// <summary>
    /// Holds the database connection string. It is set by ShowDatabaseDialog or by LoadFavorite and
    /// saved into favorites by BuildCurrentFavorite. A "Provider" prefix routes every database read
    /// through OLE DB; anything else goes through ODBC.
    /// </summary>
    private string profileSettingKey;
    /// <summary>
    /// Both styles are cloned in ApplyTheme after the palette is applied. matchedCellStyle differs
    /// only in its light-green back color, which UpdateSummary gives to matched destination cells.
    /// </summary>
    private DataGridViewCellStyle defaultCellStyle;
    private DataGridViewCellStyle matchedCellStyle;
    /// <summary>
    /// One item for each destination vector layer, in the same order as the gallery entries. Index
    /// i here and gallery index i therefore refer to the same layer, and SelectLayerItem relies on
    /// that.
    /// </summary>
    private List<LayerImportItem> importItems;
    private FormMain formMain;
    private FormImport formImport;
    /// <summary>
    /// Null unless exactly one gallery entry is selected. Most handlers check for null before they
    /// write options into it.
    /// </summary>
    private LayerImportItem currentItem;
    private ImportToLayerType importType;
    /// <summary>
    /// Shared report text. ResetReport, ApplyImport and ValidateBeforeImport each replace it,
    /// AppendReportLine and the import items add to it, and FinalizeImport sets it to null.
    /// </summary>
    private StringBuilder report;
    /// <summary>
    /// Set while the code itself fills the grid or sets the table combo. CellEndEdit and
    /// cmbTables_SelectedIndexChanged check it so they ignore those changes.
    /// </summary>
    private bool isUpdatingGrid;
    /// <summary>
    /// Layer names registered through AddPendingFile. RemovePendingLayers deletes each of them from
    /// the main form and then empties the list.
    /// </summary>
    private List<string> pendingFiles;
    private ImportLayersControl favoritesControl;
    private DataSourcePicker dataSourcePicker;
    /// <summary>
    /// Created once in the constructor. SetupMappingColumns clears the grid's columns on every fill
    /// and adds this same column back as column 0.
    /// </summary>
    private DataGridViewColumn colDstName;
    private StyledToolbar wizardToolbar;
    private NCommand optionsPopupCommand;
    private NCommand pageCommandOne;
    private IContainer components;
    private Label lblTitle;
    private PictureBox picLogo;
    private GrayedTextGroupBox grpSummary;
    private Label lblSummary;
    private ComboBoxWithDefaultText cmbTables;
    private Label lblTable;
    private NCheckBox chkUpdateCoors;
    private CaptionTextBox txtDataFile;
    private NCheckBox chkDeleteAll;
    private Label lblSource;
    private NCheckBox chkSelectedOnly;
    private ScrollableDataGridView gridAttributesMatching;
    private NButton btnClearAll;
    private NCheckBox chkUpdateMatchingOnly;
    private Label lblLayers;
    private NGalleryPanel lstLayers;
    private CommandOptionButton btnRestructure;
    private NCheckBox chkImportNew;
    private NCheckBox chkTag;
    private CaptionTextBox txtTag;
    private Label lblTag;
    private Label lblFavorites;
    private ComboBoxWithDefaultText cmbSourceLayer;
    private StyledToolbar barOpenSource;
    private NCommand pageCommandTwo;
    private GrayedTextGroupBox grpOptions;
    private GrayedTextGroupBox grpAttributesMatching;
    private Label lblDataSource;
    private NCheckBox chkRememberSettings;

    /// <summary>
    /// The order matters. InitializeComponent must create the controls before anything touches
    /// them. AddClearSourceCommand and AddFavoritesControl must run before HookEvents, which
    /// subscribes to pageCommandOne and favoritesControl. AddImportWizardCommand shrinks the
    /// favorites control, so it must run after AddFavoritesControl.
    /// </summary>
    public ImportToLayers(FormImport owner)
    {
        this.pendingFiles = new List<string>();
        this.formMain = AppContext.MainForm;
        this.formImport = owner;
        this.InitializeComponent();
        this.AddClearSourceCommand();
        this.LocalizeTexts();
        this.AddFavoritesControl();
        if (this.formMain.IsSwmmEngine() || this.formMain.IsEpanetEngine())
        {
            this.AddImportWizardCommand();
        }
        this.HookEvents();
        // Matches the tag label and box to chkTag's initial state, the same way
        // chkTag_CheckedChanged does later.
        this.lblTag.Enabled = this.txtTag.Enabled = this.chkTag.Checked;
        this.picLogo.Visible = false;
        // The source-layer combo and the data-file box share one position. The Show...Mode methods
        // make only the one that fits the mode visible.
        this.cmbSourceLayer.Location = this.txtDataFile.Location;
        this.txtDataFile.Width = this.cmbSourceLayer.Width;
        LayoutHelpers.AlignRightOf(this.barOpenSource, this.cmbSourceLayer);
        this.AddDataSourcePicker();
        // DisabledAwareTextCell is the cell template for the destination-field column.
        // SetupMappingColumns reuses this column each time the grid is rebuilt.
        this.colDstName = new DataGridViewColumn(new DisabledAwareTextCell());
        this.colDstName.Name = "colDstName";
    }

    /// <summary>
    /// Adds a second command to barOpenSource next to the open-file command. pageCommandOne_Click
    /// clears the chosen source layer.
    /// </summary>
    private void AddClearSourceCommand()
    {
        this.pageCommandOne = new NCommand();
        this.pageCommandOne.Properties.Text = Localizer2.GetLocalizedString("1731");
        this.pageCommandOne.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_remove;
        this.barOpenSource.Commands.Add(this.pageCommandOne);
    }

    /// <summary>
    /// Stores the chosen page as the current item's Options.Style. ShowCurrentItem passes it back
    /// to dataSourcePicker when the item is shown again. It does nothing when no single layer is
    /// selected.
    /// </summary>
    internal void SetProjection(FavoritePage page)
    {
        if (this.currentItem != null)
        {
            this.currentItem.Options.Style = page;
        }
    }

    /// <summary>
    /// Places the picker below lblDataSource inside the options group. Its width runs to txtTag's
    /// right edge, and its first page comes from the main GIS table's view model.
    /// </summary>
    private void AddDataSourcePicker()
    {
        this.dataSourcePicker = new DataSourcePicker(this);
        this.dataSourcePicker.Height = this.btnClearAll.Height + 2;
        this.dataSourcePicker.Location = new Point(this.chkTag.Location.X, this.lblDataSource.Bounds.Bottom + 6);
        this.dataSourcePicker.Width = this.txtTag.Bounds.Right - this.dataSourcePicker.Location.X;
        this.dataSourcePicker.ApplyInputFieldStyle();
        this.dataSourcePicker.SetSelectedPage(this.formMain.GIStable.GetViewModel());
        this.grpOptions.Controls.Add(this.dataSourcePicker);

    }

    /// <summary>
    /// The width runs from lblFavorites' X to the right edge of btnClearAll. btnClearAll sits
    /// inside grpAttributesMatching, so the group's X is added to turn its right edge into this
    /// control's coordinates. With the designer sizes this is 249 + 75 + 526 - 558 = 292 pixels.
    /// </summary>
    private void AddFavoritesControl()
    {
        this.favoritesControl = new ImportLayersControl(this);

        this.lblFavorites.Parent.Controls.Add(this.favoritesControl);
        this.favoritesControl.Location = new System.Drawing.Point(this.lblFavorites.Location.X, this.lblFavorites.Bounds.Bottom + 6);
        this.favoritesControl.Height = this.cmbSourceLayer.Height;
        this.favoritesControl.Width = this.btnClearAll.Bounds.Right + this.grpAttributesMatching.Location.X - this.favoritesControl.Location.X;
    }

    /// <summary>
    /// Called only for SWMM or EPANET engines. The favorites control loses the toolbar's width plus
    /// the standard gap, and the toolbar is placed in that freed space.
    /// </summary>
    private void AddImportWizardCommand()
    {
        this.wizardToolbar = new StyledToolbar();
        this.Controls.Add(this.wizardToolbar);
        this.optionsPopupCommand = new NCommand();
        this.optionsPopupCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.Wizard16;
        this.optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("10428");
        this.optionsPopupCommand.Properties.TooltipText = Localizer2.GetLocalizedString("10429");
        this.optionsPopupCommand.Click += new CommandEventHandler(this.optionsPopupCommand_Click);
        this.wizardToolbar.Commands.Add(this.optionsPopupCommand);
        this.favoritesControl.Width = this.favoritesControl.Width - LayoutHelpers.ControlGap - this.wizardToolbar.Width;
        LayoutHelpers.AlignRightOf(this.wizardToolbar, this.favoritesControl);
    }

    /// <summary>
    /// Lets the user pick a folder and matches each destination layer, by name, to a source file in
    /// it. Each item is reset first. Items without a file, or whose file fails to load, are kept in
    /// a list for the geopackage fallback. If any source was set, OK is enabled and the user is
    /// offered a favorite named after the folder or the geopackage.
    /// </summary>
    private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
    {
        ImportToLayers.ImportContext context = default(ImportToLayers.ImportContext);
        context.extensionIndex = this.CreateExtensionIndex();
        string directory;
        string info;
        bool anySourceFound = false;
        List<LayerImportItem> unmatchedItems = new List<LayerImportItem>();
        try
        {
            // The folder choice and its remembered starting location go through the main form's
            // POI store and location path 13. The chosen folder is saved back to the same slot.
            if (this.formMain.GetPOIStore().SelectFile(this.optionsPopupCommand.Properties.TooltipText, null, this.formMain.locationPaths.GetPath(13), this.formImport, Localizer2.GetLocalizedString("10430")))
            {
                context.sourceFolder = this.formMain.GetPOIStore().CurrentFile();
                this.formMain.locationPaths.SetPath(13, context.sourceFolder);
                // Stores the single selected index so the same layer can be selected again after
                // the sources change. Index 0 is used when there was no single selection.
                int selectedIndex = 0;
                if (this.lstLayers.SelectedItems != null && this.lstLayers.SelectedItems.Length == 1)
                {
                    selectedIndex = this.lstLayers.SelectedItems[0].Index;
                }
                this.lstLayers.DeselectAll();
                // Clears the message buffer so that only messages raised by these
                // SetSourceFromPath calls are flushed at the end.
                FormMain.ResetMessageBuffer();
                foreach (NGalleryItem nGalleryItem in this.lstLayers.Items)
                {
                    LayerImportItem item = nGalleryItem.Label.Tag as LayerImportItem;
                    if (item != null)
                    {
                        item.ResetImport();
                        // A match sets the source with the layer's own name as the sub-layer name
                        // and false as the third argument. OpenSourceLayerFile passes null and
                        // true instead.
                        if (ImportToLayers.TryFindSourceFile(item.tgis_LayerVector_0.Name, out directory, ref context))
                        {
                            if (item.SetSourceFromPath(directory, item.tgis_LayerVector_0.Name, false))
                            {
                                anySourceFound = true;
                            }
                            else
                            {
                                unmatchedItems.Add(item);
                            }
                        }
                        else
                        {
                            unmatchedItems.Add(item);
                        }
                    }
                }

                info = Path.GetFileName(context.sourceFolder);
                // The geopackage is tried only when no layer matched a file of its own. In that
                // case info switches from the folder name to the geopackage's file name.
                if (!anySourceFound && this.TryImportFromGeoPackage(context.sourceFolder, unmatchedItems, ref info))
                {
                    anySourceFound = true;
                }

                this.lstLayers.Refresh();
                // Deselecting everything and then selecting this entry again shows the item with
                // its new source.
                this.lstLayers.Items[selectedIndex].Selected = true;
                // Three outcomes: sources were found, which offers to save a favorite; only load
                // messages were raised, which are flushed; or nothing was found, which shows an
                // error with the folder path.
                if (anySourceFound)
                {
                    this.formImport.EnableOk();
                    this.favoritesControl.SelectedIndex(-1);
                    this.SaveAsFavorite(info);
                }
                else if (FormMain.HasPendingMessages())
                {
                    FormMain.FlushMessages("");
                }
                else
                {
                    FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("10431") + "\r\n\r\n" +
                        context.sourceFolder, Localizer2.GetLocalizedString("10432"), MessageBoxIcon.Hand);
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }

    }

    /// <summary>
    /// Works only when the folder holds exactly one .gpkg file. Each unmatched item then tries that
    /// file, using its own layer name as the sub-layer. With two geopackages, for example a.gpkg
    /// and b.gpkg, it returns false and changes nothing.
    /// </summary>
    private bool TryImportFromGeoPackage(string folder, List<LayerImportItem> items, ref string favoriteName)
    {
        bool result = false;
        string[] files = Directory.GetFiles(folder, "*.gpkg");
        if (files != null && files.Length == 1)
        {
            folder = files[0];
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].SetSourceFromPath(folder, items[i].tgis_LayerVector_0.Name, false))
                {
                    result = true;
                }
            }

            // The favorite name changes whenever exactly one geopackage exists, even if no item
            // could load from it.
            favoriteName = Path.GetFileNameWithoutExtension(folder);
            return result;
        }

        return false;
    }


    /// <summary>
    /// Builds a favorite from the current page and opens it in a FavoriteEditor popup attached to
    /// the wizard command. It is saved only if the popup closes with OK, and the popup is released
    /// in either case. When no layer has anything to save, BuildCurrentFavorite shows its message
    /// and nothing else happens.
    /// </summary>
    private void SaveAsFavorite(string favoriteName)
    {
        List<BaseFavorite> list = new List<BaseFavorite>();
        BaseFavorite baseFavorite = this.BuildCurrentFavorite(true);
        if (baseFavorite != null)
        {
            baseFavorite.Name = favoriteName;
            list.Add(baseFavorite);
            FavoriteEditor favoriteEditor = new FavoriteEditor(this.favoritesControl.favoriteManager, list, true, true);
            // The popup is anchored to optionsPopupCommand. This is the only caller, and it is the
            // wizard button's click handler.
            NPopup popup = AppContext.MainForm.CreatePopupForCommand(this.TopLevelControl, favoriteEditor, this.optionsPopupCommand);
            popup.Display();
            MyPopup.lastClickTime = DateTime.Now;
            if (popup.CloseResult == PopupCloseResult.OK)
            {
                favoriteEditor.SaveFavorite();
            }
            favoriteEditor.ReleasePopup();
        }

    }

    /// <summary>
    /// Maps each extension the folder match accepts to its position in this list. TryFindSourceFile
    /// only tests whether a key is present and enumerates the keys.
    /// </summary>
    private Dictionary<string, int> CreateExtensionIndex()
    {
        string[] array = new string[]
        {
            ".shp",
            ".dxf",
            ".xml",
            ".json",
            ".gpkg",
            ".csv"
        };
        // The comparer ignores case, so a file named "Pipes.SHP" still matches ".shp" in the
        // prefix and substring passes of TryFindSourceFile.
        Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < array.Length; i++)
        {
            dictionary.Add(array[i], i);
        }

        return dictionary;
    }

    /// <summary>
    /// Called once from the constructor, after every control it subscribes to has been created.
    /// </summary>
    private void HookEvents()
    {
        this.chkImportNew.CheckedChanged += new EventHandler(this.chkImportNew_CheckedChanged);
        this.chkUpdateMatchingOnly.CheckedChanged += new EventHandler(this.chkUpdateMatchingOnly_CheckedChanged);
        this.chkSelectedOnly.CheckedChanged += new EventHandler(this.chkSelectedOnly_CheckedChanged);
        this.chkDeleteAll.CheckedChanged += new EventHandler(this.chkDeleteAll_CheckedChanged);
        this.chkUpdateCoors.CheckedChanged += new EventHandler(this.chkUpdateCoors_CheckedChanged);
        this.chkTag.CheckedChanged += new EventHandler(this.chkTag_CheckedChanged);
        this.txtTag.TextChanged += new EventHandler(this.txtTag_TextChanged);
        // One DataError handler is created the first time any instance hooks its grid. It is
        // stored in DataErrorHolder, and every later instance reuses that same delegate.
        this.gridAttributesMatching.DataError += DataErrorHolder.DataErrorHandler ?? (DataErrorHolder.DataErrorHandler = new DataGridViewDataErrorEventHandler(BaseLayerProperties.HandleDataError));
        this.gridAttributesMatching.CellEndEdit += new DataGridViewCellEventHandler(this.gridAttributesMatching_CellEndEdit);
        this.gridAttributesMatching.CellValidating += new DataGridViewCellValidatingEventHandler(this.gridAttributesMatching_CellValidating);
        this.gridAttributesMatching.EditingControlShowing += new DataGridViewEditingControlShowingEventHandler(this.gridAttributesMatching_EditingControlShowing);
        this.gridAttributesMatching.CellBeginEdit += new DataGridViewCellCancelEventHandler(this.gridAttributesMatching_CellBeginEdit);
        this.gridAttributesMatching.CellMouseClick += new DataGridViewCellMouseEventHandler(this.gridAttributesMatching_CellMouseClick);
        this.gridAttributesMatching.CellMouseMove += new DataGridViewCellMouseEventHandler(this.gridAttributesMatching_CellMouseMove);
        this.gridAttributesMatching.ColumnHeaderMouseDoubleClick += new DataGridViewCellMouseEventHandler(this.gridAttributesMatching_ColumnHeaderMouseDoubleClick);
        this.lstLayers.ItemSelectionChanged += new NGalleryItemSelectionChangedEventHandler(this.lstLayers_ItemSelectionChanged);
        this.pageCommandTwo.Click += new CommandEventHandler(this.pageCommandTwo_Click);
        this.pageCommandOne.Click += new CommandEventHandler(this.pageCommandOne_Click);
        this.cmbSourceLayer.SelectedIndexChanged += new EventHandler(this.cmbSourceLayer_SelectedIndexChanged);
        this.cmbTables.SelectedIndexChanged += new EventHandler(this.cmbTables_SelectedIndexChanged);
        this.btnClearAll.Click += new EventHandler(this.btnClearAll_Click);
        this.btnRestructure.Click += new EventHandler(this.btnRestructure_Click);
        this.btnRestructure.ArrowClick += new EventHandler(this.btnRestructure_ArrowClick);
        this.favoritesControl.SelectedIndexChanged(new EventHandler(this.OnFavoriteSelected));
    }

    /// <summary>
    /// Repaints a column-1 cell that holds a CellButton while the mouse moves over it, so the
    /// button's hover look follows the pointer.
    /// </summary>
    private void gridAttributesMatching_CellMouseMove(object sender, DataGridViewCellMouseEventArgs e)
    {
        try
        {
            // When the pointer is over a header, the row index is -1 and the indexer throws. The
            // empty catch ignores that case.
            if (e.ColumnIndex == 1 && CellButton.HasButton(this.gridAttributesMatching.Rows[e.RowIndex].Cells[1]))
            {
                this.gridAttributesMatching.InvalidateCell(e.ColumnIndex, e.RowIndex);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Acts only when the click lands on the cell button in column 1 while it reports the mouse
    /// over it. Column 0 of the same row holds the ReportField that names the destination field.
    /// </summary>
    private void gridAttributesMatching_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
    {
        try
        {
            CellButton button;
            if (e.ColumnIndex == 1 && e.RowIndex >= 0 && CellButton.TryGetButton(this.gridAttributesMatching.Rows[e.RowIndex].Cells[1], out button) && button.IsMouseOver())
            {
                ReportField field = this.gridAttributesMatching.Rows[e.RowIndex].Cells[0].Value as ReportField;
                if (field != null)
                {
                    this.ReplaceFieldValues(field);
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }

    }

    /// <summary>
    /// Finds the layer field named by the ReportField and opens the main form's value-replacement
    /// step for it.
    /// </summary>
    private void ReplaceFieldValues(ReportField reportField)
    {
        TGIS_LayerVector layer = this.currentItem.tgis_LayerVector_0;
        TField field = TField.FindField(layer, reportField.FieldName);
        this.formMain.ReplaceFieldValues(layer, field, null);
        // Calls the selection handler directly, without a sender, to reload currentItem and refill
        // the grid with the values after replacement.
        this.lstLayers_ItemSelectionChanged(null, null);
    }

    /// <summary>
    /// Cancels editing in a cell that holds a button, so a click reaches the button instead of
    /// opening the combo editor.
    /// </summary>
    private void gridAttributesMatching_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
    {
        try
        {
            if (e.ColumnIndex == 1 && CellButton.HasButton(this.gridAttributesMatching.Rows[e.RowIndex].Cells[1]))
            {
                e.Cancel = true;
                this.gridAttributesMatching.InvalidateCell(e.ColumnIndex, e.RowIndex);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Each double-click sorts the grid by that column, and the column's Tag remembers the
    /// direction used. The first time, Tag holds no direction, so the default Descending flips to
    /// Ascending; later clicks alternate. UpdateSummary then runs again because the rows now sit in
    /// new positions.
    /// </summary>
    private void gridAttributesMatching_ColumnHeaderMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
    {
        try
        {
            if (e.ColumnIndex >= 0 && e.ColumnIndex <= this.gridAttributesMatching.Columns.Count)
            {
                DataGridViewColumn column = this.gridAttributesMatching.Columns[e.ColumnIndex];
                // The default is the opposite of the direction the first double-click should give,
                // because the step below inverts it.
                ListSortDirection listSortDirection = ListSortDirection.Descending;
                object tag = column.Tag;
                if (tag is ListSortDirection)
                {
                    ListSortDirection previousDirection = (ListSortDirection)tag;
                    listSortDirection = previousDirection;
                }

                if (listSortDirection == ListSortDirection.Ascending)
                {
                    listSortDirection = ListSortDirection.Descending;
                }
                else
                {
                    listSortDirection = ListSortDirection.Ascending;
                }

                column.Tag = listSortDirection;
                this.gridAttributesMatching.Sort(column, listSortDirection);
                this.UpdateSummary();
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// A negative index means the favorite selection was cleared, and the page is then left as it
    /// is.
    /// </summary>
    private void OnFavoriteSelected(object sender, EventArgs e)
    {
        try
        {
            if (this.favoritesControl.SelectedIndex() < 0)
            {
                return;
            }

            // Each favorites entry carries its ImportLayerSettings in object_0. LoadSettings must
            // read the stored values before LoadFavorite applies them.
            ImportLayerSettings settings = (ImportLayerSettings)this.favoritesControl.items.method_10(this.favoritesControl.SelectedIndex()).object_0;
            settings.LoadSettings();
            this.LoadFavorite(settings);
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Restores a saved page: first the connection string, then each import item's settings through
    /// UpdateFromLayers, then the display. Null is ignored, which covers the case where no settings
    /// were kept for the project.
    /// </summary>
    internal void LoadFavorite(ImportLayerSettings settings)
    {
        if (settings == null)
        {
            return;
        }

        // Restored first so that database-mode reads use the favorite's own connection.
        this.profileSettingKey = settings.GetConnectionString();
        settings.UpdateFromLayers(this.importItems);
        this.ShowCurrentItem();
        if (this.HasImportableItems())
        {
            this.formImport.EnableOk();
        }

        this.Refresh();
    }

    /// <summary>
    /// Ticks "remember settings" and then selects the first favorite whose text equals the name
    /// exactly.
    /// </summary>
    internal bool SelectFavoriteByName(string name)
    {
        this.chkRememberSettings.Checked = true;
        for (int i = 0; i < this.favoritesControl.items.method_2(); i++)
        {
            if (this.favoritesControl.items.method_10(i).GetText() == name)
            {
                this.favoritesControl.SelectedIndex(i);
                break;
            }
        }

        // Reports whatever is selected afterwards, so an entry selected earlier also yields true
        // when the name is not found.
        return this.favoritesControl.SelectedIndex() >= 0;
    }

    /// <summary>
    /// True as soon as any item reports it can import. An empty item list gives false.
    /// </summary>
    private bool HasImportableItems()
    {
        for (int i = 0; i < this.importItems.Count; i++)
        {
            if (this.importItems[i].CanImport())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// When no "+field" entries were added to the dropdown, clicking the arrow behaves like the
    /// button itself.
    /// </summary>
    private void btnRestructure_ArrowClick(object sender, EventArgs e)
    {
        if (this.btnRestructure.Commands.Count == 0)
        {
            this.RestructureLayer(null);
        }
    }

    /// <summary>
    /// Opens the restructure dialog for the current layer. It compares the field list before and
    /// after, and rebuilds the mappings only when the fields changed. If the command comes from a
    /// "+field" entry, its field is passed to the dialog. The selection filter is stopped in
    /// finally, so it also ends when the dialog throws.
    /// </summary>
    private void RestructureLayer(NCommand command)
    {
        try
        {
            this.currentItem.StartSelectionFilter();
            this.formMain.SetCurrentLayer(this.currentItem.tgis_LayerVector_0);
            // This snapshot is what FieldsChanged compares against after the dialog closes.
            List<TGIS_FieldInfo> fieldsBefore = LayerUtils.GetActiveFields(this.currentItem.tgis_LayerVector_0);
            TField tfield = this.GetCommandField(command);
            this.formMain.ShowRestructureDialog(true, tfield);
            // When the fields changed, the mappings are rebuilt from the new field list, rebound,
            // and shown again through RefreshCurrentItem.
            if (this.FieldsChanged(fieldsBefore))
            {
                this.currentItem.RefreshMappings();
                this.currentItem.RebindMappings();
                this.RefreshCurrentItem();
            }
            return;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            return;
        }
        finally
        {
            // Runs on success, error and return alike, pairing with StartSelectionFilter above.
            this.currentItem.StopSelectionFilter();
        }
    }

    /// <summary>
    /// A different count means the fields changed. Otherwise the fields are compared position by
    /// position, so reordering counts as a change; for example [ID, Name] against [Name, ID]
    /// returns true.
    /// </summary>
    private bool FieldsChanged(List<TGIS_FieldInfo> previousFields)
    {
        List<TGIS_FieldInfo> fieldList = LayerUtils.GetActiveFields(this.currentItem.tgis_LayerVector_0);
        if (fieldList.Count != previousFields.Count)
        {
            return true;
        }

        for (int i = 0; i < fieldList.Count; i++)
        {
            if (!fieldList[i].Equals(previousFields[i]))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Gives the TField that RefreshAddFieldCommands stored in a command's Tag. For the plain
    /// button the command is null, so the result is null.
    /// </summary>
    private TField GetCommandField(NCommand command)
    {
        if (command != null)
        {
            TField tfield = command.Properties.Tag as TField;
            if (tfield != null)
            {
                return tfield;
            }
        }

        return null;
    }

    private void btnRestructure_Click(object sender, EventArgs e)
    {
        this.RestructureLayer(null);
    }

    /// <summary>
    /// Also called directly with null arguments, because neither argument is used.
    /// </summary>
    private void lstLayers_ItemSelectionChanged(object sender, NGalleryItemSelectionChangedEventArgs e)
    {
        this.UpdateCurrentItem();
        this.ShowCurrentItem();
    }

    /// <summary>
    /// Any selection other than exactly one entry, including none, sets currentItem to null.
    /// </summary>
    private void UpdateCurrentItem()
    {
        if (this.lstLayers.SelectedItems != null && this.lstLayers.SelectedItems.Length == 1)
        {
            NGalleryItem nGalleryItem = this.lstLayers.SelectedItems[0];
            this.currentItem = (LayerImportItem)nGalleryItem.Label.Tag;
            return;
        }

        this.currentItem = null;
    }

    /// <summary>
    /// Database mode has no source label, so it is hidden there. The grid's first header is renamed
    /// as well whenever the grid has columns.
    /// </summary>
    private void UpdateSourceLabels()
    {
        string arg = this.currentItem?.tgis_LayerVector_0?.Name;
        if (this.importType == ImportToLayerType.FromGIS)
        {
            this.lblSource.Text = string.Format(this.gisSourceFormat, arg);
        }
        else if (this.importType == ImportToLayerType.FromDataFile)
        {
            this.lblSource.Text = string.Format(this.flagSettingKey, arg);
        }
        else
        {
            this.lblSource.Visible = false;
        }

        if (this.gridAttributesMatching.Columns.Count > 0)
        {
            this.gridAttributesMatching.Columns[0].HeaderText = string.Format(this.destinationHeaderFormat, arg);
        }
    }

    /// <summary>
    /// Copies the current item into the page. The grid is filled first, then the option checkboxes,
    /// and then the source controls for the mode. UpdateGroupsEnabled runs in finally on every
    /// path, including the early return for an empty data-file path.
    /// </summary>
    private void ShowCurrentItem()
    {
        if (this.currentItem == null)
        {
            return;
        }

        StyleSettings options = this.currentItem.Options;
        try
        {
            // FillMappingGrid rebuilds the columns from the item's source column names and then
            // lets the item fill the rows.
            this.FillMappingGrid(this.currentItem);
            this.UpdateSourceLabels();
            // Each assignment can run that checkbox's CheckedChanged handler. Those handlers write
            // the value back into options and clear the other exclusive choices. For example, with
            // IsLocked and IsHidden both true, checking chkImportNew clears chkUpdateMatchingOnly
            // and IsHidden, so the next line reads false.
            this.chkImportNew.Checked = options.IsLocked;
            this.chkUpdateMatchingOnly.Checked = options.IsHidden;
            this.chkSelectedOnly.Checked = options.IsSelected;
            this.chkDeleteAll.Checked = options.IsDirty;
            this.chkUpdateCoors.Checked = options.IsEnabled;
            this.chkTag.Checked = options.IsDefault;
            this.txtTag.Text = options.Text;
            this.dataSourcePicker.SetSelectedPage(options.Style);
            if (this.importType == ImportToLayerType.FromGIS)
            {
                this.FillSourceLayers();
            }
            else if (this.importType == ImportToLayerType.FromDataFile)
            {
                this.txtDataFile.Text = this.currentItem.SourceXColumn;
                if (!string.IsNullOrEmpty(this.txtDataFile.Text))
                {
                    this.LoadDataFileTables(this.txtDataFile.Text);
                    // The guard keeps cmbTables_SelectedIndexChanged from re-reading the table
                    // while the stored table name (SourceYColumn) is selected again.
                    this.isUpdatingGrid = true;
                    if (string.IsNullOrEmpty(this.currentItem.SourceYColumn))
                    {
                        this.cmbTables.SelectedIndex = -1;
                    }
                    else
                    {
                        this.cmbTables.SelectMatchingItem(this.currentItem.SourceYColumn);
                    }

                    this.cmbTables.Refresh();
                    this.isUpdatingGrid = false;
                }
                else
                {
                    // An empty file path (SourceXColumn) leaves no tables to pick from, so the
                    // list and the item's column indexes are both cleared.
                    this.cmbTables.Items.Clear();
                    this.currentItem.ResetColumnIndexes();
                    this.cmbTables.Refresh();
                    return;
                }
            }
            else if (this.importType == ImportToLayerType.FromDatabase)
            {
                // Database mode keeps the table list loaded by ShowDatabaseDialog and only selects
                // the item's stored table in it.
                this.isUpdatingGrid = true;
                if (string.IsNullOrEmpty(this.currentItem.SourceYColumn))
                {
                    this.cmbTables.SelectedIndex = -1;
                }
                else
                {
                    this.cmbTables.SelectMatchingItem(this.currentItem.SourceYColumn);
                }

                this.cmbTables.Refresh();
                this.isUpdatingGrid = false;
            }
            return;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            return;
        }
        finally
        {
            this.UpdateGroupsEnabled();
        }
    }

    /// <summary>
    /// Fills the source combo with the viewer's vector layers that can feed the destination layer.
    /// A layer qualifies if it has the same default shape type, is a DXF, DGN or DWG layer, or
    /// either layer supports the other's shape type. The destination itself is never listed. The
    /// item's current source, tgis_LayerVector_1, is selected when present.
    /// </summary>
    private void FillSourceLayers()
    {
        List<TGIS_LayerVector> layerList = LayerUtils.GetViewerVectorLayers(this.formMain.tgis_ViewerWnd_0, false);
        this.cmbSourceLayer.Items.Clear();
        if (this.currentItem == null && this.currentItem.tgis_LayerVector_0 == null)
        {
            return;
        }

        // Stays -1 when the current source is not listed, which leaves the combo with no
        // selection.
        int selectedIndex = -1;
        for (int i = 0; i < layerList.Count; i++)
        {
            // For the current source, the position it is about to take is recorded and the
            // shape-type filter is skipped. Example: with A (points, the current source), B
            // (lines) and C (points) for a point destination, the list is [A, C] and A is selected
            // at index 0.
            if (AppHelpers.EqualsIgnoreCaseTrimmed(layerList[i].Name, (this.currentItem.tgis_LayerVector_1 != null) ? this.currentItem.tgis_LayerVector_1.Name : null))
            {
                selectedIndex = this.cmbSourceLayer.Items.Count;
            }
            else if (layerList[i].DefaultShapeType != this.currentItem.tgis_LayerVector_0.DefaultShapeType &&
                !((layerList[i] is TGIS_LayerDXF) || (layerList[i] is TGIS_LayerDGN) || (layerList[i] is TGIS_LayerDWG) ||
                VectorLayerExtensions.SupportsShapeType(layerList[i], this.currentItem.tgis_LayerVector_0.DefaultShapeType) || VectorLayerExtensions.SupportsShapeType(this.currentItem.tgis_LayerVector_0, layerList[i].DefaultShapeType)))
            {
                continue;
            }

            // The exact-name test keeps the destination layer out of its own source list.
            if (!(this.currentItem.tgis_LayerVector_0.Name == layerList[i].Name))
            {
                this.cmbSourceLayer.Items.Add(layerList[i].Name);
            }
        }

        this.cmbSourceLayer.SelectedIndex = selectedIndex;
        this.cmbSourceLayer.Refresh();
    }


    /// <summary>
    /// The tag text can only be edited while tagging is on. The flag is stored as the current
    /// item's Options.IsDefault, and ValidateTags checks it.
    /// </summary>
    private void chkTag_CheckedChanged(object sender, EventArgs e)
    {
        this.lblTag.Enabled = this.chkTag.Checked;
        this.txtTag.Enabled = this.chkTag.Checked;
        if (this.currentItem != null)
        {
            this.currentItem.Options.IsDefault = this.chkTag.Checked;
        }

    }

    /// <summary>
    /// The tag text is stored on the item only when FormImport.ValidateTagText accepts it. Otherwise the
    /// box is reset to the item's last accepted text.
    /// </summary>
    private void txtTag_TextChanged(object sender, EventArgs e)
    {
        // Nothing is stored while no layer is selected or tagging is off. Resetting the text
        // raises this handler again with the previously accepted text.
        if (this.currentItem != null && this.chkTag.Checked)
        {
            if (FormImport.ValidateTagText(this.txtTag, null))
            {
                this.currentItem.Options.Text = this.txtTag.Text;
                return;
            }

            this.txtTag.Text = this.currentItem.Options.Text;
        }
    }

    /// <summary>
    /// Replaces the designer's placeholder texts with localized ones and restores the static
    /// "remember settings" choice.
    /// </summary>
    private void LocalizeTexts()
    {
        this.lblFavorites.Text = Localizer2.GetLocalizedString("5166") + AppConstants.ColonSeparator();
        this.lblLayers.Text = Localizer2.GetLocalizedString("9573");
        this.lblTitle.Text = Localizer2.GetLocalizedString("313");
        this.chkUpdateCoors.Text = Localizer2.GetLocalizedString("314");
        this.grpOptions.Text = Localizer2.GetLocalizedString("315");
        this.chkDeleteAll.Text = Localizer2.GetLocalizedString("316");
        this.chkSelectedOnly.Text = Localizer2.GetLocalizedString("317");
        this.chkUpdateMatchingOnly.Text = Localizer2.GetLocalizedString("318");
        this.btnClearAll.Text = Localizer2.GetLocalizedString("36");
        this.grpAttributesMatching.Text = Localizer2.GetLocalizedString("319");
        this.grpSummary.Text = Localizer2.GetLocalizedString("321");
        this.lblTable.Text = Localizer2.GetLocalizedString("322");
        this.btnRestructure.Text = Localizer2.GetLocalizedString("2235");
        this.btnRestructure.ButtonProperties.ShowFocusRect = false;
        this.lblSummary.Text = "";
        this.lblSource.Text = string.Empty;
        this.lblDataSource.Text = Localizer2.GetLocalizedString("4272") + AppConstants.ColonSeparator();
        this.chkImportNew.Text = Localizer2.GetLocalizedString("9534");
        this.chkTag.Text = Localizer2.GetLocalizedString("326");
        this.lblTag.Text = Localizer2.GetLocalizedString("2881") + AppConstants.ColonSeparator();
        this.chkRememberSettings.Text = Localizer2.GetLocalizedString("10433");
        this.chkRememberSettings.Checked = ImportToLayers.rememberSettings;
    }

    /// <summary>
    /// Must run before the page is used, because it also builds importItems and the gallery and
    /// then selects the project's current layer.
    /// </summary>
    internal void ApplyTheme()
    {
        NUIManager.ApplyPalette(this);
        this.gridAttributesMatching.BackgroundColor = (this.BackColor = NUIManager.Palette.Control);
        AppHelpers.ResizeCheckAndRadioButtons(this);
        // Cloned after ApplyPalette, so the default style carries the theme's colors.
        this.defaultCellStyle = this.gridAttributesMatching.DefaultCellStyle.Clone();
        this.matchedCellStyle = this.defaultCellStyle.Clone();
        this.matchedCellStyle.BackColor = Color.LightGreen;
        // Items are rebuilt on each call, and the gallery gets one entry for each of them.
        this.importItems = this.CreateImportItems();
        this.FillLayerGallery();
        this.SelectCurrentLayer();
        this.UpdateGroupsEnabled();
    }


    /// <summary>
    /// A single flag enables all three groups together. In GIS mode the flag is true once a source
    /// layer is chosen; in the other modes it is true once a table is chosen.
    /// </summary>
    private void UpdateGroupsEnabled()
    {
        bool enabled;
        if (this.importType == ImportToLayerType.FromGIS)
        {
            GrayedTextGroupBox attributesGroup = this.grpAttributesMatching;
            this.grpOptions.Enabled = (enabled = (this.grpSummary.Enabled = (this.cmbSourceLayer.SelectedIndex >= 0)));
            attributesGroup.Enabled = enabled;
            return;
        }

        GrayedTextGroupBox matchingGroup = this.grpAttributesMatching;
        this.grpOptions.Enabled = (enabled = (this.grpSummary.Enabled = (this.cmbTables.SelectedIndex >= 0)));
        matchingGroup.Enabled = enabled;
    }

    /// <summary>
    /// Each .ini file in the mode's favorites folder becomes one favorite, named after the file
    /// without its extension and tagged with the current import type.
    /// </summary>
    internal void RebuildFavorites()
    {
        ImportLayerSettings favorite;
        string[] favoriteFiles = this.GetFavoriteFiles();
        favoritesControl.favorites.Clear();
        for (int i = 0; i < favoriteFiles.Length; i++)
        {
            ImportLayerSettings item = new ImportLayerSettings(Path.GetFileNameWithoutExtension(favoriteFiles[i]));
            item.SetImportType(this.importType);
            favorite = item;
            favoritesControl.favorites.Add(favorite.Name, favorite);
        }
        this.favoritesControl.RefreshFavorites();
    }

    private string[] GetFavoriteFiles()
    {
        return Directory.GetFiles(ImportLayerSettings.GetFolderPath(this.importType), "*.ini", SearchOption.TopDirectoryOnly);
    }

    /// <summary>
    /// The favorite is named from the favorites control's text and carries the mode and connection
    /// string. Returns null when no item contributes an entry; with showMessage true, the user is
    /// also told so.
    /// </summary>
    internal ImportLayerSettings BuildCurrentFavorite(bool showMessage = true)
    {
        ImportLayerSettings settings = new ImportLayerSettings(this.favoritesControl.Text);
        settings.SetImportType(this.importType);
        settings.SetConnectionString(this.profileSettingKey);
        settings.AddLayers(this.importItems);
        if (settings.Entries.Count == 0)
        {
            if (showMessage)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("9574"), MessageBoxIcon.Hand);
            }
            return null;
        }

        return settings;
    }

    /// <summary>
    /// Selects the gallery entry at the main form's index for its current layer name, when that
    /// name is a known layer. Otherwise, or if the lookup throws, the first entry is used. An empty
    /// gallery selects nothing.
    /// </summary>
    private void SelectCurrentLayer()
    {
        int selectedIndex = 0;
        try
        {
            if (this.formMain.IsKnownLayerName((this.formMain.GetCurrentLayer() != null) ? this.formMain.GetCurrentLayer().Name : null))
            {
                selectedIndex = this.formMain.GetLayerNameIndex((this.formMain.GetCurrentLayer() != null) ? this.formMain.GetCurrentLayer().Name : null);
            }
        }
        catch
        {
            selectedIndex = 0;
        }

        if (selectedIndex < this.lstLayers.Items.Count)
        {
            this.lstLayers.Items[selectedIndex].Selected = true;
        }
    }

    private void FillLayerGallery()
    {
        this.SetupLayerGallery();
        this.UpdateLayerItemSize();
        for (int i = 0; i < this.importItems.Count; i++)
        {
            this.AddLayerItem(this.importItems[i]);
        }
    }

    private void AddLayerItem(LayerImportItem item)
    {
        TableGalleryItem galleryItem = new TableGalleryItem();
        LayerGalleryPanel.ApplyLayerLabel(this.lstLayers, galleryItem.Label, (item != null) ? item.tgis_LayerVector_0 : null, (item != null && item.tgis_LayerVector_0 != null) ? item.tgis_LayerVector_0.Name : null);
        galleryItem.Label.Tag = item;
        galleryItem.Label.ImageTextRelation = ImageTextRelation.ImageToRight;
        this.lstLayers.Items.Add(galleryItem);
    }

    private void SetupLayerGallery()
    {
        this.lstLayers.SelectionMode = GalleryPanelSelectionMode.One;
        this.lstLayers.FillInfo.Color = Color.White;
        this.lstLayers.ShowFocusRect = false;
    }

    /// <summary>
    /// Each gallery entry is int_16 pixels tall and fills the panel's width. When all entries
    /// together are taller than the panel, the grid's scrollbar width is taken off. For example, 20
    /// entries of 24 px come to 480 px, more than a 412 px panel, so the scrollbar width is
    /// subtracted.
    /// </summary>
    private void UpdateLayerItemSize()
    {
        int width = this.lstLayers.Width;
        if (this.formMain.int_16 * this.importItems.Count > this.lstLayers.Height)
        {
            width -= this.gridAttributesMatching.ScrollBarWidth;
        }

        this.lstLayers.ItemSize = new NSize(width, (float)this.formMain.int_16);
    }

    /// <summary>
    /// Project vector layers come first. After them come viewer vector layers whose names the main
    /// form does not know as project layers. Each layer becomes one LayerImportItem that refers
    /// back to this control.
    /// </summary>
    private List<LayerImportItem> CreateImportItems()
    {
        List<LayerImportItem> result = new List<LayerImportItem>();
        List<TGIS_Layer> layers = LayerUtils.GetVectorLayersFromProject(this.formMain.tgis_ViewerWnd_0);
        List<TGIS_Layer> viewerLayers = LayerUtils.GetViewerLayers(this.formMain.tgis_ViewerWnd_0, false);
        for (int i = 0; i < viewerLayers.Count; i++)
        {
            // The known-name test keeps layers that are already in the project list from being
            // added a second time.
            if (viewerLayers[i] is TGIS_LayerVector && !this.formMain.IsKnownLayerName(viewerLayers[i].Name))
            {
                layers.Add(viewerLayers[i]);
            }
        }

        for (int i = 0; i < layers.Count; i++)
        {
            // The cast assumes the project list holds only vector layers.
            LayerImportItem item = new LayerImportItem((TGIS_LayerVector)layers[i], this);
            result.Add(item);
        }

        return result;
    }

    /// <summary>
    /// Shows the source-layer combo and its buttons and hides the table controls. It then puts the
    /// options group just below the combo and lays out the rest.
    /// </summary>
    internal void ShowGisSourceMode()
    {
        this.importType = ImportToLayerType.FromGIS;
        this.chkUpdateCoors.Visible = true;
        this.lblTable.Visible = false;
        this.cmbTables.Visible = false;
        this.txtDataFile.Visible = false;
        ComboBoxWithDefaultText sourceLayerCombo = this.cmbSourceLayer;
        this.barOpenSource.Visible = true;
        sourceLayerCombo.Visible = true;
        // 6 pixels below the visible source control. ArrangeGroups then aligns the matching group
        // to this position.
        int optionsY = this.cmbSourceLayer.Bottom + 6;
        this.grpOptions.Location = new Point(this.grpOptions.Location.X, optionsY);
        this.ArrangeGroups();
        // With "remember" ticked, the settings the project keeps from the last import fill the page again.
        if (this.chkRememberSettings.Checked)
        {
            // gclass1_0 may be null. The null-conditional then passes null, and LoadFavorite
            // ignores it.
            this.LoadFavorite(this.formMain.gclass1_0?.class78_0);
        }
    }

    /// <summary>
    /// Aligns the matching group's top with the options group and stretches it to the bottom of
    /// this control. The buttons go 3 px above that bottom and the grid ends 6 px above the
    /// buttons. It finishes by renaming the labels and reloading the mode's favorites.
    /// </summary>
    private void ArrangeGroups()
    {
        this.grpAttributesMatching.Location = new Point(this.grpAttributesMatching.Location.X, this.grpOptions.Location.Y);
        int y;
        // With the designer size of 550 and an options group at Y 124, the group becomes 426 tall.
        // The buttons then sit at 426 - 3 - 23 = 400, and the grid is 400 - 6 - 19 = 375 tall.
        this.grpAttributesMatching.Height = (y = base.Height - this.grpAttributesMatching.Location.Y);
        y = y - 3 - this.btnClearAll.Height;
        this.btnClearAll.Location = new Point(this.btnClearAll.Location.X, y);
        this.btnRestructure.Location = new Point(this.btnRestructure.Location.X, y);
        this.gridAttributesMatching.Height = y - 6 - this.gridAttributesMatching.Location.Y;
        // The bottom of the buttons in this control's coordinates. The layer list and summary are
        // cut back only if they reach further down than that.
        y = this.btnClearAll.Bottom + this.grpAttributesMatching.Location.Y;
        if (this.lstLayers.Bottom > y)
        {
            this.lstLayers.Height = y - this.lstLayers.Top;
            this.grpSummary.Height = y - this.grpSummary.Top;
        }

        this.UpdateSourceLabels();
        this.RebuildFavorites();
    }

    /// <summary>
    /// Shows the file box with its open button and puts the table label and combo below it. The
    /// options group then goes 6 px below the combo.
    /// </summary>
    internal void ShowDataFileSourceMode()
    {
        this.importType = ImportToLayerType.FromDataFile;
        this.chkUpdateCoors.Visible = false;
        this.lblSource.Text = this.sourceDataFileText;
        this.lblTable.Visible = true;
        this.cmbTables.Visible = true;

        lblSource.Visible = txtDataFile.Visible = this.barOpenSource.Visible = true;
        cmbSourceLayer.Visible = false;
        this.lblTable.Location = new Point(this.lblSource.Location.X, this.txtDataFile.Bounds.Bottom + 6);
        this.cmbTables.Location = new Point(this.txtDataFile.Location.X, this.lblTable.Bounds.Bottom + 3);
        int optionsY = this.cmbTables.Bottom + 6;
        this.grpOptions.Location = new Point(this.grpOptions.Location.X, optionsY);
        this.ArrangeGroups();
    }

    /// <summary>
    /// Hides the file and layer inputs and puts the table label and combo where the source label
    /// and file box were. Tables come from ShowDatabaseDialog, not from a file.
    /// </summary>
    internal void ShowDatabaseSourceMode()
    {
        this.importType = ImportToLayerType.FromDatabase;
        this.chkUpdateCoors.Visible = false;
        this.lblSource.Text = sourceDataFileText;
        this.lblTable.Visible = true;
        this.cmbTables.Visible = true;
        this.txtDataFile.Visible = false;
        this.lblSource.Visible = false;
        this.lblTable.Location = this.lblSource.Location;
        this.cmbTables.Location = this.txtDataFile.Location;
        ComboBoxWithDefaultText sourceLayerCombo = this.cmbSourceLayer;
        this.barOpenSource.Visible = false;
        sourceLayerCombo.Visible = false;
        int optionsY = this.cmbTables.Bottom + 6;
        this.grpOptions.Location = new Point(this.grpOptions.Location.X, optionsY);
        this.ArrangeGroups();
    }

    /// <summary>
    /// Shows the data-file inputs again, empties the path, and resets the import state of every
    /// item.
    /// </summary>
    internal void ResetDataFileSource()
    {
        this.barOpenSource.Visible = true;
        this.txtDataFile.Visible = true;
        this.lblSource.Visible = true;
        this.txtDataFile.Text = "";
        for (int i = 0; i < this.importItems.Count; i++)
        {
            this.importItems[i].ResetImport();
        }
    }

    /// <summary>
    /// An empty combo text clears the item's source layer. Otherwise the named vector layer is
    /// looked up in the main form. When AssignSourceLayer reports a change, the whole item is
    /// refreshed; otherwise only the "+field" dropdown entries are rebuilt.
    /// </summary>
    private void cmbSourceLayer_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            TGIS_LayerVector sourceLayer;
            // A name the main form cannot resolve leaves sourceLayer as the out value of
            // TryGetVectorLayerByName.
            if (string.IsNullOrEmpty(this.cmbSourceLayer.Text))
            {
                sourceLayer = null;
            }
            else
            {
                this.formMain.TryGetVectorLayerByName(this.cmbSourceLayer.Text, out sourceLayer);
            }

            // This path assumes a layer is selected. Any exception goes to the error dialog below.
            if (this.currentItem.AssignSourceLayer(sourceLayer))
            {
                this.RefreshCurrentItem();
            }
            else
            {
                this.RefreshAddFieldCommands();
            }

            this.UpdateGroupsEnabled();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Rebuilds the restructure button's dropdown with one "+Name" entry for each new field the
    /// current source offers. Each entry keeps its TField in Tag, and clicking it opens
    /// RestructureLayer with that field.
    /// </summary>
    private void RefreshAddFieldCommands()
    {
        this.btnRestructure.Commands.Clear();
        List<TField> list = this.currentItem?.GetNewSourceFields();
        if (list != null && list.Count != 0)
        {
            for (int i = 0; i < list.Count; i++)
            {
                NCommand command = new NCommand();
                command.Properties.Tag = list[i];
                // The leading "+" marks an entry that adds a field. OnAddFieldCommandClick hands
                // the command to RestructureLayer, and GetCommandField reads the field from its
                // Tag.
                command.Properties.Text = "+" + list[i].Name;
                command.Click += new CommandEventHandler(this.OnAddFieldCommandClick);
                this.btnRestructure.Commands.Add(command);
            }
            return;
        }

    }

    private void OnAddFieldCommandClick(object sender, CommandEventArgs e)
    {
        NCommand command = (NCommand)sender;
        this.RestructureLayer(command);
    }

    /// <summary>
    /// Clears the chosen source layer. If a favorite was selected, it is deselected too, because
    /// the page no longer matches it.
    /// </summary>
    private void pageCommandOne_Click(object sender, CommandEventArgs e)
    {
        if (this.cmbSourceLayer.SelectedIndex >= 0)
        {
            this.cmbSourceLayer.SelectedIndex = -1;
            if (this.favoritesControl.SelectedIndex() >= 0)
            {
                this.favoritesControl.SelectedIndex(-1);
            }
        }
    }

    /// <summary>
    /// In GIS mode it opens a vector file as the source layer; in data-file mode it opens a data
    /// file. Database mode and a missing current item do nothing.
    /// </summary>
    private void pageCommandTwo_Click(object sender, CommandEventArgs e)
    {
        if (this.currentItem == null)
        {
            return;
        }

        if (this.importType == ImportToLayerType.FromGIS)
        {
            this.OpenSourceLayerFile();
            return;
        }

        if (this.importType == ImportToLayerType.FromDataFile)
        {
            this.OpenSourceDataFile();
        }
    }

    /// <summary>
    /// The chosen folder is remembered in location path 13. If the file loads as the current item's
    /// source, its layer name is added to the combo and selected, and the item is refreshed.
    /// Messages buffered during the load are flushed whether it worked or not.
    /// </summary>
    private void OpenSourceLayerFile()
    {
        OpenFileDialog openFileDialog = new OpenFileDialog();
        try
        {
            openFileDialog.Filter = this.GetSourceLayerFilter();
            openFileDialog.InitialDirectory = this.formMain.locationPaths.GetPath(13);
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                string fileName = openFileDialog.FileName;
                this.formMain.locationPaths.SetPath(13, Path.GetDirectoryName(fileName));
                FormMain.ResetMessageBuffer();
                // Null as the sub-layer name and true as the flag differ from the folder match,
                // which passes the layer's name and false.
                if (this.currentItem.SetSourceFromPath(fileName, null, true))
                {
                    this.cmbSourceLayer.Items.Add(this.currentItem.tgis_LayerVector_1.Name);
                    this.cmbSourceLayer.SelectedIndex = this.cmbSourceLayer.Items.Count - 1;
                    this.RefreshCurrentItem();
                }
                FormMain.FlushMessages(null);
            }
            return;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            return;
        }
        finally
        {
            openFileDialog.Dispose();
            openFileDialog = null;
        }

    }

    /// <summary>
    /// Takes the shapefile filter and appends patterns to two of its entries. For
    /// "Shapefile|*.shp|All Vector Files|*.shp;*.dxf|All|*.*" the result is
    /// "Shapefile|*.shp;*.mdb;*.gpkg;*.json|All Vector Files|*.shp;*.dxf;*.mdb|All|*.*". If any
    /// step throws, the unchanged filter is returned.
    /// </summary>
    private string GetSourceLayerFilter()
    {
        try
        {
            string filter = AppHelpers.GetShapefileFilter(false);
            int position = filter.IndexOf('|');
            position = filter.IndexOf('|', position + 1);
            string text2 = filter.Substring(0, position);
            string text3 = filter.Substring(position);
            // The second '|' ends the first description and pattern pair, so these patterns join
            // the first entry's pattern list.
            text2 += ";*.mdb;*.gpkg;*.json";
            string searchString = "All Vector Files";
            position = text3.IndexOf(searchString);
            position = text3.IndexOf('|', position + 1);
            position = text3.IndexOf('|', position + 1);
            text2 += text3.Substring(0, position);
            text3 = text3.Substring(position);
            text2 += ";*.mdb";
            return text2 + text3;
        }
        catch
        {
            return AppHelpers.GetShapefileFilter(false);
        }
    }

    /// <summary>
    /// The file's tables are listed before its path is stored. If listing throws, the item keeps
    /// its previous path.
    /// </summary>
    private void OpenSourceDataFile()
    {
        OpenFileDialog openFileDialog = new OpenFileDialog();
        try
        {
            openFileDialog.Filter = this.dataFileFilter;
            openFileDialog.InitialDirectory = this.formMain.locationPaths.GetPath(13);
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                string fileName = openFileDialog.FileName;
                this.formMain.locationPaths.SetPath(13, Path.GetDirectoryName(fileName));
                // LoadDataFileTables also writes the path into txtDataFile when it can read the
                // file.
                this.LoadDataFileTables(fileName);
                this.currentItem.SourceXColumn = fileName;
            }
            return;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            return;
        }
        finally
        {
            openFileDialog.Dispose();
            openFileDialog = null;
        }

    }

    /// <summary>
    /// Reads one item's whole table and passes the rows to ImportRows. It returns without importing
    /// when there is no item, when database mode has no connection string, when a file path
    /// (SourceXColumn) is missing or not on disk, or when no table is chosen. A read error is shown
    /// and that item is skipped.
    /// </summary>
    private void ImportTable(LayerImportItem item, double tolerance)
    {
        if (item == null)
        {
            return;
        }

        OleDbConnection oleDbConnection = null;
        OdbcConnection odbcConnection = null;
        if (this.importType == ImportToLayerType.FromDatabase)
        {
            if (string.IsNullOrEmpty(this.profileSettingKey))
            {
                return;
            }
        }
        else if (string.IsNullOrEmpty(item.SourceXColumn) || !File.Exists(item.SourceXColumn))
        {
            return;
        }

        // Data files always go through OLE DB when it can open them. In database mode, the
        // connection string's prefix chooses between OLE DB and ODBC.
        bool isOleDb = this.IsOleDbConnection();
        if (this.importType == ImportToLayerType.FromDataFile || isOleDb)
        {
            if (this.importType == ImportToLayerType.FromDatabase)
            {
                oleDbConnection = this.OpenOleDbConnection();
            }
            else if (this.importType == ImportToLayerType.FromDataFile)
            {
                oleDbConnection = FormImport.OpenDatabase(item.SourceXColumn);
            }
            else
            {
                return;
            }
        }
        else
        {
            if (this.importType != ImportToLayerType.FromDatabase)
            {
                return;
            }

            odbcConnection = this.OpenOdbcConnection();
        }

        string column = item.SourceYColumn;
        if (string.IsNullOrEmpty(column))
        {
            return;
        }

        // Table names that end in "$" or contain a space after the first character are bracketed.
        // For example, Sheet1$ becomes [Sheet1$] and My Table becomes [My Table].
        if (column.EndsWith("$") || column.IndexOf(' ') > 0)
        {
            column = "[" + column + "]";
        }

        column = "Select * From " + column;
        DataTable dataTable = new DataTable();
        try
        {
            // When OLE DB cannot open the data file, the file is read as a text table instead. An
            // unreadable file leaves the empty table, so no rows are imported.
            if (this.importType == ImportToLayerType.FromDataFile && oleDbConnection == null)
            {
                dataTable = FormImport.ReadTextTable(item.SourceXColumn) ?? dataTable;
            }
            else if (this.importType == ImportToLayerType.FromDataFile || isOleDb)
            {
                OleDbDataAdapter oleDbDataAdapter = new OleDbDataAdapter(new OleDbCommand(column, oleDbConnection));
                oleDbDataAdapter.Fill(dataTable);
                oleDbConnection.Close();
            }
            else
            {
                OdbcDataAdapter odbcDataAdapter = new OdbcDataAdapter(new OdbcCommand(column, odbcConnection));
                odbcDataAdapter.Fill(dataTable);
                odbcConnection.Close();
            }
        }
        catch (Exception ex)
        {
            FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
            return;
        }

        // The same tolerance goes to every item, and the item writes its lines into the shared
        // report.
        item.ImportRows(dataTable, tolerance, this.report);
    }

    /// <summary>
    /// Empty or null names are ignored. Every other name is deleted as a layer the next time
    /// RemovePendingLayers runs.
    /// </summary>
    internal void AddPendingFile(string fileName)
    {
        if (string.IsNullOrEmpty(fileName))
        {
            return;
        }

        this.pendingFiles.Add(fileName);
    }

    /// <summary>
    /// The width in map units that 9 screen pixels cover. For example, if screen x 0 maps to 1000.0
    /// and x 9 to 1004.5, the tolerance is 4.5.
    /// </summary>
    private double GetSearchTolerance()
    {
        TGIS_Point origin = this.formMain.tgis_ViewerWnd_0.ScreenToMap(new Point(0, 0));
        double result = this.formMain.tgis_ViewerWnd_0.ScreenToMap(new Point(ToleranceInPixels, ToleranceInPixels)).X - origin.X;
        // A zero span, for example before the view has any extent, falls back to 10 map units.
        if (result == 0.0)
        {
            result = 10.0;
        }

        return result;
    }

    /// <summary>
    /// Colors the destination cells and counts matches. A row counts when its column-1 cell holds
    /// non-empty text that is not the no-match text. For example, rows mapped to "ID", to nothing
    /// and to the no-match text give a count of 1. An empty grid clears the summary.
    /// </summary>
    private void UpdateSummary()
    {
        int matchedCount = 0;
        if (this.gridAttributesMatching.Rows.Count == 0)
        {
            this.lblSummary.Text = "";
            return;
        }

        for (int i = 0; i < this.gridAttributesMatching.Rows.Count; i++)
        {
            // Rows whose second cell holds a button get the grid's background color and are not
            // counted.
            if (CellButton.HasButton(this.gridAttributesMatching.Rows[i].Cells[1]))
            {
                this.gridAttributesMatching.Rows[i].DefaultCellStyle.BackColor = this.gridAttributesMatching.BackgroundColor;
            }
            else if (this.gridAttributesMatching.Rows[i].Cells[1].Value == null)
            {
                this.gridAttributesMatching.Rows[i].Cells[0].Style = this.defaultCellStyle;
            }
            else
            {
                string text = this.gridAttributesMatching.Rows[i].Cells[1].Value.ToString();
                // This comparison ignores case and surrounding spaces, the same as in
                // FillSourceLayers.
                if (!string.IsNullOrEmpty(text) && !AppHelpers.EqualsIgnoreCaseTrimmed(text, this.NoMatchValue))
                {
                    matchedCount++;
                    this.gridAttributesMatching.Rows[i].Cells[0].Style = this.matchedCellStyle;
                }
                else
                {
                    this.gridAttributesMatching.Rows[i].Cells[0].Style = this.defaultCellStyle;
                }
            }
        }

        if (matchedCount > 0)
        {
            this.lblSummary.Text = string.Format(Localizer2.GetLocalizedString("387"), matchedCount);
        }
        else
        {
            this.lblSummary.Text = Localizer2.GetLocalizedString("388");
        }

        this.gridAttributesMatching.Refresh();
    }

    /// <summary>
    /// Copies an edited source-column value into the row's ReportField as its Expression and
    /// updates the summary. Edits made while the code fills the grid and cells holding buttons are
    /// ignored.
    /// </summary>
    private void gridAttributesMatching_CellEndEdit(object sender, DataGridViewCellEventArgs e)
    {
        if (this.isUpdatingGrid)
        {
            return;
        }

        try
        {
            if (e.ColumnIndex == 1)
            {
                if (CellButton.HasButton(this.gridAttributesMatching.Rows[e.RowIndex].Cells[1]))
                {
                    return;
                }

                ReportField field = this.gridAttributesMatching.Rows[e.RowIndex].Cells[0].Value as ReportField;
                if (field != null)
                {
                    // A cleared cell stores null, not an empty string.
                    field.Expression = (this.gridAttributesMatching.Rows[e.RowIndex].Cells[1].Value != null) ? this.gridAttributesMatching.Rows[e.RowIndex].Cells[1].Value.ToString() : null;
                }

                this.UpdateSummary();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }

    }


    /// <summary>
    /// Every item runs ImportShapes, and each item decides whether it has anything to import. On an
    /// exception the error is shown, no report appears, and false keeps ApplyImport from refreshing
    /// the status.
    /// </summary>
    private bool ImportFromLayers()
    {
        try
        {
            this.ResetReport();
            for (int i = 0; i < this.importItems.Count; i++)
            {
                // Each item adds its lines to the report that ResetReport just created.
                this.importItems[i].ImportShapes(this.report);
            }

            this.ShowReport();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Importing with "selected only" or "matching only" requires an ID column. The first
    /// importable item without one gets a message, its layer is selected, and the X-field row is
    /// selected when that index lies inside the grid.
    /// </summary>
    private bool ValidateMappings()
    {
        for (int i = 0; i < this.importItems.Count; i++)
        {
            // The two checkbox states are read from the page as it is currently shown, not from
            // each item's Options.
            if (this.importItems[i].CanImport() && !this.importItems[i].HasIdColumn() && (this.chkSelectedOnly.Checked || this.chkUpdateMatchingOnly.Checked))
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("355"), MessageBoxIcon.Hand);
                this.SelectLayerItem(i);
                if (this.importItems[i].GetXFieldIndex() >= 0 && this.importItems[i].GetXFieldIndex() < this.gridAttributesMatching.Rows.Count)
                {
                    this.gridAttributesMatching.Rows[this.importItems[i].GetXFieldIndex()].Cells[1].Selected = true;
                }

                return false;
            }
        }

        return true;
    }

    private void SelectLayerItem(int index)
    {
        if (index >= 0 && index < this.lstLayers.Items.Count)
        {
            this.lstLayers.Items[index].Selected = true;
        }
    }

    /// <summary>
    /// Builds one count line for each item that created or updated entities. With no such lines, it
    /// shows a short notice instead. Otherwise it shows a header with the project name and date,
    /// followed by the details, in a text editor dialog.
    /// </summary>
    private void ShowReport()
    {
        string text = "";
        // The count lines decide whether there is a report, so without their texts their keys stand in.
        for (int i = 0; i < this.importItems.Count; i++)
        {
            if (this.importItems[i].CreatedCount > 0)
            {
                text += string.Format(Localizer2.GetLocalizedName("360"), this.importItems[i].CreatedCount, this.importItems[i].tgis_LayerVector_0.Name);
            }

            if (this.importItems[i].UpdatedCount > 0)
            {
                text += string.Format(Localizer2.GetLocalizedName("361"), this.importItems[i].UpdatedCount, this.importItems[i].tgis_LayerVector_0.Name);
            }
        }

        if (!string.IsNullOrEmpty(text))
        {
            string header = string.Format("Import Data Report for {0} ({1})\r\n\r\n", this.formMain.gclass1_0.string_124, DateTime.Now.ToShortDateString()) + text + "\r\n";
            string details = this.report.ToString();
            if (details == "")
            {
                details = Localizer2.GetLocalizedString("362");
            }

            bool showDetails = true;
            // For details longer than 32767 characters, the user chooses whether to include them.
            // Anything other than Yes shows only the header and counts.
            if (details.Length > 32767)
            {
                if (FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("363"), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
                {
                    showDetails = false;
                }
            }

            try
            {
                AppHelpers.ShowWaitCursor();
                FormTextEditor formTextEditor = new FormTextEditor(this.formMain, true, Localizer2.GetLocalizedString("364"));
                if (showDetails)
                {
                    formTextEditor.SetEditorText(header + details);
                }
                else
                {
                    formTextEditor.SetEditorText(header);
                }

                formTextEditor.showActionButton = false;
                formTextEditor.ShowDialog();
                formTextEditor.Dispose();
                details = null;
                return;
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
                return;
            }
            finally
            {
                AppHelpers.ResetCursor();
            }
        }

        FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("365"), MessageBoxIcon.Asterisk);
    }

    /// <summary>
    /// Shows the database dialog. On OK it keeps the connection string and loads its table names
    /// into cmbTables. It returns false on cancel or when the connection fails to open.
    /// </summary>
    internal bool ShowDatabaseDialog()
    {
        FormDatabase formDatabase = new FormDatabase(this.formMain);
        DialogResult dialogResult = formDatabase.ShowDialog();
        formDatabase.Dispose();
        if (dialogResult == DialogResult.OK)
        {
            this.profileSettingKey = formDatabase.ConnectionString;
            if (this.IsOleDbConnection())
            {
                if (!this.LoadOleDbTables())
                {
                    return false;
                }
            }
            else if (!this.LoadOdbcTables())
            {
                return false;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Case-sensitive prefix test. A string such as "Provider=...;Data Source=..." is treated as
    /// OLE DB, while "Driver=..." or "DSN=..." is treated as ODBC.
    /// </summary>
    private bool IsOleDbConnection()
    {
        return this.profileSettingKey != null && this.profileSettingKey.StartsWith("Provider");
    }

    /// <summary>
    /// Opens a connection with the wait cursor showing. On failure it shows the error and returns
    /// null, and the cursor is reset on both paths. The caller owns the open connection and must
    /// close it.
    /// </summary>
    private OleDbConnection OpenOleDbConnection()
    {
        AppHelpers.ShowWaitCursor();
        OleDbConnection oleDbConnection;
        try
        {
            oleDbConnection = new OleDbConnection(this.profileSettingKey);
            oleDbConnection.Open();
        }
        catch (Exception ex)
        {
            FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
            AppHelpers.ResetCursor();
            return null;
        }

        AppHelpers.ResetCursor();
        return oleDbConnection;
    }


    private OdbcConnection OpenOdbcConnection()
    {
        AppHelpers.ShowWaitCursor();
        OdbcConnection odbcConnection;
        try
        {
            odbcConnection = new OdbcConnection(this.profileSettingKey);
            odbcConnection.Open();
        }
        catch (Exception ex)
        {
            FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
            AppHelpers.ResetCursor();
            return null;
        }

        AppHelpers.ResetCursor();
        return odbcConnection;
    }

    /// <summary>
    /// Lists the connection's user tables in cmbTables and returns false when the connection cannot
    /// open.
    /// </summary>
    private bool LoadOleDbTables()
    {
        OleDbConnection oleDbConnection = this.OpenOleDbConnection();
        if (oleDbConnection == null)
        {
            return false;
        }

        // The fourth restriction limits the schema to entries of type TABLE. In the OLE DB tables
        // rowset, item 2 is TABLE_NAME.
        DataTable oleDbSchemaTable = oleDbConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[]
        {
            null,
            null,
            null,
            "TABLE"
        });
        this.cmbTables.Items.Clear();
        for (int i = 0; i < oleDbSchemaTable.Rows.Count; i++)
        {
            string tableName = oleDbSchemaTable.Rows[i].ItemArray.GetValue(2).ToString();
            // Names with a "$" after the first character are skipped; for example Sheet1$ is
            // dropped and Orders is kept. Data-file mode does not apply this filter.
            if (tableName.IndexOf('$') <= 0)
            {
                this.cmbTables.Items.Add(tableName);
            }
        }

        oleDbConnection.Close();
        return true;
    }

    /// <summary>
    /// The ODBC counterpart of LoadOleDbTables. It reads item 2 of each "Tables" schema row as the
    /// name and applies the same "$" rule.
    /// </summary>
    private bool LoadOdbcTables()
    {
        OdbcConnection odbcConnection = this.OpenOdbcConnection();
        if (odbcConnection == null)
        {
            return false;
        }

        DataTable schema = odbcConnection.GetSchema("Tables");
        this.cmbTables.Items.Clear();
        for (int i = 0; i < schema.Rows.Count; i++)
        {
            string tableName = schema.Rows[i].ItemArray.GetValue(2).ToString();
            if (tableName.IndexOf('$') <= 0)
            {
                this.cmbTables.Items.Add(tableName);
            }
        }

        odbcConnection.Close();
        return true;
    }

    /// <summary>
    /// Lists every table the file offers through OLE DB, without the "$" filter used in database
    /// mode. The box shows the path only when the file could be read, and a file that can be read
    /// neither way leaves the list unchanged.
    /// </summary>
    private void LoadDataFileTables(string fileName)
    {
        OleDbConnection oleDbConnection = FormImport.OpenDatabase(fileName);
        if (oleDbConnection == null)
        {
            // Without OLE DB a text table is read as FormOpenDatabase reads it, named like the
            // text driver names it (pts#csv).
            DataTable textTable = FormImport.ReadTextTable(fileName);
            if (textTable != null)
            {
                this.cmbTables.Items.Clear();
                this.cmbTables.Items.Add(textTable.TableName);
                this.txtDataFile.Text = fileName;
            }
            return;
        }

        DataTable oleDbSchemaTable = oleDbConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[]
        {
            null,
            null,
            null,
            "TABLE"
        });
        this.cmbTables.Items.Clear();
        for (int i = 0; i < oleDbSchemaTable.Rows.Count; i++)
        {
            this.cmbTables.Items.Add(oleDbSchemaTable.Rows[i].ItemArray.GetValue(2));
        }

        oleDbConnection.Close();
        this.txtDataFile.Text = fileName;
    }

    /// <summary>
    /// Rebuilds the matching grid for an item. The columns are recreated with the item's source
    /// column names as combo choices, and the item adds its rows. isUpdatingGrid is set during the
    /// fill and cleared in finally, and the summary is recomputed there as well.
    /// </summary>
    private void FillMappingGrid(LayerImportItem item)
    {
        try
        {
            if (item == null)
            {
                this.lblSummary.Text = "";
                return;
            }
            // Rows added while this is set do not run CellEndEdit's write-back into the
            // ReportFields.
            this.isUpdatingGrid = true;
            this.gridAttributesMatching.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            this.gridAttributesMatching.BorderStyle = BorderStyle.Fixed3D;
            this.gridAttributesMatching.EditMode = DataGridViewEditMode.EditOnEnter;
            List<string> columnNames;
            if (item == null)
            {
                columnNames = null;
            }
            else
            {
                columnNames = item.GetColumnNames();
            }
            this.SetupMappingColumns(columnNames);
            AppHelpers.StyleGridWithHeader(this.gridAttributesMatching, 30);
            this.gridAttributesMatching.ScrollBars = ScrollBars.Vertical;
            this.gridAttributesMatching.BackgroundColor = this.BackColor;
            this.gridAttributesMatching.ClearSelection();
            item.FillGrid(this.gridAttributesMatching);
            return;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            return;
        }
        finally
        {
            this.isUpdatingGrid = false;
            this.UpdateSummary();
            this.gridAttributesMatching.Update();
        }
    }

    /// <summary>
    /// Column 0 is the read-only destination field, using the shared colDstName. Column 1 is the
    /// editable combo of source columns. Each column then gets a ColumnHeaderCell.
    /// </summary>
    private void SetupMappingColumns(List<string> columnNames)
    {
        DataGridViewColumn item = this.CreateSourceColumn(columnNames);
        this.colDstName.HeaderText = string.Format(this.destinationHeaderFormat, this.currentItem?.tgis_LayerVector_0?.Name);
        this.gridAttributesMatching.Columns.Clear();
        this.gridAttributesMatching.Columns.Add(this.colDstName);
        this.gridAttributesMatching.Columns.Add(item);
        // The 17 pixels are taken off before the width is split in half. With a 318-pixel grid,
        // each column is (318 - 17) / 2 = 150.
        this.gridAttributesMatching.Columns[0].Width = (this.gridAttributesMatching.Width - 17) / 2;
        this.gridAttributesMatching.Columns[1].Width = (this.gridAttributesMatching.Width - 17) / 2;
        this.gridAttributesMatching.AutoResizeColumnHeadersHeight();
        this.gridAttributesMatching.Columns[1].ReadOnly = false;
        this.gridAttributesMatching.Columns[0].ReadOnly = true;
        this.gridAttributesMatching.Columns[0].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
        this.gridAttributesMatching.Columns[1].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
        for (int i = 0; i < this.gridAttributesMatching.Columns.Count; i++)
        {
            this.gridAttributesMatching.Columns[i].HeaderCell = new ColumnHeaderCell(this.gridAttributesMatching.Columns[i]);
        }
    }

    /// <summary>
    /// A combo column whose template cell lists the given source column names. The list is filled
    /// after the cell becomes the template, and a null list leaves the choices empty.
    /// </summary>
    private DataGridViewColumn CreateSourceColumn(List<string> columnNames)
    {
        DataGridViewComboBoxCell dataGridViewComboBoxCell = this.CreateSourceCell();

        DataGridViewComboBoxColumn val = new DataGridViewComboBoxColumn();
        val.CellTemplate = dataGridViewComboBoxCell;
        val.DisplayStyle = DataGridViewComboBoxDisplayStyle.ComboBox;
        val.DataPropertyName = "Column2";
        val.Name = "Column2";
        val.HeaderText = this.ValueColumnHeader;
        val.FlatStyle = FlatStyle.Popup;

        // Filling the template cell sets the drop-down choices for every cell in the column.
        this.FillSourceCell(dataGridViewComboBoxCell, columnNames);
        return val;
    }

    private DataGridViewComboBoxCell CreateSourceCell()
    {
        return new ComboCellTemplate();
    }

    private void FillSourceCell(DataGridViewComboBoxCell cell, List<string> columnNames)
    {
        cell.Items.Clear();
        if (columnNames != null)
        {
            for (int i = 0; i < columnNames.Count; i++)
            {
                cell.Items.Add(columnNames[i]);
            }
        }
    }

    /// <summary>
    /// Sets every row's mapping to the no-match text, both in the cell and in the ReportField of
    /// column 0. The cast expects each row to hold a ReportField, and any exception goes to the
    /// error dialog.
    /// </summary>
    private void btnClearAll_Click(object sender, EventArgs e)
    {
        try
        {
            for (int i = 0; i < this.gridAttributesMatching.Rows.Count; i++)
            {
                this.gridAttributesMatching.Rows[i].Cells[1].Value = this.NoMatchValue;
                ((ReportField)this.gridAttributesMatching.Rows[i].Cells[0].Value).Expression = this.NoMatchValue;
            }
            this.UpdateSummary();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }

    }

    /// <summary>
    /// Gives the import items a fresh, empty report to append to.
    /// </summary>
    private void ResetReport()
    {
        this.report = null;
        this.report = new StringBuilder();
    }

    internal void AppendReportLine(string line)
    {
        this.report.AppendLine(line);
    }

    /// <summary>
    /// "Delete all" excludes the three narrower options, so they are unchecked and disabled.
    /// Unchecking it enables them again but does not restore their values. The flag is stored as
    /// Options.IsDirty.
    /// </summary>
    private void chkDeleteAll_CheckedChanged(object sender, EventArgs e)
    {
        if (this.chkDeleteAll.Checked)
        {
            this.chkSelectedOnly.Checked = false;
            this.chkUpdateMatchingOnly.Checked = false;
            this.chkSelectedOnly.Enabled = false;
            this.chkUpdateMatchingOnly.Enabled = false;
            this.chkImportNew.Checked = false;
            this.chkImportNew.Enabled = false;
        }
        else
        {
            this.chkSelectedOnly.Enabled = true;
            this.chkUpdateMatchingOnly.Enabled = true;
            this.chkImportNew.Enabled = true;
        }

        if (this.currentItem != null)
        {
            this.currentItem.Options.IsDirty = this.chkDeleteAll.Checked;
        }

    }

    /// <summary>
    /// Import-new, update-matching and update-selected exclude one another: checking one unchecks
    /// the other two. Like the next two handlers, it does nothing when no layer is selected.
    /// </summary>
    private void chkImportNew_CheckedChanged(object sender, EventArgs e)
    {
        if (this.currentItem == null)
        {
            return;
        }

        this.currentItem.Options.IsLocked = this.chkImportNew.Checked;
        if (this.chkImportNew.Checked)
        {
            this.chkUpdateMatchingOnly.Checked = false;
            this.chkSelectedOnly.Checked = false;
        }
    }

    private void chkUpdateMatchingOnly_CheckedChanged(object sender, EventArgs e)
    {
        if (this.currentItem == null)
        {
            return;
        }

        this.currentItem.Options.IsHidden = this.chkUpdateMatchingOnly.Checked;
        if (this.chkUpdateMatchingOnly.Checked)
        {
            this.chkImportNew.Checked = false;
            this.chkSelectedOnly.Checked = false;
        }

    }

    private void chkSelectedOnly_CheckedChanged(object sender, EventArgs e)
    {
        if (this.currentItem == null)
        {
            return;
        }

        this.currentItem.Options.IsSelected = this.chkSelectedOnly.Checked;
        if (this.chkSelectedOnly.Checked)
        {
            this.chkImportNew.Checked = false;
            this.chkUpdateMatchingOnly.Checked = false;
        }
    }


    private void chkUpdateCoors_CheckedChanged(object sender, EventArgs e)
    {
        if (this.currentItem == null)
        {
            return;
        }

        this.currentItem.Options.IsEnabled = this.chkUpdateCoors.Checked;
    }

    /// <summary>
    /// Records the chosen table as the item's SourceYColumn and clears its source layer. It then
    /// reads the table's column names through a reader to set the item's column indexes and
    /// refreshes the item. Changes the code makes while isUpdatingGrid is set are ignored.
    /// </summary>
    private void cmbTables_SelectedIndexChanged(object sender, EventArgs e)
    {
        DbDataReader dbDataReader = null;
        try
        {
            if (!this.isUpdatingGrid && this.currentItem != null)
            {
                this.currentItem.SourceYColumn = this.cmbTables.Text;
                this.currentItem.tgis_LayerVector_1 = null;
                // The reader may be null when the table cannot be opened. The finally block closes
                // it only when it exists.
                dbDataReader = this.OpenTableReader(this.currentItem);
                this.currentItem.LoadColumnIndexesFromReader(dbDataReader, true);
                this.RefreshCurrentItem();
            }
        }
        finally
        {
            this.UpdateGroupsEnabled();
            if (dbDataReader != null)
            {
                dbDataReader.Close();
            }
        }
    }

    /// <summary>
    /// Opens a reader over an item's table. Data files use OLE DB, or a text-table reader when OLE
    /// DB cannot open them. In database mode the connection string's prefix chooses OLE DB or ODBC.
    /// Errors are shown, and the result is then null.
    /// </summary>
    internal DbDataReader OpenTableReader(LayerImportItem item)
    {
        OleDbConnection oleDbConnection = null;
        OdbcConnection odbcConnection = null;
        string column = item.SourceYColumn;
        if (column.EndsWith("$") || column.IndexOf(' ') > 0)
        {
            column = "[" + column + "]";
        }

        if (string.IsNullOrEmpty(column))
        {
            return null;
        }

        string cmdText = "Select * from " + column;
        bool isOleDb = this.IsOleDbConnection();
        if (this.importType == ImportToLayerType.FromDataFile || isOleDb)
        {
            try
            {
                if (this.importType == ImportToLayerType.FromDataFile)
                {
                    oleDbConnection = FormImport.OpenDatabase(item.SourceXColumn);
                }
                else if (this.importType == ImportToLayerType.FromDatabase)
                {
                    oleDbConnection = this.OpenOleDbConnection();
                }

                if (oleDbConnection == null)
                {
                    // In database mode a failed OLE DB open has already shown its message, so null
                    // is returned.
                    return this.importType == ImportToLayerType.FromDataFile ? FormImport.ReadTextTable(item.SourceXColumn)?.CreateDataReader() : null;
                }

                OleDbCommand oleDbCommand = new OleDbCommand(cmdText, oleDbConnection);
                // CommandBehavior.CloseConnection makes closing the reader also close the
                // connection opened here, so callers only close the reader.
                return oleDbCommand.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception ex)
            {
                FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
                return null;
            }
        }

        if (this.importType == ImportToLayerType.FromDatabase)
        {
            odbcConnection = this.OpenOdbcConnection();
        }

        if (odbcConnection == null)
        {
            return null;
        }

        OdbcCommand odbcCommand = new OdbcCommand(cmdText, odbcConnection);
        try
        {
            return odbcCommand.ExecuteReader(CommandBehavior.CloseConnection);
        }
        catch (Exception ex)
        {
            FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
        }

        return null;
    }

    /// <summary>
    /// Reloads the item's layer names, refills the grid and the "+field" entries, and enables OK.
    /// </summary>
    private void RefreshCurrentItem()
    {
        this.currentItem?.UpdateLayerNames();
        this.FillMappingGrid(this.currentItem);
        this.RefreshAddFieldCommands();
        this.formImport.EnableOk();
    }


    /// <summary>
    /// Fills columnIndexes with the table's column names, each mapped to its position. It first
    /// uses the OLE DB columns schema. If that yields no names or throws, it runs a select and uses
    /// the reader's field order. Duplicate names keep their first position.
    /// </summary>
    internal static void LoadColumnIndexes(OleDbConnection connection, string tableName, Dictionary<string, int> columnIndexes)
    {
        int i = 0;
        string columnName;
        List<string> list = new List<string>();
        try
        {
            // The schema lookup needs the bare name, so "[Sheet1$]" becomes "Sheet1$".
            if (tableName.StartsWith("[") && tableName.EndsWith("]"))
            {
                columnName = tableName.Substring(1, tableName.Length - 2);
            }
            else
            {
                columnName = tableName;
            }

            DataTable oleDbSchemaTable = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[]
            {
                null,
                null,
                columnName,
                null
            });
            int columnNameIndex = -1;
            for (i = 0; i < oleDbSchemaTable.Columns.Count; i++)
            {
                if (oleDbSchemaTable.Columns[i].ColumnName == "COLUMN_NAME")
                {
                    columnNameIndex = i;
                    break;
                }
            }

            if (columnNameIndex >= 0)
            {
                for (i = 0; i < oleDbSchemaTable.Rows.Count; i++)
                {
                    columnName = oleDbSchemaTable.Rows[i].ItemArray[columnNameIndex].ToString();
                    list.Add(columnName);
                }
            }
        }
        catch
        {
        }

        // Each name's position is its row index in the schema result.
        if (list.Count > 0)
        {
            columnIndexes.Clear();
            for (i = 0; i < list.Count; i++)
            {
                columnName = list[i];
                if (!columnIndexes.ContainsKey(columnName))
                {
                    columnIndexes.Add(columnName, i);
                }
            }

            return;
        }

        // The fallback query brackets the name by the same rule as ImportTable. Only this path
        // closes the connection it was given.
        if (tableName.EndsWith("$") || tableName.IndexOf(' ') > 0)
        {
            tableName = "[" + tableName + "]";
        }

        string query = "Select * from " + tableName;
        OleDbCommand oleDbCommand = new OleDbCommand(query, connection);
        OleDbDataReader oleDbDataReader = oleDbCommand.ExecuteReader();
        columnIndexes.Clear();
        for (i = 0; i < oleDbDataReader.FieldCount; i++)
        {
            query = oleDbDataReader.GetName(i);
            if (!columnIndexes.ContainsKey(query))
            {
                columnIndexes.Add(query, i);
            }
        }

        oleDbDataReader.Close();
        connection.Close();
    }

    /// <summary>
    /// Imports each importable item's table with one search tolerance computed up front, then shows
    /// the report. Under the SWMM engine, an item whose layer index is 0 is held back and imported
    /// after all the others. The wait cursor is reset in finally.
    /// </summary>
    private bool ImportFromTables()
    {
        LayerImportItem deferredItem = null;
        try
        {
            AppHelpers.ShowWaitCursor();
            this.ResetReport();
            double tolerance = this.GetSearchTolerance();
            for (int i = 0; i < this.importItems.Count; i++)
            {
                if (this.importItems[i].CanImport())
                {
                    // Only one deferred item is kept; if several qualified, the last one found
                    // wins. ImportTable returns at once when this is still null.
                    if (this.importItems[i].GetLayerIndex() == 0 && this.formMain.IsSwmmEngine())
                    {
                        deferredItem = this.importItems[i];
                    }
                    else
                    {
                        this.ImportTable(this.importItems[i], tolerance);
                    }
                }
            }

            // Runs after the loop, so the deferred item is imported after every other layer.
            this.ImportTable(deferredItem, tolerance);
            this.ShowReport();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            return false;
        }
        finally
        {
            AppHelpers.ResetCursor();
        }

        return true;
    }


    internal void CommitPendingLayers()
    {
        this.RemovePendingLayers();
    }

    /// <summary>
    /// Deletes every pending layer by name and empties the list. The layer gallery and viewer are
    /// refreshed only when something was deleted.
    /// </summary>
    private void RemovePendingLayers()
    {
        if (this.pendingFiles != null && this.pendingFiles.Count > 0)
        {
            for (int i = 0; i < this.pendingFiles.Count; i++)
            {
                this.formMain.DeleteLayerByName(this.pendingFiles[i]);
            }

            this.pendingFiles.Clear();
            this.formMain.layerCtrl.gclass283_0.RefreshGallery();
            this.formMain.RefreshViewer();
        }
    }

    /// <summary>
    /// Runs the import for the current mode and refreshes the main form's status only when it
    /// succeeds. In GIS mode it also stores or clears the project's remembered settings, which
    /// ShowGisSourceMode loads again.
    /// </summary>
    internal void ApplyImport()
    {
        // Commits an edit still in progress so that CellEndEdit copies its value into the
        // ReportField before the import reads it.
        this.gridAttributesMatching.EndEdit();
        this.report = new StringBuilder();
        ImportToLayers.rememberSettings = this.chkRememberSettings.Checked;
        if (this.importType == ImportToLayerType.FromGIS)
        {
            if (this.formMain.gclass1_0 != null)
            {
                if (this.chkRememberSettings.Checked)
                {
                    // Built without a message, so a page with nothing to save stores null without
                    // telling the user.
                    this.formMain.gclass1_0.class78_0 = this.BuildCurrentFavorite(false);
                }
                else
                {
                    this.formMain.gclass1_0.class78_0 = null;
                }
            }

            if (this.ImportFromLayers())
            {
                this.formMain.RefreshStatusSafe(true);
            }
            return;
        }

        if (this.ImportFromTables())
        {
            this.formMain.RefreshStatusSafe(true);
        }

    }

    /// <summary>
    /// Checks run in this order: mappings, tags, and then, in GIS mode only, each item's target.
    /// Target errors are logged and block the import. Target warnings are shown with OK and Cancel,
    /// and anything other than OK blocks the import.
    /// </summary>
    internal bool ValidateBeforeImport()
    {
        if (!this.ValidateMappings())
        {
            return false;
        }

        if (!this.ValidateTags())
        {
            return false;
        }

        if (this.importType == ImportToLayerType.FromGIS)
        {
            this.report = new StringBuilder();
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < this.importItems.Count; i++)
            {
                // Errors go into this.report and warnings into the second builder. Only a
                // non-empty report blocks without asking.
                this.importItems[i].ValidateImportTarget(this.report, stringBuilder);
            }

            if (this.report.Length > 0)
            {
                string message = Localizer2.GetLocalizedString("538") + string.Format(" ({0})", this.formImport.Text) + AppConstants.ColonSeparator() + "\r\n\r\n" + this.report.ToString();
                this.formMain.WriteLogMessage(message, AppConstants.ApplicationTitle);
                return false;
            }

            if (stringBuilder.Length > 0)
            {
                stringBuilder.Append(Localizer2.GetLocalizedString("10739"));
                FormMessage formMessage = new FormMessage(stringBuilder.ToString(), null, MessageButtons.OKCancel, MessageBoxIcon.Exclamation);
                formMessage.SetYesText(Localizer2.GetLocalizedString("604"));
                formMessage.ShowDialog();
                if (FormMessage.LastResult != DlgResult.OK)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Blocks the import when an importable item has tagging switched on and HasTagMapping is true.
    /// The message names the item through its ToString.
    /// </summary>
    private bool ValidateTags()
    {
        for (int i = 0; i < this.importItems.Count; i++)
        {
            if (this.importItems[i].CanImport() && this.importItems[i].Options.IsDefault && this.importItems[i].HasTagMapping())
            {
                FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("10073"), Localizer2.GetLocalizedString("442") + " - " + this.importItems[i].ToString(), MessageBoxIcon.Hand);
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Clears every item's source layer and removes pending layers, ignoring any exception. It then
    /// drops the report and recalculates the map extent. The view zooms to full extent unless some
    /// item holds a whole-world shape. Slopes are recomputed when the SWMM item at layer index 5
    /// imported something.
    /// </summary>
    internal void FinalizeImport()
    {
        bool hasWholeWorldShape = false;
        LayerImportItem slopeItem = null;
        try
        {
            for (int i = 0; i < this.importItems.Count; i++)
            {
                if (this.importItems[i].GetHasWholeWorldShape())
                {
                    hasWholeWorldShape = true;
                }

                // If more than one item matched, the last one is checked.
                if (this.importItems[i].GetLayerIndex() == 5 && this.formMain.IsSwmmEngine())
                {
                    slopeItem = this.importItems[i];
                }

                this.importItems[i].tgis_LayerVector_1 = null;
            }

            this.RemovePendingLayers();
        }
        catch
        {
        }

        this.report = null;
        this.formMain.tgis_ViewerWnd_0.RecalcExtent();
        // Full extent is skipped when a whole-world shape exists, since such a shape would widen
        // the view to the whole world.
        if (!hasWholeWorldShape)
        {
            this.formMain.tgis_ViewerWnd_0.FullExtent();
        }
        if (slopeItem != null && slopeItem.HasImported)
        {
            this.formMain.ComputeAllSlopes();
        }
    }

    /// <summary>
    /// In GIS mode a typed column-1 value is added to the column's choices before it is stored. A
    /// DataGridViewComboBoxCell raises DataError for values missing from its items.
    /// </summary>
    private void gridAttributesMatching_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
    {
        if (this.importType == ImportToLayerType.FromGIS && e.ColumnIndex == 1)
        {
            DataGridViewComboBoxColumn dataGridViewComboBoxColumn = (DataGridViewComboBoxColumn)this.gridAttributesMatching.Columns[e.ColumnIndex];
            if (!dataGridViewComboBoxColumn.Items.Contains(e.FormattedValue))
            {
                dataGridViewComboBoxColumn.Items.Add(e.FormattedValue);
                if (this.gridAttributesMatching.Rows[e.RowIndex].Cells[e.ColumnIndex].Value != e.FormattedValue)
                {
                    this.gridAttributesMatching.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = e.FormattedValue;
                }
            }
        }
    }

    /// <summary>
    /// In GIS mode the combo editor is switched to DropDown so a value can be typed. The handlers
    /// are removed before being added because the grid reuses its editing control, and adding them
    /// again would subscribe them twice.
    /// </summary>
    private void gridAttributesMatching_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
    {
        if (this.importType == ImportToLayerType.FromGIS)
        {
            ComboBox comboBox = e.Control as ComboBox;
            if (comboBox != null && comboBox != null && comboBox.DropDownStyle != ComboBoxStyle.DropDown)
            {
                comboBox.DropDownStyle = ComboBoxStyle.DropDown;
                // The change is pushed into the cell as soon as an item is picked, not only when
                // editing ends.
                comboBox.SelectedIndexChanged -= new EventHandler(this.OnComboSelectedIndexChanged);
                comboBox.SelectedIndexChanged += new EventHandler(this.OnComboSelectedIndexChanged);
                comboBox.PreviewKeyDown -= new PreviewKeyDownEventHandler(this.OnComboPreviewKeyDown);
                comboBox.PreviewKeyDown += new PreviewKeyDownEventHandler(this.OnComboPreviewKeyDown);
                if (e.CellStyle != null)
                {
                    e.CellStyle.BackColor = this.gridAttributesMatching.DefaultCellStyle.BackColor;
                    return;
                }

                comboBox.DropDown -= new EventHandler(this.OnComboDropDown);
                comboBox.DropDown += new EventHandler(this.OnComboDropDown);
            }
        }
    }

    private void OnComboDropDown(object sender, EventArgs e)
    {
        ((ComboBox)sender).BackColor = Color.White;
    }

    /// <summary>
    /// Any key first closes an open list. Enter then ends the edit, which commits the value through
    /// CellEndEdit.
    /// </summary>
    private void OnComboPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
    {
        try
        {
            ComboBox comboBox = (ComboBox)sender;
            if (comboBox.DroppedDown)
            {
                comboBox.DroppedDown = false;
            }
            if (e.KeyCode == Keys.Return)
            {
                this.gridAttributesMatching.EndEdit();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Writes the picked text into column 1 of the current row only when it differs from the stored
    /// value, so selecting the same text again writes nothing.
    /// </summary>
    private void OnComboSelectedIndexChanged(object sender, EventArgs e)
    {
        if (this.gridAttributesMatching.CurrentCell != null)
        {
            int rowIndex = this.gridAttributesMatching.CurrentCell.RowIndex;
            ComboBox comboBox = (ComboBox)sender;
            if (comboBox.SelectedIndex >= 0 && rowIndex >= 0)
            {
                string a = (this.gridAttributesMatching.Rows[rowIndex].Cells[1].Value != null) ? this.gridAttributesMatching.Rows[rowIndex].Cells[1].Value.ToString() : null;
                if (a != comboBox.Text)
                {
                    this.gridAttributesMatching.Rows[rowIndex].Cells[1].Value = comboBox.Text;
                }
            }
        }
    }

    /// <summary>
    /// Saves through the favorites control's manager, using the favorite's own name.
    /// </summary>
    public bool TryAdd(BaseFavorite favorite)
    {
        return this.favoritesControl.favoriteManager.SaveFavorite(favorite, favorite.Name);
    }

    /// <summary>
    /// When the manager is a LayerImportFavoriteManager, it records the new name as selected. The
    /// control shows the name in every case.
    /// </summary>
    public void Rename(string name)
    {
        LayerImportFavoriteManager manager = this.favoritesControl.favoriteManager as LayerImportFavoriteManager;
        if (manager != null)
        {
            manager.selectedName = name;
        }

        this.favoritesControl.DisplayText(name);
    }

    public void Delete(string name)
    {
    }

    public string GetName()
    {
        return Localizer2.GetLocalizedString("10434");
    }

    public string GetPath()
    {
        return Localizer2.GetLocalizedString("10435");
    }

    public bool Save(string name, string path, bool overwrite)
    {
        return true;
    }

    public bool LoadList(List<BaseFavorite> favorites)
    {
        return true;
    }

    public bool IsEmpty()
    {
        return false;
    }

    public bool IsValid()
    {
        return false;
    }

    /// <summary>
    /// Gives the favorite that the favorites control currently holds as active.
    /// </summary>
    BaseFavorite IFavoriteStore.GetSelected()
    {
        return this.favoritesControl.GetActiveFavorite();
    }

    public void Reset()
    {
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (this.components != null)
            {
                this.components.Dispose();
            }
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout. Many of the texts set here are placeholders that LocalizeTexts replaces,
    /// and the constructor and the Show...Mode methods later move several controls.
    /// </summary>
    private void InitializeComponent()
    {
        this.lblTitle = new Label();
        this.picLogo = new PictureBox();
        this.grpSummary = new GrayedTextGroupBox();
        this.lblSummary = new Label();
        this.lblTable = new Label();
        this.lblSource = new Label();
        this.lblLayers = new Label();
        this.lblFavorites = new Label();
        this.lstLayers = new NGalleryPanel();
        this.barOpenSource = new StyledToolbar();
        this.pageCommandTwo = new NCommand();
        this.grpAttributesMatching = new GrayedTextGroupBox();
        this.gridAttributesMatching = new ScrollableDataGridView();
        this.btnClearAll = new NButton();
        this.btnRestructure = new CommandOptionButton();
        this.grpOptions = new GrayedTextGroupBox();
        this.lblDataSource = new Label();
        this.chkImportNew = new NCheckBox();
        this.chkSelectedOnly = new NCheckBox();
        this.chkDeleteAll = new NCheckBox();
        this.chkUpdateMatchingOnly = new NCheckBox();
        this.chkUpdateCoors = new NCheckBox();
        this.txtTag = new CaptionTextBox();
        this.chkTag = new NCheckBox();
        this.lblTag = new Label();
        this.cmbSourceLayer = new ComboBoxWithDefaultText();
        this.cmbTables = new ComboBoxWithDefaultText();
        this.txtDataFile = new CaptionTextBox();
        this.chkRememberSettings = new NCheckBox();
        ((ISupportInitialize)this.picLogo).BeginInit();
        this.grpSummary.SuspendLayout();
        ((ISupportInitialize)this.lstLayers).BeginInit();
        this.grpAttributesMatching.SuspendLayout();
        ((ISupportInitialize)this.gridAttributesMatching).BeginInit();
        this.grpOptions.SuspendLayout();
        base.SuspendLayout();
        this.lblTitle.AutoSize = true;
        this.lblTitle.Location = new Point(100, 37);
        this.lblTitle.Name = "lblTitle";
        this.lblTitle.Size = new Size(346, 13);
        this.lblTitle.TabIndex = 2;
        this.lblTitle.Text = "Please setup source layers and attributes for importing to current project:";
        this.picLogo.BackColor = Color.Transparent;
        this.picLogo.BackgroundImage = global::PCSWMM.Properties.Resources.logo_icon_48;
        this.picLogo.BackgroundImageLayout = ImageLayout.Center;
        this.picLogo.Location = new Point(15, 15);
        this.picLogo.Name = "picLogo";
        this.picLogo.Size = new Size(64, 54);
        this.picLogo.TabIndex = 5;
        this.picLogo.TabStop = false;
        this.grpSummary.Controls.Add(this.lblSummary);
        this.grpSummary.Location = new Point(242, 429);
        this.grpSummary.Name = "grpSummary";
        this.grpSummary.BorderVisible = true;
        this.grpSummary.Size = new Size(264, 81);
        this.grpSummary.Style = GroupBoxStyle.ThreeD;
        this.grpSummary.TabIndex = 19;
        this.grpSummary.TabStop = false;
        this.grpSummary.Text = "Summary";
        this.lblSummary.AutoSize = true;
        this.lblSummary.ForeColor = SystemColors.ControlText;
        this.lblSummary.Location = new Point(6, 24);
        this.lblSummary.Name = "lblSummary";
        this.lblSummary.Size = new Size(76, 13);
        this.lblSummary.TabIndex = 18;
        this.lblSummary.Text = "Import options:";
        this.lblTable.AutoSize = true;
        this.lblTable.Location = new Point(239, 122);
        this.lblTable.Name = "lblTable";
        this.lblTable.Size = new Size(70, 13);
        this.lblTable.TabIndex = 16;
        this.lblTable.Text = "Source table:";
        this.lblSource.AutoSize = true;
        this.lblSource.Location = new Point(239, 80);
        this.lblSource.Name = "lblSource";
        this.lblSource.Size = new Size(118, 13);
        this.lblSource.TabIndex = 7;
        this.lblSource.Text = "Source layer or datafile:";
        this.lblLayers.AutoSize = true;
        this.lblLayers.Location = new Point(12, 80);
        this.lblLayers.Name = "lblLayers";
        this.lblLayers.Size = new Size(87, 13);
        this.lblLayers.TabIndex = 20;
        this.lblLayers.Text = "Import to layer(s):";
        this.lblFavorites.AutoSize = true;
        this.lblFavorites.Location = new Point(558, 21);
        this.lblFavorites.Name = "lblFavorites";
        this.lblFavorites.Size = new Size(70, 13);
        this.lblFavorites.TabIndex = 28;
        this.lblFavorites.Text = "Source table:";
        this.lstLayers.FillInfo.FillStyle = FillStyle.Solid;
        this.lstLayers.ItemLayout = GalleryPanelLayout.Box;
        this.lstLayers.Location = new Point(15, 98);
        this.lstLayers.Name = "lstLayers";
        this.lstLayers.ShadowInfo.Draw = false;
        this.lstLayers.Size = new Size(198, 412);
        this.lstLayers.TabIndex = 1;
        this.barOpenSource.BackgroundType = BackgroundType.NoBackground;
        this.barOpenSource.Commands.AddRange(new NCommand[]
        {
            this.pageCommandTwo
        });
        this.barOpenSource.HasGripper = false;
        this.barOpenSource.Location = new Point(821, 95);
        this.barOpenSource.Name = "barOpenSource";
        this.barOpenSource.Size = new Size(26, 26);
        this.barOpenSource.Tag = "";
        this.pageCommandTwo.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
        this.grpAttributesMatching.Controls.Add(this.gridAttributesMatching);
        this.grpAttributesMatching.Controls.Add(this.btnClearAll);
        this.grpAttributesMatching.Controls.Add(this.btnRestructure);
        this.grpAttributesMatching.Location = new Point(526, 156);
        this.grpAttributesMatching.Name = "grpAttributesMatching";
        this.grpAttributesMatching.BorderVisible = false;
        this.grpAttributesMatching.Size = new Size(335, 355);
        this.grpAttributesMatching.TabIndex = 30;
        this.grpAttributesMatching.TabStop = false;
        this.grpAttributesMatching.Text = "Attributes matching";
        this.gridAttributesMatching.AllowUserToAddRows = false;
        this.gridAttributesMatching.AllowUserToDeleteRows = false;
        this.gridAttributesMatching.AllowUserToResizeColumns = false;
        this.gridAttributesMatching.AllowUserToResizeRows = false;
        this.gridAttributesMatching.BorderStyle = BorderStyle.None;
        this.gridAttributesMatching.ColumnHeadersHeight = 32;
        this.gridAttributesMatching.GridColor = Color.White;
        this.gridAttributesMatching.Location = new Point(6, 19);
        this.gridAttributesMatching.Name = "gridAttributesMatching";
        this.gridAttributesMatching.RowHeadersVisible = false;
        this.gridAttributesMatching.Size = new Size(318, 301);
        this.gridAttributesMatching.TabIndex = 18;
        this.btnClearAll.Location = new Point(249, 328);
        this.btnClearAll.Name = "btnClearAll";
        this.btnClearAll.Size = new Size(75, 23);
        this.btnClearAll.TabIndex = 20;
        this.btnClearAll.Text = "Clear all";
        this.btnRestructure.SetArrowWidth(14);
        this.btnRestructure.ButtonProperties.ShowFocusRect = false;
        this.btnRestructure.Location = new Point(6, 328);
        this.btnRestructure.Name = "btnRestructure";
        this.btnRestructure.Size = new Size(126, 23);
        this.btnRestructure.TabIndex = 19;
        this.btnRestructure.Text = "Clear all";
        this.grpOptions.Controls.Add(this.lblDataSource);
        this.grpOptions.Controls.Add(this.chkImportNew);
        this.grpOptions.Controls.Add(this.chkSelectedOnly);
        this.grpOptions.Controls.Add(this.chkDeleteAll);
        this.grpOptions.Controls.Add(this.chkUpdateMatchingOnly);
        this.grpOptions.Controls.Add(this.chkUpdateCoors);
        this.grpOptions.Controls.Add(this.txtTag);
        this.grpOptions.Controls.Add(this.chkTag);
        this.grpOptions.Controls.Add(this.lblTag);
        this.grpOptions.Location = new Point(236, 164);
        this.grpOptions.Name = "grpOptions";
        this.grpOptions.BorderVisible = false;
        this.grpOptions.Size = new Size(264, 252);
        this.grpOptions.TabIndex = 20;
        this.grpOptions.TabStop = false;
        this.grpOptions.Text = "Import options";
        this.lblDataSource.AutoSize = true;
        this.lblDataSource.Location = new Point(3, 187);
        this.lblDataSource.Name = "lblDataSource";
        this.lblDataSource.Size = new Size(29, 13);
        this.lblDataSource.TabIndex = 27;
        this.lblDataSource.Text = "Tag:";
        this.chkImportNew.ButtonProperties.BorderOffset = 2;
        this.chkImportNew.Location = new Point(4, 19);
        this.chkImportNew.Name = "chkImportNew";
        this.chkImportNew.Size = new Size(253, 17);
        this.chkImportNew.TabIndex = 10;
        this.chkImportNew.Text = "Import new entities only";
        this.chkSelectedOnly.ButtonProperties.BorderOffset = 2;
        this.chkSelectedOnly.Location = new Point(4, 65);
        this.chkSelectedOnly.Name = "chkSelectedOnly";
        this.chkSelectedOnly.Size = new Size(264, 17);
        this.chkSelectedOnly.TabIndex = 12;
        this.chkSelectedOnly.Text = "Update selected entities only";
        this.chkDeleteAll.ButtonProperties.BorderOffset = 2;
        this.chkDeleteAll.Location = new Point(4, 88);
        this.chkDeleteAll.Name = "chkDeleteAll";
        this.chkDeleteAll.Size = new Size(264, 17);
        this.chkDeleteAll.TabIndex = 13;
        this.chkDeleteAll.Text = "Delete all entities first";
        this.chkUpdateMatchingOnly.ButtonProperties.BorderOffset = 2;
        this.chkUpdateMatchingOnly.Location = new Point(4, 42);
        this.chkUpdateMatchingOnly.Name = "chkUpdateMatchingOnly";
        this.chkUpdateMatchingOnly.Size = new Size(279, 17);
        this.chkUpdateMatchingOnly.TabIndex = 11;
        this.chkUpdateMatchingOnly.Text = "Update matching entities only";
        this.chkUpdateCoors.ButtonProperties.BorderOffset = 2;
        this.chkUpdateCoors.Checked = true;
        this.chkUpdateCoors.CheckState = CheckState.Checked;
        this.chkUpdateCoors.Location = new Point(4, 111);
        this.chkUpdateCoors.Name = "chkUpdateCoors";
        this.chkUpdateCoors.Size = new Size(198, 17);
        this.chkUpdateCoors.TabIndex = 15;
        this.chkUpdateCoors.Text = "Update co-ordinates";
        this.txtTag.Caption = null;
        this.txtTag.SetPasteFilterEnabled(false);
        this.txtTag.Location = new Point(82, 157);
        this.txtTag.Name = "txtTag";
        this.txtTag.Size = new Size(106, 18);
        this.txtTag.TabIndex = 17;
        this.chkTag.ButtonProperties.BorderOffset = 2;
        this.chkTag.Location = new Point(4, 134);
        this.chkTag.Name = "chkTag";
        this.chkTag.Size = new Size(198, 17);
        this.chkTag.TabIndex = 16;
        this.chkTag.Text = "Tag imported or updated entities";
        this.lblTag.AutoSize = true;
        this.lblTag.Location = new Point(34, 158);
        this.lblTag.Name = "lblTag";
        this.lblTag.Size = new Size(29, 13);
        this.lblTag.TabIndex = 26;
        this.lblTag.Text = "Tag:";
        this.cmbSourceLayer.DefaultText = null;
        this.cmbSourceLayer.ListProperties.CheckBoxDataMember = "";
        this.cmbSourceLayer.ListProperties.DataSource = null;
        this.cmbSourceLayer.ListProperties.DisplayMember = "";
        this.cmbSourceLayer.Location = new Point(242, 66);
        this.cmbSourceLayer.Name = "cmbSourceLayer";
        this.cmbSourceLayer.Palette.CheckedDark = Color.FromArgb(255, 192, 69);
        this.cmbSourceLayer.Palette.CheckedLight = Color.FromArgb(255, 235, 198);
        this.cmbSourceLayer.Palette.PressedLight = Color.FromArgb(255, 192, 69);
        this.cmbSourceLayer.Size = new Size(556, 20);
        this.cmbSourceLayer.TabIndex = 29;
        this.cmbTables.DefaultText = null;
        this.cmbTables.ListProperties.CheckBoxDataMember = "";
        this.cmbTables.ListProperties.DataSource = null;
        this.cmbTables.ListProperties.DisplayMember = "";
        this.cmbTables.Location = new Point(242, 138);
        this.cmbTables.Name = "cmbTables";
        this.cmbTables.Palette.CheckedDark = Color.FromArgb(255, 192, 69);
        this.cmbTables.Palette.CheckedLight = Color.FromArgb(255, 235, 198);
        this.cmbTables.Palette.PressedLight = Color.FromArgb(255, 192, 69);
        this.cmbTables.Size = new Size(162, 20);
        this.cmbTables.TabIndex = 5;
        this.txtDataFile.Caption = null;
        this.txtDataFile.SetPasteFilterEnabled(false);
        this.txtDataFile.Location = new Point(242, 98);
        this.txtDataFile.Name = "txtDataFile";
        this.txtDataFile.Size = new Size(579, 20);
        this.txtDataFile.TabIndex = 3;
        this.chkRememberSettings.ButtonProperties.BorderOffset = 2;
        this.chkRememberSettings.Location = new Point(13, 531);
        this.chkRememberSettings.Name = "chkRememberSettings";
        this.chkRememberSettings.Size = new Size(264, 17);
        this.chkRememberSettings.TabIndex = 28;
        this.chkRememberSettings.Text = "Update selected entities only";
        base.AutoScaleDimensions = new SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.AutoSizeMode = AutoSizeMode.GrowOnly;
        base.Controls.Add(this.chkRememberSettings);
        base.Controls.Add(this.grpAttributesMatching);
        base.Controls.Add(this.grpOptions);
        base.Controls.Add(this.barOpenSource);
        base.Controls.Add(this.cmbSourceLayer);
        base.Controls.Add(this.lblFavorites);
        base.Controls.Add(this.lstLayers);
        base.Controls.Add(this.lblLayers);
        base.Controls.Add(this.grpSummary);
        base.Controls.Add(this.cmbTables);
        base.Controls.Add(this.picLogo);
        base.Controls.Add(this.lblTable);
        base.Controls.Add(this.lblTitle);
        base.Controls.Add(this.lblSource);
        base.Controls.Add(this.txtDataFile);
        base.Name = "ImportToLayers";
        base.Size = new Size(850, 550);
        ((ISupportInitialize)this.picLogo).EndInit();
        this.grpSummary.ResumeLayout(false);
        this.grpSummary.PerformLayout();
        ((ISupportInitialize)this.lstLayers).EndInit();
        this.grpAttributesMatching.ResumeLayout(false);
        ((ISupportInitialize)this.gridAttributesMatching).EndInit();
        this.grpOptions.ResumeLayout(false);
        this.grpOptions.PerformLayout();
        base.ResumeLayout(false);
        base.PerformLayout();
    }

    /// <summary>
    /// Finds a file for a layer name in three passes, each limited to the extensions in
    /// extensionIndex. First it tries name + extension, then a file name starting with the layer
    /// name, then the layer name appearing anywhere after the first character of the path. For
    /// layer Junctions, the passes would take Junctions.shp, then Junctions_2.dxf, then
    /// model-Junctions.json.
    /// </summary>
    private static bool TryFindSourceFile(string layerName, out string path, ref ImportToLayers.ImportContext context)
    {
        path = null;
        foreach (string extension in context.extensionIndex.Keys)
        {
            path = Path.Combine(context.sourceFolder, layerName + extension);
            if (File.Exists(path))
            {
                return true;
            }
        }

        // Both later passes use this single listing, whose entries are full paths.
        string[] files = Directory.GetFiles(context.sourceFolder, "*.*");
        for (int i = 0; i < files.Length; i++)
        {
            if (Path.GetFileName(files[i]).StartsWith(layerName, StringComparison.OrdinalIgnoreCase))
            {
                string extension = Path.GetExtension(files[i]);
                if (context.extensionIndex.ContainsKey(extension))
                {
                    path = files[i];
                    return true;
                }
            }
        }

        // This pass searches the full path, folder included, and ignores case.
        for (int i = 0; i < files.Length; i++)
        {
            if (files[i].IndexOf(layerName, StringComparison.OrdinalIgnoreCase) > 0)
            {
                string extension = Path.GetExtension(files[i]);
                if (context.extensionIndex.ContainsKey(extension))
                {
                    path = files[i];
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Holds the single DataError handler that HookEvents creates and shares among all instances.
    /// </summary>
    private static class DataErrorHolder
    {
        public static DataGridViewDataErrorEventHandler DataErrorHandler;
    }

    /// <summary>
    /// The chosen folder and the accepted extensions, filled by optionsPopupCommand_Click and
    /// passed by reference to TryFindSourceFile for each layer.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct ImportContext
    {
        public Dictionary<string, int> extensionIndex;
        public string sourceFolder;
    }
}
