/*
 * Edits the settings of a RankedChartBuilder: an objective-function index from the combo box,
 * three float factors from text boxes, per-series style edits in a grid, and one storm event
 * picked from a list. The constructor builds and lays out the controls and attaches handlers.
 * LoadSensitivity then pushes a builder's values into the controls while the
 * turnOffInputAnalyzingMethods flag holds back the handlers. After that, user edits flow back
 * through ReadGradientSettings, ReadPropertiesGrid and ReadSelectedEvent into the builder, and
 * each of these asks the form given to SetParentForm to refresh its view. RefreshEventList fills
 * the event list from the main form's events manager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

/**********************************
Class:          SensitivityGradientTab

Description:    Class for the Sensitivity Gradient tab control.
**********************************/
public class SensitivityGradientTab : UserControl
{
    //----------------- Constant variables -----------------//

    private const int INT_COLUMN_DELETE = 1;
    /// <summary>
    /// Grid column indexes follow the order in InitializeDataGridColumns. Index 1 is the column
    /// added by ScenarioProperties.AddCheckBoxColumn and index 2 the one added by AddButtonColumn.
    /// </summary>
    private const int INT_COLUMN_ATTRIBUTEEVENTS = 2;

    //----------------- Private variables -----------------//
    
    private FormSensitivity _Form;
    /// <summary>
    /// The builder being edited. It stays null until LoadSensitivity is called, and every Read
    /// method does nothing while it is null.
    /// </summary>
    private RankedChartBuilder _GradientObjectiveFunction = null;
    /// <summary>
    /// Created in code rather than in InitializeComponent. Column 0 of each row holds the row's
    /// RankedSeries.
    /// </summary>
    private ScrollableDataGridView dgvAttributeEvents;
    /// <summary>
    /// True only while LoadSensitivity writes into the controls. This stops the text, combo and
    /// cell handlers from writing half-loaded values back into the builder.
    /// </summary>
    bool turnOffInputAnalyzingMethods = false;



