using System;
using System.Windows.Forms;
using TatukGIS.NDK;
using System.Drawing;
using System.Collections.Generic;
using System.IO;
using PCSWMM;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;
using System.Text;

public class FormDEMSlope : HelpAwareForm 
{
    // Fields
    private static string lastFlowPathLayerName;
    private const string SlopeLayerName = "DEM Slope";
    private FormMain formMain;
    private TGIS_LayerPixel demLayer;
    private TGIS_LayerVector polygonLayer;
    private List<long> shapeIds;
    private bool useExistingSlopeLayer;
    private NCommand optionsPopupCommand;
    private TGIS_LayerVector flowPathLayer;
    private bool selectionChanged;
    private static int lastDemIndex = 0;
    private static int lastPolygonIndex = -1;
    private static int lastSlopeAttributeIndex = -1;
    private const int ColumnName = 0;
    private const int ColumnFlowPathCount = 1;
    private const int ColumnCurrentValue = 2;
    private const int ColumnSlope = 3;
    private const int ColumnChange = 4;
    private const int ColumnNotes = 5;
    private readonly string[] columnHeaders = new string[] { Localizer2.GetLocalizedString("119"), Localizer2.GetLocalizedString("7102"), Localizer2.GetLocalizedString("7646"), Localizer2.GetLocalizedString("220"), Localizer2.GetLocalizedString("6625"), Localizer2.GetLocalizedString("6724") };

    private System.ComponentModel.IContainer components;
    private Panel pnlMain;
    private ItemGridControl cmbPolygon;
    private Label lblTitle;
    private Label lblNotes;
    private NCheckBox chkSelectedOnly;
    private Label lblDEM;
    private Label lblPolygon;
    private NButton btnAnalyze;
    private NButton btnReport;
    private NButton btnCopy;
    private Panel pnlResults;
    private NListView grid;
    private NCheckBox chkCenterSelection;
    private Label lblResults;
    private NButton btnCancel;
    private NButton btnApply;
    private ItemGridControl cmbDEM;
    private StyledToolbar barDEM;
    private NCommand pageCommandOne;
    private ItemGridControl cmbSlopeAttr;
    private Label lblSlopeAttr;
    private StyledToolbar barLayer;
    private NCommand pageCommandTwo;
    private NCommand pageCommandThree;
    private ItemGridControl cmbLayer;
    private Label lblFlowPathLayer;

