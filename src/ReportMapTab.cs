/*
 * A user control that edits the map-export part of a report item: map and thumbnail sizes,
 * automatic or manual feature scale with a DPI, georeferencing, transparency, optional radar
 * layers, and a grid of saved extents, each with a check box and a saved-map choice. Show loads a
 * ReportItem into the controls and rebuilds the grid. IsVisible validates the inputs, and Hide
 * writes the controls back into that same item. Show must run before IsVisible or Hide, because
 * both use the item and reporting form it stores. At runtime the constructor wraps the grid in a
 * container and shifts the layout when radar controls are hidden.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Nevron.UI.WinForm.Controls;

public class ReportMapTab : UserControl, IReportHost
{
    /// <summary>
    /// First entry of the saved-map combo and the text shown for a null cell; ToSavedMapName turns
    /// it back into null.
    /// </summary>
    internal const string CurrentText = "Current";
    private const int CheckColumn = 0;
    private const int NameColumn = 1;
    private const int SavedMapColumn = 2;
    private int readingTabID;
    private string readingTabName = null;
    /// <summary>
    /// The report item being edited. Show sets it, and FillGrid, Hide and ApplySelectedExtents read
    /// and change it.
    /// </summary>
    private ReportItem readingTab;
    private FormMain formMain;
    private FormReporting frmReport;
    /// <summary>
    /// Set while FillGrid updates the select-all box, so chkAllMap_CheckedChanged does not copy
    /// that state onto every row.
    /// </summary>
    private bool isUpdating = false;
    /// <summary>
    /// At runtime this is the container the grid is wrapped in; in design mode it is the grid
    /// itself. Layout code positions labels against it.
    /// </summary>
    private Control col2Container;
    private System.ComponentModel.IContainer components;
    private ScrollableDataGridView gridMap;
    private Label lblList;
    private CaptionTextBox txtMapHeightTH;
    private NCheckBox chkMapThumbnail;
    private CaptionTextBox txtMapWidthTH;
    private Label lblMapThumbHeight;
    private Label lblMapThumbWidth;
    private CaptionTextBox txtMapHeight;
    private CaptionTextBox txtMapWidth;
    private Label lblSize;
    private Label lblMapHeight;
    private Label lblMapWidth;
    private PictureBox picMap;
    private Label lblMap;
    private NCheckBox chkAllMap;
    private NCheckBox chkExportRadar;
    private NCheckBox chkNewOnly;
    private SkinnedUpDown numHours;
    private Label lblHours;
    private Label lblDPI;
    private Label lblFeatureScale;
    private NRadioButton optAuto;
    private CaptionTextBox txtDPI;
    private NRadioButton optManual;
    private NCheckBox chkTransparent;
    private NCheckBox chkExportGeoRef;
    private Label lblMapFavorite;
    public int GetTabId()
    {
        return readingTabID;
    }
    private void SetTabId(int value)
    {
        readingTabID = value;
    }
    public string GetTitle()
    {
        return readingTabName;
    }
    private void SetTabName(string value)
    {
        readingTabName = value;
    }
    /// <summary>
    /// Id and title are stored before InitializeComponent. The grid is configured before it is
    /// wrapped, and the columns are added last because their sizing reads the container's position
    /// and width.
    /// </summary>
    public ReportMapTab(int tabId, string tabName)
    {
        SetTabName(tabName);
        SetTabId(tabId);
        InitializeComponent();
        formMain = AppContext.MainForm;
        ConfigureGrid();
        if (!DesignMode)
        {
            col2Container = FormRestructure.WrapInPanel(gridMap);
            UpdateRadarVisibility();
            SetLocalizableText();
            HookEvents();
            picMap.BackColor = Color.Transparent;
            picMap.BackgroundImage = PCSWMM.Properties.Resources._32_Map;
            picMap.BackgroundImageLayout = ImageLayout.Center;
            AppHelpers.ResizeCheckAndRadioButtons(this);
            // Called directly so the DPI box starts in step with the designer default, where
            // optAuto is checked and DPI is disabled.
            optManual_CheckedChanged(null, null);
            ArrangeRadarControls();
            // Radar sub-controls start disabled; Show enables them through
            // chkExportRadar_CheckedChanged when the loaded item asks for radar.
            lblHours.Enabled = false;
            numHours.Enabled = false;
            chkNewOnly.Enabled = false;
            // Places the grid one pixel up and left inside its container, one pixel larger than it
            // on each axis.
            gridMap.Dock = DockStyle.None;
            gridMap.Location = new Point(-1, -1);
            gridMap.Size = new Size(col2Container.Width + 1, col2Container.Height + 1);
            AddGridColumns();
        }
        else
        {
            col2Container = gridMap;
        }
        // Runs in both modes so the thumbnail size fields start matching chkMapThumbnail.
        chkMapThumbnail_CheckedChanged(null, null);
        gridMap.DataError += BaseLayerProperties.HandleDataError;
    }
    private void ConfigureGrid()
    {
        gridMap.ScrollBars = ScrollBars.Vertical;
        gridMap.BorderStyle = BorderStyle.None;
        gridMap.ColumnHeadersVisible = false;
        gridMap.RowHeadersVisible = false;
        gridMap.AllowDrop = false;
        gridMap.AllowUserToAddRows = false;
        gridMap.AllowUserToDeleteRows = false;
        gridMap.AllowUserToOrderColumns = false;
        gridMap.AllowUserToResizeColumns = false;
        gridMap.AllowUserToResizeRows = false;
    }
    /// <summary>
    /// Builds the check, name and saved-map columns at indexes 0, 1 and 2, which the rest of the
    /// class reads by number. The combo's items come from GetSavedMapNames, and a null cell
    /// displays CurrentText.
    /// </summary>
    private void AddGridColumns()
    {
        ScenarioProperties.AddCheckBoxColumn(gridMap);
        DataGridViewTextBoxColumn nameColumn = new DataGridViewTextBoxColumn();
        nameColumn.HeaderText = "Extents";
        nameColumn.Name = "col" + gridMap.Columns.Count.ToString();
        nameColumn.ReadOnly = true;
        gridMap.Columns.Add(nameColumn);
        DataGridViewComboBoxColumn savedMapColumn = GISTable.CreateComboColumn("col2", "savedMap", GetSavedMapNames());
        savedMapColumn.DefaultCellStyle.NullValue = CurrentText;
        gridMap.Columns.Add(savedMapColumn);
        SizeGridColumns();
    }
    /// <summary>
    /// CurrentText comes first, followed by the favorites' keys in the dictionary's enumeration
    /// order.
    /// </summary>
    private string[] GetSavedMapNames()
    {
        List<string> names = new List<string>();
        names.Add(CurrentText);
        foreach (string name in formMain.GetMapFavorites().Keys)
        {
            names.Add(name);
        }
        return names.ToArray();
    }
    /// <summary>
    /// Adds one row to measure row height, then makes the check column square and splits the
    /// remaining width evenly. For a 593-pixel grid with 22-pixel rows, column 0 is 22 and columns
    /// 1 and 2 are (593-22)/2 = 285 each. The measuring row stays until FillGrid clears the rows.
    /// The saved-map label is moved over column 2.
    /// </summary>
    private void SizeGridColumns()
    {
        gridMap.Rows.Add();
        int width = gridMap.Columns[0].Width = gridMap.Rows[0].Height;
        width = (gridMap.Width - width) / 2;
        gridMap.Columns[1].Width = width;
        gridMap.Columns[2].Width = width;
        lblMapFavorite.Location = new Point(col2Container.Location.X + gridMap.Columns[0].Width + width, lblMapFavorite.Location.Y);
    }
    /// <summary>
    /// Reapplies palette colors whenever the back color changes, and gives cells the grid's
    /// background.
    /// </summary>
    protected override void OnBackColorChanged(EventArgs e)
    {
        base.OnBackColorChanged(e);
        gridMap.BackgroundColor = NUIManager.Palette.Window;
        gridMap.GridColor = NUIManager.Palette.ControlBorder;
        gridMap.DefaultCellStyle.BackColor = gridMap.BackgroundColor;
    }
    /// <summary>
    /// Lines up the hours box 6 pixels after the new-only check box, and the hours label 6 pixels
    /// after the box.
    /// </summary>
    private void ArrangeRadarControls()
    {
        int left = chkNewOnly.Bounds.Right + 6;
        numHours.Location = new Point(left, numHours.Location.Y);
        left = left + numHours.Width + 6;
        lblHours.Location = new Point(left, lblHours.Location.Y);
    }
    /// <summary>
    /// Radar controls show only when a radar manager exists and has a shape file. When they are
    /// hidden, the list label moves up to the radar check box's row. The grid container keeps its
    /// gap below the label and its bottom edge, so it grows taller. For example, with the label at
    /// 220, the container at 236 ending at 527, and the radar box at 168: the label goes to 169,
    /// the gap stays 16, the container moves to 185, and its height becomes 527-169-16 = 342.
    /// </summary>
    private void UpdateRadarVisibility()
    {
        chkExportRadar.Visible = formMain.radarManager != null && formMain.radarManager.HasShapeFile();
        bool visible;
        numHours.Visible = visible = (lblHours.Visible = (formMain.radarManager != null && formMain.radarManager.HasShapeFile()));
        chkNewOnly.Visible = visible;
        if (!chkExportRadar.Visible)
        {
            int offset = col2Container.Location.Y - lblList.Location.Y;
            lblList.Location = new Point(lblList.Location.X, chkExportRadar.Location.Y + 1);
            lblMapFavorite.Location = new Point(lblMapFavorite.Location.X, lblList.Location.Y);
            col2Container.Height = col2Container.Bounds.Bottom - lblList.Location.Y - offset;
            col2Container.Location = new Point(col2Container.Location.X, lblList.Location.Y + offset);
        }
    }
    /// <summary>
    /// Replaces designer text with localized strings by key, adding a colon separator to field
    /// labels.
    /// </summary>
    private void SetLocalizableText()
    {
        lblMap.Text = Localizer2.GetLocalizedString("6129");
        lblList.Text = Localizer2.GetLocalizedString("6121") + AppConstants.ColonSeparator();
        lblMapFavorite.Text = AppHelpers.CapitalizeFirstLetter(Localizer2.GetLocalizedString("9100")) + AppConstants.ColonSeparator();
        chkMapThumbnail.Text = Localizer2.GetLocalizedString("6123") + AppConstants.ColonSeparator();
        lblMapHeight.Text = (lblMapThumbHeight.Text = Localizer2.GetLocalizedString("3103") + AppConstants.ColonSeparator());
        lblMapWidth.Text = (lblMapThumbWidth.Text = Localizer2.GetLocalizedString("1159") + AppConstants.ColonSeparator());
        lblSize.Text = Localizer2.GetLocalizedString("4866");
        chkAllMap.Text = Localizer2.GetLocalizedString("13");
        lblHours.Text = Localizer2.GetLocalizedString("4296");
        chkNewOnly.Text = Localizer2.GetLocalizedString("6127");
        chkExportRadar.Text = Localizer2.GetLocalizedString("6128");
        lblFeatureScale.Text = Localizer2.GetLocalizedString("7776");
        optAuto.Text = Localizer2.GetLocalizedString("7426");
        optManual.Text = Localizer2.GetLocalizedString("7433");
        chkExportGeoRef.Text = Localizer2.GetLocalizedString("7779");
        chkTransparent.Text = Localizer2.GetLocalizedString("7780");
        if (formMain.radarManager != null && formMain.radarManager.HasShapeFile())
        {
            chkAllMap.Location = new Point(chkAllMap.Bounds.Right - chkAllMap.Width, chkAllMap.Location.Y);
        }
        else
        {
            chkAllMap.Location = new Point(chkAllMap.Location.X, chkAllMap.Location.Y);
        }
    }
    /// <summary>
    /// Both radio buttons share one handler that reads only optManual, so the result is the same
    /// whichever button fires.
    /// </summary>
    private void HookEvents()
    {
        chkMapThumbnail.CheckedChanged += chkMapThumbnail_CheckedChanged;
        chkAllMap.CheckedChanged += chkAllMap_CheckedChanged;
        chkExportRadar.CheckedChanged += chkExportRadar_CheckedChanged;
        optAuto.CheckedChanged += optManual_CheckedChanged;
        optManual.CheckedChanged += optManual_CheckedChanged;
    }
    private void optManual_CheckedChanged(object sender, EventArgs e)
    {
        txtDPI.Enabled = (lblDPI.Enabled = optManual.Checked);
    }
    /// <summary>
    /// The hours box, hours label and new-only box are enabled only when the radar check box is
    /// both enabled and checked.
    /// </summary>
    private void chkExportRadar_CheckedChanged(object sender, EventArgs e)
    {
        bool enabled;
        numHours.Enabled = (lblHours.Enabled = (enabled = (chkExportRadar.Enabled && chkExportRadar.Checked)));
        chkNewOnly.Enabled = enabled;
    }
    /// <summary>
    /// Copies the select-all state into every row's check cell, unless FillGrid is setting the box.
    /// </summary>
    private void chkAllMap_CheckedChanged(object sender, EventArgs e)
    {
        if (isUpdating)
        {
            return;
        }
        for (int row = 0; row < gridMap.Rows.Count; row++)
        {
            gridMap.Rows[row].Cells[0].Value = chkAllMap.Checked;
        }
    }
    private void chkMapThumbnail_CheckedChanged(object sender, EventArgs e)
    {
        lblMapThumbWidth.Enabled = (txtMapWidthTH.Enabled = chkMapThumbnail.Checked);
        lblMapThumbHeight.Enabled = (txtMapHeightTH.Enabled = chkMapThumbnail.Checked);
    }
    /// <summary>
    /// Rebuilds the rows from the cached thumbnails, skipping null entries. A row is checked when
    /// the edited item has a map item with the same id and the same extent. The first such item
    /// supplies the saved-map cell; a null layer name shows as CurrentText. The values array is
    /// reused for each row, and each row's Tag keeps its thumbnail for ApplySelectedExtents.
    /// </summary>
    private void FillGrid()
    {
        List<ExtentThumbnail> thumbnails = ExtentThumbnailCache.GetThumbnailsForView(false);
        object[] values = new object[gridMap.Columns.Count];
        gridMap.Rows.Clear();
        int checkedCount = 0;
        for (int i = 0; i < thumbnails.Count; i++)
        {
            ExtentThumbnail thumbnail = thumbnails[i];
            if (thumbnail != null)
            {
                values[0] = false;
                values[1] = thumbnail.ThumbName;
                values[2] = null;
                int match;
                for (match = 0; match < readingTab.MapItems.Count; match++)
                {
                    if (thumbnail.GetId() == readingTab.MapItems[match].GetId() &&
                        AppHelpers.SameExtent(thumbnail.Extent(), readingTab.MapItems[match].Extent()))
                    {
                        break;
                    }
                }
                if (match < readingTab.MapItems.Count)
                {
                    values[2] = readingTab.MapItems[match].LayerName;
                    values[0] = true;
                    checkedCount++;
                }
                int rowIndex = gridMap.Rows.Add(values);
                gridMap.Rows[rowIndex].Tag = thumbnail;
            }
        }
        // When rows overflow the grid, the saved-map column is narrowed by the scrollbar width.
        // With 22-pixel rows and a 291-pixel grid, 14 rows (308 pixels) trigger it.
        if (gridMap.Rows.Count > 0 && gridMap.Rows[0].Height * gridMap.Rows.Count > gridMap.Height)
        {
            gridMap.Columns[2].Width = gridMap.Columns[1].Width - gridMap.ScrollBarWidth;
        }
        else
        {
            gridMap.Columns[2].Width = gridMap.Columns[1].Width;
        }
        isUpdating = true;
        // Select-all is checked only when at least one row exists and all rows are checked, so an
        // empty grid leaves it unchecked.
        chkAllMap.Checked = (checkedCount > 0 && checkedCount == gridMap.Rows.Count);
        isUpdating = false;
    }
    /// <summary>
    /// Stores the item and reporting form that later calls use, rebuilds the grid, and then loads
    /// each setting into its control.
    /// </summary>
    public void Show(ReportItem rt, FormReporting frmReport)
    {
        readingTab = rt;
        this.frmReport = frmReport;
        FillGrid();
        chkExportRadar.Checked = rt.MapExportSettings.ExportRadar;
        chkNewOnly.Checked = rt.MapExportSettings.NewRadarOnly;
        // Called directly so the radar sub-controls follow the loaded value even when setting
        // Checked left it unchanged.
        chkExportRadar_CheckedChanged(null, null);
        numHours.Minimum = decimal.One;
        numHours.Maximum = new decimal(72);
        int hours = rt.MapExportSettings.RadarHours;
        // Clamps the stored hours into the 1 to 72 range set just above before assigning them. For
        // example, 0 becomes 1 and 100 becomes 72.
        if (hours < 1)
        {
            hours = 1;
        }
        if (hours > 72)
        {
            hours = 72;
        }
        numHours.Value = hours;
        txtMapWidth.Text = rt.MapExportSettings.MapWidth.ToString();
        txtMapHeight.Text = rt.MapExportSettings.MapHeight.ToString();
        chkMapThumbnail.Checked = rt.MapThumbnail;
        txtMapWidthTH.Text = rt.MapThumbWidth.ToString();
        txtMapHeightTH.Text = rt.MapThumbHeight.ToString();
        optAuto.Checked = rt.MapExportSettings.AutoFeatureScale;
        optManual.Checked = (!rt.MapExportSettings.AutoFeatureScale);
        txtDPI.Text = rt.MapExportSettings.Dpi.ToString();
        chkExportGeoRef.Checked = rt.MapExportSettings.GeoReference;
        chkTransparent.Checked = rt.MapExportSettings.Transparent;
    }
    /// <summary>
    /// Hides the base Hide and writes every control back into the item given to Show.
    /// UserSpecifiedDpi is always cleared and RecordSetting always set. Without radar, fixed values
    /// replace the radar settings. Thumbnail sizes are written only when thumbnails are enabled, so
    /// they otherwise keep their previous values. The grid selection is applied last.
    /// </summary>
    public new void Hide()
    {
        readingTab.MapExportSettings.UserSpecifiedDpi = false;
        readingTab.MapExportSettings.RecordSetting = true;
        if (formMain.radarManager != null && formMain.radarManager.HasShapeFile())
        {
            readingTab.MapExportSettings.ExportRadar = chkExportRadar.Checked;
            readingTab.MapExportSettings.NewRadarOnly = chkNewOnly.Checked;
            readingTab.MapExportSettings.RadarHours = (int)numHours.Value;
        }
        else
        {
            readingTab.MapExportSettings.ExportRadar = false;
            readingTab.MapExportSettings.NewRadarOnly = true;
            readingTab.MapExportSettings.RadarHours = 2;
        }
        readingTab.MapExportSettings.AutoFeatureScale = optAuto.Checked;
        readingTab.MapExportSettings.Dpi = AppHelpers.ToIntOrZero(txtDPI.Text);
        readingTab.MapExportSettings.GeoReference = chkExportGeoRef.Checked;
        readingTab.MapExportSettings.Transparent = chkTransparent.Checked;
        readingTab.MapExportSettings.MapWidth = AppHelpers.ToIntOrZero(txtMapWidth.Text);
        readingTab.MapExportSettings.MapHeight = AppHelpers.ToIntOrZero(txtMapHeight.Text);
        readingTab.MapThumbnail = chkMapThumbnail.Checked;
        if (readingTab.MapThumbnail)
        {
            readingTab.MapThumbWidth = AppHelpers.ToIntOrZero(txtMapWidthTH.Text);
            readingTab.MapThumbHeight = AppHelpers.ToIntOrZero(txtMapHeightTH.Text);
        }
        ApplySelectedExtents();
    }
    /// <summary>
    /// Replaces the item's map list with the checked rows' thumbnails, in grid order. Names are
    /// compared case-insensitively, so if rows named "Site A" and "site a" are both checked, only
    /// the first is added. The second is listed on a tab-indented line and reported by a validation
    /// error on the grid plus a message box. Each added thumbnail gets the row's saved-map choice
    /// as its layer name.
    /// </summary>
    private void ApplySelectedExtents()
    {
        readingTab.MapItems.Clear();
        Dictionary<string, int> usedNames = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        System.Text.StringBuilder duplicates = new System.Text.StringBuilder();
        for (int row = 0; row < gridMap.Rows.Count; row++)
        {
            if (AppHelpers.ToBoolOrFalse(gridMap.Rows[row].Cells[0].Value))
            {
                ExtentThumbnail thumbnail = gridMap.Rows[row].Tag as ExtentThumbnail;
                if (thumbnail != null)
                {
                    if (usedNames.ContainsKey(thumbnail.ThumbName))
                    {
                        duplicates.AppendLine("\t" + thumbnail.ThumbName);
                    }
                    else
                    {
                        usedNames.Add(thumbnail.ThumbName, row);
                        thumbnail.LayerName = ToSavedMapName(gridMap.Rows[row].Cells[2].Value);
                        readingTab.MapItems.Add(thumbnail);
                    }
                }
            }
        }
        if (duplicates.Length > 0)
        {
            frmReport.ShowValidationError(null, GetTabId(), gridMap);
            FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("6171") + "\r\n\r\n" + duplicates.ToString(), Text, MessageBoxIcon.Asterisk);
            duplicates.Length = 0;
        }
    }
    /// <summary>
    /// A null cell and CurrentText both mean no saved map and return null; any other choice returns
    /// its text.
    /// </summary>
    private string ToSavedMapName(object value)
    {
        if (value == null)
        {
            return null;
        }
        string name = value.ToString();
        if (name == CurrentText)
        {
            return null;
        }
        return name;
    }
    /// <summary>
    /// Runs the checks in order: map size, thumbnail size, georeference, then a DPI that must be
    /// positive when Manual is selected. The first failure reports its error and returns false;
    /// true means every check passed.
    /// </summary>
    public bool IsVisible()
    {
        if (ValidateMapSize() && ValidateThumbnailSize())
        {
            if (!ValidateGeoReference())
            {
                return false;
            }
            if (AppHelpers.ToIntOrZero(txtDPI.Text) <= 0 && optManual.Checked)
            {
                frmReport.ShowValidationError(Localizer2.GetLocalizedString("172"), GetTabId(), txtDPI);
                return false;
            }
            return true;
        }
        return false;
    }
    /// <summary>
    /// Width is checked before height. Each must be at least 200; for example, a width of "150"
    /// fails. The failing text is selected and shown in the formatted message.
    /// </summary>
    private bool ValidateMapSize()
    {
        if (AppHelpers.ToIntOrZero(txtMapWidth.Text) < 200)
        {
            txtMapWidth.SelectAll();
            frmReport.ShowValidationError(string.Format(Localizer2.GetLocalizedString("1923"), txtMapWidth.Text), GetTabId(), txtMapWidth);
            return false;
        }
        if (AppHelpers.ToIntOrZero(txtMapHeight.Text) < 200)
        {
            txtMapHeight.SelectAll();
            frmReport.ShowValidationError(string.Format(Localizer2.GetLocalizedString("1922"), txtMapHeight.Text), GetTabId(), txtMapHeight);
            return false;
        }
        return true;
    }
    /// <summary>
    /// Applies only when thumbnails are enabled. Each side must be at least 10, and the messages
    /// reuse the map-size keys.
    /// </summary>
    private bool ValidateThumbnailSize()
    {
        if (chkMapThumbnail.Checked)
        {
            if (AppHelpers.ToIntOrZero(txtMapWidthTH.Text) < 10)
            {
                txtMapWidthTH.SelectAll();
                frmReport.ShowValidationError(string.Format(Localizer2.GetLocalizedString("1923"), txtMapWidthTH.Text), GetTabId(), txtMapWidthTH);
                return false;
            }
            if (AppHelpers.ToIntOrZero(txtMapHeightTH.Text) < 10)
            {
                txtMapHeightTH.SelectAll();
                frmReport.ShowValidationError(string.Format(Localizer2.GetLocalizedString("1922"), txtMapHeightTH.Text), GetTabId(), txtMapHeightTH);
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Asks the main form to confirm a projection change only when georeferencing is on and at
    /// least one extent is checked. A refusal reports an error, with no message text, against the
    /// georeference box.
    /// </summary>
    private bool ValidateGeoReference()
    {
        if (chkExportGeoRef.Checked && HasCheckedRows() && !formMain.ConfirmProjectionChange(null, false, formMain))
        {
            frmReport.ShowValidationError(null, GetTabId(), chkExportGeoRef);
            return false;
        }
        return true;
    }
    /// <summary>
    /// Returns true at the first row whose check cell is true.
    /// </summary>
    private bool HasCheckedRows()
    {
        for (int row = 0; row < gridMap.Rows.Count; row++)
        {
            if (AppHelpers.ToBoolOrFalse(gridMap.Rows[row].Cells[0].Value))
            {
                return true;
            }
        }
        return false;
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
    /// Designer layout: optAuto starts checked and the radar check boxes start hidden. At runtime
    /// the constructor replaces these texts and moves several controls.
    /// </summary>
    private void InitializeComponent()
    {
        gridMap = new ScrollableDataGridView();
        lblList = new System.Windows.Forms.Label();
        chkMapThumbnail = new Nevron.UI.WinForm.Controls.NCheckBox();
        lblMapThumbHeight = new System.Windows.Forms.Label();
        lblMapThumbWidth = new System.Windows.Forms.Label();
        lblSize = new System.Windows.Forms.Label();
        lblMapHeight = new System.Windows.Forms.Label();
        lblMapWidth = new System.Windows.Forms.Label();
        picMap = new System.Windows.Forms.PictureBox();
        lblMap = new System.Windows.Forms.Label();
        chkAllMap = new Nevron.UI.WinForm.Controls.NCheckBox();
        chkExportRadar = new Nevron.UI.WinForm.Controls.NCheckBox();
        chkNewOnly = new Nevron.UI.WinForm.Controls.NCheckBox();
        lblHours = new System.Windows.Forms.Label();
        lblDPI = new System.Windows.Forms.Label();
        lblFeatureScale = new System.Windows.Forms.Label();
        optAuto = new Nevron.UI.WinForm.Controls.NRadioButton();
        optManual = new Nevron.UI.WinForm.Controls.NRadioButton();
        chkTransparent = new Nevron.UI.WinForm.Controls.NCheckBox();
        chkExportGeoRef = new Nevron.UI.WinForm.Controls.NCheckBox();
        txtDPI = new CaptionTextBox();
        numHours = new SkinnedUpDown();
        txtMapHeightTH = new CaptionTextBox();
        txtMapWidthTH = new CaptionTextBox();
        txtMapHeight = new CaptionTextBox();
        txtMapWidth = new CaptionTextBox();
        lblMapFavorite = new System.Windows.Forms.Label();
        ((System.ComponentModel.ISupportInitialize)(gridMap)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(picMap)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(numHours)).BeginInit();
        SuspendLayout();
        // 
        // gridMap
        // 
        gridMap.Location = new System.Drawing.Point(18, 236);
        gridMap.Name = "gridMap";
        gridMap.Size = new System.Drawing.Size(593, 291);
        gridMap.TabIndex = 16;
        // 
        // lblList
        // 
        lblList.AutoSize = true;
        lblList.BackColor = System.Drawing.Color.Transparent;
        lblList.Location = new System.Drawing.Point(14, 220);
        lblList.Name = "lblList";
        lblList.Size = new System.Drawing.Size(112, 13);
        lblList.TabIndex = 42;
        lblList.Text = "Choose saved extents";
        // 
        // chkMapThumbnail
        // 
        chkMapThumbnail.ButtonProperties.BorderOffset = 2;
        chkMapThumbnail.Location = new System.Drawing.Point(18, 108);
        chkMapThumbnail.Name = "chkMapThumbnail";
        chkMapThumbnail.Size = new System.Drawing.Size(203, 17);
        chkMapThumbnail.TabIndex = 3;
        chkMapThumbnail.Text = "Generate thumbnails";
        // 
        // lblMapThumbHeight
        // 
        lblMapThumbHeight.AutoSize = true;
        lblMapThumbHeight.Location = new System.Drawing.Point(179, 133);
        lblMapThumbHeight.Name = "lblMapThumbHeight";
        lblMapThumbHeight.Size = new System.Drawing.Size(41, 13);
        lblMapThumbHeight.TabIndex = 63;
        lblMapThumbHeight.Text = "Height:";
        // 
        // lblMapThumbWidth
        // 
        lblMapThumbWidth.AutoSize = true;
        lblMapThumbWidth.Location = new System.Drawing.Point(14, 133);
        lblMapThumbWidth.Name = "lblMapThumbWidth";
        lblMapThumbWidth.Size = new System.Drawing.Size(38, 13);
        lblMapThumbWidth.TabIndex = 62;
        lblMapThumbWidth.Text = "Width:";
        // 
        // lblSize
        // 
        lblSize.AutoSize = true;
        lblSize.BackColor = System.Drawing.Color.Transparent;
        lblSize.Location = new System.Drawing.Point(14, 53);
        lblSize.Name = "lblSize";
        lblSize.Size = new System.Drawing.Size(27, 13);
        lblSize.TabIndex = 39;
        lblSize.Text = "Size";
        // 
        // lblMapHeight
        // 
        lblMapHeight.AutoSize = true;
        lblMapHeight.Location = new System.Drawing.Point(179, 73);
        lblMapHeight.Name = "lblMapHeight";
        lblMapHeight.Size = new System.Drawing.Size(41, 13);
        lblMapHeight.TabIndex = 60;
        lblMapHeight.Text = "Height:";
        // 
        // lblMapWidth
        // 
        lblMapWidth.AutoSize = true;
        lblMapWidth.Location = new System.Drawing.Point(14, 73);
        lblMapWidth.Name = "lblMapWidth";
        lblMapWidth.Size = new System.Drawing.Size(38, 13);
        lblMapWidth.TabIndex = 59;
        lblMapWidth.Text = "Width:";
        // 
        // picMap
        // 
        picMap.Location = new System.Drawing.Point(18, 12);
        picMap.Name = "picMap";
        picMap.Size = new System.Drawing.Size(32, 32);
        picMap.TabIndex = 40;
        picMap.TabStop = false;
        // 
        // lblMap
        // 
        lblMap.AutoSize = true;
        lblMap.BackColor = System.Drawing.Color.Transparent;
        lblMap.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        lblMap.Location = new System.Drawing.Point(56, 20);
        lblMap.Name = "lblMap";
        lblMap.Size = new System.Drawing.Size(158, 16);
        lblMap.TabIndex = 39;
        lblMap.Text = "Options for reporting map";
        // 
        // chkAllMap
        // 
        chkAllMap.ButtonProperties.BorderOffset = 2;
        chkAllMap.Location = new System.Drawing.Point(16, 533);
        chkAllMap.Name = "chkAllMap";
        chkAllMap.Size = new System.Drawing.Size(203, 17);
        chkAllMap.TabIndex = 18;
        chkAllMap.Text = "Select all";
        // 
        // chkExportRadar
        // 
        chkExportRadar.ButtonProperties.BorderOffset = 2;
        chkExportRadar.Location = new System.Drawing.Point(18, 168);
        chkExportRadar.Name = "chkExportRadar";
        chkExportRadar.Size = new System.Drawing.Size(262, 17);
        chkExportRadar.TabIndex = 12;
        chkExportRadar.Text = "Create image for radar layers";
        chkExportRadar.Visible = false;
        // 
        // chkNewOnly
        // 
        chkNewOnly.ButtonProperties.BorderOffset = 2;
        chkNewOnly.Location = new System.Drawing.Point(55, 191);
        chkNewOnly.Name = "chkNewOnly";
        chkNewOnly.Size = new System.Drawing.Size(160, 17);
        chkNewOnly.TabIndex = 13;
        chkNewOnly.Text = "New radar layers only for the last";
        chkNewOnly.Visible = false;
        // 
        // lblHours
        // 
        lblHours.AutoSize = true;
        lblHours.Location = new System.Drawing.Point(286, 192);
        lblHours.Name = "lblHours";
        lblHours.Size = new System.Drawing.Size(33, 13);
        lblHours.TabIndex = 68;
        lblHours.Text = "hours";
        // 
        // lblDPI
        // 
        lblDPI.AutoSize = true;
        lblDPI.Location = new System.Drawing.Point(586, 73);
        lblDPI.Name = "lblDPI";
        lblDPI.Size = new System.Drawing.Size(25, 13);
        lblDPI.TabIndex = 73;
        lblDPI.Text = "DPI";
        // 
        // lblFeatureScale
        // 
        lblFeatureScale.AutoSize = true;
        lblFeatureScale.Location = new System.Drawing.Point(341, 53);
        lblFeatureScale.Name = "lblFeatureScale";
        lblFeatureScale.Size = new System.Drawing.Size(74, 13);
        lblFeatureScale.TabIndex = 69;
        lblFeatureScale.Text = "Feature scale:";
        // 
        // optAuto
        // 
        optAuto.ButtonProperties.BorderOffset = 2;
        optAuto.Checked = true;
        optAuto.Location = new System.Drawing.Point(344, 69);
        optAuto.Name = "optAuto";
        optAuto.Size = new System.Drawing.Size(82, 20);
        optAuto.TabIndex = 7;
        optAuto.TabStop = true;
        optAuto.Text = "Auto";
        // 
        // optManual
        // 
        optManual.ButtonProperties.BorderOffset = 2;
        optManual.Location = new System.Drawing.Point(458, 69);
        optManual.Name = "optManual";
        optManual.Size = new System.Drawing.Size(130, 20);
        optManual.TabIndex = 8;
        optManual.Text = "Manual";
        // 
        // chkTransparent
        // 
        chkTransparent.ButtonProperties.BorderOffset = 2;
        chkTransparent.Location = new System.Drawing.Point(344, 131);
        chkTransparent.Name = "chkTransparent";
        chkTransparent.Size = new System.Drawing.Size(170, 17);
        chkTransparent.TabIndex = 11;
        chkTransparent.Text = "Transparent background";
        // 
        // chkExportGeoRef
        // 
        chkExportGeoRef.ButtonProperties.BorderOffset = 2;
        chkExportGeoRef.Location = new System.Drawing.Point(344, 108);
        chkExportGeoRef.Name = "chkExportGeoRef";
        chkExportGeoRef.Size = new System.Drawing.Size(170, 17);
        chkExportGeoRef.TabIndex = 10;
        chkExportGeoRef.Text = "Georeference";
        // 
        // txtDPI
        // 
        txtDPI.Caption = null;
        txtDPI.SetPasteFilterEnabled(false);
        txtDPI.InputMode = Nevron.UI.WinForm.Controls.TextBoxInputMode.UnsignedInteger;
        txtDPI.Location = new System.Drawing.Point(525, 70);
        txtDPI.Name = "txtDPI";
        txtDPI.Size = new System.Drawing.Size(55, 18);
        txtDPI.TabIndex = 9;
        // 
        // numHours
        // 
        numHours.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(245)))), ((int)(((byte)(245)))));
        numHours.BorderStyle = System.Windows.Forms.BorderStyle.None;
        numHours.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        numHours.Location = new System.Drawing.Point(231, 189);
        numHours.Name = "numHours";
        numHours.Size = new System.Drawing.Size(49, 20);
        numHours.TabIndex = 15;
        // 
        // txtMapHeightTH
        // 
        txtMapHeightTH.Caption = null;
        txtMapHeightTH.SetPasteFilterEnabled(false);
        txtMapHeightTH.Location = new System.Drawing.Point(226, 131);
        txtMapHeightTH.Name = "txtMapHeightTH";
        txtMapHeightTH.Size = new System.Drawing.Size(70, 18);
        txtMapHeightTH.TabIndex = 6;
        // 
        // txtMapWidthTH
        // 
        txtMapWidthTH.Caption = null;
        txtMapWidthTH.SetPasteFilterEnabled(false);
        txtMapWidthTH.Location = new System.Drawing.Point(58, 131);
        txtMapWidthTH.Name = "txtMapWidthTH";
        txtMapWidthTH.Size = new System.Drawing.Size(70, 18);
        txtMapWidthTH.TabIndex = 5;
        // 
        // txtMapHeight
        // 
        txtMapHeight.Caption = null;
        txtMapHeight.SetPasteFilterEnabled(false);
        txtMapHeight.Location = new System.Drawing.Point(226, 71);
        txtMapHeight.Name = "txtMapHeight";
        txtMapHeight.Size = new System.Drawing.Size(70, 18);
        txtMapHeight.TabIndex = 2;
        // 
        // txtMapWidth
        // 
        txtMapWidth.Caption = null;
        txtMapWidth.SetPasteFilterEnabled(false);
        txtMapWidth.Location = new System.Drawing.Point(58, 71);
        txtMapWidth.Name = "txtMapWidth";
        txtMapWidth.Size = new System.Drawing.Size(70, 18);
        txtMapWidth.TabIndex = 1;
        // 
        // lblMapFavorite
        // 
        lblMapFavorite.AutoSize = true;
        lblMapFavorite.BackColor = System.Drawing.Color.Transparent;
        lblMapFavorite.Location = new System.Drawing.Point(341, 220);
        lblMapFavorite.Name = "lblMapFavorite";
        lblMapFavorite.Size = new System.Drawing.Size(112, 13);
        lblMapFavorite.TabIndex = 74;
        lblMapFavorite.Text = "Choose saved extents";
        // 
        // ReportMapTab
        // 
        AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        Controls.Add(lblMapFavorite);
        Controls.Add(chkTransparent);
        Controls.Add(chkExportGeoRef);
        Controls.Add(lblDPI);
        Controls.Add(lblFeatureScale);
        Controls.Add(optAuto);
        Controls.Add(txtDPI);
        Controls.Add(optManual);
        Controls.Add(lblHours);
        Controls.Add(numHours);
        Controls.Add(chkNewOnly);
        Controls.Add(chkExportRadar);
        Controls.Add(chkAllMap);
        Controls.Add(lblList);
        Controls.Add(chkMapThumbnail);
        Controls.Add(lblSize);
        Controls.Add(txtMapHeightTH);
        Controls.Add(picMap);
        Controls.Add(txtMapWidthTH);
        Controls.Add(gridMap);
        Controls.Add(lblMapThumbHeight);
        Controls.Add(lblMap);
        Controls.Add(lblMapThumbWidth);
        Controls.Add(txtMapHeight);
        Controls.Add(txtMapWidth);
        Controls.Add(lblMapHeight);
        Controls.Add(lblMapWidth);
        Name = "ReportMapTab";
        Size = new System.Drawing.Size(631, 558);
        ((System.ComponentModel.ISupportInitialize)(gridMap)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(picMap)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(numHours)).EndInit();
        ResumeLayout(false);
        PerformLayout();

    }
}
