/*
 * A WinForms user control for choosing how contour intervals are defined: by interval size, by
 * number of intervals, or by an explicit list of values. It keeps a shared ContourSettings object
 * in step with three text boxes. LoadSettings must run before any method that touches settings,
 * and ApplyLocalization reads Parent.BackColor, so the control must already be parented when it is
 * called. Typing in the size or count box asks settings to recalculate and writes its ValuesText
 * back into the values box. Validate checks the active mode's input, then SaveSettings and
 * CommitMode record the mode and recalculate the intervals.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

public class IntervalControl : UserControl
{
    /// <summary>
    /// Read only when count mode is loaded; a null grid counts the same as a grid with a selected
    /// row.
    /// </summary>
    internal ItemGridControl itemGridControl;
    /// <summary>
    /// Shared state for every handler below; stays null until LoadSettings assigns it.
    /// </summary>
    internal ContourSettings settings;
    private IContainer components;
    private CaptionTextBox txtNumIntervals;
    private Nevron.UI.WinForm.Controls.NRadioButton optValues;
    private CaptionTextBox txtValues;
    private Nevron.UI.WinForm.Controls.NRadioButton optInterval;
    private Label lblMaxValue;
    private Label lblMax;
    private Label lblMinValue;
    private Label lblMin;
    private Nevron.UI.WinForm.Controls.NRadioButton optNumIntervals;
    private CaptionTextBox txtInterval;
    private Label lblInterval;
    private Label lblMinUnit;
    private Label lblMaxUnit;

    public IntervalControl()
    {
        this.InitializeComponent();
    }

    internal void ApplyLocalization()
    {
        this.lblMax.Text = Localizer2.GetLocalizedString("5305") + AppConstants.ColonSeparator();
        // Chinese takes its Min caption from a different string key; other languages title-case
        // the word.
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        {
            this.lblMin.Text = Localizer2.GetLocalizedString("4733") + AppConstants.ColonSeparator();
        }
        else
        {
            this.lblMin.Text = AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("4337")) + AppConstants.ColonSeparator();
        }
        this.lblInterval.Text = Localizer2.GetLocalizedString("1790");
        this.optNumIntervals.Text = Localizer2.GetLocalizedString("4783");
        this.lblMinValue.Text = (this.lblMaxValue.Text = string.Empty);
        // Value labels are moved to sit right after their localized captions, whose widths vary by
        // language.
        this.lblMinValue.Location = new System.Drawing.Point(this.lblMin.Bounds.Right, this.lblMin.Location.Y);
        this.lblMaxValue.Location = new System.Drawing.Point(this.lblMax.Bounds.Right, this.lblMax.Location.Y);
        this.lblMaxUnit.Text = (this.lblMinUnit.Text = string.Empty);
        this.optInterval.Text = Localizer2.GetLocalizedString("10133") + AppConstants.ColonSeparator();
        this.optValues.Text = Localizer2.GetLocalizedString("1791");
        this.txtValues.Caption = Localizer2.GetLocalizedString("1796");
        // The filter delegates are cached in static fields, so all instances share one delegate
        // per filter, created on the first call.
        KeyPressEventHandler value;
        if ((value = IntervalControl.KeyPressHandlers.IntervalKeyPress) == null)
        {
            value = IntervalControl.KeyPressHandlers.IntervalKeyPress = new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        }
        this.txtInterval.KeyPress += value;
        KeyPressEventHandler value2;
        if ((value2 = IntervalControl.KeyPressHandlers.NumIntervalsKeyPress) == null)
        {
            value2 = IntervalControl.KeyPressHandlers.NumIntervalsKeyPress = new KeyPressEventHandler(AppHelpers.HandleIntegerKeyPress);
        }
        this.txtNumIntervals.KeyPress += value2;
        this.txtNumIntervals.TextChanged += this.txtNumIntervals_TextChanged;
        this.txtInterval.TextChanged += this.txtInterval_TextChanged;
        // All three buttons share one handler, which fires for both the button being unchecked and
        // the one being checked.
        this.optInterval.CheckedChanged += this.optValues_CheckedChanged;
        this.optNumIntervals.CheckedChanged += this.optValues_CheckedChanged;
        this.optValues.CheckedChanged += this.optValues_CheckedChanged;
        Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
        this.BackColor = this.Parent.BackColor;
        AppHelpers.ResizeCheckAndRadioButtons(this);
    }

    internal void LoadSettings(ContourSettings newSettings)
    {
        this.settings = newSettings;
        // An unrecognised mode leaves the radio buttons as they are, which is Interval in the
        // designer defaults.
        if (newSettings.IntervalMode == "IntervalSize")
        {
            this.optInterval.Checked = true;
        }
        else if (newSettings.IntervalMode == "NumberOfIntervals")
        {
            this.optNumIntervals.Checked = true;
        }
        else if (newSettings.IntervalMode == "Values")
        {
            this.optValues.Checked = true;
        }
        this.txtInterval.Text = newSettings.IntervalSize.ToString();
        this.txtValues.Text = newSettings.ValuesText;
        this.txtNumIntervals.Text = newSettings.NumberOfIntervals.ToString();
        // A null sender skips the checked test, so the boxes are enabled to match the loaded mode.
        this.optValues_CheckedChanged(null, null);
        if (this.optInterval.Checked)
        {
            this.UpdateFromIntervalSize();
        }
        else if (this.optNumIntervals.Checked)
        {
            // Recalculates only when no value list is stored and the grid is absent or has a
            // selection.
            this.UpdateFromIntervalCount(string.IsNullOrEmpty(newSettings.ValuesText) && ( this.itemGridControl == null || this.itemGridControl.GetSelectedIndex() >= 0 ));
        }
    }

    internal void SaveSettings(ContourSettings target)
    {
        if (target == null)
        {
            return;
        }
        // CommitMode below writes the mode to this.settings, not to target, so both land together
        // only when target is the loaded settings object.
        target.IntervalSize = AppHelpers.ParseDoubleOrZero(this.txtInterval.Text);
        target.NumberOfIntervals = AppHelpers.ToIntOrZero(this.txtNumIntervals.Text);
        target.ValuesText = this.txtValues.Text;
        this.CommitMode();
    }

    /// <summary>
    /// Declared with new, so callers holding a Control reference reach the base Validate instead.
    /// On failure it shows a message, focuses the bad box and saves nothing.
    /// </summary>
    internal new bool Validate()
    {
        if (this.optInterval.Checked)
        {
            if (AppHelpers.ParseDoubleOrZero(this.txtInterval.Text) <= 0.0)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4792"), MessageBoxIcon.Hand);
                this.txtInterval.Focus();
                return false;
            }
        }
        else if (this.optNumIntervals.Checked)
        {
            if (AppHelpers.ToIntOrZero(this.txtNumIntervals.Text) <= 0)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4792"), MessageBoxIcon.Hand);
                this.txtNumIntervals.Focus();
                return false;
            }
        }
        else if (this.optValues.Checked && FormContours.ParseValueList(this.txtValues.Text).Count == 0)
        {
            FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("1801"), this.Text, MessageBoxIcon.Hand);
            this.txtValues.SelectAll();
            this.txtValues.Focus();
            return false;
        }
        this.SaveSettings(this.settings);
        return true;
    }

    private void UpdateFromIntervalSize()
    {
        // Runs from TextChanged, so errors are shown in a dialog instead of escaping the event.
        try
        {
            if (this.optInterval.Checked)
            {
                this.settings.RecalculateIntervalsForSize(AppHelpers.ParseDoubleOrZero(this.txtInterval.Text));
                this.txtValues.Text = this.settings.ValuesText;
            }
        }
        catch (Exception e)
        {
            AppHelpers.ShowErrorDialog(e, null);
        }
    }

    private void UpdateFromIntervalCount(bool recalculate)
    {
        try
        {
            if (recalculate && this.optNumIntervals.Checked)
            {
                string text = this.txtNumIntervals.Text;
                int count;
                // Text that does not parse leaves the value list untouched, so a half-typed count
                // does not clear it.
                if (text != null && AppHelpers.TryToInt(text, out count))
                {
                    this.settings.RecalculateIntervalsForCount(count);
                    this.txtValues.Text = this.settings.ValuesText;
                }
            }
        }
        catch (Exception e)
        {
            AppHelpers.ShowErrorDialog(e, null);
        }
    }

    private void optValues_CheckedChanged(object sender, EventArgs e)
    {
        if (sender != null)
        {
            Nevron.UI.WinForm.Controls.NRadioButton nradioButton = sender as Nevron.UI.WinForm.Controls.NRadioButton;
            // Ignores the event from the button being unchecked, so the update runs once per
            // switch.
            if (nradioButton == null || !nradioButton.Checked)
            {
                return;
            }
        }
        this.txtInterval.Enabled = this.optInterval.Checked;
        this.txtNumIntervals.Enabled = this.optNumIntervals.Checked;
        this.txtValues.Enabled = this.optValues.Checked;
        if (this.optInterval.Checked)
        {
            this.UpdateFromIntervalSize();
        }
        else if (this.optNumIntervals.Checked)
        {
            this.UpdateFromIntervalCount(true);
        }
    }

    internal void CommitMode()
    {
        // Only the active mode's field is overwritten; the other fields keep their earlier values.
        if (this.optInterval.Checked)
        {
            this.settings.IntervalMode = "IntervalSize";
            this.settings.IntervalSize = AppHelpers.ParseDoubleOrZero(this.txtInterval.Text);
        }
        else if (this.optNumIntervals.Checked)
        {
            this.settings.IntervalMode = "NumberOfIntervals";
            this.settings.NumberOfIntervals = AppHelpers.ToIntOrZero(this.txtNumIntervals.Text);
        }
        else if (this.optValues.Checked)
        {
            this.settings.IntervalMode = "Values";
            this.settings.ValuesText = this.txtValues.Text;
        }
        // Runs whatever the mode, so Intervals always reflects the committed fields.
        this.settings.RecalculateIntervals();
    }

    internal void SetMinMaxValues(double minValue, double maxValue)
    {
        // Rounding is for display only, for example 12.34567 shows as 12.346; settings receives
        // the full values.
        this.lblMinValue.Text = Math.Round(minValue, 3).ToString();
        this.lblMaxValue.Text = Math.Round(maxValue, 3).ToString();
        this.settings.SetValueRange(minValue, maxValue);
        // A new range changes the generated intervals, so the active mode's list is rebuilt.
        this.optValues_CheckedChanged(null, null);
        // Both unit labels line up half a gap past whichever value label ends further right.
        int x = Math.Max(this.lblMinValue.Right, this.lblMaxValue.Right) + LayoutHelpers.ControlGap / 2;
        this.lblMaxUnit.Left = (this.lblMinUnit.Left = x);
    }

    internal void SetUnits(string units)
    {
        this.lblMinUnit.Text = (this.lblMaxUnit.Text = units);
    }

    internal void RefreshScrollBars()
    {
        this.txtValues.UpdateScrollBars();
    }

    internal double[] GetValues()
    {
        // Commits first so the returned array matches what is currently typed.
        this.CommitMode();
        return this.settings.Intervals;
    }

    internal void LoadFromLayer(string fieldName)
    {
        TatukGIS.NDK.TGIS_LayerVector layer;
        double minValue;
        double maxValue;
        // Needs a field name, an active vector layer and a numeric range for the field. Otherwise
        // only the labels are cleared and the range in settings is left as it was.
        if (!string.IsNullOrEmpty(fieldName) && AppContext.MainForm.GetMapController().TryGetActiveVectorLayer(out layer) && VectorLayerExtensions.GetNumericFieldRange(layer, fieldName, out minValue, out maxValue))
        {
            this.SetMinMaxValues(minValue, maxValue);
            return;
        }
        this.lblMinValue.Text = (this.lblMaxValue.Text = string.Empty);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout. The captions set here are replaced by ApplyLocalization, and the "888.8888"
    /// and "Min:" texts are cleared there.
    /// </summary>
    private void InitializeComponent()
    {
        this.txtNumIntervals = new CaptionTextBox();
        this.optValues = new Nevron.UI.WinForm.Controls.NRadioButton();
        this.txtValues = new CaptionTextBox();
        this.optInterval = new Nevron.UI.WinForm.Controls.NRadioButton();
        this.lblMaxValue = new Label();
        this.lblMax = new Label();
        this.lblMinValue = new Label();
        this.lblMin = new Label();
        this.optNumIntervals = new Nevron.UI.WinForm.Controls.NRadioButton();
        this.txtInterval = new CaptionTextBox();
        this.lblInterval = new Label();
        this.lblMinUnit = new Label();
        this.lblMaxUnit = new Label();
        base.SuspendLayout();
        this.txtNumIntervals.Caption = null;
        this.txtNumIntervals.SetPasteFilterEnabled(false);
        this.txtNumIntervals.Location = new System.Drawing.Point(193, 57);
        this.txtNumIntervals.Name = "txtNumIntervals";
        this.txtNumIntervals.Size = new System.Drawing.Size(75, 20);
        this.txtNumIntervals.TabIndex = 85;
        this.optValues.ButtonProperties.BorderOffset = 2;
        this.optValues.Location = new System.Drawing.Point(34, 88);
        this.optValues.Name = "optValues";
        this.optValues.Size = new System.Drawing.Size(75, 17);
        this.optValues.TabIndex = 84;
        this.optValues.Text = "Contour values:";
        this.optValues.TextAlign = System.Drawing.ContentAlignment.TopRight;
        this.txtValues.Caption = null;
        this.txtValues.SetPasteFilterEnabled(false);
        this.txtValues.Location = new System.Drawing.Point(193, 87);
        this.txtValues.Multiline = true;
        this.txtValues.Name = "txtValues";
        this.txtValues.ScrollBars = ScrollBars.Vertical;
        this.txtValues.Size = new System.Drawing.Size(308, 40);
        this.txtValues.TabIndex = 87;
        this.optInterval.ButtonProperties.BorderOffset = 2;
        this.optInterval.Checked = true;
        this.optInterval.Location = new System.Drawing.Point(34, 27);
        this.optInterval.Name = "optInterval";
        this.optInterval.Size = new System.Drawing.Size(63, 17);
        this.optInterval.TabIndex = 82;
        this.optInterval.TabStop = true;
        this.optInterval.Text = "Interval:";
        this.lblMaxValue.Location = new System.Drawing.Point(427, 59);
        this.lblMaxValue.Name = "lblMaxValue";
        this.lblMaxValue.Size = new System.Drawing.Size(78, 13);
        this.lblMaxValue.TabIndex = 92;
        this.lblMaxValue.Text = "888.8888";
        this.lblMaxValue.TextAlign = System.Drawing.ContentAlignment.TopRight;
        this.lblMax.AutoSize = true;
        this.lblMax.Location = new System.Drawing.Point(391, 59);
        this.lblMax.Name = "lblMax";
        this.lblMax.Size = new System.Drawing.Size(30, 13);
        this.lblMax.TabIndex = 91;
        this.lblMax.Text = "Max:";
        this.lblMinValue.Location = new System.Drawing.Point(427, 38);
        this.lblMinValue.Name = "lblMinValue";
        this.lblMinValue.Size = new System.Drawing.Size(78, 13);
        this.lblMinValue.TabIndex = 90;
        this.lblMinValue.Text = "888.8888";
        this.lblMinValue.TextAlign = System.Drawing.ContentAlignment.TopRight;
        this.lblMin.AutoSize = true;
        this.lblMin.Location = new System.Drawing.Point(393, 38);
        this.lblMin.Name = "lblMin";
        this.lblMin.Size = new System.Drawing.Size(27, 13);
        this.lblMin.TabIndex = 89;
        this.lblMin.Text = "Min:";
        this.optNumIntervals.ButtonProperties.BorderOffset = 2;
        this.optNumIntervals.Location = new System.Drawing.Point(34, 57);
        this.optNumIntervals.Name = "optNumIntervals";
        this.optNumIntervals.Size = new System.Drawing.Size(274, 17);
        this.optNumIntervals.TabIndex = 83;
        this.optNumIntervals.Text = "Number of intervals";
        this.txtInterval.Caption = null;
        this.txtInterval.SetPasteFilterEnabled(false);
        this.txtInterval.Location = new System.Drawing.Point(193, 27);
        this.txtInterval.Name = "txtInterval";
        this.txtInterval.Size = new System.Drawing.Size(75, 20);
        this.txtInterval.TabIndex = 86;
        this.lblInterval.AutoSize = true;
        this.lblInterval.Location = new System.Drawing.Point(0, 0);
        this.lblInterval.Name = "lblInterval";
        this.lblInterval.Size = new System.Drawing.Size(45, 13);
        this.lblInterval.TabIndex = 88;
        this.lblInterval.Text = "Interval:";
        this.lblMinUnit.AutoSize = true;
        this.lblMinUnit.Location = new System.Drawing.Point(511, 38);
        this.lblMinUnit.Name = "lblMinUnit";
        this.lblMinUnit.Size = new System.Drawing.Size(27, 13);
        this.lblMinUnit.TabIndex = 93;
        this.lblMinUnit.Text = "Min:";
        this.lblMaxUnit.AutoSize = true;
        this.lblMaxUnit.Location = new System.Drawing.Point(511, 59);
        this.lblMaxUnit.Name = "lblMaxUnit";
        this.lblMaxUnit.Size = new System.Drawing.Size(27, 13);
        this.lblMaxUnit.TabIndex = 94;
        this.lblMaxUnit.Text = "Min:";
        base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.Controls.Add(this.lblMaxUnit);
        base.Controls.Add(this.lblMinUnit);
        base.Controls.Add(this.txtNumIntervals);
        base.Controls.Add(this.optValues);
        base.Controls.Add(this.txtValues);
        base.Controls.Add(this.optInterval);
        base.Controls.Add(this.lblMaxValue);
        base.Controls.Add(this.lblMax);
        base.Controls.Add(this.lblMinValue);
        base.Controls.Add(this.lblMin);
        base.Controls.Add(this.optNumIntervals);
        base.Controls.Add(this.txtInterval);
        base.Controls.Add(this.lblInterval);
        base.Name = "IntervalControl";
        base.Size = new System.Drawing.Size(718, 140);
        base.ResumeLayout(false);
        base.PerformLayout();
    }

    private void txtNumIntervals_TextChanged(object sender, EventArgs e)
    {
        // Fires on every keystroke and recalculates only while count mode is selected.
        this.UpdateFromIntervalCount(this.optNumIntervals.Checked);
    }

    private void txtInterval_TextChanged(object sender, EventArgs e)
    {
        // UpdateFromIntervalSize checks the mode itself, so edits made in other modes do nothing.
        this.UpdateFromIntervalSize();
    }

    /// <summary>
    /// Holds the lazily created key-press delegates shared by every instance.
    /// </summary>
    private static class KeyPressHandlers
    {
        public static KeyPressEventHandler IntervalKeyPress;

        public static KeyPressEventHandler NumIntervalsKeyPress;
    }
}