    // Methods
    public FormDEMSlope()
    {
        this.HelpTopic = 0x4e;
        this.InitializeComponent();
        this.setText();
        FormMain owner = AppContext.MainForm;
        base.Owner = owner;
        this.formMain = owner;
        AppHelpers.ConfigureDialog(this, this.btnAnalyze, this.btnCancel, new System.Action<System.Windows.Forms.Form>(FormMain.ApplyButtonTheme));
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        {
            this.lblTitle.Font = new System.Drawing.Font(this.Font.Name, this.Font.Size, System.Drawing.FontStyle.Bold);
        }
        else
        {
            this.Text = AppHelpers.TitleCaseWords(this.Text);
        }
        this.ClientSize = new System.Drawing.Size(this.btnCancel.Bounds.Right + 12, this.btnCancel.Bounds.Bottom + 12);
        int x = this.cmbPolygon.Location.X - 6 - this.lblPolygon.Width;
        int width = this.cmbDEM.Location.X - 6 - this.lblDEM.Width;
        if (x > width)
        {
            x = width;
        }
        width = this.cmbSlopeAttr.Location.X - 6 - this.lblSlopeAttr.Width;
        if (x > width)
        {
            x = width;
        }
        width = this.cmbLayer.Location.X - 6 - this.lblFlowPathLayer.Width;
        if (x > width)
        {
            x = width;
        }
        AppHelpers.AlignControlsLeft(new Control[] { this.lblPolygon, this.lblDEM, this.lblSlopeAttr, this.lblFlowPathLayer }, x, false);
        this.pageCommandOne.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.pageCommandOne_Click);
        this.Load += new System.EventHandler(this.FormDEMSlope_Load);
        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormDEMSlope_FormClosing);
        LayoutHelpers.AlignRightOf(this.barDEM, this.cmbDEM);
        this.attachEventHandlers();
    }

    protected override void setText()
    {
        this.chkSelectedOnly.Text = Localizer2.GetLocalizedString("1713");
        this.btnCancel.Text = Localizer2.GetLocalizedString("3");
        this.btnApply.Text = Localizer2.GetLocalizedString("31");
        this.lblPolygon.Text = Localizer2.GetLocalizedString("7233");
        this.lblDEM.Text = Localizer2.GetLocalizedString("1708") + AppConstants.ColonSeparator();
        this.lblSlopeAttr.Text = Localizer2.GetLocalizedString("9193") + AppConstants.ColonSeparator();
        this.btnReport.Text = Localizer2.GetLocalizedString("1360");
        this.btnCopy.Text = Localizer2.GetLocalizedString("451");
        this.chkCenterSelection.Text = Localizer2.GetLocalizedString("1287");
        this.lblResults.Text = string.Empty;
        this.btnAnalyze.Text = Localizer2.GetLocalizedString("6799") + "...";
        this.Text = (this.lblTitle.Text = Localizer2.GetLocalizedString("10246"));
        this.lblNotes.Text = Localizer2.GetLocalizedString("9195") + AppConstants.WordSpacing() + Localizer2.GetLocalizedString("10074");
        this.pageCommandOne.Properties.Text = Localizer2.GetLocalizedString("218");
        this.pageCommandOne.Properties.TooltipText = Localizer2.GetLocalizedString("1748");
        this.lblFlowPathLayer.Text = Localizer2.GetLocalizedString("7107") + AppConstants.ColonSeparator();
        this.lblFlowPathLayer.AutoSize = true;
        this.pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("218");
        this.pageCommandTwo.Properties.TooltipText = Localizer2.GetLocalizedString("7113");
        this.pageCommandThree.Properties.Text = Localizer2.GetLocalizedString("220");
        this.pageCommandThree.Properties.TooltipText = Localizer2.GetLocalizedString("7114");
        this.optionsPopupCommand = new NCommand();
        this.optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("243");
        this.optionsPopupCommand.Properties.ImageInfo.Image = Resources._16_remove;
        this.barLayer.Commands.Add(this.optionsPopupCommand);
        this.cmbLayer.Caption(Localizer2.GetLocalizedString("1730"));
    }

    protected override void attachEventHandlers()
    {
        this.pageCommandTwo.Click += new CommandEventHandler(this.pageCommandTwo_Click);
        this.pageCommandThree.Click += new CommandEventHandler(this.pageCommandThree_Click);
        this.optionsPopupCommand.Click += new CommandEventHandler(this.optionsPopupCommand_Click);
    }

    private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
    {
        this.cmbLayer.SelectedIndex(-1);
    }

    private void FormDEMSlope_FormClosing(object sender, FormClosingEventArgs e)
    {
        lastDemIndex = this.cmbDEM.SelectedIndex();
        lastPolygonIndex = this.cmbPolygon.SelectedIndex();
        lastSlopeAttributeIndex = this.cmbSlopeAttr.SelectedIndex();
        lastFlowPathLayerName = this.cmbLayer.Text;
    }

    private void FormDEMSlope_Load(object sender, EventArgs e)
    {
        NUIManager.ApplyPalette(this);
        this.BackColor = NUIManager.Palette.Control;
        this.btnAnalyze.Click += new EventHandler(this.btnAnalyze_Click);
        this.btnApply.Click += new EventHandler(this.btnApply_Click);
        this.btnCopy.Click += new EventHandler(this.btnCopy_Click);
        this.btnReport.Click += new EventHandler(this.btnReport_Click);
        this.grid.KeyUp += new KeyEventHandler(this.grid_KeyUp);
        this.grid.MouseUp += new MouseEventHandler(this.grid_MouseUp);
        this.grid.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(this.grid_ItemSelectionChanged);
        this.chkCenterSelection.CheckedChanged += new EventHandler(this.chkCenterSelection_CheckedChanged);
        this.cmbPolygon.SelectedIndexChanged(new System.EventHandler(this.cmbPolygon_SelectedIndexChanged));
        Dictionary<string, int> reservedNames = this.GetReservedLayerNames();
        int index = 0;
        while (index < this.formMain.tgis_ViewerWnd_0.Items.Count)
        {
            TGIS_Layer layer = (TGIS_Layer)this.formMain.tgis_ViewerWnd_0.Items.get_Items(index);
            TGIS_LayerVector vector = layer as TGIS_LayerVector;
            if (vector != null)
            {
                if ((vector.DefaultShapeType == TGIS_ShapeType.Polygon) && ((vector.FindFirst(TGIS_Utils.GisWholeWorld()) != null)))
                {
                    this.cmbPolygon.LoadLayer(vector);
                }
            }
            else if (TransectManager2.IsGridLayer(layer) && !reservedNames.ContainsKey(layer.Name))
            {
                this.cmbDEM.items.AddText(layer.Name);
            }
            index++;
        }
        FormSetWidth.FillLayerChoices(this.cmbLayer);
        LayoutHelpers.AlignRightOf(this.barLayer, this.cmbLayer);
        this.cmbLayer.DisplayText(lastFlowPathLayerName);
        if (lastDemIndex < this.cmbDEM.items.method_2())
        {
            this.cmbDEM.SelectedIndex(lastDemIndex);
        }
        if (lastPolygonIndex < this.cmbPolygon.items.method_2())
        {
            this.cmbPolygon.SelectedIndex(lastPolygonIndex);
        }
        if (lastSlopeAttributeIndex < this.cmbSlopeAttr.items.method_2())
        {
            this.cmbSlopeAttr.SelectedIndex(lastSlopeAttributeIndex);
        }
        if (this.cmbPolygon.SelectedIndex() < 0)
        {
            TGIS_LayerVector vector2 = this.formMain.GetCurrentLayer() as TGIS_LayerVector;
            if (vector2 != null)
            {
                this.cmbPolygon.DisplayText(vector2.Name);
            }
        }
        this.pnlResults.Visible = false;
        this.btnCopy.Visible = false;
        this.btnReport.Visible = false;
        AppHelpers.ResizeCheckAndRadioButtons(this.pnlMain);
        AppHelpers.ResizeCheckAndRadioButtons(this.pnlResults);
    }

    private Dictionary<string, int> GetReservedLayerNames()
    {
        Dictionary<string, int> layerOrder = WatershedDelineator.GetLayerOrder();
        layerOrder.Add("DEM Slope", 8);
        return layerOrder;
    }

    private void cmbPolygon_SelectedIndexChanged(object sender, EventArgs e)
    {
        this.cmbSlopeAttr.items.Clear();
        if (this.cmbPolygon.SelectedIndex() >= 0)
        {
            TGIS_LayerVector vector = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(this.cmbPolygon.Text);
            if (vector != null)
            {
                if (AppHelpers.HasSelectedShapes(vector))
                {
                    this.chkSelectedOnly.Enabled = true;
                    this.chkSelectedOnly.Checked = true;
                }
                else
                {
                    this.chkSelectedOnly.Enabled = false;
                    this.chkSelectedOnly.Checked = false;
                }
                foreach (ColumnInfo2 column in FormReplace.BuildAttributeList(vector, null))
                {
                    if (!(column.isRequired ? true : !column.IsNumeric()))
                    {
                        ListItem item = new ListItem(column);
                        item.SetText(column.caption);
                        this.cmbSlopeAttr.items.AddItem(item);
                    }
                }
            }
        }
    }

    private void btnApply_Click(object sender, EventArgs e)
    {
        if ((this.formMain.GetRealtimeRunManager().method_0() ? true : this.formMain.GetRealtimeRunManager().method_1()))
        {
            this.formMain.GetRealtimeRunManager().ShowHelp();
        }
        else
        {
            if (!this.ValidateInputs())
            {
                return;
            }
            try
            {
                AppHelpers.ShowWaitCursor();
                this.Enabled = false;
                this.ComputeSlopes(true);
                this.formMain.RefreshStatusSafe(true);
                this.formMain.RefreshStableView();
                this.formMain.RefreshAttributesAsync();
                this.ShowReport();
            }
            finally
            {
                AppHelpers.ResetCursor();
                this.Enabled = true;
            }
            this.Close();
        }
    }

    private bool ValidateInputs()
    {
        this.demLayer = (TGIS_LayerPixel)this.formMain.tgis_ViewerWnd_0.Get(this.cmbDEM.Text);
        if ((this.demLayer != null ? TransectManager2.IsGridLayer(this.demLayer) : false))
        {
            this.polygonLayer = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(this.cmbPolygon.Text);
            if (this.polygonLayer == null)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("710"), MessageBoxIcon.Hand);
                this.cmbPolygon.Focus();
                return false;
            }
            if (this.chkSelectedOnly.Enabled ? this.chkSelectedOnly.Checked : false)
            {
                this.shapeIds = AppHelpers.GetSelectedShapeIds(this.polygonLayer);
            }
            else
            {
                this.shapeIds = AppHelpers.GetAllShapeIds(this.polygonLayer);
            }
            if (this.shapeIds.Count == 0)
            {
                return false;
            }
            if (string.IsNullOrEmpty(FormSelect.GetSelectedAttributeName(this.cmbSlopeAttr)))
            {
                FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1719"), AppHelpers.StripUnitSuffix(this.lblSlopeAttr.Text)), MessageBoxIcon.Hand);
                this.cmbSlopeAttr.Focus();
                return false;
            }
            if (this.cmbLayer.Text.Length != 0)
            {
                TGIS_LayerVector vector = this.formMain.tgis_ViewerWnd_0.Get(this.cmbLayer.Text) as TGIS_LayerVector;
                if (vector != null)
                {
                    this.flowPathLayer = vector;
                    return true;
                }
            }
            return this.PrepareSlopeLayer();
        }
        FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6635"), MessageBoxIcon.Hand);
        this.cmbDEM.Focus();
        return false;
    }

    private bool PrepareSlopeLayer()
    {
        string path = this.GetSlopeLayerPath(this.demLayer.Path);
        bool flag = false;
        TGIS_Layer item = VectorLayerExtensions.FindLayerByName(this.formMain.tgis_ViewerWnd_0, "DEM Slope");
        if (item != null)
        {
            if ((AppHelpers.EqualsIgnoreCaseTrimmed(path, item.Path) ? TransectManager2.IsGridLayer(item) : false))
            {
                flag = true;
            }
            else if (!this.ConfirmRemoveExistingLayer())
            {
                return false;
            }
        }
        this.useExistingSlopeLayer = false;
        if ((File.Exists(path) ? true : flag))
        {
            switch (this.AskUseExistingSlope())
            {
                case 0:
                    {
                        this.useExistingSlopeLayer = true;
                        if (!flag)
                        {
                            this.formMain.AddLayerFromFile(path, false);
                        }
                        break;
                    }
                case 1:
                    {
                        if (flag)
                        {
                            this.formMain.DeleteLayerByName("DEM Slope");
                        }
                        break;
                    }
                default:
                    {
                        return false;
                    }
            }
        }
        return true;
    }

    private bool ConfirmRemoveExistingLayer()
    {
        TaskDialog dialog = new TaskDialog(this);
        string heading = Localizer2.GetLocalizedString("9196");
        string description = Localizer2.GetLocalizedString("9197");
        dialog.AddButtonWithDetail(0, Resources.removeLayer48, heading, description);
        description = Localizer2.GetLocalizedString("8749");
        dialog.AddButtonWithDetail(1, Resources.cancel48, Localizer2.GetLocalizedString("32"), string.Format(description, this.Text));
        heading = Localizer2.GetLocalizedString("9198");
        dialog.ConfigureDialogWithDetails(this.Text, string.Format(heading, "DEM Slope"), null, 0, 0);
        if (dialog.ShowDialog() == 0)
        {
            this.formMain.DeleteLayerByName("DEM Slope");
            this.formMain.RefreshViewer();
            return true;
        }
        return false;
    }

    private int AskUseExistingSlope()
    {
        TaskDialog dialog = new TaskDialog(this);
        string heading = Localizer2.GetLocalizedString("9199");
        string description = Localizer2.GetLocalizedString("9200");
        dialog.AddButtonWithDetail(0, null, heading, description);
        heading = Localizer2.GetLocalizedString("9201");
        description = string.Format(Localizer2.GetLocalizedString("9202"), "DEM Slope.flt");
        dialog.AddButtonWithDetail(1, null, heading, description);
        heading = Localizer2.GetLocalizedString("9203");
        dialog.ConfigureDialogWithDetails(this.Text, heading, null, 0, 0);
        return dialog.ShowDialog();
    }

    private void btnAnalyze_Click(object sender, EventArgs e)
    {
        if (this.btnAnalyze.Text == AppConstants.ErrorDialogTitle)
        {
            if ((this.formMain.GetRealtimeRunManager().method_0() ? true : this.formMain.GetRealtimeRunManager().method_1()))
            {
                this.formMain.GetRealtimeRunManager().ShowHelp();
            }
            else
            {
                this.ApplyResults();
                this.btnAnalyze.Enabled = false;
                this.btnCancel.Text = AppConstants.WarningDialogTitle;
            }
        }
        else
        {
            if (!this.ValidateInputs())
            {
                return;
            }
            try
            {
                AppHelpers.ShowWaitCursor();
                this.Enabled = false;
                this.ComputeSlopes(false);
                this.ShowResults();
            }
            finally
            {
                AppHelpers.ResetCursor();
                this.Enabled = true;
            }
        }
    }

    private void ShowResults()
    {
        this.pnlResults.BringToFront();
        this.pnlResults.Location = AppHelpers.ScalePoint(15, 10);
        int x = this.btnReport.Bounds.Right + 6;
        this.btnAnalyze.Location = new System.Drawing.Point(x, this.btnReport.Location.Y);
        x = this.btnAnalyze.Bounds.Right + 6;
        this.btnCancel.Location = new System.Drawing.Point(x, this.btnReport.Location.Y);
        this.ClientSize = new System.Drawing.Size(this.btnCancel.Bounds.Right + 12, this.btnCancel.Bounds.Bottom + 12);
        this.pnlResults.Visible = true;
        this.btnCopy.Visible = true;
        this.btnReport.Visible = true;
        this.pnlMain.Visible = false;
        this.btnApply.Visible = false;
        this.Refresh();
        this.btnAnalyze.Text = AppConstants.ErrorDialogTitle;
        x = (Screen.PrimaryScreen.WorkingArea.Width - this.Width) / 2;
        int y = (Screen.PrimaryScreen.WorkingArea.Height - this.Height) / 2;
        base.Location = new System.Drawing.Point(x, y);
        string format = Localizer2.GetLocalizedString("6629");
        this.lblResults.Text = string.Format(format, this.grid.Items.Count, this.cmbSlopeAttr.Text);
    }

    private void chkCenterSelection_CheckedChanged(object sender, EventArgs e)
    {
        if (this.chkCenterSelection.Checked)
        {
            this.formMain.ZoomToLayers(true);
        }
        this.grid.Focus();
    }

    private void btnCopy_Click(object sender, EventArgs e)
    {
        int num2;
        int num3;
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        string text = null;
        if (this.formMain.GetRealtimeRunManager().method_0())
        {
            this.formMain.GetRealtimeRunManager().ShowHelp();
        }
        else
        {
            num2 = 0;
            while (num2 < this.grid.Columns.Count)
            {
                if (num2 == 0)
                {
                    text = this.grid.Columns[num2].Text;
                }
                else
                {
                    text = text + "\t" + this.grid.Columns[num2].Text;
                }
                num2++;
            }
            builder.AppendLine(text);
            num2 = 0;
            while (num2 < this.grid.Items.Count)
            {
                num3 = 0;
                while (num3 < this.grid.Items[num2].SubItems.Count)
                {
                    if (num3 == 0)
                    {
                        text = this.grid.Items[num2].SubItems[num3].Text;
                    }
                    else
                    {
                        text = text + "\t" + this.grid.Items[num2].SubItems[num3].Text;
                    }
                    num3++;
                }
                builder.AppendLine(text);
                num2++;
            }
            text = builder.ToString();
            Clipboard.SetText(text);
            this.grid.Focus();
        }
    }

    private void btnReport_Click(object sender, EventArgs e)
    {
        if (this.formMain.GetRealtimeRunManager().method_0())
        {
            this.formMain.GetRealtimeRunManager().ShowHelp();
        }
        else
        {
            this.ShowReport();
            this.grid.Focus();
        }
    }

    private void grid_MouseUp(object sender, MouseEventArgs e)
    {
        try
        {
            if (this.selectionChanged)
            {
                this.SelectGridShapes();
            }
        }
        catch (System.Exception exception)
        {
            Console.Write(exception.ToString());
        }
    }

    private void grid_KeyUp(object sender, KeyEventArgs e)
    {
        if (this.selectionChanged)
        {
            this.SelectGridShapes();
        }
    }

    private void grid_ItemSelectionChanged(object sender, EventArgs e)
    {
        this.selectionChanged = true;
    }

    private TGIS_Shape GetShapeForItem(ListViewItem item)
    {
        long tag = (long)item.Tag;
        return this.polygonLayer.GetShape(tag);
    }

    private void SelectGridShapes()
    {
        this.selectionChanged = false;
        new ShapeSelection(this.grid, this.chkCenterSelection.Checked, false, null).ProcessSelectedShapes(new System.Func<ListViewItem, TGIS_Shape>(this.GetShapeForItem), this.polygonLayer, null);
    }

    private void BuildColumns()
    {
        this.grid.Columns.Clear();
        for (int i = 0; i < this.columnHeaders.Length; i++)
        {
            string header = this.columnHeaders[i];
            if ((i == 2) || (i == 3))
            {
                header = header + AppConstants.WordSpacing() + this.cmbSlopeAttr.Text;
            }
            else if (i == 4)
            {
                header = header + AppConstants.WordSpacing() + "(%)";
            }
            if ((i == 3) && (Localizer2.GetLanguage() == Localizer2.Languages.Chinese))
            {
                header = string.Format(Localizer2.GetLocalizedString("9192"), this.cmbSlopeAttr.Text);
            }
            else if ((i == 1) && (Localizer2.GetLanguage() == Localizer2.Languages.English))
            {
                header = "Flow Paths";
            }
            this.grid.Columns.Add("col" + i, header);
            if (i != 0)
            {
                if (i != 5)
                {
                    this.grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(this.grid.Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ImageTextRelation.ImageOnly, null, new NPadding(4, 2, 2, 4), true, SortMode.SupportsMultiColumns, true));
                    continue;
                }
            }
            this.grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(this.grid.Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ImageTextRelation.ImageOnly, null, new NPadding(4, 2, 2, 4), true, SortMode.DefaultMode, true));
        }
        AppHelpers.StyleListView(this.grid);
        if (this.flowPathLayer == null)
        {
            this.grid.Columns[5].Width += this.grid.Columns[1].Width;
            this.grid.Columns[1].Width = 0;
        }
    }

    private void ComputeSlopes(bool applyToLayer)
    {
        bool flag = false;
        TGIS_Extent visibleExtent = this.formMain.tgis_ViewerWnd_0.VisibleExtent;
        TGIS_CSCoordinateSystem cS = this.formMain.tgis_ViewerWnd_0.CS;
        try
        {
            List<TGIS_Layer> selectedLayers = new List<TGIS_Layer>();
            selectedLayers.Add(this.demLayer);
            if (this.formMain.CheckLayerCoordinateSystems(this.polygonLayer, selectedLayers, out flag))
            {
                AppHelpers.ShowWaitCursor();
                this.BuildColumns();
                if (this.flowPathLayer == null)
                {
                    this.ComputeZonalSlopes(applyToLayer);
                }
                else
                {
                    this.ComputeFlowPathSlopes(applyToLayer);
                }
                if (applyToLayer)
                {
                    string fieldName = FormSelect.GetSelectedAttributeName(this.cmbSlopeAttr);
                    this.formMain.RefreshStableView();
                    this.formMain.AddFieldExpression(this.polygonLayer, fieldName);
                }
            }
        }
        catch (System.Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
        finally
        {
            if (flag)
            {
                this.formMain.SetCoordinateSystem(cS);
                this.formMain.tgis_ViewerWnd_0.VisibleExtent = visibleExtent;
            }
        }
    }

    private void ComputeZonalSlopes(bool applyToLayer)
    {
        TGIS_Shape shape;
        string entityId;
        string idField;
        int cellIndex;
        double num4;
        TGIS_LayerPixel pixel = this.GetSlopeLayer(this.demLayer);
        ZoneStatistics statistics = new ZoneStatistics();
        CellSummary[] cells = statistics.BuildCells(this.polygonLayer, this.shapeIds, pixel, Localizer2.GetLocalizedString("8836"));
        if (cells != null)
        {
            string fieldName = FormSelect.GetSelectedAttributeName(this.cmbSlopeAttr);
            List<PCSWMM.LyrProp.TField> slopeFields = LayerFieldConfig.GetFieldsByAttribute(this.polygonLayer, fieldName);
            int decimals = PCSWMM.LyrProp.TField.GetFracDigitsFor(this.polygonLayer, fieldName);
            bool flag = RadarDataManager.TryFindIdField(this.polygonLayer, out idField);
            for (cellIndex = 0; cellIndex < cells.Length; cellIndex++)
            {
                if (cells[cellIndex] != null)
                {
                    shape = this.polygonLayer.GetShape((long)Convert.ToInt32(cells[cellIndex].Uid));
                    shape = shape.MakeEditable();
                    if (flag)
                    {
                        entityId = AppHelpers.GetShapeFieldString(shape, idField);
                    }
                    else
                    {
                        entityId = shape.Uid.ToString();
                    }
                    string fieldValue = AppHelpers.GetShapeFieldString(shape, fieldName);
                    num4 = Convert.ToDouble(cells[cellIndex].Mean);
                    num4 = Math.Round((double)(num4 * 100.0), decimals);
                    this.AddResultRow(shape, entityId, 0, fieldValue, num4, cells[cellIndex].NoDataMarker);
                    if (applyToLayer)
                    {
                        this.formMain.SetShapeAttribute(shape, fieldName, num4, true, slopeFields, false);
                    }
                }
            }
        }
    }

    private void AddResultRow(TGIS_Shape shape, string entityId, int flowPathCount, string currentValue, double slope, string notes)
    {
        ListViewItem item = new ListViewItem(entityId);
        item.SubItems.Add(flowPathCount.ToString());
        item.SubItems.Add(currentValue);
        item.SubItems.Add(slope.ToString());
        double currentSlope = AppHelpers.ParseDoubleOrZero(currentValue);
        if (currentSlope == 0.0)
        {
            item.SubItems.Add(FormMain.localizedLabel6);
        }
        else
        {
            double percentChange = Math.Round((double)(((slope - currentSlope) * 100.0) / currentSlope), 2);
            item.SubItems.Add(percentChange.ToString());
        }
        item.SubItems.Add(notes);
        item.Tag = shape.Uid;
        this.grid.Items.Add(item);
    }

    private TGIS_LayerPixel GetSlopeLayer(TGIS_LayerPixel sourceLayer)
    {
        string path = null;
        if (!this.useExistingSlopeLayer)
        {
            path = this.GetSlopeLayerPath(sourceLayer.Path);
            new FlowRouter().ComputeDrainage(new FloatGrid(sourceLayer)).SaveWithProjection(path, sourceLayer.CS);
            this.formMain.AddLayerFromFile(path, false);
        }
        TGIS_LayerPixel pixel = (TGIS_LayerPixel)this.formMain.tgis_ViewerWnd_0.Get("DEM Slope");
        WatershedDelineator.ApplySlopeColorMap(pixel);
        if (!this.useExistingSlopeLayer)
        {
            string iniPath = path + ".ini";
            ProjectFile.WriteLayerPropertiesFile(pixel, iniPath);
        }
        return pixel;
    }

    private string GetSlopeLayerPath(string demPath)
    {
        return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(demPath), "DEM Slope.flt");
    }

    private void ApplyResults()
    {
        TGIS_Shape shape;
        string entityId;
        string value;
        StringBuilder builder = new StringBuilder();
        string fieldName = FormSelect.GetSelectedAttributeName(this.cmbSlopeAttr);
        List<PCSWMM.LyrProp.TField> slopeFields = LayerFieldConfig.GetFieldsByAttribute(this.polygonLayer, fieldName);
        bool reportMissing = this.formMain.GetLayerNameIndex(this.polygonLayer.Name) == 0;
        if (this.formMain.GetRunoffSettings().IsSubcatchmentLayer(this.polygonLayer))
        {
            reportMissing = true;
        }
        int index = 0;
        while (index < this.grid.Items.Count)
        {
            long tag = (long)this.grid.Items[index].Tag;
            value = this.grid.Items[index].SubItems[3].Text;
            shape = this.polygonLayer.GetShape(tag);
            if (shape == null)
            {
                if (reportMissing)
                {
                    entityId = this.grid.Items[index].SubItems[0].Text;
                    builder.AppendLine(string.Format(Localizer2.GetLocalizedString("2658"), entityId));
                }
            }
            else if ((this.flowPathLayer == null) || (this.grid.Items[index].SubItems[ColumnNotes].Text.Length == 0))
            {
                shape = shape.MakeEditable();
                this.formMain.SetShapeAttribute(shape, fieldName, value, true, slopeFields, false);
            }
            index++;
        }
        this.formMain.RefreshStatusSafe(true);
        this.formMain.AddFieldExpression(this.polygonLayer, fieldName);
        this.formMain.RefreshStableView();
        this.formMain.RefreshAttributesAsync();
        value = builder.ToString();
        if (value.Length > 0)
        {
            this.formMain.WriteLogMessage(value, AppConstants.ApplicationTitle);
        }
    }

    private void ShowReport()
    {
        StringBuilder builder = new StringBuilder();
        if (this.grid.Items.Count > 0)
        {
            this.AppendReportSummary(builder);
            this.AppendReportHeader(builder);
            this.AppendReportRows(builder);
        }
        this.ShowReportText(builder);
    }

    private void ShowReportText(StringBuilder report)
    {
        if (report.Length > 0)
        {
            FormTextEditor editor = new FormTextEditor(this.formMain, true, this.Text) {
                showActionButton = false
            };
            editor.SetEditorText(report.ToString());
            editor.ShowDialog();
            editor.Dispose();
        }
    }

    private void AppendReportRows(StringBuilder report)
    {
        int index = 0;
        while (index < this.grid.Items.Count)
        {
            string str = AppHelpers.PadWithSpaces(10, this.grid.Items[index].SubItems[0].Text) + "\t" + AppHelpers.PadWithSpaces(10, this.grid.Items[index].SubItems[1].Text) + "\t" + AppHelpers.PadWithSpaces(10, this.grid.Items[index].SubItems[2].Text);
            if (this.grid.Items[index].SubItems.Count > 3)
            {
                str = str + "\t" + this.grid.Items[index].SubItems[3].Text;
            }
            report.AppendLine(str);
            index++;
        }
    }

    private void AppendReportHeader(StringBuilder report)
    {
        string header = null;
        for (int i = 0; i < this.grid.Columns.Count; i++)
        {
            if (i == 0)
            {
                header = AppHelpers.PadWithSpaces(10, this.grid.Columns[i].Text);
            }
            else
            {
                header = header + "\t" + AppHelpers.PadWithSpaces(10, this.grid.Columns[i].Text);
            }
        }
        report.AppendLine(header);
        report.AppendLine("-----------------------------------------------------------------------------------------------");
    }

    private void AppendReportSummary(StringBuilder report)
    {
        string gisPrjName;
        if (this.formMain.gclass1_0 != null)
        {
            gisPrjName = this.formMain.gclass1_0.ProjectName;
        }
        else
        {
            gisPrjName = this.polygonLayer.Name;
        }
        int labelWidth = 20;
        report.AppendLine(AppHelpers.BuildCopyrightLine(this.Text, gisPrjName));
        report.AppendLine(this.lblDEM.Text.PadRight(20) + "\t" + this.cmbDEM.Text);
        if (this.flowPathLayer != null)
        {
            report.AppendLine(this.lblFlowPathLayer.Text.PadRight(labelWidth) + "\t" + this.cmbLayer.Text);
        }
        report.AppendLine(this.lblPolygon.Text.PadRight(labelWidth) + "\t" + this.cmbPolygon.Text);
        report.AppendLine(this.lblSlopeAttr.Text.PadRight(labelWidth) + "\t" + this.cmbSlopeAttr.Text);
        report.AppendLine();
        gisPrjName = Localizer2.GetLocalizedString("6633");
        report.AppendLine(string.Format(gisPrjName, this.grid.Items.Count, this.cmbSlopeAttr.Text));
    }

    private void pageCommandOne_Click(object sender, CommandEventArgs e)
    {
        string layerName;
        if (FormFloodTransect.BrowseDemLayer(out layerName))
        {
            if (this.GetReservedLayerNames().ContainsKey(layerName))
            {
                FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("7801"), layerName), MessageBoxIcon.Hand);
            }
            else
            {
                this.cmbDEM.items.AddText(layerName);
                this.cmbDEM.SelectedIndex(this.cmbDEM.items.method_2() - 1);
                this.chkSelectedOnly.Checked = false;
                this.chkSelectedOnly.Enabled = false;
            }
        }
    }

    private void pageCommandTwo_Click(object sender, EventArgs e)
    {
        try
        {
            string hintMessage = string.Format(Localizer2.GetLocalizedString("8860"), AppHelpers.CapitalizeFirstLetter(Localizer2.GetLocalizedString("7102")));
            string layerName = Localizer2.GetLocalizedString("7119");
            Form2DSetup.ChooseLayerFile(TGIS_ShapeType.Arc, hintMessage, layerName, this.cmbLayer);
        }
        catch (System.Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    private void pageCommandThree_Click(object sender, EventArgs e)
    {
        string layerName = Localizer2.GetLocalizedString("7128");
        string caption = Localizer2.GetLocalizedString("7102");
        TGIS_LayerVector vector = null;
        if (MeshBuilder.PromptNewLayer(TGIS_ShapeType.Arc, caption, layerName, out vector, true))
        {
            ((TGIS_ParamsFeature)vector.Params.Line).Color = ConversionExtensions.ToTatukColor(Color.CornflowerBlue);
            vector.Params.Line.Width = -3;
            vector.AddField("Name", TGIS_FieldType.String, 50, 0);
            this.formMain.gclass1_0.flowPathLabel = vector.Name;
            this.Close();
        }
    }

    private void ComputeFlowPathSlopes(bool applyToLayer)
    {
        string keyName;
        List<PCSWMM.LyrProp.TField> fields;
        string fieldName = FormSelect.GetSelectedAttributeName(this.cmbSlopeAttr);
        fields = LayerFieldConfig.GetFieldsByAttribute(this.polygonLayer, fieldName);
        int decimals = PCSWMM.LyrProp.TField.GetFracDigitsFor(this.polygonLayer, fieldName);
        string idField = null;
        bool flag = RadarDataManager.TryFindIdField(this.polygonLayer, out idField);
        ProgressCounter progress = new ProgressCounter(this.lblTitle.Text + "...", this.shapeIds.Count, false);
        int shapeIndex = 0;
        while (shapeIndex < this.shapeIds.Count)
        {
            TGIS_Shape shape = this.polygonLayer.GetShape(this.shapeIds[shapeIndex]);
            shape = shape.MakeEditable();
            if (flag)
            {
                keyName = AppHelpers.GetShapeFieldString(shape, idField);
            }
            else
            {
                keyName = shape.Uid.ToString();
            }
            string fieldValue = AppHelpers.GetShapeFieldString(shape, fieldName);
            double SlopeValue = this.GetFlowPathSlope(shape, out int num4, out string errorMessage);
            SlopeValue = Math.Round((double)SlopeValue, decimals);
            this.AddResultRow(shape, keyName, num4, fieldValue, SlopeValue, errorMessage);
            if ((applyToLayer && (errorMessage == null)))
            {
                this.formMain.SetShapeAttribute(shape, fieldName, SlopeValue, true, fields, false);
            }
            progress.Increment(0);
            shapeIndex++;
        }
        progress.Finish();
    }

    private double GetFlowPathSlope(TGIS_Shape polygon, out int flowPathCount, out string errorMessage)
    {
        flowPathCount = 0;
        errorMessage = null;
        List<long> flowPathIds = VectorLayerExtensions.FindRelatedShapes(this.flowPathLayer, polygon, SearchScope.Value0, null);
        if ((flowPathIds != null ? !(flowPathIds.Count == 0) : false))
        {
            double slopeSum = 0.0;
            int index = 0;
            while (index < flowPathIds.Count)
            {
                TGIS_Shape shape = this.flowPathLayer.GetShape(flowPathIds[index]);
                shape = shape.MakeEditable();
                shape = shape.Intersection(polygon);
                double slope;
                if (VectorLayerExtensions.TryGetShapeSlopePercent(this.demLayer, shape, out slope))
                {
                    slopeSum += slope;
                    flowPathCount++;
                }
                index++;
            }
            if (flowPathCount == 0)
            {
                errorMessage = "Invalid flow paths found";
                return 0.0;
            }
            return (slopeSum / ((double)flowPathCount));
        }
        errorMessage = "No flow paths found";
        return 0.0;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.pnlMain = new Panel();
        this.barLayer = new StyledToolbar();
        this.pageCommandTwo = new NCommand();
        this.pageCommandThree = new NCommand();
        this.cmbLayer = new ItemGridControl();
        this.lblFlowPathLayer = new Label();
        this.cmbSlopeAttr = new ItemGridControl();
        this.lblSlopeAttr = new Label();
        this.barDEM = new StyledToolbar();
        this.pageCommandOne = new NCommand();
        this.cmbDEM = new ItemGridControl();
        this.cmbPolygon = new ItemGridControl();
        this.lblTitle = new Label();
        this.lblNotes = new Label();
        this.chkSelectedOnly = new NCheckBox();
        this.lblDEM = new Label();
        this.lblPolygon = new Label();
        this.btnAnalyze = new NButton();
        this.btnReport = new NButton();
        this.btnCopy = new NButton();
        this.pnlResults = new Panel();
        this.grid = new NListView();
        this.chkCenterSelection = new NCheckBox();
        this.lblResults = new Label();
        this.btnCancel = new NButton();
        this.btnApply = new NButton();
        this.pnlMain.SuspendLayout();
        this.pnlResults.SuspendLayout();
        this.SuspendLayout();
        // 
        // pnlMain
        // 
        this.pnlMain.Controls.Add(this.barLayer);
        this.pnlMain.Controls.Add(this.cmbLayer);
        this.pnlMain.Controls.Add(this.lblFlowPathLayer);
        this.pnlMain.Controls.Add(this.cmbSlopeAttr);
        this.pnlMain.Controls.Add(this.lblSlopeAttr);
        this.pnlMain.Controls.Add(this.barDEM);
        this.pnlMain.Controls.Add(this.cmbDEM);
        this.pnlMain.Controls.Add(this.cmbPolygon);
        this.pnlMain.Controls.Add(this.lblTitle);
        this.pnlMain.Controls.Add(this.lblNotes);
        this.pnlMain.Controls.Add(this.chkSelectedOnly);
        this.pnlMain.Controls.Add(this.lblDEM);
        this.pnlMain.Controls.Add(this.lblPolygon);
        this.pnlMain.Location = new Point(0, 0);
        this.pnlMain.Name = "pnlMain";
        this.pnlMain.Size = new Size(488, 242);
        this.pnlMain.TabIndex = 71;
        // 
        // barLayer
        // 
        this.barLayer.BackgroundType = BackgroundType.Transparent;
        this.barLayer.Commands.AddRange(new NCommand[] { this.pageCommandTwo, this.pageCommandThree });
        this.barLayer.HasGripper = false;
        this.barLayer.Location = new Point(382, 114);
        this.barLayer.Name = "barLayer";
        this.barLayer.Size = new Size(48, 26);
        this.barLayer.Tag = "";
        // 
        // pageCommandTwo
        // 
        this.pageCommandTwo.Properties.ImageInfo.Image = Resources._16_openProject;
        // 
        // pageCommandThree
        // 
        this.pageCommandThree.Properties.ImageInfo.Image = Resources._16_newProject;
        // 
        // cmbLayer
        // 
        this.cmbLayer.IsHighlighted(false);
        this.cmbLayer.HighlightColor(Color.White);
        this.cmbLayer.Caption(null);
        this.cmbLayer.PopupWidth(181);
        this.cmbLayer.IsActive(true);
        this.cmbLayer.Location = new Point(195, 117);
        this.cmbLayer.Name = "cmbLayer";
        this.cmbLayer.Size = new Size(181, 21);
        this.cmbLayer.TabIndex = 2;
        // 
        // lblFlowPathLayer
        // 
        this.lblFlowPathLayer.Location = new Point(63, 118);
        this.lblFlowPathLayer.Name = "lblFlowPathLayer";
        this.lblFlowPathLayer.Size = new Size(129, 17);
        this.lblFlowPathLayer.TabIndex = 33;
        this.lblFlowPathLayer.Text = "Flow path layer";
        // 
        // cmbSlopeAttr
        // 
        this.cmbSlopeAttr.IsHighlighted(false);
        this.cmbSlopeAttr.HighlightColor(Color.White);
        this.cmbSlopeAttr.Caption(null);
        this.cmbSlopeAttr.PopupWidth(181);
        this.cmbSlopeAttr.IsActive(true);
        this.cmbSlopeAttr.Location = new Point(195, 181);
        this.cmbSlopeAttr.Name = "cmbSlopeAttr";
        this.cmbSlopeAttr.Size = new Size(181, 21);
        this.cmbSlopeAttr.TabIndex = 5;
        // 
        // lblSlopeAttr
        // 
        this.lblSlopeAttr.AutoSize = true;
        this.lblSlopeAttr.Location = new Point(63, 182);
        this.lblSlopeAttr.Name = "lblSlopeAttr";
        this.lblSlopeAttr.Size = new Size(75, 13);
        this.lblSlopeAttr.TabIndex = 30;
        this.lblSlopeAttr.Text = "Slope attribute";
        // 
        // barDEM
        // 
        this.barDEM.BackgroundType = BackgroundType.Transparent;
        this.barDEM.Commands.AddRange(new NCommand[] { this.pageCommandOne });
        this.barDEM.HasGripper = false;
        this.barDEM.Location = new Point(382, 83);
        this.barDEM.Name = "barDEM";
        this.barDEM.Size = new Size(26, 26);
        this.barDEM.Tag = "";
        // 
        // pageCommandOne
        // 
        this.pageCommandOne.Properties.ImageInfo.Image = Resources._16_openProject;
        // 
        // cmbDEM
        // 
        this.cmbDEM.IsHighlighted(false);
        this.cmbDEM.HighlightColor(Color.White);
        this.cmbDEM.Caption(null);
        this.cmbDEM.PopupWidth(181);
        this.cmbDEM.IsActive(true);
        this.cmbDEM.Location = new Point(195, 85);
        this.cmbDEM.Name = "cmbDEM";
        this.cmbDEM.Size = new Size(181, 21);
        this.cmbDEM.TabIndex = 1;
        // 
        // cmbPolygon
        // 
        this.cmbPolygon.IsHighlighted(false);
        this.cmbPolygon.HighlightColor(Color.White);
        this.cmbPolygon.Caption(null);
        this.cmbPolygon.PopupWidth(181);
        this.cmbPolygon.IsActive(true);
        this.cmbPolygon.Location = new Point(195, 149);
        this.cmbPolygon.Name = "cmbPolygon";
        this.cmbPolygon.Size = new Size(181, 21);
        this.cmbPolygon.TabIndex = 3;
        // 
        // lblTitle
        // 
        this.lblTitle.AutoSize = true;
        this.lblTitle.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
        this.lblTitle.Location = new Point(25, 19);
        this.lblTitle.Name = "lblTitle";
        this.lblTitle.Size = new Size(91, 13);
        this.lblTitle.TabIndex = 28;
        this.lblTitle.Text = "Set DEM slope";
        // 
        // lblNotes
        // 
        this.lblNotes.Location = new Point(25, 39);
        this.lblNotes.Name = "lblNotes";
        this.lblNotes.Size = new Size(451, 36);
        this.lblNotes.TabIndex = 14;
        // 
        // chkSelectedOnly
        // 
        this.chkSelectedOnly.ButtonProperties.BorderOffset = 2;
        this.chkSelectedOnly.Location = new Point(28, 217);
        this.chkSelectedOnly.Name = "chkSelectedOnly";
        this.chkSelectedOnly.Size = new Size(273, 17);
        this.chkSelectedOnly.TabIndex = 7;
        this.chkSelectedOnly.Text = "Selected entities only";
        // 
        // lblDEM
        // 
        this.lblDEM.AutoSize = true;
        this.lblDEM.Location = new Point(63, 86);
        this.lblDEM.Name = "lblDEM";
        this.lblDEM.Size = new Size(56, 13);
        this.lblDEM.TabIndex = 5;
        this.lblDEM.Text = "DEM layer";
        // 
        // lblPolygon
        // 
        this.lblPolygon.AutoSize = true;
        this.lblPolygon.Location = new Point(63, 150);
        this.lblPolygon.Name = "lblPolygon";
        this.lblPolygon.Size = new Size(70, 13);
        this.lblPolygon.TabIndex = 1;
        this.lblPolygon.Text = "Polygon layer";
        // 
        // btnAnalyze
        // 
        this.btnAnalyze.Location = new Point(332, 248);
        this.btnAnalyze.Name = "btnAnalyze";
        this.btnAnalyze.Size = new Size(75, 23);
        this.btnAnalyze.TabIndex = 9;
        this.btnAnalyze.Text = "Analyze...";
        // 
        // btnReport
        // 
        this.btnReport.Location = new Point(313, 416);
        this.btnReport.Name = "btnReport";
        this.btnReport.Size = new Size(75, 23);
        this.btnReport.TabIndex = 67;
        this.btnReport.Text = "&Report";
        // 
        // btnCopy
        // 
        this.btnCopy.Location = new Point(232, 416);
        this.btnCopy.Name = "btnCopy";
        this.btnCopy.Size = new Size(75, 23);
        this.btnCopy.TabIndex = 66;
        this.btnCopy.Text = "Copy";
        // 
        // pnlResults
        // 
        this.pnlResults.Controls.Add(this.grid);
        this.pnlResults.Controls.Add(this.chkCenterSelection);
        this.pnlResults.Controls.Add(this.lblResults);
        this.pnlResults.Location = new Point(573, 39);
        this.pnlResults.Name = "pnlResults";
        this.pnlResults.Size = new Size(540, 395);
        this.pnlResults.TabIndex = 70;
        // 
        // grid
        // 
        this.grid.AlternateRowColorBackColor = Color.Empty;
        this.grid.AlternateRows = true;
        this.grid.BackColor = Color.FromArgb(245, 245, 245);
        this.grid.ForeColor = Color.Red;
        this.grid.FullRowSelect = true;
        this.grid.GridLines = true;
        this.grid.HeaderHeight = 32;
        this.grid.Location = new Point(2, 34);
        this.grid.Name = "grid";
        this.grid.Size = new Size(536, 359);
        this.grid.TabIndex = 9;
        this.grid.UseCompatibleStateImageBehavior = false;
        this.grid.View = View.Details;
        // 
        // chkCenterSelection
        // 
        this.chkCenterSelection.ButtonProperties.BorderOffset = 2;
        this.chkCenterSelection.Location = new Point(433, 9);
        this.chkCenterSelection.Name = "chkCenterSelection";
        this.chkCenterSelection.Size = new Size(107, 17);
        this.chkCenterSelection.TabIndex = 8;
        this.chkCenterSelection.Text = "Center selection";
        // 
        // lblResults
        // 
        this.lblResults.AutoSize = true;
        this.lblResults.Location = new Point(3, 2);
        this.lblResults.Name = "lblResults";
        this.lblResults.Size = new Size(29, 13);
        this.lblResults.TabIndex = 53;
        this.lblResults.Text = "label";
        // 
        // btnCancel
        // 
        this.btnCancel.DialogResult = DialogResult.Cancel;
        this.btnCancel.Location = new Point(413, 248);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new Size(75, 23);
        this.btnCancel.TabIndex = 10;
        this.btnCancel.Text = "&Cancel";
        // 
        // btnApply
        // 
        this.btnApply.Location = new Point(251, 248);
        this.btnApply.Name = "btnApply";
        this.btnApply.Size = new Size(75, 23);
        this.btnApply.TabIndex = 8;
        this.btnApply.Text = "Apply";
        // 
        // FormDEMSlope
        // 
        this.AutoScaleDimensions = new SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new Size(1294, 659);
        this.Controls.Add(this.pnlMain);
        this.Controls.Add(this.btnAnalyze);
        this.Controls.Add(this.btnReport);
        this.Controls.Add(this.btnCopy);
        this.Controls.Add(this.pnlResults);
        this.Controls.Add(this.btnCancel);
        this.Controls.Add(this.btnApply);
        this.Name = "FormDEMSlope";
        this.Text = "FormSetSubSlope";
        this.pnlMain.ResumeLayout(false);
        this.pnlMain.PerformLayout();
        this.pnlResults.ResumeLayout(false);
        this.pnlResults.PerformLayout();
        this.ResumeLayout(false);
    }
}
