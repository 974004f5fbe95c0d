/*
 * Lets the user pick a numeric attribute of a vector layer, a min/max range and a two- or
 * three-color ramp, and hands the result back as a LayerStyle. The constructor lists the layer's
 * value-type columns and seeds the ramp and range boxes from an existing StyleSection, from the
 * main form's default style, or from field statistics. It wires the event handlers only after that
 * setup. Selecting an attribute collects the layer's shape ids once and fills min/max from that
 * column's tracker. The ramp's stop count (two or three) is kept in step with the two radio
 * buttons, and Apply builds SelectedStyle, writes the range back into the section when there is
 * one, sets Applied and closes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using Nevron.GraphicsCore;

using TatukGIS.NDK;

public class Gradient : MyPopup
{
    #region  Local Field Variables 

    /// <summary>
    /// Result the caller reads after the popup closes; only btnApply_Click sets it, taking the
    /// colors from the ramp stops and the range from the text boxes.
    /// </summary>
    internal LayerStyle SelectedStyle;

    /// <summary>
    /// Becomes true only when Apply succeeds; closing any other way leaves it false, so callers can
    /// tell a cancel from an apply.
    /// </summary>
    internal bool Applied;

    /// <summary>
    /// Kept index-aligned with cmbAttribute's items: entry i is the column whose caption is item i,
    /// so handlers look up the chosen column by the combo's selected index.
    /// </summary>
    private List<ColumnInfo2> columns;

    /// <summary>
    /// Shape ids used for statistics; filled on the first attribute selection and reused for later
    /// ones.
    /// </summary>
    private List<long> shapeIds;

    private FormMain formMain;

    /// <summary>
    /// The section passed to the constructor, possibly null; the constructor substitutes a default
    /// only in its local variable, so this field stays null in that case and Apply then skips
    /// writing the range back.
    /// </summary>
    private StyleSection section;

    private TGIS_LayerVector layer;

    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Its stop list holds the current colors, and the stop count, two or three, has to match the
    /// checked radio button.
    /// </summary>
    private ColorRamp ramp;

    private ItemGridControl cmbAttribute;

    private Label lblRenderExp;

    private Label lblMax;

    private CaptionTextBox txtMax;

    private Label lblMin;

    private CaptionTextBox txtMin;

    private NButton btnClose;

    private NButton btnApply;

    private Label lblColorRamp;

    private NRadioButton optThreeColor;

    private NRadioButton optTwoColor;

    private CommandOptionButton btnRamp;

    #endregion 

    #region  Constructors 

    /// <summary>
    /// Localizes texts, sizes the popup from the Close button, lists the layer's columns and seeds
    /// the ramp and range. It wires the handlers last so that none of the setup steps runs them.
    /// </summary>
    public Gradient(string layerName, StyleSection styleSection, NPopup parentPopup)
    {
        HelpIndex = 189;

        section = styleSection;

        this.popup = parentPopup;

        Applied = false;

        this.InitializeComponent_1();

        this.Title = Localizer2.GetLocalizedString("2118");
        this.lblMin.Text = Localizer2.GetLocalizedString("4733") + AppConstants.ColonSeparator();
        this.lblMax.Text = Localizer2.GetLocalizedString("4732") + AppConstants.ColonSeparator();
        this.btnClose.Text = Localizer2.GetLocalizedString("168");
        this.lblRenderExp.Text = Localizer2.GetLocalizedString("108") + AppConstants.ColonSeparator();
        this.btnApply.Text = Localizer2.GetLocalizedString("7516");
        this.optTwoColor.Text = Localizer2.GetLocalizedString("2117");
        this.optThreeColor.Text = Localizer2.GetLocalizedString("2116");
        this.lblColorRamp.Text = Localizer2.GetLocalizedString("8580");
        this.cmbAttribute.Caption(Localizer2.GetLocalizedString("8581"));
        this.cmbAttribute.SetMaxVisibleRows(16);

        // The client area ends 9 pixels past the Close button's right and bottom edges, so the
        // designer layout sets the popup size.
        this.ClientSize = new System.Drawing.Size(this.btnClose.Right + 9, this.btnClose.Bottom + 9);

        this.ramp.SetEditable(false);

        this.btnRamp.SetArrowWidth(this.btnRamp.Width);
        this.btnRamp.SetUseArrowGlyph(true);
        this.btnRamp.Mode = OptionButtonMode.None;

        NUIManager.ApplyPalette(this);

        this.BackColor = NUIManager.Palette.Control;

        AppHelpers.ResizeCheckAndRadioButtons(this);

        int selectedIndex = -1;
        this.formMain = AppContext.MainForm;
        // The layer is looked up by name on the main map viewer; if the lookup gives null, no
        // attributes are listed and the combo stays empty.
        this.layer = (TGIS_LayerVector)(this.formMain.MapViewer.Get(layerName));
        this.columns = new List<ColumnInfo2>();
        if (this.layer != null)
        {
            List<ColumnInfo2> iAttr = this.formMain.GIStable.GetColumns(this.layer, true, false);
            for (int i = 0; i < iAttr.Count; i++)
            {
                // Only columns whose type is a .NET value type are listed; reference-typed columns
                // such as strings are skipped.
                if (iAttr[i].GetValueType().IsValueType)
                {
                    string fieldName = iAttr[i].name;
                    if (styleSection != null && AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, styleSection.Render.Expression))
                    {
                        // The index is taken before the caption is added, so it equals this
                        // column's position in both the combo and columns; if several fields match
                        // the render expression, the last one wins.
                        selectedIndex = this.cmbAttribute.items.GetCount();
                    }
                    this.cmbAttribute.items.AddText(iAttr[i].caption);
                    // Each listed column gets a fresh tracker, which
                    // cmbAttribute_SelectedIndexChanged later reads for the min/max values.
                    iAttr[i].tracker = new TimeSeriesTracker(iAttr[i].caption, fieldName, true);
                    this.columns.Add(iAttr[i]);
                }
            }
        }

        FormMain.InitializePopupControl(this);

        // Selects the column that matches the section's expression, or -1 when none matched.
        this.cmbAttribute.SelectedIndex(selectedIndex);

        // With no section, a default rendered section is built from the main form's default style.
        // The attribute combo and the Close button are hidden, and Apply moves into the Close
        // button's place.
        if (styleSection == null)
        {
            // Use default render
            styleSection = new StyleSection(null, TGIS_ShapeType.Polygon);
            styleSection.IsRendered = true;

            # region Default Theme Selection Value and update GUI

            LayerStyle defaultStyle = this.formMain.StyleSettings.DefaultStyle; 
            if (defaultStyle != null)
            {
                // Three-color defaults fill StartColorEx, StartColor and EndColor as the start,
                // middle and end colors, and the range goes into MaxVal and MinValEx, the same
                // fields the rendered branch below reads back.
                if (defaultStyle.IsZoned) // If ThreeColors
                {
                    styleSection.HasZones = true;
                    styleSection.Render.StartColorEx = ConversionExtensions.ToTatukColor(defaultStyle.StartColor);
                    styleSection.Render.StartColor = ConversionExtensions.ToTatukColor(defaultStyle.MidColor);
                    styleSection.Render.MaxVal = defaultStyle.GetMinValue();
                    styleSection.Render.MinValEx = defaultStyle.GetMaxValue();
                }
                else
                {
                    styleSection.HasZones = false;
                    styleSection.Render.StartColor = ConversionExtensions.ToTatukColor(defaultStyle.StartColor);
                    styleSection.Render.MaxVal = defaultStyle.GetMinValue();
                    styleSection.Render.MinVal = defaultStyle.GetMaxValue();
                }
                styleSection.Render.EndColor = ConversionExtensions.ToTatukColor(defaultStyle.EndColor);
            }
            #endregion

            lblRenderExp.Visible = cmbAttribute.Visible = false;
            this.cmbAttribute.SelectedIndex(0);
            btnClose.Visible = false;
            this.btnApply.Location = this.btnClose.Location;
        }

        // A rendered section restores its ramp. Three-color uses stops at 0, 50 and 100 and reads
        // min from MinValEx; two-color uses stops at 0 and 100 and reads min from MinVal, matching
        // what btnApply_Click writes.
        if (styleSection.IsRendered)
        {
            double max, min;
            if (styleSection.HasZones) // Is three colors
            {
                this.optThreeColor.Checked = true;
                this.ramp.GetColorRamp().Stops.Add(new ColorStop(ConversionExtensions.ToDrawingColor(styleSection.Render.StartColorEx), 0.0f));
                this.ramp.GetColorRamp().Stops.Add(new ColorStop(ConversionExtensions.ToDrawingColor(styleSection.Render.StartColor), 50.0f));
                max = styleSection.Render.MaxVal;
                min = styleSection.Render.MinValEx;
            }
            else
            {
                this.optTwoColor.Checked = true;
                this.ramp.GetColorRamp().Stops.Add(new ColorStop(ConversionExtensions.ToDrawingColor(styleSection.Render.StartColor), 0.0f));
                max = styleSection.Render.MaxVal;
                min = styleSection.Render.MinVal;
            }

            this.ramp.GetColorRamp().Stops.Add(new ColorStop(ConversionExtensions.ToDrawingColor(styleSection.Render.EndColor), 100.0f));
            this.txtMin.Text = min.ToString();
            this.txtMax.Text = max.ToString();
        }
        else
        {
            // A section not yet rendered starts as a yellow-to-red two-color ramp. The selection
            // handler is called directly, since it is not wired yet, to fill min/max from
            // statistics and set the enabled states.
            this.optTwoColor.Checked = true;
            this.ramp.GetColorRamp().Stops.Add(new ColorStop(System.Drawing.Color.Yellow, 0.0f));
            this.ramp.GetColorRamp().Stops.Add(new ColorStop(System.Drawing.Color.Red, 100.0f));
            this.cmbAttribute_SelectedIndexChanged(null, null);
        }

        this.btnClose.Click += new EventHandler(this.btnClose_Click);
        this.btnApply.Click += new EventHandler(this.btnApply_Click);
        this.cmbAttribute.SelectedIndexChanged(new EventHandler(this.cmbAttribute_SelectedIndexChanged));
        // Both radio buttons share one handler. A switch raises it twice, once for the button that
        // unchecks and once for the one that checks, and the second call returns early because the
        // stop count already fits.
        this.optThreeColor.CheckedChanged += new EventHandler(this.optTwoColor_CheckedChanged);
        this.optTwoColor.CheckedChanged += new EventHandler(this.optTwoColor_CheckedChanged);
        this.txtMax.KeyPress += new KeyPressEventHandler(AppHelpers.HandleNumericKeyPress);
        this.txtMin.KeyPress += new KeyPressEventHandler(AppHelpers.HandleNumericKeyPress);

        // Clicking the ramp itself or its arrow button both open the gradient picker.
        this.ramp.AddRampClickHandler(new ColorRamp.RampClickDelegate(this.btnRamp_ArrowClick));
        this.btnRamp.ArrowClick += new System.EventHandler(this.btnRamp_ArrowClick);
        this.btnRamp.BringToFront();
        // A height of 1 acts as a flag for ramp_Paint: while it holds, each paint asks the ramp to
        // position the arrow button, bounded by the Close button's right edge.
        this.btnRamp.Height = 1;
        this.ramp.Paint += new PaintEventHandler(this.ramp_Paint);
    }


    #endregion

    #region  Operations 

    /// <summary>
    /// Shows a GradientPicker popup under the ramp and, if the user picked a gradient, copies its
    /// colors into the ramp stops; any exception is shown in an error dialog.
    /// </summary>
    private void btnRamp_ArrowClick(object sender, EventArgs e)
    {
        string gradientName = null;

        try
        {
            // Returns without opening anything when MyPopup.CanActivate refuses.
            if (!MyPopup.CanActivate())
            {
                return;
            }

            NPopup gradientPopup;

            GradientPicker picker = new GradientPicker(null);
            // The picker spans the ramp's drawing area plus the arrow button, and the offset below
            // lines its left edge up with the ramp bounds.
            picker.Width = this.ramp.GetRampBounds().Width + this.btnRamp.Width;
            picker.SetGradients(this.formMain.MapPanel.GradientStyles, false, null);

            gradientPopup = this.formMain.CreatePopup(this);

            gradientPopup.HostedControl = picker;
            gradientPopup.Size = new NSize(picker.Size.Width, picker.Size.Height);
            gradientPopup.PlacementTarget = this.ramp;
            gradientPopup.PlacementInfo.Offset = new NPoint(this.ramp.GetRampBounds().X, -1);
            gradientPopup.Rounding = PopupRounding.Bottom;
            gradientPopup.BorderStyle = PopupBorderStyle.FlatHeavy;

            gradientPopup.HasShadow = false;

            picker.SelectGradientByName(gradientName);
            picker.popup = gradientPopup;
            gradientPopup.Display();
            // The closing time is stored in MyPopup.lastClickTime, static state shared by all
            // MyPopup instances.
            MyPopup.lastClickTime = System.DateTime.Now;
            // The selection is read from the picker after Display returns and the popup is
            // disposed, so the picker object, not the popup, carries the result.
            gradientPopup.Dispose();
            gradientPopup = null;

            if (picker.selectionMade)
            {
                LayerStyle style = picker.selectedStyle;
                if (style.IsZoned)
                {
                    // The radio button is set before the stops are replaced. Its change handler
                    // may rebuild the stops with a blue middle, and the Clear below then
                    // overwrites that with the picked colors.
                    this.optThreeColor.Checked = true;
                    this.ramp.GetColorRamp().Stops.Clear();
                    this.ramp.GetColorRamp().Stops.Add(new ColorStop(style.StartColor, 0.0f));
                    this.ramp.GetColorRamp().Stops.Add(new ColorStop(style.MidColor, 50.0f));
                    this.ramp.GetColorRamp().Stops.Add(new ColorStop(style.EndColor, 100.0f));
                }
                else
                {
                    this.optTwoColor.Checked = true;
                    this.ramp.GetColorRamp().Stops.Clear();
                    this.ramp.GetColorRamp().Stops.Add(new ColorStop(style.StartColor, 0.0f));
                    this.ramp.GetColorRamp().Stops.Add(new ColorStop(style.EndColor, 100.0f));
                }
                this.ramp.Refresh();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null); 
        }
    }
    private void ramp_Paint(object sender, PaintEventArgs e)
    {
        if (this.btnRamp.Height == 1)
        {
            this.ramp.PositionArrowButton(this.btnRamp, this.btnClose.Bounds.Right);
        }
    }
    /// <summary>
    /// Keeps the ramp's stop count in step with the mode: three stops for three-color, two
    /// otherwise. When they differ it keeps the first and last colors and, for three-color, inserts
    /// blue at 50. For example, yellow@0 and red@100 switched to three-color gives yellow@0,
    /// blue@50, red@100; switching back drops the blue stop.
    /// </summary>
    private void optTwoColor_CheckedChanged(object sender, EventArgs e)
    {
        if (this.optThreeColor.Checked)
        {
            if (this.ramp.GetColorRamp().Stops.Count == 3)
            {
                return;
            }
        }
        else if (this.ramp.GetColorRamp().Stops.Count == 2)
        {
            return;
        }
        Color firstColor = this.ramp.GetColorRamp().Stops[0].StopColor;
        Color color = this.ramp.GetColorRamp().Stops[this.ramp.GetColorRamp().Stops.Count - 1].StopColor;
        this.ramp.GetColorRamp().Stops.Clear();
        this.ramp.GetColorRamp().Stops.Add(new ColorStop(firstColor, 0.0f));
        if (this.optThreeColor.Checked)
        {
            this.ramp.GetColorRamp().Stops.Add(new ColorStop(System.Drawing.Color.Blue, 50.0f));
        }
        this.ramp.GetColorRamp().Stops.Add(new ColorStop(color, 100.0f));
        this.ramp.Refresh();
    }
    /// <summary>
    /// The ramp, the range boxes and Apply are enabled only while an attribute is selected (index 0
    /// or higher).
    /// </summary>
    private void UpdateControlStates()
    {
        this.lblColorRamp.Enabled = this.ramp.Enabled = this.cmbAttribute.SelectedIndex() >= 0;
        this.lblMax.Enabled = this.txtMax.Enabled = this.lblMin.Enabled = this.txtMin.Enabled = this.btnApply.Enabled = this.cmbAttribute.SelectedIndex() >= 0;
    }
    /// <summary>
    /// Updates the enabled states and, for a valid selection, fills the min/max boxes from the
    /// selected column's tracker. Exceptions are not shown to the user: they break into an attached
    /// debugger and are written to the console, and the boxes keep their old text.
    /// </summary>
    private void cmbAttribute_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            TimeSeriesTracker tracker = null;

            this.UpdateControlStates();

            if (this.cmbAttribute.SelectedIndex() < 0)
            {
                this.btnApply.Enabled = false;
                return;
            }
            // Shape ids are gathered once per popup: all shapes when the section has no query,
            // otherwise only those matching the query expression.
            if (shapeIds == null)
            {
                if (string.IsNullOrEmpty(this.section.Query))
                {
                    this.shapeIds = AppHelpers.GetAllShapeIds(this.layer);
                }
                else
                {
                    this.shapeIds = VectorLayerExtensions.GetShapeIdsByExpression(this.layer, this.section.Query);
                }
            }
            tracker = this.columns[this.cmbAttribute.SelectedIndex()].tracker;
            // LayerWizard.ComputeFieldStatistics fills the tracker over the cached shape ids only
            // when NeedsRefresh is false; otherwise the tracker's stored values are shown as they
            // are.
            if (!tracker.NeedsRefresh)
            {
                LayerWizard.ComputeFieldStatistics(this.layer, this.shapeIds, tracker);
            }
            this.txtMax.Text = tracker.MaxValue.ToString();
            this.txtMin.Text = tracker.MinValue.ToString();
        }
        catch (Exception ex)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
            Console.WriteLine(ex.ToString());
        }
    }
    /// <summary>
    /// Builds SelectedStyle from the ramp and the range boxes. It returns silently, leaving the
    /// popup open and Applied false, when no attribute is selected, when a three-color ramp does
    /// not have exactly three stops, or when a two-color ramp has fewer than two.
    /// </summary>
    private void btnApply_Click(object sender, EventArgs e)
    {
        if (this.cmbAttribute.SelectedIndex() < 0)
        {
            return;
        }

        // Both boxes are parsed with AppHelpers.ParseDoubleOrZero; typed keys were already
        // filtered by the KeyPress handler wired in the constructor.
        double min = AppHelpers.ParseDoubleOrZero(this.txtMin.Text);
        double max = AppHelpers.ParseDoubleOrZero(this.txtMax.Text);

        if (optThreeColor.Checked)
        {
            if (ramp.GetColorRamp().Stops.Count != 3)
            {
                return;
            }
            this.SelectedStyle = new LayerStyle("three", ramp.GetColorRamp().Stops[0].StopColor, ramp.GetColorRamp().Stops[1].StopColor, ramp.GetColorRamp().Stops[2].StopColor);

        }
        else
        {
            if (ramp.GetColorRamp().Stops.Count < 2)
            {
                return;
            }
            // The two-color style takes the first and last stops, so any stops in between are
            // ignored.
            this.SelectedStyle = new LayerStyle("two", ramp.GetColorRamp().Stops[0].StopColor, ramp.GetColorRamp().Stops[ramp.GetColorRamp().Stops.Count - 1].StopColor);
        }
        ColumnInfo2 column = this.columns[this.cmbAttribute.SelectedIndex()];
        this.SelectedStyle.Expression = column.name;
        // SetRange takes max first, then min.
        this.SelectedStyle.SetRange(max, min);
        // Only the range and the zone flag go back into the section, while the colors reach the
        // caller through SelectedStyle. Three-color writes min to MinValEx and two-color writes it
        // to MinVal, and HasZones tells the constructor which of the two to read next time.
        if (this.section != null)
        {
            if (this.optThreeColor.Checked)
            {
                this.section.Render.MaxVal = max;
                this.section.Render.MinValEx = min;
                this.section.HasZones = true;
            }
            else
            {
                this.section.Render.MaxVal = max;
                this.section.Render.MinVal = min;
                this.section.HasZones = false;
            }
        }
        this.Applied = true;
        this.ClosePopup(); // Close Popup
    }
    private void btnClose_Click(object sender, EventArgs e)
    {
        ClosePopup();
    }
    /// <summary>
    /// Replaces the attribute list with the single attribute LayerWizard builds from the style, and
    /// clears columns as well so it stays index-aligned with the combo, then selects that
    /// attribute.
    /// </summary>
    internal void LoadGradientAttribute(LayerStyle style)
    {
        this.cmbAttribute.items.Clear();
        ListItem item = LayerWizard.CreateAttributeFromField(style);
        this.columns.Clear();
        this.columns.Add((ColumnInfo2)item.Value);
        this.cmbAttribute.items.AddItem(item);
        this.cmbAttribute.SelectedIndex(0);
    }
    #endregion

    #region Dispose Method - Private

    /// <summary>
    /// Disposes the components container when releasing managed resources, then lets the base popup
    /// release its own.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }

        base.Dispose(disposing);
    }
    #endregion 

    #region InitializeComponent

    /// <summary>
    /// Initializes the form GUI.
    /// </summary>
    private void InitializeComponent_1()
    {
        // Lays out the controls; the texts set here are overwritten with localized strings by the
        // constructor, which also makes the ramp read-only after it is set editable here.
        ColorRamp2 colorRamp2 = new ColorRamp2();
            
        this.lblRenderExp = new System.Windows.Forms.Label();
        this.lblMax = new System.Windows.Forms.Label();
        this.txtMax = new CaptionTextBox();
        this.lblMin = new System.Windows.Forms.Label();
        this.txtMin = new CaptionTextBox();
        this.btnClose = new Nevron.UI.WinForm.Controls.NButton();
        this.btnApply = new Nevron.UI.WinForm.Controls.NButton();
        this.lblColorRamp = new System.Windows.Forms.Label();
        this.cmbAttribute = new ItemGridControl();
        this.ramp = new ColorRamp();
        this.optThreeColor = new Nevron.UI.WinForm.Controls.NRadioButton();
        this.optTwoColor = new Nevron.UI.WinForm.Controls.NRadioButton();
        this.btnRamp = new CommandOptionButton();
        this.SuspendLayout();
        this.lblRenderExp.AutoSize = true;
        this.lblRenderExp.Location = new System.Drawing.Point(15, 38);
        this.lblRenderExp.Name = "lblRenderExp";
        this.lblRenderExp.Size = new System.Drawing.Size(49, 13);
        this.lblRenderExp.TabIndex = 163;
        this.lblRenderExp.Text = "Attribute:";
        this.lblMax.AutoSize = true;
        this.lblMax.Location = new System.Drawing.Point(15, 93);
        this.lblMax.Name = "lblMax";
        this.lblMax.Size = new System.Drawing.Size(26, 13);
        this.lblMax.TabIndex = 167;
        this.lblMax.Text = "max";
        this.txtMax.SetPasteFilterEnabled(false);
        this.txtMax.Caption = null;
        this.txtMax.Location = new System.Drawing.Point(88, 93);
        this.txtMax.Name = "txtMax";
        this.txtMax.Size = new System.Drawing.Size(88, 18);
        this.txtMax.TabIndex = 165;
        this.lblMin.AutoSize = true;
        this.lblMin.Location = new System.Drawing.Point(15, 66);
        this.lblMin.Name = "lblMin";
        this.lblMin.Size = new System.Drawing.Size(23, 13);
        this.lblMin.TabIndex = 166;
        this.lblMin.Text = "min";
        this.txtMin.SetPasteFilterEnabled(false);
        this.txtMin.Caption = null;
        this.txtMin.Location = new System.Drawing.Point(88, 66);
        this.txtMin.Name = "txtMin";
        this.txtMin.Size = new System.Drawing.Size(88, 18);
        this.txtMin.TabIndex = 164;
        this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnClose.Location = new System.Drawing.Point(354, 237);
        this.btnClose.Name = "btnClose";
        this.btnClose.Size = new System.Drawing.Size(75, 23);
        this.btnClose.TabIndex = 169;
        this.btnClose.Text = "&Close";
        this.btnClose.UseVisualStyleBackColor = false;
        this.btnApply.Location = new System.Drawing.Point(273, 237);
        this.btnApply.Name = "btnApply";
        this.btnApply.Size = new System.Drawing.Size(75, 23);
        this.btnApply.TabIndex = 168;
        this.btnApply.Text = "A&pply";
        this.btnApply.UseVisualStyleBackColor = false;
        this.lblColorRamp.AutoSize = true;
        this.lblColorRamp.Location = new System.Drawing.Point(15, 163);
        this.lblColorRamp.Name = "lblColorRamp";
        this.lblColorRamp.Size = new System.Drawing.Size(57, 13);
        this.lblColorRamp.TabIndex = 170;
        this.lblColorRamp.Text = "Threshold:";
        this.cmbAttribute.IsHighlighted(false);
        this.cmbAttribute.HighlightColor(Color.White);
        this.cmbAttribute.Caption(null);
        this.cmbAttribute.PopupWidth(249);
        this.cmbAttribute.IsActive(true);
        this.cmbAttribute.Location = new System.Drawing.Point(88, 35);
        this.cmbAttribute.Name = "cmbAttribute";
        this.cmbAttribute.Size = new System.Drawing.Size(249, 21);
        this.cmbAttribute.TabIndex = 162;
        this.ramp.SetEditable(true);
        this.ramp.Location = new System.Drawing.Point(18, 179);
        this.ramp.Name = "ramp";
        this.ramp.SetColorRamp(colorRamp2);
        this.ramp.Size = new System.Drawing.Size(387, 50);
        this.ramp.TabIndex = 161;
        this.optThreeColor.ButtonProperties.BorderOffset = 2;
        this.optThreeColor.Location = new System.Drawing.Point(88, 142);
        this.optThreeColor.Name = "optThreeColor";
        this.optThreeColor.Size = new System.Drawing.Size(158, 19);
        this.optThreeColor.TabIndex = 171;
        this.optThreeColor.Text = "Visible";
        this.optTwoColor.ButtonProperties.BorderOffset = 2;
        this.optTwoColor.Location = new System.Drawing.Point(88, 118);
        this.optTwoColor.Name = "optTwoColor";
        this.optTwoColor.Size = new System.Drawing.Size(158, 19);
        this.optTwoColor.TabIndex = 172;
        this.optTwoColor.Text = "Visible";
        this.btnRamp.SetArrowWidth(10);
        this.btnRamp.ButtonProperties.ShowFocusRect = false;
        this.btnRamp.FlatAppearance.BorderColor = System.Drawing.Color.Blue;
        this.btnRamp.Location = new System.Drawing.Point(411, 184);
        this.btnRamp.Name = "btnRamp";
        this.btnRamp.Size = new System.Drawing.Size(18, 21);
        this.btnRamp.TabIndex = 173;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.btnRamp);
        this.Controls.Add(this.optTwoColor);
        this.Controls.Add(this.optThreeColor);
        this.Controls.Add(this.lblColorRamp);
        this.Controls.Add(this.btnClose);
        this.Controls.Add(this.btnApply);
        this.Controls.Add(this.cmbAttribute);
        this.Controls.Add(this.lblRenderExp);
        this.Controls.Add(this.lblMax);
        this.Controls.Add(this.txtMax);
        this.Controls.Add(this.lblMin);
        this.Controls.Add(this.txtMin);
        this.Controls.Add(this.ramp);
        this.Name = "Gradient";
        this.Size = new System.Drawing.Size(502, 362);
        // Each SetChildIndex call with 0 moves a control to the front, so the last one, btnRamp,
        // ends on top of the z-order.
        this.Controls.SetChildIndex(this.ramp, 0);

        this.Controls.SetChildIndex(this.txtMin, 0);
        this.Controls.SetChildIndex(this.lblMin, 0);
        this.Controls.SetChildIndex(this.txtMax, 0);
        this.Controls.SetChildIndex(this.lblMax, 0);
        this.Controls.SetChildIndex(this.lblRenderExp, 0);
        this.Controls.SetChildIndex(this.cmbAttribute, 0);
        this.Controls.SetChildIndex(this.btnApply, 0);
        this.Controls.SetChildIndex(this.btnClose, 0);
        this.Controls.SetChildIndex(this.lblColorRamp, 0);
        this.Controls.SetChildIndex(this.optThreeColor, 0);
        this.Controls.SetChildIndex(this.optTwoColor, 0);
        this.Controls.SetChildIndex(this.btnRamp, 0);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
    #endregion
}
