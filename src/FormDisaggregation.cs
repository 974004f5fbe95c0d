/*
 * Collects a one-hour rainfall target series and a list of 15-minute sample series, checks them,
 * and passes them to a DisaggregationEngine to build a new series. The target is picked from every
 * name in the dictionary passed in, and the add and remove buttons edit the source list. The
 * disaggregate button runs its checks in a fixed order and can first rewrite the source data in
 * place. RunDisaggregation then reshapes clones through PrepareSeries, stores the engine result in
 * a file with no path, closes this form and opens a report. The two radio buttons control which
 * leading values are trimmed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;

public class FormDisaggregation : HelpAwareForm
{
    /// <summary>
    /// Main window that supplies the run manager, the file context and the graph the result is
    /// loaded into. The constructor also sets it as this form's owner.
    /// </summary>
    private FormMain formMain;

    /// <summary>
    /// Series keyed by display name. The target combo is filled from these keys, and every later
    /// lookup uses the combo text or a list item's text as the key.
    /// </summary>
    private Dictionary<string, TimeSeriesType> timeSeries;

    private System.ComponentModel.IContainer components;
    private NButton btnCancel;
    private NButton btnDisaggregation;
    private Label lblText;
    private ThemedListBox lstSource;
    private NButton btnAdd;
    private Label label3;
    private Label label4;
    private ItemGridControl cmbTarget;
    private NButton btnRemove;
    private NRadioButton optFollowing;
    private NRadioButton optPreceeding;
    private Label lblNote;
    private NCheckBox chkConvert;
    private Label lblTitle;
    private PictureBox picBox;

    public FormDisaggregation(FormMain mainForm, Dictionary<string, TimeSeriesType> series)
    {
        this.HelpTopic = 24;
        base.Owner = mainForm;
        this.formMain = mainForm;
        this.timeSeries = series;
        this.InitializeComponent();
        FormMain.ApplyFormScaling(this);

        this.btnCancel.Text = Localizer2.GetLocalizedString("3");
        this.btnDisaggregation.Text = Localizer2.GetLocalizedString("4845");
        this.lblText.Text = Localizer2.GetLocalizedString("4846");
        this.btnAdd.Text = Localizer2.GetLocalizedString("245");
        this.label3.Text = Localizer2.GetLocalizedString("4847");
        this.label4.Text = Localizer2.GetLocalizedString("4848");
        this.btnRemove.Text = Localizer2.GetLocalizedString("244");
        this.optFollowing.Text = Localizer2.GetLocalizedString("4849");
        this.optPreceeding.Text = Localizer2.GetLocalizedString("7412");
        this.chkConvert.Text = Localizer2.GetLocalizedString("4851");
        this.lblTitle.Text = Localizer2.GetLocalizedString("4852");
        this.Text = Localizer2.GetLocalizedString("4852");

        this.picBox.Image = PCSWMM.Properties.Resources.edittool48;
        this.lblNote.Text = Localizer2.GetLocalizedString("4853");
        // Right edge of the note label plus a 20 pixel margin. If the localized note is wider than
        // the form, the form and the checkbox grow by the excess and both bottom buttons move
        // right by the same amount. For example, a label at X 25 that is 500 wide gives 545. On a
        // form 460 wide the excess is 85.
        int num = this.lblNote.Location.X + this.lblNote.Width + 20;
        if (num > this.Width)
        {
            num -= this.Width;
            this.Width += num;
            this.chkConvert.Width += num;
            this.btnCancel.Location = new System.Drawing.Point(this.btnCancel.Location.X + num, this.btnCancel.Location.Y);
            this.btnDisaggregation.Location = new System.Drawing.Point(this.btnDisaggregation.Location.X + num, this.btnDisaggregation.Location.Y);
        }
    }
    private void FormDisaggregation_Load(object sender, EventArgs e)
    {
        NUIManager.ApplyPalette(this);
        this.BackColor = NUIManager.Palette.Control;
        // Every series is offered as a target, including those that are later added as sources.
        // The duplicate check in btnAdd_Click keeps the two roles apart.
        foreach (string current in this.timeSeries.Keys)
        {
            cmbTarget.items.Add(current);
        }
        AppHelpers.ResizeCheckAndRadioButtons(this);
    }

    /// <summary>
    /// Adds one series chosen in FormAddSourceTS to the source list. A name equal to the current
    /// target, or one already listed, is refused with a formatted message, and focus moves to the
    /// clashing control.
    /// </summary>
    private void btnAdd_Click(object sender, EventArgs e)
    {
        FormAddSourceTS formAddSourceTS = null;

        try
        {
            string text = Localizer2.GetLocalizedString("4854");
            formAddSourceTS = new FormAddSourceTS(this, this.timeSeries);
            if (formAddSourceTS.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (formAddSourceTS.selectedSeriesName == cmbTarget.Text)
                {
                    text = string.Format(text, formAddSourceTS.selectedSeriesName);
                    FormMessage.ShowTextWithIcon(text, MessageBoxIcon.Hand);
                    cmbTarget.Focus();
                    return;
                }
                // Names are compared exactly and case-sensitively against the list item text. On a
                // match, the existing entry is selected so the user can see it.
                for (int i = 0; i < lstSource.Items.Count; i++)
                {
                    if (formAddSourceTS.selectedSeriesName == lstSource.Items[i].Text)
                    {
                        text = string.Format(text, formAddSourceTS.selectedSeriesName);
                        FormMessage.ShowTextWithIcon(text, MessageBoxIcon.Hand);
                        lstSource.SelectedIndex = i;
                        lstSource.Focus();
                        return;
                    }
                }
                NListBoxItem nListBoxItem = new NListBoxItem();
                nListBoxItem.Text = formAddSourceTS.selectedSeriesName;
                lstSource.Items.Add(nListBoxItem);
                lstSource.Refresh();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            // Runs on every path, including the early returns above, so the dialog is always
            // disposed.
            if (formAddSourceTS != null)
            {
                formAddSourceTS.Dispose();
                formAddSourceTS = null;
            }

        }
    }

    private void btnRemove_Click(object sender, EventArgs e)
    {
        try
        {
            // SelectedIndex is negative when nothing is selected, so the click then does nothing.
            if (lstSource.SelectedIndex >= 0)
            {
                lstSource.Items.RemoveAt(lstSource.SelectedIndex);
                lstSource.Refresh();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Checks run in this order, and the first failure shows a message and stops: a busy run
    /// manager, no target chosen, target units, target step, then each source's units and step.
    /// Conversion and the run itself only happen after every check passes. Exceptions from any
    /// step, including RunDisaggregation, end up in the error dialog below.
    /// </summary>
    private void btnDisaggregation_Click(object sender, EventArgs e)
    {
        try
        {
            if (this.formMain.GetRunManager().IsRunning() || this.formMain.GetRunManager().IsBusy())
            {
                this.formMain.GetRunManager().ShowBusyWarning();
                return;
            }
            if (cmbTarget.SelectedIndex() < 0)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4855"), MessageBoxIcon.Hand);
                cmbTarget.Focus();
                return;
            }
            bool isMetric;
            this.timeSeries.TryGetValue(cmbTarget.Text, out TimeSeriesType timeSeriesType);
            FunctionType function = timeSeriesType.Fn;
            string units = function.DataUnits;
            // Target units decide the unit family for the whole run. Metric is mm or mm/hr,
            // compared trimmed and case-insensitively. Imperial is in or in/hr, tested through
            // UnitsAre. Anything else is rejected.
            if (!AppHelpers.EqualsIgnoreCaseTrimmed(units, "mm") && !AppHelpers.EqualsIgnoreCaseTrimmed(units, "mm/hr"))
            {
                if (!function.UnitsAre("in") && !function.UnitsAre("in/hr"))
                {
                    FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("4856"), cmbTarget.Text, function.DataUnits), MessageBoxIcon.Hand);
                    return;
                }
                isMetric = false;
            }
            else
            {
                isMetric = true;
            }
            // check time series resolution
            int num = 1000;
            var time = timeSeriesType.Time;
           
            for (int j = 1; j < 100; j++)
            {
                if (j >= time.Length)
                {
                    break;
                }
                var date_Time = time[j - 1];
                TimeSpan timeSpan = time[j] -date_Time;
                int num4 = (int)timeSpan.TotalMinutes;
                if (num4 < num)
                {
                    num = num4;
                }
            }
            if (num != 60)
            {
                FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("4857"), cmbTarget.Text, num), MessageBoxIcon.Hand);
                return;
            }
            // Each source must use the target's unit family and have a smallest gap of exactly 15
            // minutes, measured the same way as the target. An empty list skips this loop, and the
            // engine then gets no quarter-hour series.
            for (int i = 0; i < this.lstSource.Items.Count; i++)
            {
               this.timeSeries.TryGetValue(this.lstSource.Items[i].Text, out timeSeriesType);
                function = timeSeriesType.Fn;
                if (isMetric)
                {
                    if (!function.UnitsAre("mm") && !function.UnitsAre("mm/hr"))
                    {
                        FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("4858"), this.lstSource.Items[i].Text, function.DataUnits, units), MessageBoxIcon.Hand);
                        return;
                    }
                }
                else
                {
                    if (!function.UnitsAre("in") && !function.UnitsAre("in/hr"))
                    {
                        FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("4858"), this.lstSource.Items[i].Text, function.DataUnits, units), MessageBoxIcon.Hand);
                        return;
                    }
                }
                num = 1000;
                var vals99 = timeSeriesType.Time;
                for (int j = 1; j < 100; j++)
                {
                    if (j >= vals99.Length)
                    {
                        break;
                    }
                    var date_Time = vals99[j - 1];
                    TimeSpan timeSpan = vals99[j] - date_Time;

                    int num4 = (int)timeSpan.TotalMinutes;
                    if (num4 < num)
                    {
                        num = num4;
                    }
                }
                if (num != 15)
                {
                    FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("4859"), timeSeriesType.ID, num), MessageBoxIcon.Hand);
                    return;
                }
            }
            // Conversion runs before the run because it sets optFollowing. That changes how
            // PrepareSeries and the result trimming in RunDisaggregation behave.
            if (this.chkConvert.Checked)
            {
                this.ConvertSourcesToFollowingIntensity();
            }
            this.RunDisaggregation(isMetric);
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Changes the loaded data in place, not copies. It affects the target and the sources, plus
    /// every other location in their functions.
    /// </summary>
    private void ConvertSourcesToFollowingIntensity()
    {
        // Parallel lists of distinct file and function pairs, with the target first. A source is
        // added only when no entry has both the same function and the same file reference, so each
        // function is handled once.
        List<FileType> list = new List<FileType>();
        List<FunctionType> list2 = new List<FunctionType>();
        timeSeries.TryGetValue(cmbTarget.Text, out TimeSeriesType timeSeriesType);
        list.Add(timeSeriesType.Fn.TSFile);
        list2.Add(timeSeriesType.Fn);
        for (int i = 0; i < this.lstSource.Items.Count; i++)
        {
            timeSeries.TryGetValue(lstSource.Items[i].Text, out timeSeriesType);
            int j = 0;
            while (j < list.Count)
            {
                if (timeSeriesType.Fn == list2[j] && timeSeriesType.Fn.TSFile == list[j])
                {
                    break;
                }
                j++;
            }
            if (j >= list.Count)
            {
                list.Add(timeSeriesType.Fn.TSFile);
                list2.Add(timeSeriesType.Fn);
            }
        }
        // In preceding mode, every location in each collected function drops its first value,
        // provided it has more than one point. This happens before the intensity conversion.
        if (this.optPreceeding.Checked)
        {
            for (int i = 0; i < list2.Count; i++)
            {
                FunctionType fn = list2[i];
                for (int j = 0; j < fn.Locations.Count; j++)
                {
                    timeSeriesType = fn.Locations[j];
                    if (timeSeriesType.NumPoints > 1)
                    {
                        timeSeriesType.RemoveFirstValue();
                    }
                }
            }
        }
        for (int i = 0; i < list.Count; i++)
        {
            FileType fileType = list[i];
            FunctionType function = list2[i];
            // Functions with empty units, or one of the three listed in-per-hour spellings, are
            // left as they are. All others are converted, and their files are marked changed.
            if (!function.UnitsAre("") && !function.UnitsAre("in/hr") && !function.UnitsAre("in./hr") && !function.UnitsAre("inches/hr"))
            {
                this.formMain.Graph.ConvertFunctionToIntensity(fileType, function.Index);
                fileType.HasChanged = true;
            }
        }
        // From here on, the data is treated as following-interval values.
        this.optFollowing.Checked = true;
        this.formMain.Graph.RefreshGraph(true);
    }

    /// <summary>
    /// Builds the disaggregated series from prepared clones. Exceptions propagate to the caller,
    /// but the finally block always restores the cursor.
    /// </summary>
    private void RunDisaggregation(bool isMetric)
    {
        try
        {
            int i;
            FunctionType function;
            TimeSeriesType targetSeries;
            List<TimeSeriesType> list = new List<TimeSeriesType>();
            timeSeries.TryGetValue(cmbTarget.Text, out TimeSeriesType timeSeriesType);
            FileType fileType = timeSeriesType.Fn.TSFile;
            function = timeSeriesType.Fn;
            targetSeries = PrepareSeries(timeSeriesType, function.DataUnits);
            // Source file names, kept in the same order as the prepared series, so that index i
            // pairs each series with its name for the engine.
            List<string> list3 = new List<string>();
            for (i = 0; i < lstSource.Items.Count; i++)
            {
                timeSeries.TryGetValue(lstSource.Items[i].Text, out timeSeriesType);
                FileType fileType2 = timeSeriesType.Fn.TSFile;
                FunctionType function2 = timeSeriesType.Fn;
                timeSeriesType = PrepareSeries(timeSeriesType, function2.DataUnits);
                list.Add(timeSeriesType);
                list3.Add(fileType2.Name);
            }
            string name = targetSeries.ID + "-" + Localizer2.GetLocalizedString("4590");
            FileType fileType3 = null;
            // An existing in-memory file with the same name, compared trimmed and
            // case-insensitively and with no FilePath, is reused. Repeated runs therefore write
            // into one file instead of piling up new ones.
            for (i = 0; i < this.formMain.GetContext().Files.Count; i++)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(name, this.formMain.GetContext().Files[i].Name) && this.formMain.GetContext().Files[i].FilePath == null)
                {
                    fileType3 = this.formMain.GetContext().Files[i];
                    break;
                }
            }
            // Set only for a newly created file, so it is added to the context once, after the
            // result is stored.
            bool flag = false;
            if (fileType3 == null)
            {
                fileType3 = FileType.Create(null);
                fileType3.Name = name;
                flag = true;
            }
            // The output function copies the target's category, type and units.
            FunctionType function3 = fileType3.GetOrAddFunction(function.Category, function.Type, function.DataUnits);
            AppHelpers.ShowWaitCursor();
            DisaggregationEngine engine = new DisaggregationEngine(false, isMetric);
            // The target is registered with a one-hour step under its file name, then each source
            // with a 15-minute step under the matching name from the name list.
            engine.StartHourlyRun(targetSeries, new TimeSpan(1, 0, 0), fileType.Name);
            for (i = 0; i < list.Count; i++)
            {
                engine.AddQuarterHourSeries(list[i], new TimeSpan(0, 15, 0), list3[i]);
            }
            TimeSeriesType timeSeriesType2 = engine.Disaggregate();
            // The engine result's time and value arrays are assigned onto a location in the output
            // function, keyed by the result ID. From here on, that location is the series worked
            // on.
            timeSeriesType = function3.GetOrAddLocation(timeSeriesType2.ID);
            timeSeriesType.Time = timeSeriesType2.Time;
            timeSeriesType.Value = timeSeriesType2.Value;
            timeSeriesType2 = timeSeriesType;
            if (this.optFollowing.Checked)
            {
                timeSeriesType2.RemoveFirstValue();
            }
            // Target units with /hr after the first character mark a rate. The result is turned
            // back from volume to rate to match the RateToVolume done in PrepareSeries.
            if (function.DataUnits.IndexOf("/hr", System.StringComparison.InvariantCultureIgnoreCase) > 0)
            {
                timeSeriesType2.VolumeToRate();
            }
            timeSeriesType2.IsSelected = true;
            timeSeriesType2.IsLoaded = true;
            fileType3.HasChanged = true;
            if (flag)
            {
                this.formMain.GetContext().Files.Add(fileType3);
            }
            this.formMain.Graph.LoadFile(this.formMain.Graph.FileTree, fileType3, true);
            this.formMain.Graph.Redraw(true);
            // This form closes before any earlier disaggregation report owned by the main window
            // is closed and disposed. Only one report then stays open, showing this engine's
            // results.
            base.Close();
            Form[] ownedForms = this.formMain.OwnedForms;
            for (i = 0; i < ownedForms.Length; i++)
            {
                if (ownedForms[i] is FormDisaggregationReport && !ownedForms[i].IsDisposed)
                {
                    ownedForms[i].Close();
                    ownedForms[i].Dispose();
                }
            }
            FormDisaggregationReport formDisaggregationReport = new FormDisaggregationReport(engine, this.formMain, timeSeriesType2.ID);
            formDisaggregationReport.Text = Localizer2.GetLocalizedString("4860");
            formDisaggregationReport.Show();
        }
        finally
        {
            AppHelpers.ResetCursor();
        }
    }

    /// <summary>
    /// Works on a clone, so the series in the dictionary stay unchanged. Rate units, meaning
    /// trimmed units ending in /hr, have their first value dropped in preceding mode, are converted
    /// to volume, and then lose their first point. Volume units lose their first point only in
    /// following mode.
    /// </summary>
    private TimeSeriesType PrepareSeries(TimeSeriesType source, string units)
    {
        TimeSeriesType timeSeriesType = source.Clone();
        units = units.Trim();
        if (units.EndsWith("/hr", System.StringComparison.InvariantCultureIgnoreCase))
        {
            if (this.optPreceeding.Checked)
            {
                timeSeriesType.RemoveFirstValue();
            }
            timeSeriesType.RateToVolume();
            timeSeriesType.RemoveFirstPoint();
        }
        else if (this.optFollowing.Checked)
        {
            timeSeriesType.RemoveFirstPoint();
        }
        return timeSeriesType;
    }

    /// <summary>
    /// Disposes designer components when called from Dispose, then defers to the base form.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout. Preceding is the default rainfall format, and Cancel is both a
    /// Cancel-result button and the form's CancelButton, so Escape closes the dialog. Most texts
    /// here are replaced by localized strings in the constructor.
    /// </summary>
    private void InitializeComponent()
    {
        this.btnCancel = new NButton();
        this.btnDisaggregation = new NButton();
        this.lblText = new Label();
        this.lstSource = new ThemedListBox();
        this.btnAdd = new NButton();
        this.label3 = new Label();
        this.label4 = new Label();
        this.cmbTarget = new ItemGridControl();
        this.btnRemove = new NButton();
        this.optFollowing = new NRadioButton();
        this.optPreceeding = new NRadioButton();
        this.lblNote = new Label();
        this.chkConvert = new NCheckBox();
        this.lblTitle = new Label();
        this.picBox = new PictureBox();
        ((System.ComponentModel.ISupportInitialize)this.picBox).BeginInit();
        this.SuspendLayout();
        //
        // btnCancel
        //
        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(363, 346);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(75, 23);
        this.btnCancel.TabIndex = 9;
        this.btnCancel.Text = "&Cancel";
        //
        // btnDisaggregation
        //
        this.btnDisaggregation.Location = new System.Drawing.Point(282, 346);
        this.btnDisaggregation.Name = "btnDisaggregation";
        this.btnDisaggregation.Size = new System.Drawing.Size(75, 23);
        this.btnDisaggregation.TabIndex = 8;
        this.btnDisaggregation.Text = "Disaggregate";
        this.btnDisaggregation.Click += new EventHandler(this.btnDisaggregation_Click);
        //
        // lblText
        //
        this.lblText.AutoSize = true;
        this.lblText.Location = new System.Drawing.Point(25, 119);
        this.lblText.Name = "lblText";
        this.lblText.Size = new System.Drawing.Size(213, 13);
        this.lblText.TabIndex = 68;
        this.lblText.Text = "Rainfall time series for dissaggregation (1 h):";
        //
        // lstSource
        //
        this.lstSource.CheckBoxDataMember = "";
        this.lstSource.Location = new System.Drawing.Point(28, 179);
        this.lstSource.Name = "lstSource";
        this.lstSource.Size = new System.Drawing.Size(329, 64);
        this.lstSource.TabIndex = 2;
        //
        // btnAdd
        //
        this.btnAdd.Location = new System.Drawing.Point(363, 179);
        this.btnAdd.Name = "btnAdd";
        this.btnAdd.Size = new System.Drawing.Size(75, 23);
        this.btnAdd.TabIndex = 3;
        this.btnAdd.Text = "Add...";
        this.btnAdd.Click += new EventHandler(this.btnAdd_Click);
        //
        // label3
        //
        this.label3.AutoSize = true;
        this.label3.Location = new System.Drawing.Point(25, 163);
        this.label3.Name = "label3";
        this.label3.Size = new System.Drawing.Size(233, 13);
        this.label3.TabIndex = 77;
        this.label3.Text = "High resolution sample rainfall time series (15 m):";
        //
        // label4
        //
        this.label4.AutoSize = true;
        this.label4.Location = new System.Drawing.Point(25, 254);
        this.label4.Name = "label4";
        this.label4.Size = new System.Drawing.Size(192, 13);
        this.label4.TabIndex = 78;
        this.label4.Text = "Rainfall format for all source time series:";
        //
        // cmbTarget
        //
        this.cmbTarget.Location = new System.Drawing.Point(28, 135);
        this.cmbTarget.Name = "cmbTarget";
        this.cmbTarget.Size = new System.Drawing.Size(329, 19);
        this.cmbTarget.TabIndex = 1;
        //
        // btnRemove
        //
        this.btnRemove.Location = new System.Drawing.Point(363, 208);
        this.btnRemove.Name = "btnRemove";
        this.btnRemove.Size = new System.Drawing.Size(75, 23);
        this.btnRemove.TabIndex = 4;
        this.btnRemove.Text = "Remove";
        this.btnRemove.Click += new EventHandler(this.btnRemove_Click);
        //
        // optFollowing
        //
        this.optFollowing.ButtonProperties.BorderOffset = 2;
        this.optFollowing.Location = new System.Drawing.Point(52, 291);
        this.optFollowing.Name = "optFollowing";
        this.optFollowing.Size = new System.Drawing.Size(174, 17);
        this.optFollowing.TabIndex = 6;
        this.optFollowing.Text = "Following interval value";
        //
        // optPreceeding
        //
        this.optPreceeding.ButtonProperties.BorderOffset = 2;
        this.optPreceeding.Checked = true;
        this.optPreceeding.Location = new System.Drawing.Point(52, 270);
        this.optPreceeding.Name = "optPreceeding";
        this.optPreceeding.Size = new System.Drawing.Size(189, 17);
        this.optPreceeding.TabIndex = 5;
        this.optPreceeding.TabStop = true;
        this.optPreceeding.Text = "Preceeding interval value";
        //
        // lblNote
        //
        this.lblNote.AutoSize = true;
        this.lblNote.Location = new System.Drawing.Point(25, 69);
        this.lblNote.Name = "lblNote";
        this.lblNote.Size = new System.Drawing.Size(65, 13);
        this.lblNote.TabIndex = 84;
        this.lblNote.Text = "place holder";
        //
        // chkConvert
        //
        this.chkConvert.ButtonProperties.BorderOffset = 2;
        this.chkConvert.Location = new System.Drawing.Point(28, 317);
        this.chkConvert.Name = "chkConvert";
        this.chkConvert.Size = new System.Drawing.Size(410, 17);
        this.chkConvert.TabIndex = 7;
        this.chkConvert.Text = "Convert source time series to following interval intensity values";
        //
        // lblTitle
        //
        this.lblTitle.AutoSize = true;
        this.lblTitle.BackColor = System.Drawing.Color.Transparent;
        this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
        this.lblTitle.Location = new System.Drawing.Point(86, 30);
        this.lblTitle.Name = "lblTitle";
        this.lblTitle.Size = new System.Drawing.Size(147, 16);
        this.lblTitle.TabIndex = 87;
        this.lblTitle.Text = "Rainfall disaggregation";
        //
        // picBox
        //
        this.picBox.Location = new System.Drawing.Point(32, 12);
        this.picBox.Name = "picBox";
        this.picBox.Size = new System.Drawing.Size(48, 48);
        this.picBox.TabIndex = 86;
        this.picBox.TabStop = false;
        //
        // FormDisaggregation
        //
        this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.CancelButton = this.btnCancel;
        this.ClientSize = new System.Drawing.Size(450, 381);
        this.Controls.Add(this.lblTitle);
        this.Controls.Add(this.picBox);
        this.Controls.Add(this.chkConvert);
        this.Controls.Add(this.lblNote);
        this.Controls.Add(this.optFollowing);
        this.Controls.Add(this.optPreceeding);
        this.Controls.Add(this.btnRemove);
        this.Controls.Add(this.cmbTarget);
        this.Controls.Add(this.label4);
        this.Controls.Add(this.label3);
        this.Controls.Add(this.btnAdd);
        this.Controls.Add(this.lstSource);
        this.Controls.Add(this.btnCancel);
        this.Controls.Add(this.btnDisaggregation);
        this.Controls.Add(this.lblText);
        this.FormBorderStyle = FormBorderStyle.Fixed3D;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "FormDisaggregation";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = FormStartPosition.CenterScreen;
        this.Text = "Rainfall Disaggregation";
        this.Load += new EventHandler(this.FormDisaggregation_Load);
        ((System.ComponentModel.ISupportInitialize)this.picBox).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
