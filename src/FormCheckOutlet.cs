/*
 * Checks the "Outlet" field of each shape in a vector layer and lists the rows whose outlet is
 * blank or "*", matches no node or (outside a node layer) no FindSubcatch result, has no shape in
 * the shape index, or has a shape whose centroid lies outside this shape's polygon. The
 * constructor localizes texts, wires events and sizes the form for the options panel. Load picks
 * the layer. Analyze rebuilds the grid columns, fills the rows and swaps to the results panel.
 * Copy and Report export the grid as text. A grid selection change sets _listViewMonitor, and the
 * next mouse or key up selects the row's outlet shape on the map.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using TatukGIS.NDK;

/// <summary>
/// Reports shapes whose outlet is blank, unknown, without geometry or lying outside of the shape.
/// </summary>
public class FormCheckOutlet : HelpAwareForm
{
    /// <summary>
    /// Number of decimal places to report spatial dimensions.
    /// </summary>
    private const int cint_Precision = 3;

    /// <summary>
    /// Owner window that supplies the current layer, layer manager, project lookups, shape index,
    /// key manager, map units and log output.
    /// </summary>
    private FormMain _formMain;
    /// <summary>
    /// Set in Load and read by AnalyzeGrid and SelectEntity; may be null after Load, which
    /// AnalyzeGrid checks before doing any work.
    /// </summary>
    private TGIS_LayerVector _vectorLayer;
    /// <summary>
    /// True when the current layer is a node layer; rows are then matched to shapes through
    /// GetNodeShape, and outlet ids that are not nodes are not looked up with FindSubcatch.
    /// </summary>
    private bool _nodeLayer;
    /// <summary>
    /// Set by SelectedIndexChanged and cleared by SelectEntity, so one selection change is
    /// processed by the first mouse or key up that follows it, not by every one.
    /// </summary>
    private bool _listViewMonitor;
    private IContainer components = null;
    #region  FormHeaderButton Generated Members

    private NButton btnAnalyze;
    private Panel pnlMain;
    private Label lblTitle;
    private NCheckBox chkSelectedOnly;
    private Label lblDesc;
    private NButton btnReport;
    private NButton btnCopy;
    private Panel pnlResults;

    #endregion
    private NListView grid;
    private NCheckBox chkCenterSelection;
    private Label lblResults;
    private NButton btnCancel;

    /// <summary>
    /// InitializeComponent must run before the control texts are set and the events are wired.
    /// SetupForm then shrinks the form to the cancel button, and the description label can widen it
    /// again afterwards.
    /// </summary>
    public FormCheckOutlet(FormMain formMain)
    {
        HelpTopic = 59;

        // This call is required by the Windows Form Designer.
        this.InitializeComponent();

        #region FormHeaderButton Text Control Setting
        this.btnAnalyze.Text = Localizer2.GetLocalizedString("6799") + "...";
        this.chkSelectedOnly.Text = Localizer2.GetLocalizedString("1782");
        this.btnReport.Text = Localizer2.GetLocalizedString("1360");
        this.btnCopy.Text = Localizer2.GetLocalizedString("451");
        this.chkCenterSelection.Text = Localizer2.GetLocalizedString("1287");
        this.btnCancel.Text = Localizer2.GetLocalizedString("3");
        #endregion

        _formMain = formMain;
        // Makes the dialog an owned window of the main form, so it stays above it and closes with
        // it.
        Owner = formMain;

        lblResults.Text = String.Empty;

        Text = Localizer2.GetLocalizedString("6571");
        lblTitle.Text = Localizer2.GetLocalizedString("6571");
        lblDesc.Text = Localizer2.GetLocalizedString("6572");

        // Set the color of the form
        NUIManager.ApplyPalette(this);
        this.BackColor = NUIManager.Palette.Control;

        // Events are wired here rather than in InitializeComponent, so a designer regeneration
        // does not drop them.
        Load += FormCheckOutlet_Load;
        btnAnalyze.Click += btnAnalyze_Click;
        btnCopy.Click += btnCopy_Click;
        btnReport.Click += btnReport_Click;
        chkCenterSelection.CheckedChanged += chkCenterSelection_CheckedChanged;
        grid.MouseUp += grid_MouseUp;
        grid.KeyUp += grid_KeyUp;
        grid.SelectedIndexChanged += grid_SelectedIndexChanged;

        // default setup
        SetupForm();

        // font workaround
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        {
            lblTitle.Font = new Font(this.Font.Name, this.Font.Size, FontStyle.Bold);
        }

        FormMain.SetLocationTopRightExtentForm(this);

        // for truly odd translations we can get really big text (e.g. polish), so make sure
        // that we grow enough so the text fits.
        int position = lblDesc.Bounds.Right + 12;
        // Example: a description label ending at 450 gives position 462; if that exceeds the
        // client width, the panel and form become 462 wide, cancel moves to 462 - 12 - 75 = 375
        // and analyze to 375 - 6 - 75 = 294.
        if (position > ClientSize.Width)
        {
            pnlMain.Width = position;
            this.ClientSize = new Size(position, this.ClientSize.Height);
            
            // realign once trans done
            position = (position - 12 - btnCancel.Width);
            btnCancel.Location = new Point(position, btnCancel.Location.Y);
            position = position - 6 - btnAnalyze.Width;
            btnAnalyze.Location = new Point(position, btnAnalyze.Location.Y);
        }
    }

    /// <summary>
    /// Chooses the layer to check. If the current layer is a node layer it is used directly;
    /// otherwise the map viewer's object for the first ObjectTypeNames entry is used. Either value
    /// is cast, so a non-vector object throws here.
    /// </summary>
    private void FormCheckOutlet_Load(object sender, EventArgs e)
    {
        // determine layer
        if (_formMain.GetLayerManager().IsNodeLayer(_formMain.GetCurrentLayer()))
        {
            _vectorLayer = (TGIS_LayerVector)_formMain.GetCurrentLayer();
            _nodeLayer = true;
        }
        else
        {
            _vectorLayer = (TGIS_LayerVector)_formMain.MapViewer.Get(AppConstants.ObjectTypeNames[0]);
            _nodeLayer = false;
        }

        // default selected only
        if (AppHelpers.HasSelectedShapes(_vectorLayer))
        {
            this.chkSelectedOnly.Enabled = true;
            this.chkSelectedOnly.Checked = true; 
        }
        else
        {
            this.chkSelectedOnly.Enabled = false;
        }

        // hide results area
        this.pnlResults.Visible = false;
        btnCopy.Visible = false;
        btnReport.Visible = false;

        // Runs after the localized texts are set, so the check boxes are sized to the translated
        // text.
        AppHelpers.ResizeCheckAndRadioButtons(pnlMain);
        AppHelpers.ResizeCheckAndRadioButtons(pnlResults);
    }

    /// <summary>
    /// Reset everything to the original state.
    /// </summary>
    private void SetupForm()
    {
        // size form for the default panel.
        this.ClientSize = new Size(btnCancel.Bounds.Right + 12, btnCancel.Bounds.Bottom + 12);

        // reset the analyzie button
        btnAnalyze.Enabled = true;

        // hide results area
        this.pnlResults.Visible = false;
        btnCopy.Visible = false;
        btnReport.Visible = false;

        // make sure this is visible again
        this.pnlMain.Visible = true;
        this.btnAnalyze.Text = Localizer2.GetLocalizedString("6799") + "...";

    }


    /// <summary>
    /// Copies the grid to the clipboard as tab-separated lines: a header line, then one line per
    /// row. When the key manager reports the premium check, it only asks for a purchase and copies
    /// nothing.
    /// </summary>
    private void btnCopy_Click(object sender, EventArgs e)
    {
        if (_formMain.GetKeyManager().IsPremiumAccellerated())
        {
            _formMain.GetKeyManager().AskToPurchsePremium();
            return;
        }

        StringBuilder builder = new StringBuilder();

        AppendColumnHeaders(grid, builder);
        AppendRowValues(grid, builder);

        Clipboard.SetText(builder.ToString());

        grid.Focus();
    }

    /// <summary>
    /// Generates the header fields for the given string
    /// </summary>
    /// <param name="listView"></param>
    /// <param name="builder"></param>
    internal static void AppendColumnHeaders(NListView listView, StringBuilder builder)
    {
        // Builds one line of column headers. Each header goes through AppHelpers.PadWithSpaces
        // with width 15, and the headers are joined by tabs. With no columns, an empty line is
        // appended.
        string line = "";

        for (int column = 0; column < listView.Columns.Count; column++)
        {
            if (column == 0)
            {
                line = AppHelpers.PadWithSpaces(15, 
                    listView.Columns[column].Text);
            }
            else
            {
                line = line + "\t"
                    + AppHelpers.PadWithSpaces(15, 
                    listView.Columns[column].Text);
            }
        }

        builder.AppendLine(line);
    }

    /// <summary>
    /// Generates the row fields for the given string
    /// </summary>
    /// <param name="listView"></param>
    /// <param name="builder"></param>
    internal static void AppendRowValues(NListView listView, StringBuilder builder)
    {
        // Appends one tab-separated line per row, with no padding. Each item needs at least as
        // many subitems as the grid has columns; AnalyzeGrid adds three subitems to each item,
        // which matches the four columns built by UpdateGridSetup.
        string line = null;
        for (int row = 0; row < listView.Items.Count; row++)
        {
            for (int column = 0; column < listView.Columns.Count; column++)
            {
                if (column == 0)
                {
                    line = listView.Items[row].SubItems[column].Text;
                }
                else
                {
                    line = line + "\t"
                        + listView.Items[row].SubItems[column].Text;
                }
            }

            builder.AppendLine(line);
        }
    }

    /// <summary>
    /// Uses the same premium check as Copy; otherwise writes the report and returns focus to the
    /// grid.
    /// </summary>
    private void btnReport_Click(object sender, EventArgs e)
    {
        if (_formMain.GetKeyManager().IsPremiumAccellerated())
        {
            _formMain.GetKeyManager().AskToPurchsePremium();
            return;
        }

        Report();

        grid.Focus();
    }

    #region Check Modeling Nodes Report

    /// <summary>
    /// Captures when the grid is changed via mouse click dragging up, this code is still
    /// triggered even in a single mouse up, but not other changes can occur. This uses a
    /// flag _listViewMonitor to reduce extra grid processing on a mouse up.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void grid_MouseUp(object sender, MouseEventArgs e)
    {
        // Any exception raised while selecting on the map is written to the console and does not
        // reach the user.
        try
        {
            if (_listViewMonitor)
            {
                SelectEntity();
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Captures key presses up and down for grid monitoring. This uses a
    /// flag _listViewMonitor to reduce extra grid processing on a mouse up.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void grid_KeyUp(object sender, KeyEventArgs e)
    {
        if (_listViewMonitor)
        {
            SelectEntity();
        }
    }

    /// <summary>
    /// Enables the _listViewMonitor flag that captures grid monitors. This flag assists
    /// with performance.  This must be used with the grid requiring additional mouse
    /// or key action to actually process.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void grid_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Only raises the flag. The actual map selection is deferred to the mouse or key up
        // handlers.
        _listViewMonitor = true;
    }

    /// <summary>
    /// Clicking a row selects the outlet shape of that row.
    /// </summary>
    /// <param name="listViewItem"></param>
    /// <param name="flashIt"></param>
    private void ProcessListViewSelection(ListViewItem listViewItem, bool flashIt)
    {
        // Column 2 holds the outlet type and column 1 the outlet id. Rows with an empty type are
        // skipped, as are rows whose type equals DisplayLabels()[0]; a FindSubcatch match is
        // labelled that way. Other rows look up the id in the shape index, select the shape, and
        // flash it when asked.
        string text = listViewItem.SubItems[2].Text;
        if (!String.IsNullOrEmpty(text))
        {
            if (text != AppConstants.DisplayLabels()[0])
            {
                text = listViewItem.SubItems[1].Text;
                TGIS_Shape shape = this._formMain.ShapeIndex.FindShape(text);
                if (shape != null)
                {
                    ShapeExtensions.Select(shape);

                    if (flashIt)
                    {
                        shape.Flash();
                    }
                }
            }
        }
    }


    /// <summary>
    /// Performs the generation of the selection list.
    /// </summary>
    private void SelectEntity()
    {
        // turn off monitoring
        _listViewMonitor = false;

        // Built on each call with the grid and the current "center selection" option.
        ShapeSelection shapeSelection = new ShapeSelection(grid,
            this.chkCenterSelection.Checked, false, null);

        // On a node layer each selected item is resolved through the layer manager's GetNodeShape.
        // Otherwise LayerIndex is set to 0 and GetShapeByItem is used. In both cases
        // ProcessListViewSelection is passed as the callback.
        if (_nodeLayer)
        {
            // shape from node id.
            shapeSelection.ProcessSelectedShapes(_formMain.GetLayerManager().GetNodeShape,
                _vectorLayer, ProcessListViewSelection);
        }
        else
        {
            shapeSelection.LayerIndex = 0;
            shapeSelection.ProcessSelectedShapes(shapeSelection.GetShapeByItem,
                _vectorLayer, ProcessListViewSelection);
        }
    }

    /// <summary>
    /// Performs the report generation
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnAnalyze_Click(object sender, EventArgs e)
    {
        // UpdateGridSetup must run before AnalyzeGrid, because the rows need the four columns to
        // exist. The finally block restores the cursor even if a step throws.
        try
        {
            AppHelpers.ShowWaitCursor();

            UpdateGridSetup();
            AnalyzeGrid();
            PostResults();
        }
        finally
        {
            AppHelpers.ResetCursor();
        }
    }

    /// <summary>
    /// This method changes the parent form so that the analysis ready results panel is
    /// visible.
    /// </summary>
    private void PostResults()
    {
        // bring in results panel
        this.pnlResults.BringToFront();
        // The results panel sits far to the right in the designer, so it is moved to the top left
        // before it is shown.
        this.pnlResults.Location = AppHelpers.ScalePoint(15, 10);
        this.pnlResults.Visible = true;

        btnCopy.Visible = true;
        btnReport.Visible = true;

        // hide main
        this.pnlMain.Visible = false;

        // Resizing must come after the panel swap, because the form size is taken from the
        // buttons' final positions.
        FormResize();
    }

    /// <summary>
    /// This method resizes the form for the results panel.
    /// </summary>
    private void FormResize()
    {
        // move the cancel button to the right of the report button
        int position;
        // Places cancel 6 pixels right of the report button, then sizes the client area to
        // cancel's bounds plus a 12 pixel margin.
        position = btnReport.Bounds.Right + 6;
        btnCancel.Location = new Point(position, btnReport.Location.Y);

        // resize form
        ClientSize = new Size(btnCancel.Bounds.Right + 12, btnCancel.Bounds.Bottom + 12);

        // The cancel button keeps its Cancel dialog result and only takes a new caption.
        this.btnCancel.Text = AppConstants.WarningDialogTitle;

        // hide the analyze function
        this.btnAnalyze.Visible = false;

        // this gets the border added to the bottom.
        this.Refresh();

        // relocate the window (i.e. contents changed so location will be off)
        position = (Screen.PrimaryScreen.WorkingArea.Width - this.Width) / 2;
        // Centers the form on the primary screen's working area. Example: a working width of 1000
        // and a form width of 700 give x = 150.
        int top = (Screen.PrimaryScreen.WorkingArea.Height - this.Height) / 2;
        this.Location = new Point(position, top);
    }

    /// <summary>
    /// Rebuilds the grid columns.
    /// </summary>
    private void UpdateGridSetup()
    {
        // Columns are cleared and added again on each analysis, so header texts follow the current
        // language.
        grid.Columns.Clear();

        string header;
        string[] array_OutputText = new string[]
        {
            Localizer2.GetLocalizedString("119"),
            Localizer2.GetLocalizedString("384"),
            Localizer2.GetLocalizedString("6569"),
            Localizer2.GetLocalizedString("6570")
        };
        for (int column = 0; column < array_OutputText.Length; column++)
        {
            header = array_OutputText[column];
            // Columns are keyed "col0" to "col3", and each extended column is tied to the column
            // with the same index.
            grid.Columns.Add("col" + column.ToString(), header);
            grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(
                this.grid.Columns[column], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter,
                  ContentAlignment.MiddleCenter, ImageTextRelation.ImageBeforeText, null,
                  new NPadding(4, 2, 2, 4), true, SortMode.SortOnClick, true));
        }

        AppHelpers.StyleListView(grid);
    }

    /// <summary>
    /// Perform the grid analysis based on the selected entities, and perform the results.
    /// </summary>
    private void AnalyzeGrid()
    {
        // Adds one row per checked shape: name, outlet id, outlet type, and a message or distance.
        // Each blank, unknown, shapeless or outside outlet adds one to "missing". Any exception
        // ends the loop and shows an error dialog; the rows already added stay in the grid.
        int i;

        if (_vectorLayer == null)
        {
            return;
        }

        try
        {
            // get the distance unit
            int round;
            // round is 3, or 6 for degrees, and is used for the reported distances.
            string unit = GetUnitDescriptionRounding(out round);

            // determine which nodes
            List<long> modeling_nodes;
            if (this.chkSelectedOnly.Checked)
            {
                modeling_nodes = AppHelpers.GetSelectedShapeIds(this._vectorLayer);
            }
            else
            {
                modeling_nodes = AppHelpers.GetAllShapeIds(this._vectorLayer);
            }

            TGIS_Shape model_shape, subcatchment_shape;
            string node_subcatchment, node_subcatchment_type, node_distance;
            int missing = 0;

            for (i = 0; i < modeling_nodes.Count; i++)
            {
                model_shape = this._vectorLayer.GetShape(modeling_nodes[i]);
                // The shape returned by MakeEditable is the one read from and tested below.
                model_shape = model_shape.MakeEditable();
                string model_name = ShapeExtensions.GetName(model_shape);
                node_subcatchment = AppHelpers.GetShapeFieldString(model_shape, "Outlet");
                node_subcatchment_type = String.Empty;
                node_distance = String.Empty;

                // A blank outlet or "*" (case-insensitive, trimmed) skips the lookups and counts
                // as missing.
                if (!String.IsNullOrEmpty(node_subcatchment)
                    && !AppHelpers.EqualsIgnoreCaseTrimmed(node_subcatchment, "*"))
                {
                    // The id is tried as a node first; only if no node matches is it tried as a
                    // subcatchment.
                    TNode node = _formMain.GetProject().FindNodeById(node_subcatchment);
                    if (node != null)
                    {
                        subcatchment_shape = _formMain.ShapeIndex.FindShape(node.ID);

                        // The type label index is ObjType - 3. Example: ObjType 5 gives
                        // DisplayLabels()[2]; ObjType 7 gives 4, which uses localized string 6576
                        // instead.
                        int subcatchment_index = node.ObjType - 3;
                        if (subcatchment_index == 4)
                        {
                            node_subcatchment_type = Localizer2.GetLocalizedString("6576");
                        }
                        else
                        {
                            node_subcatchment_type = AppConstants.DisplayLabels()[subcatchment_index];
                        }

                        // missing geometry
                        if (subcatchment_shape == null)
                        {
                            node_distance = Localizer2.GetLocalizedString("6577");
                            missing++;
                        }

                        // no containment - warning
                        else if (!TGIS_Utils.GisIsPointInsidePolygon(
                            subcatchment_shape.Centroid(),
                            (TGIS_ShapePolygon)model_shape))
                        {
                            // Example: a distance of 12.34567 with round 3 is shown as 12.346
                            // followed by the unit text.
                            double distance = subcatchment_shape.Distance2Shape(model_shape);
                            node_distance = String.Format(Localizer2.GetLocalizedString("6578"),
                                Math.Round(distance, round), unit);
                            missing++;
                        }
                    }
                    else
                    {
                        // On a node layer an id that is not a node is never looked up as a
                        // subcatchment, so it is always reported as not found.
                        TSubcatch subcatch = null;
                        if (_nodeLayer)
                        {
                            subcatch = null;
                        }
                        else
                        {
                            subcatch = _formMain.GetProject().FindSubcatch(node_subcatchment);
                        }

                        if (subcatch == null)
                        {
                            node_distance = Localizer2.GetLocalizedString("6579");
                            missing++;
                        }
                        else
                        {
                            node_subcatchment_type = AppConstants.DisplayLabels()[0];
                        }
                    }
                }
                else
                {
                    node_distance = Localizer2.GetLocalizedString("6575");
                    missing++;
                }

                // add the row
                ListViewItem listView_Item = new ListViewItem(model_name);
                listView_Item.SubItems.Add(node_subcatchment);
                listView_Item.SubItems.Add(node_subcatchment_type);
                listView_Item.SubItems.Add(node_distance);
                this.grid.Items.Add(listView_Item);
            }

            // number of missing output
            this.lblResults.Text = String.Format(Localizer2.GetLocalizedString("6580"),
                this.grid.Items.Count, missing);

            // default sorted by missing output
            grid.Sort(3);
            grid.Sort(3);
        }
        catch (Exception _e)
        {
            AppHelpers.ShowErrorDialog(_e, null);
        }
    }

    /// <summary>
    /// Returns the unit text for the map units and sets the rounding precision: 3 decimals by
    /// default, 6 for degrees. None and any other value share the default case.
    /// </summary>
    private string GetUnitDescriptionRounding(out int precision)
    {
        precision = cint_Precision;

        string unit;
        switch (_formMain.MapUnits)
        {
            case FieldCatalog.MapUnitKind.Feet:
                unit = Localizer2.GetLocalizedString("1822");
                break;
            case FieldCatalog.MapUnitKind.Meters:
                unit = Localizer2.GetLocalizedString("1823");
                break;
            case FieldCatalog.MapUnitKind.Degrees:
                unit = Localizer2.GetLocalizedString("6574");
                precision = 6;
                break;
            case FieldCatalog.MapUnitKind.None:
            default:
                unit = AppConstants.OkLabel;
                break;
        }

        return unit;
    }

    /// <summary>
    /// Writes the results to the log.
    /// </summary>
    private void Report()
    {
        // Report lines are built only when the grid has rows. The report holds a title line, the
        // results count, a blank line, the headers, a dashed separator, and the rows. An empty
        // grid shows a message instead of logging.
        StringBuilder report = new StringBuilder();

        if (grid.Items.Count > 0)
        {
            report.AppendLine(AppHelpers.BuildCopyrightLine(this.Text, _formMain.ProjectInfo.FileName));
            report.AppendLine(lblResults.Text);
            report.AppendLine();
            AppendColumnHeaders(grid, report);
            report.AppendLine("-----------------------------------------------------");
            AppendRowValues(grid, report);
        }

        if (report.Length == 0)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6573"), MessageBoxIcon.Hand);
            return;
        }

        // The report goes to the main form's log, titled with this form's caption.
        _formMain.WriteLogMessage(report.ToString(), this.Text);
    }

    #endregion

    #region UI Control Events

    /// <summary>
    /// Checking the option zooms through ZoomToLayers(true); unchecking does not zoom back. Focus
    /// returns to the grid so key navigation keeps working.
    /// </summary>
    private void chkCenterSelection_CheckedChanged(object sender, EventArgs e)
    {
        if (this.chkCenterSelection.Checked)
        {
            _formMain.ZoomToLayers(true);
        }

        grid.Focus();
    }

    #endregion

    /// <summary>
    /// Releases designer components, if there are any, before the base form disposes its controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Designer layout. The constructor, SetupForm and PostResults overwrite the texts, the form
    /// size and the results panel position set here.
    /// </summary>
    private void InitializeComponent()
    {
        this.btnAnalyze = new NButton();
        this.pnlMain = new Panel();
        this.lblTitle = new Label();
        this.chkSelectedOnly = new NCheckBox();
        this.lblDesc = new Label();
        this.btnReport = new NButton();
        this.btnCopy = new NButton();
        this.pnlResults = new Panel();
        this.grid = new NListView();
        this.chkCenterSelection = new NCheckBox();
        this.lblResults = new Label();
        this.btnCancel = new NButton();
        this.pnlMain.SuspendLayout();
        this.pnlResults.SuspendLayout();
        this.SuspendLayout();
        // 
        // btnAnalyze
        // 
        this.btnAnalyze.Location = new Point(221, 122);
        this.btnAnalyze.Name = "btnAnalyze";
        this.btnAnalyze.Size = new Size(75, 23);
        this.btnAnalyze.TabIndex = 75;
        this.btnAnalyze.Text = "Analyze...";
        // 
        // pnlMain
        // 
        this.pnlMain.Controls.Add(this.lblTitle);
        this.pnlMain.Controls.Add(this.chkSelectedOnly);
        this.pnlMain.Controls.Add(this.lblDesc);
        this.pnlMain.Location = new Point(0, 0);
        this.pnlMain.Name = "pnlMain";
        this.pnlMain.Size = new Size(387, 116);
        this.pnlMain.TabIndex = 78;
        // 
        // lblTitle
        // 
        this.lblTitle.AutoSize = true;
        this.lblTitle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
        this.lblTitle.Location = new Point(25, 19);
        this.lblTitle.Name = "lblTitle";
        this.lblTitle.Size = new Size(77, 13);
        this.lblTitle.TabIndex = 28;
        this.lblTitle.Text = "place holder";
        // 
        // chkSelectedOnly
        // 
        this.chkSelectedOnly.ButtonProperties.BorderOffset = 2;
        this.chkSelectedOnly.Location = new Point(28, 89);
        this.chkSelectedOnly.Name = "chkSelectedOnly";
        this.chkSelectedOnly.Size = new Size(172, 17);
        this.chkSelectedOnly.TabIndex = 4;
        this.chkSelectedOnly.Text = "Selected entities only";
        // 
        // lblDesc
        // 
        this.lblDesc.AutoSize = true;
        this.lblDesc.Location = new Point(25, 45);
        this.lblDesc.Name = "lblDesc";
        this.lblDesc.Size = new Size(65, 13);
        this.lblDesc.TabIndex = 25;
        this.lblDesc.Text = "place holder";
        // 
        // btnReport
        // 
        this.btnReport.Location = new Point(520, 416);
        this.btnReport.Name = "btnReport";
        this.btnReport.Size = new Size(75, 23);
        this.btnReport.TabIndex = 74;
        this.btnReport.Text = "&Report";
        // 
        // btnCopy
        // 
        this.btnCopy.Location = new Point(439, 416);
        this.btnCopy.Name = "btnCopy";
        this.btnCopy.Size = new Size(75, 23);
        this.btnCopy.TabIndex = 73;
        this.btnCopy.Text = "Copy";
        // 
        // pnlResults
        // 
        this.pnlResults.Controls.Add(this.grid);
        this.pnlResults.Controls.Add(this.chkCenterSelection);
        this.pnlResults.Controls.Add(this.lblResults);
        this.pnlResults.Location = new Point(489, 12);
        this.pnlResults.Name = "pnlResults";
        this.pnlResults.Size = new Size(666, 395);
        this.pnlResults.TabIndex = 77;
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
        this.grid.Size = new Size(662, 359);
        this.grid.TabIndex = 9;
        this.grid.UseCompatibleStateImageBehavior = false;
        this.grid.View = View.Details;
        // 
        // chkCenterSelection
        // 
        this.chkCenterSelection.ButtonProperties.BorderOffset = 2;
        this.chkCenterSelection.Location = new Point(559, 9);
        this.chkCenterSelection.Name = "chkCenterSelection";
        this.chkCenterSelection.Size = new Size(107, 24);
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
        this.btnCancel.Location = new Point(302, 122);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new Size(75, 23);
        this.btnCancel.TabIndex = 76;
        this.btnCancel.Text = "&Cancel";
        // 
        // FormCheckOutlet
        // 
        this.AcceptButton = this.btnAnalyze;
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.CancelButton = this.btnCancel;
        this.ClientSize = new Size(1183, 563);
        this.Controls.Add(this.btnAnalyze);
        this.Controls.Add(this.pnlMain);
        this.Controls.Add(this.btnReport);
        this.Controls.Add(this.btnCopy);
        this.Controls.Add(this.pnlResults);
        this.Controls.Add(this.btnCancel);
        this.FormBorderStyle = FormBorderStyle.Fixed3D;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "FormCheckOutlet";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = FormStartPosition.CenterScreen;
        this.pnlMain.ResumeLayout(false);
        this.pnlMain.PerformLayout();
        this.pnlResults.ResumeLayout(false);
        this.pnlResults.PerformLayout();
        this.ResumeLayout(false);
    }

    #endregion
}