    //--------------- This is for Windows Form Management ------------------//
    private System.ComponentModel.IContainer components = null;
   protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        // The base Dispose also disposes the child controls in Controls, including the grid added
        // in code.
        base.Dispose(disposing);
    }
    #region Windows Form Designer generated code

    /// <summary>
    /// The designer positions set below are only starting points: ArrangeLayout recomputes the
    /// horizontal positions of the top row at run time.
    /// </summary>
    private ThemedListBox lstEvents;
    private CaptionTextBox txtDeficit;
    private CaptionTextBox txtExceedance;
    private Label lblExceedance;
    private Label lblEvents;
    private Label lblObjectiveFn;
    private Label lblDeficit;
    private ComboBoxWithDefaultText cmbObjectiveFn;
    private Label lblAttributes;
    private Label lblInterval;
    private CaptionTextBox txtInterval;

    /// <summary>
    /// The placeholder label texts set here are replaced by SetLabelTexts. The check box settings
    /// of lstEvents are reversed by Initialize.
    /// </summary>
    private void InitializeComponent()
    {
        this.lstEvents = new ThemedListBox();
        this.txtDeficit = new CaptionTextBox();
        this.txtExceedance = new CaptionTextBox();
        this.lblExceedance = new System.Windows.Forms.Label();
        this.lblEvents = new System.Windows.Forms.Label();
        this.lblObjectiveFn = new System.Windows.Forms.Label();
        this.lblDeficit = new System.Windows.Forms.Label();
        this.cmbObjectiveFn = new ComboBoxWithDefaultText();
        this.lblAttributes = new System.Windows.Forms.Label();
        this.lblInterval = new System.Windows.Forms.Label();
        this.txtInterval = new CaptionTextBox();
        this.SuspendLayout();
        // 
        // lstEvents
        // 
        this.lstEvents.CheckBoxDataMember = "";
        this.lstEvents.CheckBoxes = true;
        this.lstEvents.IntegralHeight = false;
        this.lstEvents.Location = new System.Drawing.Point(528, 48);
        this.lstEvents.Name = "lstEvents";
        this.lstEvents.ShowFocusRect = true;
        this.lstEvents.Size = new System.Drawing.Size(238, 186);
        this.lstEvents.TabIndex = 13;
        // 
        // txtDeficit
        // 
        this.txtDeficit.Caption = null;
        this.txtDeficit.SetPasteFilterEnabled(false);
        this.txtDeficit.Location = new System.Drawing.Point(425, 4);
        this.txtDeficit.Name = "txtDeficit";
        this.txtDeficit.Size = new System.Drawing.Size(68, 18);
        this.txtDeficit.TabIndex = 15;
        // 
        // txtExceedance
        // 
        this.txtExceedance.Caption = null;
        this.txtExceedance.SetPasteFilterEnabled(false);
        this.txtExceedance.Location = new System.Drawing.Point(280, 4);
        this.txtExceedance.Name = "txtExceedance";
        this.txtExceedance.Size = new System.Drawing.Size(68, 18);
        this.txtExceedance.TabIndex = 14;
        // 
        // lblExceedance
        // 
        this.lblExceedance.AutoSize = true;
        this.lblExceedance.Location = new System.Drawing.Point(209, 5);
        this.lblExceedance.Name = "lblExceedance";
        this.lblExceedance.Size = new System.Drawing.Size(65, 13);
        this.lblExceedance.TabIndex = 16;
        this.lblExceedance.Text = "place holder";
        // 
        // lblEvents
        // 
        this.lblEvents.AutoSize = true;
        this.lblEvents.Location = new System.Drawing.Point(525, 32);
        this.lblEvents.Name = "lblEvents";
        this.lblEvents.Size = new System.Drawing.Size(65, 13);
        this.lblEvents.TabIndex = 17;
        this.lblEvents.Text = "place holder";
        // 
        // lblObjectiveFn
        // 
        this.lblObjectiveFn.AutoSize = true;
        this.lblObjectiveFn.Location = new System.Drawing.Point(5, 5);
        this.lblObjectiveFn.Name = "lblObjectiveFn";
        this.lblObjectiveFn.Size = new System.Drawing.Size(65, 13);
        this.lblObjectiveFn.TabIndex = 18;
        this.lblObjectiveFn.Text = "place holder";
        // 
        // lblDeficit
        // 
        this.lblDeficit.AutoSize = true;
        this.lblDeficit.Location = new System.Drawing.Point(354, 5);
        this.lblDeficit.Name = "lblDeficit";
        this.lblDeficit.Size = new System.Drawing.Size(65, 13);
        this.lblDeficit.TabIndex = 19;
        this.lblDeficit.Text = "place holder";
        // 
        // cmbObjectiveFn
        // 
        this.cmbObjectiveFn.DefaultText = null;
        this.cmbObjectiveFn.ListProperties.CheckBoxDataMember = "";
        this.cmbObjectiveFn.ListProperties.DataSource = null;
        this.cmbObjectiveFn.ListProperties.DisplayMember = "";
        this.cmbObjectiveFn.Location = new System.Drawing.Point(76, 3);
        this.cmbObjectiveFn.Name = "cmbObjectiveFn";
        this.cmbObjectiveFn.Size = new System.Drawing.Size(188, 21);
        this.cmbObjectiveFn.TabIndex = 20;
        // 
        // lblAttributes
        // 
        this.lblAttributes.AutoSize = true;
        this.lblAttributes.Location = new System.Drawing.Point(5, 32);
        this.lblAttributes.Name = "lblAttributes";
        this.lblAttributes.Size = new System.Drawing.Size(65, 13);
        this.lblAttributes.TabIndex = 21;
        this.lblAttributes.Text = "place holder";
        // 
        // lblInterval
        // 
        this.lblInterval.AutoSize = true;
        this.lblInterval.Location = new System.Drawing.Point(553, 5);
        this.lblInterval.Name = "lblInterval";
        this.lblInterval.Size = new System.Drawing.Size(65, 13);
        this.lblInterval.TabIndex = 23;
        this.lblInterval.Text = "place holder";
        // 
        // txtInterval
        // 
        this.txtInterval.Caption = null;
        this.txtInterval.SetPasteFilterEnabled(false);
        this.txtInterval.Location = new System.Drawing.Point(624, 4);
        this.txtInterval.Name = "txtInterval";
        this.txtInterval.Size = new System.Drawing.Size(68, 18);
        this.txtInterval.TabIndex = 22;
        // 
        // SensitivityGradientTab
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.lblInterval);
        this.Controls.Add(this.txtInterval);
        this.Controls.Add(this.lblAttributes);
        this.Controls.Add(this.cmbObjectiveFn);
        this.Controls.Add(this.lblDeficit);
        this.Controls.Add(this.lblObjectiveFn);
        this.Controls.Add(this.lblEvents);
        this.Controls.Add(this.txtDeficit);
        this.Controls.Add(this.txtExceedance);
        this.Controls.Add(this.lblExceedance);
        this.Controls.Add(this.lstEvents);
        this.Name = "SensitivityGradientTab";
        this.Size = new System.Drawing.Size(920, 348);
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    #endregion

    //----------------- Constructors and Initialization -----------------//
    
    /**********************************
    Method:       SensitivityGradientTab

    Description:  Constructor for the SensitivityGradientTab.
    **********************************/
    public SensitivityGradientTab()
    {
        // The grid is created before InitializeComponent, but its size and position depend on
        // lblAttributes and lstEvents. That is why aligning it waits until after the designer
        // controls and the label texts exist.
        InitializeAttributeEventsGrid();
        InitializeComponent();
        // The labels are AutoSize, so their widths come from the localized text. ArrangeLayout
        // relies on those widths and must run after this.
        SetLabelTexts();
        AlignAttributeEventsGridComponents();

        // Initialize selects index 0, so the combo box needs its entries before that call.
        EventsManager.FillTypeList(cmbObjectiveFn);
        Initialize();
        // Called directly once to set the enabled state of the fields for index 0. No builder is
        // loaded yet, so ReadGradientSettings does nothing. Handlers are attached only afterwards,
        // so the defaults set in Initialize raise none of them.
        cmbObjectiveFn_SelectedIndexChanged(null, null);
        InitializeEventHandlers();
        ArrangeLayout();
    }

    /**********************************
    Method:       Initialize

    Description:  Set default values.
    **********************************/
    private void Initialize()
    {
        this.cmbObjectiveFn.SelectedIndex = 0;
        // The interval box is left empty here.
        this.txtDeficit.Text = this.txtExceedance.Text = "0";

        // These override the designer values: the events list becomes a plain single-selection
        // list without check boxes.
        this.lstEvents.ShowFocusRect = false;
        this.lstEvents.IntegralHeight = false;
        this.lstEvents.CheckBoxes = false;
        this.lstEvents.SelectionMode = SelectionMode.One;
    }

    /**********************************
    Method:       ArrangeLayout

    Description:  Arrange components of this control.
    **********************************/
    private void ArrangeLayout()
    {
        AppHelpers.ResizeCheckAndRadioButtons(this);

        // Lays out the top row from left to right. There is a 6 px gap after the first label, 12
        // px before each following label or after the deficit label, and 2 px between the other
        // labels and their boxes. For example, if lblObjectiveFn ends at 70, the combo box is
        // placed at 76. With its width of 188, lblExceedance then lands at 276.
        int x = lblObjectiveFn.Bounds.Right + 6;
        this.cmbObjectiveFn.Location = new Point(x, this.cmbObjectiveFn.Location.Y);

        x += this.cmbObjectiveFn.Width + 12;
        this.lblExceedance.Location = new Point(x, this.lblExceedance.Location.Y);

        x += this.lblExceedance.Width + 2;
        this.txtExceedance.Location = new Point(x, this.txtExceedance.Location.Y);

        x += this.txtExceedance.Width + 12;
        this.lblDeficit.Location = new Point(x, this.lblDeficit.Location.Y);

        x += this.lblDeficit.Width + 12;
        this.txtDeficit.Location = new Point(x, this.txtDeficit.Location.Y);

        x += this.txtDeficit.Width + 12;
        // Only Left is changed for the interval pair; the vertical position stays as the designer
        // set it.
        this.lblInterval.Left = x;
        x += this.lblInterval.Width + 2;
        this.txtInterval.Left = x;
    }

    /**********************************
    Method:       SetParentForm

    Description:  Set the parent form.
    **********************************/
    internal void SetParentForm(FormSensitivity form)
    {
        // Every Read method dereferences this form once a builder is loaded, so it must be set
        // first.
        _Form = form;
    }

    //----------------- Event Handling methods -----------------//

    /**********************************
    Method:       InitializeEventHandlers

    Description:  Initialize event handlers.
    **********************************/
    private void InitializeEventHandlers()
    {
        this.txtExceedance.KeyPress += AppHelpers.HandleNumericKeyPress;
        this.txtDeficit.KeyPress += AppHelpers.HandleNumericKeyPress;
        this.txtInterval.KeyPress += AppHelpers.HandleDecimalKeyPress;

        // The grid handlers push edits into the builder through ReadPropertiesGrid.
        dgvAttributeEvents.CellContentClick += dgv_CellContentClick;
        dgvAttributeEvents.CellContentDoubleClick += dgv_CellContentDoubleClick;
        dgvAttributeEvents.CellEndEdit += dgv_CellEndEdit;
        this.cmbObjectiveFn.SelectedIndexChanged += new System.EventHandler(this.cmbObjectiveFn_SelectedIndexChanged);

        // All three boxes share one handler. Any change re-reads the index and all three factors
        // together.
        this.txtDeficit.TextChanged += new System.EventHandler(this.txtInterval_TextChanged);
        this.txtExceedance.TextChanged += new System.EventHandler(this.txtInterval_TextChanged);
        this.txtInterval.TextChanged += new System.EventHandler(this.txtInterval_TextChanged);
        this.SizeChanged += new System.EventHandler(this.SensitivityGradientTab_SizeChanged);
        this.lstEvents.SelectedIndexChanged += new System.EventHandler(this.lstEvents_SelectedIndexChanged);
        this.lstEvents.MouseUp += new MouseEventHandler(this.lstEvents_MouseUp);
    }

    /**********************************
    Method:       SensitivityGradientTab_SizeChanged

    Description:  Resize the lstEvents and the dgvAttributeEvents controls.
    **********************************/
    private void SensitivityGradientTab_SizeChanged(object sender, System.EventArgs e)
    {
        // Keeps a 6 px margin below lstEvents and gives the grid the same height. For example,
        // with a client height of 348 and lstEvents at Y 48, both become 294 high.
        int height = this.ClientSize.Height - 6 - lstEvents.Location.Y;
        // Heights are assigned only when they differ, so repeated size events with no change do
        // nothing.
        if (height != lstEvents.Height)
        {
            this.dgvAttributeEvents.Height = this.lstEvents.Height = height;
        }
    }

    //----------------- Input Attribute Events Data Management -----------------//

    /**********************************
    Method:       SetLabelTexts

    Description:  Set component label texts.
    **********************************/
    private void SetLabelTexts()
    {
        this.lblObjectiveFn.Text = Localizer2.GetLocalizedString("4976") + AppConstants.ColonSeparator();
        this.lblExceedance.Text = Localizer2.GetLocalizedString("5338") + AppConstants.ColonSeparator();
        this.lblDeficit.Text = Localizer2.GetLocalizedString("5339") + AppConstants.ColonSeparator();
        this.lblAttributes.Text = Localizer2.GetLocalizedString("477") + AppConstants.ColonSeparator();
        this.lblEvents.Text = Localizer2.GetLocalizedString("5104") + AppConstants.ColonSeparator();

        // The interval label gets no colon separator, unlike the other labels.
        this.lblInterval.Text = Localizer2.GetLocalizedString("10577");
    }

    /**********************************
    Method:       InitializeAttributeEventsGrid

    Description:  Create components of the attribute events grid.
    **********************************/
    private void InitializeAttributeEventsGrid()
    {
        this.dgvAttributeEvents = new ScrollableDataGridView();
        // Added to Controls before the designer controls, because InitializeComponent has not run
        // yet.
        this.Controls.Add(this.dgvAttributeEvents);

        // Rows can't be added or removed by the user. They come only from the builder's
        // RefreshGrid.
        this.dgvAttributeEvents.AllowUserToAddRows = false;
        this.dgvAttributeEvents.AllowUserToDeleteRows = false;
        this.dgvAttributeEvents.AllowUserToOrderColumns = false;
        this.dgvAttributeEvents.AllowUserToResizeColumns = false;
        this.dgvAttributeEvents.AllowUserToResizeRows = false;
        this.dgvAttributeEvents.RowHeadersVisible = false;
    }

    /**********************************
    Method:       AlignAttributeEventsGridComponents

    Description:  Align attribute grid components.
    **********************************/
    private void AlignAttributeEventsGridComponents()
    {
        // The grid sits 6 px under lblAttributes, and its right edge stops 12 px short of
        // lstEvents. With the designer values, X 5 and lstEvents at 528 give a width of 523. Its
        // height is copied from lstEvents.
        this.dgvAttributeEvents.Location = new Point(this.lblAttributes.Location.X, this.lblAttributes.Bounds.Bottom + 6);
        this.dgvAttributeEvents.Size = new Size(this.lstEvents.Location.X - 12 - this.dgvAttributeEvents.Location.X, this.lstEvents.Height);
        AppHelpers.StyleGridWithHeader(this.dgvAttributeEvents, this.dgvAttributeEvents.ColumnHeadersHeight);
        this.dgvAttributeEvents.ScrollBars = ScrollBars.Vertical;
        
        // Columns are added after the grid is sized, because AutoSizeDataGridColumns shares out
        // the grid's width.
        this.InitializeDataGridColumns();
        this.AutoSizeDataGridColumns();
    }

    /**********************************
    Method:       InitializeDataGridColumns

    Description:  Initialize the columns of the attribute events grid.
    **********************************/
    private void InitializeDataGridColumns()
    {
        // This order fixes the indexes: 0 holds the series, 1 the check box, 2 the button, 3 the
        // point type and 4 the line type. The INT_COLUMN constants, dgv_CellEndEdit and the column
        // loop in ReconfigureDislpayStatisticsBaseOnObjFNChecked all depend on it.
        this.InitializeDataGridDeleteColumn();
        ScenarioProperties.AddCheckBoxColumn(this.dgvAttributeEvents);
        ScenarioProperties.AddButtonColumn(this.dgvAttributeEvents);
        this.InitializeDataGridStatisticColumn();
        this.InitializeDataGridColorColumn();
    }

    /**********************************
    Method:       InitializeDataGridDeleteColumn

    Description:  Initialize the series column.
    **********************************/
    private void InitializeDataGridDeleteColumn()
    {
        DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn();
        // The name is built from the current column count; as the first column added, it is named
        // col0.
        column.Name = "col" + this.dgvAttributeEvents.Columns.Count.ToString();
        column.HeaderText = Localizer2.GetLocalizedString("108");
        // Holds the RankedSeries that dgv_CellEndEdit reads from cell 0 to save a row's style.
        column.ValueType = typeof(RankedSeries);
        column.ReadOnly = true;
        this.dgvAttributeEvents.Columns.Add(column);
    }

    /**********************************
    Method:       InitializeDataGridStatisticColumn

    Description:  Initialize the point type column.
    **********************************/
    private void InitializeDataGridStatisticColumn()
    {
        // The choices are the names of the ProEssentials PointType enum, stored as strings.
        DataGridViewComboBoxColumn column = GISTable.CreateComboColumn("colPoint", Localizer2.GetLocalizedString("5003"), System.Enum.GetNames(typeof(Gigasoft.ProEssentials.Enums.PointType)));
        column.ValueType = typeof(string);
        this.dgvAttributeEvents.Columns.Add(column);
    }

    /**********************************
    Method:       InitializeDataGridColorColumn

    Description:  Initialize the line type column.
    **********************************/
    private void InitializeDataGridColorColumn()
    {
        // The choices are the names of the ProEssentials LineType enum, stored as strings.
        DataGridViewComboBoxColumn column = GISTable.CreateComboColumn("colLine", Localizer2.GetLocalizedString("5002"), System.Enum.GetNames(typeof(Gigasoft.ProEssentials.Enums.LineType)));
        column.ValueType = typeof(string);
        this.dgvAttributeEvents.Columns.Add(column);
    }

    /**********************************
    Method:       AutoSizeDataGridColumns

    Description:  Auto-size all the columns.
    **********************************/
    private void AutoSizeDataGridColumns()
    {
        // Columns 1 and 2 get their header text width plus 8 px. The rest of the grid width is
        // then split evenly over the other columns.
        int statisticWidth = AppHelpers.MeasureTextWidth(dgvAttributeEvents.Columns[1].HeaderText, dgvAttributeEvents.Font) + 8;
        dgvAttributeEvents.Columns[1].Width = statisticWidth;
        int colorWidth = AppHelpers.MeasureTextWidth(dgvAttributeEvents.Columns[2].HeaderText, dgvAttributeEvents.Font) + 8;
        dgvAttributeEvents.Columns[2].Width = colorWidth;
        // Integer division over the remaining columns. For example, a width of 523 with fixed
        // widths 40 and 50 gives (523 - 90) / (5 - 2) = 144 px each for columns 0, 3 and 4. The
        // variable is reused for that shared width.
        statisticWidth = (int)((this.dgvAttributeEvents.Width - (statisticWidth + colorWidth)) / (dgvAttributeEvents.Columns.Count - 2));
        for (int i = 0; i < dgvAttributeEvents.Columns.Count; i++)
        {
            if (i != 2 && i != 1)
            {
                dgvAttributeEvents.Columns[i].Width = statisticWidth;
            }
        }
    }

    /**********************************
    Method:       dgv_CellContentClick

    Description:  Handle that a data grid cell was clicked.

    Parameters:   See System.Windows.Forms.DataGridViewCellEventHandler.
    **********************************/
    private void dgv_CellContentClick(object sender, DataGridViewCellEventArgs e)
    {
        try
        {
            // Button column: when HandleColorCellClick reports a change, the end-edit path is run
            // directly. The builder then reads the grid and the row's style is saved.
            if (e.ColumnIndex == INT_COLUMN_ATTRIBUTEEVENTS)
            {
                if (FormDesignStormScenario.HandleColorCellClick(dgvAttributeEvents, e))
                {
                    dgv_CellEndEdit(dgvAttributeEvents, e);
                }
            }
            else if (e.ColumnIndex == INT_COLUMN_DELETE)
            {
                // Check box column: ending the edit commits the value and raises CellEndEdit at
                // once, rather than when the focus leaves the cell.
                dgvAttributeEvents.EndEdit();
            }
        }
        catch (Exception ex)
        {
            // Errors here are only written to the console and are not shown to the user.
            Console.Write(ex.ToString());
        }
    }

    /**********************************
    Method:       dgv_CellEndEdit

    Description:  Handle that a data grid cell exit edit mode.

    Parameters:   See System.Windows.Forms.DataGridViewCellEventHandler.
    **********************************/
    private void dgv_CellEndEdit(object sender, DataGridViewCellEventArgs e)
    {
        try
        {
            // Ignored while LoadSensitivity is filling the grid.
            if (turnOffInputAnalyzingMethods)
                return;
            // The whole grid is re-read into the builder for an edit in any column.
            ReadPropertiesGrid();

            // Only edits in column 2 or later save a style, and only for a row whose cell 0 holds
            // a RankedSeries.
            if (e.ColumnIndex >= INT_COLUMN_ATTRIBUTEEVENTS)
            {
                RankedSeries entry = dgvAttributeEvents.Rows[e.RowIndex].Cells[0].Value as RankedSeries;
                if (entry != null)
                {
                    entry.SaveStyle();
                }
            }
        }
        catch { }
    }

    /**********************************
    Method:       dgv_CellContentDoubleClick

    Description:  Handle that a data grid cell received a double click.

    Parameters:   See System.Windows.Forms.DataGridViewCellEventHandler.
    **********************************/
    private void dgv_CellContentDoubleClick(object sender, DataGridViewCellEventArgs e)
    {
        try
        {
            //Double click of delete columns calls cell end edit
            if (e.ColumnIndex == INT_COLUMN_DELETE)
            {
                // Double clicks on the check box column are committed the same way as single
                // clicks, so CellEndEdit runs.
                dgvAttributeEvents.EndEdit();
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    //----------------- Input Events Data Management -----------------//

    /**********************************
    Method:       ReadSelectedEvent

    Description:  Pass the selected event to the gradient settings.
    **********************************/
    private void ReadSelectedEvent()
    {
        try
        {
            if (_GradientObjectiveFunction != null)
            {
                // Passes null when nothing is selected or when the leading item is selected,
                // because that item has no Tag.
                this._GradientObjectiveFunction.SelectedEvent = GetPropertyObject();
                _Form.RefreshCurrentView();
            }
        }
        catch { }
    }

    /**********************************
    Method:       GetPropertyObject

    Description:  Get the selected event from the lstEvents control.

    Returns:      An event of type StormEvent.
    **********************************/
    private DisaggregationEngine.StormEvent GetPropertyObject()
    {
        DisaggregationEngine.StormEvent objectToReturn = null;
        // A negative index means nothing is selected. The leading item added by RefreshEventList
        // has no StormEvent Tag, so it also yields null.
        if (lstEvents.SelectedIndex >= 0 &&
            lstEvents.SelectedIndex < lstEvents.Items.Count)
        {
            DisaggregationEngine.StormEvent propertyAttribute = lstEvents.Items[lstEvents.SelectedIndex].Tag as DisaggregationEngine.StormEvent;
            if (propertyAttribute != null)
            {
                objectToReturn = propertyAttribute;
            }
        }

        return objectToReturn;
    }

    /**********************************
    Method:       ReadGradientSettings

    Description:  Read gradient settings.
    **********************************/
    private void ReadGradientSettings()
    {
        try
        {
            if (_GradientObjectiveFunction != null)
            {
                // The index and all three factors are written together each time, whichever
                // control changed. Factor A comes from exceedance, B from deficit and C from
                // interval.
                this._GradientObjectiveFunction.SubsetIndex = this.cmbObjectiveFn.SelectedIndex;
                this._GradientObjectiveFunction.FactorA = AppHelpers.ParseFloatOrZero(this.txtExceedance.Text);
                this._GradientObjectiveFunction.FactorB = AppHelpers.ParseFloatOrZero(this.txtDeficit.Text);
                this._GradientObjectiveFunction.FactorC = AppHelpers.ParseFloatOrZero(this.txtInterval.Text);

                _Form.RefreshCurrentView();
            }
        }
        catch { }
    }

    /**********************************
    Method:       ReadPropertiesGrid

    Description:  Read properties grid.
    **********************************/
    private void ReadPropertiesGrid()
    {
        if (_GradientObjectiveFunction != null)
        {
            // The builder reads the grid's current values itself.
            _GradientObjectiveFunction.ApplyGridEdits(dgvAttributeEvents);
            _Form.RefreshCurrentView();
        }
    }

    /**********************************
    Method:       LoadSensitivity
    Parameters:   The gradient settings of class RankedChartBuilder

    Description:  Load gradient properties.
    **********************************/
    internal void LoadSensitivity(RankedChartBuilder theGradientProperties)
    {
        try
        {
            // The flag is raised before any control is set. The SelectedIndex and Text changes
            // below raise handlers that are already attached, and the flag keeps those values from
            // being written straight back. The finally block lowers it again even when a step
            // throws.
            turnOffInputAnalyzingMethods = true;
            _GradientObjectiveFunction = theGradientProperties;
            // A null argument clears the builder but leaves the controls showing the previous
            // values.
            if (theGradientProperties != null)
            {
                // Relies on SubsetIndex being a valid index for the combo box. The change handler
                // still updates which fields are enabled before it checks the flag.
                this.cmbObjectiveFn.SelectedIndex = theGradientProperties.SubsetIndex;
                this.txtExceedance.Text = theGradientProperties.FactorA.ToString();
                this.txtDeficit.Text = theGradientProperties.FactorB.ToString();
                this.txtInterval.Text = theGradientProperties.FactorC.ToString();
                // Rebuilds the grid rows; CellEndEdit events raised while this runs are ignored
                // because of the flag.
                theGradientProperties.RefreshGrid(dgvAttributeEvents);
                ReconfigureDislpayStatisticsBaseOnObjFNChecked();
            }
        }
        catch { }
        finally
        {
            turnOffInputAnalyzingMethods = false;
        }
    }

    /**********************************
    Method:       ReconfigureDislpayStatisticsBaseOnObjFNChecked
    Parameters:   na

    Description:  Reconfigure display statistics base on objective function.
    **********************************/
    private void ReconfigureDislpayStatisticsBaseOnObjFNChecked()
    {
        // Without a Host, column visibility is left as it was.
        if (_GradientObjectiveFunction.Host == null) return;

        // When the host's view mode is ScaleUnit.Value5, columns 3 onward (point and line type)
        // are hidden; otherwise they are shown.
        bool objFNisFillage = _GradientObjectiveFunction.Host.GetViewMode() == ScaleUnit.Value5;

        for (int i = 3; i < dgvAttributeEvents.Columns.Count; i++)
        {
            dgvAttributeEvents.Columns[i].Visible = !(objFNisFillage);
        }
    }

    /**********************************
    Method:       cmbObjectiveFn_SelectedIndexChanged

    Description:  Handle that the selected index of the objective function combo box changed.

    Parameters:   See System.EventHandler.
    **********************************/
    private void cmbObjectiveFn_SelectedIndexChanged(object sender, System.EventArgs e)
    {
        // Exceedance is enabled for indexes 3, 5 and 7, deficit for 4, 6 and 8, and interval for 5
        // and 6. For example, index 5 enables exceedance and interval and disables deficit.
        this.lblExceedance.Enabled = this.txtExceedance.Enabled = ReadyToUseExceedanceAndEvents();
        this.lblDeficit.Enabled = this.txtDeficit.Enabled = ReadyToUseDeficitAndEvents();

        int newObjFNIndex = this.cmbObjectiveFn.SelectedIndex;

        bool grad_MFHrs_or_MFHrsPerPeakFlow = (newObjFNIndex == 5 || newObjFNIndex == 6);
        this.lblInterval.Enabled = this.txtInterval.Enabled = grad_MFHrs_or_MFHrsPerPeakFlow;

        // Enabled states update even during LoadSensitivity; the settings are read into the
        // builder only outside it.
        if (turnOffInputAnalyzingMethods) return;

        ReadGradientSettings();
    }

    /**********************************
    Method:       ReadyToUseExceedanceAndEvents
    Parameters:   na

    Description:  Returns true if the selected obj fn is a gradient using exceedances and events.
    **********************************/
    private bool ReadyToUseExceedanceAndEvents()
    {
        // These cases match the exceedance case in BuildSummaryText; keep both in step.
        switch (this.cmbObjectiveFn.SelectedIndex)
        {
            case 3:
            case 5:
            case 7:
                return true;
        }
        return false;
    }

    /**********************************
    Method:       ReadyToUseDeficitAndEvents
    Parameters:   na

    Description:  Returns true if the selected obj fn is a gradient using deficts and events.
    **********************************/
    private bool ReadyToUseDeficitAndEvents()
    {
        // These cases match the deficit case in BuildSummaryText; keep both in step.
        switch (this.cmbObjectiveFn.SelectedIndex)
        {
            case 4:
            case 6:
            case 8:
                return true;
        }
        return false;
    }

    /**********************************
    Method:       txtInterval_TextChanged

    Description:  Handle that the text of the interval textbox changed.

    Parameters:   See System.EventHandler.
    **********************************/
    private void txtInterval_TextChanged(object sender, System.EventArgs e)
    {
        // Shared by all three text boxes; suppressed while LoadSensitivity sets their text.
        if (turnOffInputAnalyzingMethods)
            return;

        ReadGradientSettings();
    }

    /**********************************
    Method:       RefreshEventList

    Description:  Update the list of events.
    **********************************/
    internal void RefreshEventList()
    {
        FormMain mainForm = AppContext.MainForm;
        // Nothing happens unless the main form, its graph and its events manager all exist.
        if (mainForm == null ||
            mainForm.Graph == null ||
            mainForm.Graph.EventsManager == null)
            return;

        try
        {
            // With no selected events, the events manager is asked to refresh its event grid
            // before the counts are compared.
            if (mainForm.Graph.EventsManager.selectedEvents.Count == 0)
            {
                mainForm.Graph.EventsManager.RefreshEventGrid();
            }

            // The list is rebuilt only when the events manager reports changes or the item count,
            // not counting the leading item, differs from the selected-event count.
            if (!mainForm.Graph.EventsManager.HasChanges() &&
                lstEvents.Items.Count == (mainForm.Graph.EventsManager.selectedEvents.Count == 0 ? 0 : mainForm.Graph.EventsManager.selectedEvents.Count + 1))
                return;

            // For example, with 4 selected events, 5 list items and no changes, the method returns
            // early. Otherwise the list is rebuilt from GetActiveEvents, not from selectedEvents.
            List<DisaggregationEngine.StormEvent> events = mainForm.Graph.EventsManager.GetActiveEvents();
            // The list is cleared before the empty check. With null or no active events, it stays
            // empty with no leading item.
            this.lstEvents.Items.Clear();
            if (events == null ||
                events.Count == 0)
                return;

            NListBoxItem item;
            // The leading item has no Tag, so selecting it passes a null event to the builder.
            item = new NListBoxItem(Localizer2.GetLocalizedString("9973"));
            this.lstEvents.Items.Add(item);

            foreach (DisaggregationEngine.StormEvent theEvent in events)
            {
                item = new NListBoxItem();
                // Shows the start and duration in parentheses. The Tag keeps the event for
                // GetPropertyObject.
                item.Text = theEvent.FormatStart() + string.Format(" ({0})", theEvent.FormatDuration());
                item.Tag = theEvent;
                this.lstEvents.Items.Add(item);
            }
        }
        catch (Exception ex)
        {
            // Unlike the grid handlers, failures here are shown to the user in an error dialog.
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Each selection change, including to the leading item, is passed on to the builder.
    /// </summary>
    private void lstEvents_SelectedIndexChanged(object sender, EventArgs e)
    {
        this.ReadSelectedEvent();
    }

    /**********************************
    Method:       lstEvents_MouseUp

    Description:  Handle that a mouse button was released.

    Parameters:   See System.Windows.Forms.MouseEventHandler.
    **********************************/
    private void lstEvents_MouseUp(object sender, MouseEventArgs e)
    {
        // A right click clears the selection and pushes a null event. A left click on empty space,
        // where IndexFromPoint gives a negative index, does the same, but only when something was
        // selected.
        if (e.Button == MouseButtons.Right)
        {
            lstEvents.ClearSelected();
            ReadSelectedEvent();
        }
        else if (e.Button == MouseButtons.Left &&
                 lstEvents.IndexFromPoint(e.Location) < 0 &&
                 lstEvents.SelectedIndex >= 0)
        {
            lstEvents.ClearSelected();
            ReadSelectedEvent();
        }
    }

    /**********************************
    Method:       BuildSummaryText

    Description:  Get string data represenation.
    **********************************/
    internal StringBuilder BuildSummaryText()
    {
        // Builds tab-separated label and value lines. The exceedance line appears only for indexes
        // 3, 5 and 7, and the deficit line only for 4, 6 and 8; the interval is never included.
        // For example, index 4 gives two lines: the objective function and the deficit. The
        // StringBuilder is returned so the caller can append to it.
        int currIndex = cmbObjectiveFn.SelectedIndex;
        StringBuilder sb = new StringBuilder();
        sb.AppendLine(lblObjectiveFn.Text + "\t" + cmbObjectiveFn.Text);
        switch (currIndex)
        {
            case 3:
            case 5:
            case 7:
                sb.AppendLine(lblExceedance.Text + "\t" + txtExceedance.Text);
                break;
        }
        switch (currIndex)
        {
            case 4:
            case 6:
            case 8:
                sb.AppendLine(lblDeficit.Text + "\t" + txtDeficit.Text);
                break;
        }

        return sb;
    }
}
