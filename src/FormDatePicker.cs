/// <summary>
/// Dialog for choosing the start and end of a radar rainfall date range in one of four ways: three
/// preset entries, saved named events, the two date pickers, or a drag across a timeline image. On
/// Load it fills the event list from the radar data manager and selects the entry that matches the
/// manager's current refresh type or dates. On Shown it reads the import table once and bins each
/// sample into one pixel column of the image, keeping the peak rainfall per column. DrawTimeline
/// paints the years and coloured peak lines, and DrawSelection adds the chosen range in red on top.
/// Every change redraws both, and OK writes the choice back to the manager only when pendingChange
/// is set.
/// </summary>
public class FormDatePicker : System.Windows.Forms.Form
{
    private const int PresetCount = 3;

    /// <summary>
    /// Equals 365 days × 24 hours × 60 minutes. The pixel mapping in this class writes the same
    /// figure as a literal 525600f.
    /// </summary>
    private const int MinutesPerYear = 525600;

    /// <summary>
    /// Set while the code itself changes the combo or the pickers. The change handlers then neither
    /// mark a pending change nor clear the event selection.
    /// </summary>
    private bool suppressEvents;

    private FormMain formMain;

    /// <summary>
    /// Set by cmbEvents_SelectedIndexChanged and by event deletion. btnOK_Click applies the
    /// selection only when it is true.
    /// </summary>
    private bool pendingChange;

    /// <summary>
    /// One entry per import-table row, in row order, holding the sample time. picArea_MouseMove
    /// reads it through peakRowIndex, and PointToDate and DrawTimeline read its first entry.
    /// </summary>
    private System.DateTime[] timeArray;

    /// <summary>
    /// Rainfall per import-table row, rounded to two decimals, indexed the same way as timeArray.
    /// </summary>
    private double[] rainfallValues;

    /// <summary>
    /// One slot per pixel column of the timeline image: the table row whose rainfall is the largest
    /// in that column. It is valid only where hasData is true.
    /// </summary>
    private int[] peakRowIndex;

    private bool[] hasData;

    /// <summary>
    /// Peak rainfall per pixel column. Every slot starts at -1.0, so the first sample landing in a
    /// column with any value above that claims the column.
    /// </summary>
    private double[] peakValues;

    /// <summary>
    /// Width of one calendar year on the timeline. It comes from integer division of the image
    /// width by the year count, so the fraction is dropped. For example, a 507-pixel image over 4
    /// years gives 126.
    /// </summary>
    private float pixelsPerYear;

    /// <summary>
    /// Half the image height. Data lines and selection boxes run from y = 2 down to this value,
    /// year ticks and labels sit below it, and only clicks above it start a drag.
    /// </summary>
    private int barHeight;

    private System.Drawing.Color[] colorScale;

    /// <summary>
    /// Largest rainfall from QueryMaxRainfall. Its natural log is kept alongside it as the top of
    /// the logarithmic colour bins.
    /// </summary>
    private double maxRainfall;

    private double logMaxRainfall;

    private bool isDragging;

    /// <summary>
    /// Becomes true only once a drag has drawn its rubber band. A press-and-release without
    /// movement therefore leaves the dates untouched.
    /// </summary>
    private bool dragMoved;

    private System.Drawing.Point dragStart;

    private int yearCount;

    /// <summary>
    /// Set to true in the constructor. This makes GetColorIndex bin values on a logarithmic scale.
    /// </summary>
    private bool hasTimeArray;

    /// <summary>
    /// Set only by btnOK_Click. FormDatePicker_FormClosing turns it into DialogResult.OK.
    /// </summary>
    private bool isPlaying;

    private System.ComponentModel.IContainer components;

    private DropButtonDateTimePicker datEnd;

    private DropButtonDateTimePicker datStart;

    private System.Windows.Forms.Label label19;

    private System.Windows.Forms.Label label1;

    private Nevron.UI.WinForm.Controls.NButton btnOK;

    private Nevron.UI.WinForm.Controls.NButton btnCancel;

    private System.Windows.Forms.Label label2;

    private ComboBoxWithDefaultText cmbEvents;

    private System.Windows.Forms.PictureBox picArea;

    private StyledToolbar barOptions;

    private Nevron.UI.WinForm.Controls.NCommand optionsPopupCommand;

    private Nevron.UI.WinForm.Controls.NCommand pageCommandOne;

    private System.Windows.Forms.Label lblText;

    private Nevron.UI.WinForm.Controls.NButton btnBatch;

    private Nevron.UI.WinForm.Controls.NCheckBox chkAuto;

    internal bool PendingChange()
    {
        return pendingChange;
    }

    /// <summary>
    /// Stores the owner, sets localized texts on the controls, and widens the batch button when its
    /// localized text plus 8 pixels of padding would not fit.
    /// </summary>
    public FormDatePicker(FormMain owner)
    {
        this.Owner = owner;
        formMain = owner;
        pendingChange = false;
        InitializeComponent();
        label19.Text = Localizer2.GetLocalizedString("7873") + AppConstants.ColonSeparator();
        label1.Text = Localizer2.GetLocalizedString("7872") + AppConstants.ColonSeparator();
        btnOK.Text = Localizer2.GetLocalizedString("4");
        btnCancel.Text = Localizer2.GetLocalizedString("3");
        label2.Text = Localizer2.GetLocalizedString("4724") + AppConstants.ColonSeparator();
        btnBatch.Text = Localizer2.GetLocalizedString("7310");
        chkAuto.Text = Localizer2.GetLocalizedString("7359");

        this.Text = Localizer2.GetLocalizedString("7360");
        optionsPopupCommand.Properties.TooltipText = Localizer2.GetLocalizedString("7356");
        pageCommandOne.Properties.TooltipText = Localizer2.GetLocalizedString("7357");
        hasTimeArray = true;
        FormMain.ApplyButtonTheme(this);
        label1.SendToBack();
        int width = AppHelpers.MeasureTextWidth(btnBatch.Text, btnBatch.Font) + 8;
        if (width > btnBatch.Width)
        {
            btnBatch.Width = width;
        }
    }

    /// <summary>
    /// Runs with suppressEvents set, so filling the combo and setting the pickers does not count as
    /// a user change or clear the event selection.
    /// </summary>
    private void FormDatePicker_Load(object sender, System.EventArgs e)
    {
        suppressEvents = true;
        formMain.radarDataManager.LoadEvents();
        AppHelpers.ResizeCheckBoxToText(chkAuto);
        this.Text = this.Text + ": " + formMain.radarDataManager.AnimateProduct;
        Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
        base.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
        // The three preset entries go first and sorting is turned off, so indices 0, 1 and 2 stay
        // tied to TRefresh.Hour3, Hour24 and Hour48. Saved events follow in the manager's order.
        cmbEvents.ListProperties.Sorted = false;
        cmbEvents.Items.Add(Localizer2.GetLocalizedString("7361"));
        cmbEvents.Items.Add(Localizer2.GetLocalizedString("7362"));
        cmbEvents.Items.Add(Localizer2.GetLocalizedString("7363"));
        int i;
        string selectedName = null;
        for (i = 0; i < formMain.radarDataManager.Events.Count; i++)
        {
            cmbEvents.Items.Add(formMain.radarDataManager.Events[i].FileName);
            // A saved event matches only when both its start and end equal the manager's current
            // dates. If several match, the last one wins.
            if (formMain.radarDataManager.Events[i].StartTime == formMain.radarDataManager.StartDate && formMain.radarDataManager.Events[i].EndTime == formMain.radarDataManager.EndDate)
            {
                selectedName = formMain.radarDataManager.Events[i].FileName;
            }
        }
        UpdateBatchButton();
        datEnd.Value = formMain.radarDataManager.EndDate;
        datStart.Value = formMain.radarDataManager.StartDate;
        datEnd.Palette.Scheme = Nevron.UI.WinForm.Controls.ColorScheme.Normal;
        datStart.Palette.Scheme = Nevron.UI.WinForm.Controls.ColorScheme.Normal;
        // Hooked only after the initial values are set, so loading does not clear the selection.
        // After this, any date edit deselects the event, since the dates no longer belong to it.
        datEnd.ValueChanged += new System.EventHandler(datStart_ValueChanged);
        datStart.ValueChanged += new System.EventHandler(datStart_ValueChanged);
        AppHelpers.ResizeCheckAndRadioButtons(this);
        lblText.Location = new System.Drawing.Point(chkAuto.Location.X + chkAuto.Width + 6, lblText.Location.Y);
        if (formMain.radarDataManager.RefreshType == FormDatePicker.TRefresh.Hour3)
        {
            cmbEvents.SelectedIndex = 0;
        }
        else if (formMain.radarDataManager.RefreshType == FormDatePicker.TRefresh.Hour24)
        {
            cmbEvents.SelectedIndex = 1;
        }
        else if (formMain.radarDataManager.RefreshType == FormDatePicker.TRefresh.Hour48)
        {
            cmbEvents.SelectedIndex = 2;
        }
        else
        {
            // For a custom range, the list selects the saved event whose range matched the current
            // dates, if one was found.
            cmbEvents.SelectMatchingItem(selectedName);
        }
        chkAuto.Checked = formMain.radarDataManager.AutoRefresh;
        // Auto refresh is offered only for the presets. Custom ranges open with the box disabled.
        chkAuto.Enabled = (formMain.radarDataManager.RefreshType != FormDatePicker.TRefresh.Custom);
        // Hooked after Checked is assigned, so only user toggles mark a pending change.
        chkAuto.CheckedChanged += new System.EventHandler(cmbEvents_SelectedIndexChanged);
        suppressEvents = false;
    }

    /// <summary>
    /// Attached to both pickers in FormDatePicker_Load. Hand-edited dates clear the event
    /// selection, which re-enters cmbEvents_SelectedIndexChanged with index -1.
    /// </summary>
    private void datStart_ValueChanged(object sender, System.EventArgs e)
    {
        if (!suppressEvents)
        {
            cmbEvents.SelectedIndex = -1;
        }
    }

    /// <summary>
    /// Expects the import table's first column to hold DateTime values in ascending order and the
    /// second to hold rainfall. The first and last rows fix the span of years shown. Any failure is
    /// written to the console, and an empty or missing table leaves the arrays unset and nothing
    /// drawn.
    /// </summary>
    private void FormDatePicker_Shown(object sender, System.EventArgs e)
    {
        colorScale = CreateColorScale();
        try
        {
            base.Refresh();
            RainfallDataHelper.GetImportTable(out System.Data.DataTable dataTable, out string tableName);
            if (dataTable != null && dataTable.Rows.Count >= 1)
            {
                System.DateTime firstTime = (System.DateTime)dataTable.Rows[0].ItemArray.GetValue(0);
                System.DateTime lastTime = (System.DateTime)dataTable.Rows[dataTable.Rows.Count - 1].ItemArray.GetValue(0);
                int firstYear = firstTime.Year;
                // One past the last year, so the timeline covers the whole final year. A
                // single-year table still gives a year count of 1.
                int endYear = lastTime.Year + 1;
                maxRainfall = FormDatePicker.QueryMaxRainfall(formMain.radarDataManager, tableName);
                logMaxRainfall = System.Math.Log(maxRainfall);
                System.Drawing.Image image = new System.Drawing.Bitmap(picArea.Width, picArea.Height);
                picArea.BackgroundImage = image;
                picArea.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
                int years = endYear - firstYear;
                yearCount = years;
                pixelsPerYear = image.Width / years;
                float halfHeight = (float)(image.Height / 2);
                barHeight = (int)halfHeight;
                System.DateTime yearStart = new System.DateTime(firstTime.Year, 1, 1, 0, 0, 0);
                timeArray = new System.DateTime[dataTable.Rows.Count];
                rainfallValues = new double[dataTable.Rows.Count];
                peakRowIndex = new int[image.Width];
                hasData = new bool[image.Width];
                peakValues = new double[image.Width];
                for (int j = 0; j < peakValues.Length; j++)
                {
                    peakValues[j] = -1.0;
                }
                for (int j = 0; j < dataTable.Rows.Count; j++)
                {
                    System.DateTime time = (System.DateTime)dataTable.Rows[j].ItemArray.GetValue(0);
                    if (time.Year != yearStart.Year)
                    {
                        yearStart = new System.DateTime(time.Year, 1, 1, 0, 0, 0);
                    }
                    System.TimeSpan offset = time - yearStart;
                    // Column = 1 + yearIndex × pixelsPerYear + minutesIntoYear × pixelsPerYear /
                    // 525600. For example, with 126 pixels per year, noon on July 2 of the second
                    // year is 262800 minutes in, which gives 1 + 126 + 63 = 190.
                    int column = (int)(1f + (float)(time.Year - firstTime.Year) * pixelsPerYear + (float)offset.TotalMinutes * pixelsPerYear / 525600f);
                    double value = System.Math.Round((double)System.Convert.ToSingle(dataTable.Rows[j].ItemArray.GetValue(1)), 2);
                    timeArray[j] = time;
                    rainfallValues[j] = value;
                    // Rows whose column falls outside the image are still kept in timeArray and
                    // rainfallValues but get no bar.
                    if (column >= 0 && column < peakValues.Length && value > peakValues[column])
                    {
                        hasData[column] = true;
                        peakValues[column] = value;
                        peakRowIndex[column] = j;
                    }
                }
                this.DrawSelection();
            }
        }
        catch (System.Exception ex)
        {
            System.Console.Write(ex.ToString());
        }
    }

    private void optionsPopupCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        try
        {
            // Whole hours between the pickers, with any fractional hour dropped.
            int hours = (int)(datEnd.Value - datStart.Value).TotalHours;
            // The default name is the start date in yyyy.MM.dd form, then the culture's
            // month-day-year form, then the duration. For example, a 30-hour range starting on 5
            // March 2020 reads "2020.03.05 (Mar 05, 2020 - 30 h duration)" in an English culture.
            string eventName = string.Format("{0} ({1} - {2} h duration)", datStart.Value.ToString("yyyy.MM.dd"), datStart.Value.ToString("MMM dd, yyyy"), hours);
            FormInput formInput = new FormInput(formMain, Localizer2.GetLocalizedString("7364"), Localizer2.GetLocalizedString("22"))
            {
                string_0 = eventName,
                bool_1 = true
            };
            System.Windows.Forms.DialogResult dialogResult = formInput.ShowDialog();
            // string_0 is read back after the dialog closes, so the name the user typed replaces
            // the default.
            eventName = formInput.string_0;
            formInput.Dispose();
            if (dialogResult != System.Windows.Forms.DialogResult.Cancel)
            {
                RadarDataManager.ImportedSeries series = new RadarDataManager.ImportedSeries(eventName, datStart.Value, datEnd.Value);
                // The combo entry is added, selected and saved only when the manager reports
                // success. Selecting it fires cmbEvents_SelectedIndexChanged, which marks a
                // pending change and disables auto refresh.
                if (formMain.radarDataManager.AddOrReplaceEvent(series))
                {
                    cmbEvents.Items.Add(series.FileName);
                    cmbEvents.SelectedIndex = cmbEvents.Items.Count - 1;
                    formMain.radarDataManager.SaveEvents();
                }
            }
            // Called after every save attempt, because the batch button depends on whether any
            // events exist.
            this.UpdateBatchButton();
        }
        catch (System.Exception ex)
        {
            FormMessage.ShowTextWithIcon(AppHelpers.GetExceptionDetails(ex), System.Windows.Forms.MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Deletes the saved event named by the combo text. Preset names are passed to RemoveEvent too,
    /// and nothing changes unless it returns true.
    /// </summary>
    private void pageCommandOne_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        try
        {
            string eventName = cmbEvents.Text;
            int index = cmbEvents.SelectedIndex;
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }
            if (formMain.radarDataManager.RemoveEvent(eventName))
            {
                // The list is changed under suppressEvents and then the handler is called once by
                // hand. For example, deleting the item at index 4 selects index 3, and index 0
                // falls back to the first remaining item.
                suppressEvents = true;
                cmbEvents.Items.Remove(eventName);
                cmbEvents.SelectedIndex = -1;
                if (index > 0)
                {
                    index--;
                    cmbEvents.SelectedIndex = index;
                }
                else if (cmbEvents.Items.Count > 0)
                {
                    cmbEvents.SelectedIndex = 0;
                }
                suppressEvents = false;
                if (cmbEvents.SelectedIndex >= 0)
                {
                    // The combo is passed as sender so the handler takes its event branch and
                    // loads the new entry's dates into the pickers.
                    this.cmbEvents_SelectedIndexChanged(cmbEvents, null);
                }
                else
                {
                    // With nothing selected the handler is not run, but the manager's range may
                    // have been the deleted event, so a pending change is still recorded.
                    pendingChange = true;
                }
                formMain.radarDataManager.SaveEvents();
                this.UpdateBatchButton();
            }
        }
        catch (System.Exception ex)
        {
            FormMessage.ShowTextWithIcon(AppHelpers.GetExceptionDetails(ex), System.Windows.Forms.MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Shared by the combo, both pickers and the auto checkbox. Only the combo as sender gets
    /// preset or event handling, and every other sender just marks the change and redraws.
    /// </summary>
    internal void cmbEvents_SelectedIndexChanged(object sender, System.EventArgs e)
    {
        try
        {
            if (!suppressEvents)
            {
                pendingChange = true;
                if (sender is ComboBoxWithDefaultText)
                {
                    // Presets carry no fixed dates, so the pickers and the drawing stay as they
                    // are and only auto refresh is re-enabled.
                    if (cmbEvents.SelectedIndex >= 0 && cmbEvents.SelectedIndex < 3)
                    {
                        chkAuto.Enabled = true;
                        return;
                    }
                    else
                    {
                        chkAuto.Enabled = false;
                        RadarDataManager.ImportedSeries series = formMain.radarDataManager.FindEvent(cmbEvents.Text);
                        if (series != null)
                        {
                            // suppressEvents keeps the picker updates from clearing the event
                            // selection through datStart_ValueChanged.
                            suppressEvents = true;
                            datStart.Value = series.StartTime;
                            datEnd.Value = series.EndTime;
                            suppressEvents = false;
                        }
                        else if (cmbEvents.SelectedIndex != -1)
                        {
                            // An entry the manager no longer knows is deselected. This re-enters
                            // the handler with index -1.
                            cmbEvents.SelectedIndex = -1;
                        }
                    }
                }
                this.DrawSelection();
            }
        }
        catch (System.Exception ex)
        {
            System.Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Copies the dialog state to the radar data manager, then asks it to refresh the project.
    /// </summary>
    private void ApplySelection()
    {
        System.DateTime start = System.DateTime.SpecifyKind(datStart.Value, System.DateTimeKind.Local);
        formMain.radarDataManager.EndDate = System.DateTime.SpecifyKind(datEnd.Value, System.DateTimeKind.Local);
        // The start time is truncated to the whole minute and both dates are marked Local, while
        // the end keeps its seconds.
        formMain.radarDataManager.StartDate = new System.DateTime(start.Year, start.Month, start.Day, start.Hour, start.Minute, 0);
        if (cmbEvents.SelectedIndex == 0)
        {
            formMain.radarDataManager.RefreshType = FormDatePicker.TRefresh.Hour3;
        }
        else if (cmbEvents.SelectedIndex == 1)
        {
            formMain.radarDataManager.RefreshType = FormDatePicker.TRefresh.Hour24;
        }
        else if (cmbEvents.SelectedIndex == 2)
        {
            formMain.radarDataManager.RefreshType = FormDatePicker.TRefresh.Hour48;
        }
        else
        {
            formMain.radarDataManager.RefreshType = FormDatePicker.TRefresh.Custom;
        }
        // Auto refresh is stored only while the checkbox is enabled, which holds only for the
        // presets. A custom range always saves it as off.
        formMain.radarDataManager.AutoRefresh = (chkAuto.Enabled && chkAuto.Checked);
        formMain.radarDataManager.RequestProjectRefresh();
    }

    private void btnOK_Click(object sender, System.EventArgs e)
    {
        if (pendingChange)
        {
            this.ApplySelection();
        }
        isPlaying = true;
        this.Close();
    }

    /// <summary>
    /// Returns 100.0 unless a value can be read. That default also covers a null manager, a failed
    /// connection, no rows, a null result and any exception.
    /// </summary>
    public static double QueryMaxRainfall(RadarDataManager manager, string tableName)
    {
        double result = 100.0;
        if (manager == null)
        {
            return result;
        }
        try
        {
            System.Data.OleDb.OleDbConnection oleDbConnection = FormImport.OpenDatabase(manager.ConnectionString);
            if (oleDbConnection == null)
            {
                return result;
            }
            // Each closing bracket is doubled so the name stays inside its bracketed identifier in
            // the query text.
            string safeTableName = (tableName ?? string.Empty).Replace("]", "]]");
            using (System.Data.OleDb.OleDbCommand oleDbCommand = new System.Data.OleDb.OleDbCommand(string.Format("Select MAX([{1}]) from [{0}]", safeTableName, "MaxRainfall"), oleDbConnection))
            {
                System.Data.OleDb.OleDbDataReader oleDbDataReader = oleDbCommand.ExecuteReader();
                if (oleDbDataReader.Read())
                {
                    object value = oleDbDataReader.GetValue(0);
                    if (value != null && !System.Convert.IsDBNull(value))
                    {
                        result = System.Convert.ToDouble(value);
                    }
                }
                oleDbDataReader.Close();
            }
            oleDbConnection.Close();
        }
        catch (System.Exception ex)
        {
            System.Console.Write(ex.ToString());
        }
        return result;
    }

    /// <summary>
    /// Builds ten colours that run from white towards blue. Each step takes 25 from red and green
    /// while blue stays at 255: index 0 is 255,255,255 and index 8 is 55,55,255. The last slot is
    /// then replaced by pure blue.
    /// </summary>
    private System.Drawing.Color[] CreateColorScale()
    {
        int steps = 10;
        System.Drawing.Color startColor = System.Drawing.Color.White;
        System.Drawing.Color lastColor = System.Drawing.Color.Blue;
        System.Drawing.Color[] colors = new System.Drawing.Color[10];
        int blue = 255;
        for (int i = 0; i < steps; i++)
        {
            int red = startColor.R - 25 * i;
            int green = startColor.G - 25 * i;
            colors[i] = System.Drawing.Color.FromArgb(red, green, blue);
        }
        colors[steps - 1] = lastColor;
        return colors;
    }

    /// <summary>
    /// Divides the range into ten equal bins, on the natural-log scale while hasTimeArray is set.
    /// For example, with a maximum of 100 the log top is about 4.605, so each bin is about 0.46
    /// wide. A peak of 20 has a log of about 3.0, which falls in bin 6.
    /// </summary>
    private int GetColorIndex(double value)
    {
        int steps = 10;
        double step;
        if (hasTimeArray)
        {
            step = logMaxRainfall / (double)steps;
            value = System.Math.Log(value);
        }
        else
        {
            step = maxRainfall / (double)steps;
        }
        // A value whose log is zero or below, meaning rainfall of 1 or less, maps to the lightest
        // colour.
        if (value <= 0.0)
        {
            return 0;
        }
        for (int i = 0; i < steps; i++)
        {
            if (value > (double)i * step && value < (double)(i + 1) * step)
            {
                return i;
            }
        }
        // Values above the top bin, including peaks over the queried maximum, get the last,
        // darkest colour.
        return steps - 1;
    }

    /// <summary>
    /// While dragging, redraws the timeline and outlines the span from dragStart.X to the cursor.
    /// Otherwise, over the bar, it shows the peak time and rainfall of the hovered column through a
    /// localized format string.
    /// </summary>
    private void picArea_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
    {
        try
        {
            if (isDragging)
            {
                DrawTimeline();
                if (picArea.BackgroundImage != null)
                {
                    System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(picArea.BackgroundImage);
                    System.Drawing.Pen pen = new System.Drawing.Pen(Nevron.UI.WinForm.Controls.NUIManager.Palette.Border, 1f);
                    int x = dragStart.X;
                    int bottom = barHeight;
                    graphics.DrawLine(pen, x, 2, e.X, 2);
                    graphics.DrawLine(pen, e.X, 2, e.X, bottom);
                    graphics.DrawLine(pen, e.X, bottom, x, bottom);
                    graphics.DrawLine(pen, x, bottom, x, 2);
                    pen.Dispose();
                    graphics.Dispose();
                    picArea.Refresh();
                    dragMoved = true;
                }
            }
            else
            {
                if (e.Y < barHeight)
                {
                    // Subtracts the 1-pixel offset that the column formula in FormDatePicker_Shown
                    // adds.
                    int column = e.X - 1;
                    if (column >= 0 && column < hasData.Length)
                    {
                        if (hasData[column])
                        {
                            lblText.Text = string.Format(Localizer2.GetLocalizedString("7365"), timeArray[peakRowIndex[column]], rainfallValues[peakRowIndex[column]]);
                        }
                        else
                        {
                            lblText.Text = string.Empty;
                        }
                    }
                    else
                    {
                        lblText.Text = string.Empty;
                    }
                    return;
                }
                lblText.Text = string.Empty;
            }
        }
        catch (System.Exception ex)
        {
            System.Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// A drag starts only with the left button pressed inside the bar area. Any other press ends a
    /// drag state.
    /// </summary>
    private void picArea_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
    {
        if (e.Y < barHeight && e.Button == System.Windows.Forms.MouseButtons.Left)
        {
            isDragging = true;
            dragStart = new System.Drawing.Point(e.X, e.Y);
            return;
        }
        isDragging = false;
    }

    /// <summary>
    /// Converts both drag ends to dates and puts the earlier one in the start picker. Setting the
    /// pickers fires their handlers, which mark a pending change, clear the event selection and
    /// redraw the red selection.
    /// </summary>
    private void picArea_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
    {
        isDragging = false;
        if (e.Button == System.Windows.Forms.MouseButtons.Left && dragMoved)
        {
            dragMoved = false;
            DrawTimeline();
            System.DateTime firstDate = PointToDate(dragStart);
            System.DateTime secondDate = PointToDate(new System.Drawing.Point(e.X, e.Y));
            if (firstDate > secondDate)
            {
                datEnd.Value = firstDate;
                datStart.Value = secondDate;
                return;
            }
            datEnd.Value = secondDate;
            datStart.Value = firstDate;
        }
    }

    /// <summary>
    /// Inverts the column formula. It finds the year slot [left, right) that contains x, then turns
    /// the pixel offset into minutes. For example, with 126 pixels per year, x = 190 lies in slot 1
    /// starting at 127, and 63 pixels give 262800 minutes, about 182.5 days after January 1 of the
    /// second year.
    /// </summary>
    private System.DateTime PointToDate(System.Drawing.Point point)
    {
        System.DateTime firstTime = timeArray[0];
        System.DateTime lastTime = timeArray[timeArray.Length - 1];
        System.DateTime result;
        for (int i = 0; i < yearCount; i++)
        {
            float left = 1f + (float)i * pixelsPerYear;
            float right = 1f + (float)(i + 1) * pixelsPerYear;
            if (left <= (float)point.X && right > (float)point.X)
            {
                float minutes = (float)((float)point.X - left) * 525600f / pixelsPerYear;
                result = new System.DateTime(firstTime.Year + i, 1, 1, 0, 0, 0);
                return result.AddMinutes((double)minutes);
            }
        }
        // Points left of the image clamp to the first sample time. Any other point outside the
        // slots clamps to the last sample time.
        if (point.X < 0)
        {
            return firstTime;
        }
        return lastTime;
    }

    /// <summary>
    /// Replaces the background bitmap with a fresh one and disposes the old one only after the
    /// swap. Any rubber band or selection drawn earlier is therefore gone.
    /// </summary>
    private void DrawTimeline()
    {
        System.Drawing.Font font = new System.Drawing.Font("Arial", 8f);
        System.Drawing.SolidBrush solidBrush = new System.Drawing.SolidBrush(Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlText);
        System.Drawing.Pen pen = new System.Drawing.Pen(Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlBorder);
        System.Drawing.Image oldImage = picArea.BackgroundImage;
        System.Drawing.Image image = new System.Drawing.Bitmap(picArea.Width, picArea.Height);
        picArea.BackgroundImage = image;
        if (oldImage != null)
        {
            oldImage.Dispose();
        }
        System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(image);
        graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
        graphics.DrawRectangle(pen, 1, 1, image.Width - 2, barHeight);
        System.DateTime firstTime = timeArray[0];
        float labelTop = (float)(barHeight + 5);
        float nextFreeX = 0f;
        for (int i = 0; i < yearCount; i++)
        {
            string text = (firstTime.Year + i).ToString() ?? "";
            int textWidth = (int)graphics.MeasureString(text, font).Width;
            // Centres the year label inside its slot.
            float x = 1f + (float)i * pixelsPerYear + (pixelsPerYear - (float)textWidth) / 2f;
            System.Drawing.PointF point = new System.Drawing.PointF(x, labelTop);
            // A label is drawn only when it starts past the previous label's end plus 3 pixels, so
            // narrow slots skip labels. Labelled years get a 4-pixel tick and unlabelled years a
            // 2-pixel tick.
            if (x > nextFreeX)
            {
                graphics.DrawString(text, font, solidBrush, point);
                nextFreeX = x + (float)textWidth + 3f;
                x = 1f + (float)i * pixelsPerYear;
                point = new System.Drawing.PointF(x, (float)(barHeight + 1));
                System.Drawing.PointF point2 = new System.Drawing.PointF(x, (float)(barHeight + 5));
                graphics.DrawLine(pen, point, point2);
            }
            else
            {
                x = 1f + (float)i * pixelsPerYear;
                point = new System.Drawing.PointF(x, (float)(barHeight + 1));
                System.Drawing.PointF point2 = new System.Drawing.PointF(x, (float)(barHeight + 3));
                graphics.DrawLine(pen, point, point2);
            }
        }
        // Closing tick at the right edge of the image.
        float lineX = (float)(image.Width - 1);
        System.Drawing.PointF point3 = new System.Drawing.PointF(lineX, (float)(barHeight + 1));
        System.Drawing.PointF point4 = new System.Drawing.PointF(lineX, (float)(barHeight + 5));
        graphics.DrawLine(pen, point3, point4);
        // One vertical line per pixel column with data, coloured by that column's peak through
        // GetColorIndex.
        for (int i = 0; i < hasData.Length; i++)
        {
            if (hasData[i])
            {
                lineX = (float)(1 + i);
                int colorIndex = GetColorIndex(peakValues[i]);
                pen.Color = colorScale[colorIndex];
                point3 = new System.Drawing.PointF(lineX, 2f);
                point4 = new System.Drawing.PointF(lineX, (float)barHeight);
                graphics.DrawLine(pen, point3, point4);
            }
        }
        font.Dispose();
        solidBrush.Dispose();
        pen.Dispose();
        graphics.Dispose();
    }

    /// <summary>
    /// Redraws the timeline and boxes the picker range in red. timeArray must be set, so the import
    /// table must already have been read.
    /// </summary>
    private void DrawSelection()
    {
        System.DateTime firstTime = timeArray[0];
        DrawTimeline();
        if (picArea.BackgroundImage == null)
        {
            return;
        }
        System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(picArea.BackgroundImage);
        System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.Red, 1f);
        float top = 2f;
        float bottom = (float)barHeight;
        float endX;
        float startX = endX = 0f;
        for (int i = 0; i < yearCount; i++)
        {
            System.DateTime yearStart = new System.DateTime(firstTime.Year + i, 1, 1, 0, 0, 0);
            // The loop stops at the first year whose January 1 is not after the date. For any date
            // inside the span that is the first year, so x comes from total minutes since that
            // first January 1. A date before the span leaves x at 0.
            if (datStart.Value >= yearStart)
            {
                System.TimeSpan offset = datStart.Value - yearStart;
                startX = 1f + (float)(yearStart.Year - firstTime.Year) * pixelsPerYear + (float)offset.TotalMinutes * pixelsPerYear / 525600f;
                break;
            }
        }
        for (int i = 0; i < yearCount; i++)
        {
            System.DateTime yearStart = new System.DateTime(firstTime.Year + i, 1, 1, 0, 0, 0);
            if (datEnd.Value >= yearStart)
            {
                System.TimeSpan offset = datEnd.Value - yearStart;
                endX = 1f + (float)(yearStart.Year - firstTime.Year) * pixelsPerYear + (float)offset.TotalMinutes * pixelsPerYear / 525600f;
                break;
            }
        }
        graphics.DrawLine(pen, startX, top, endX, top);
        graphics.DrawLine(pen, endX, top, endX, bottom);
        graphics.DrawLine(pen, startX, bottom, endX, bottom);
        graphics.DrawLine(pen, startX, top, startX, bottom);
        pen.Dispose();
        graphics.Dispose();
        picArea.Refresh();
    }

    /// <summary>
    /// Only the OK path reports DialogResult.OK. Cancel gets its result from the button's
    /// DialogResult.
    /// </summary>
    private void FormDatePicker_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
    {
        if (isPlaying)
        {
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }
    }

    private void btnBatch_Click(object sender, System.EventArgs e)
    {
        FormBatchRun formBatchRun = new FormBatchRun(formMain);
        formBatchRun.ShowDialog();
        formBatchRun.Dispose();
    }

    /// <summary>
    /// The batch button is shown only for the DHGL radar type. It is enabled only when the source
    /// index is between 0 and 5 and at least one saved event exists.
    /// </summary>
    private void UpdateBatchButton()
    {
        if (formMain.radarDataManager.RadarType != RadarDataManager.TRadarType.DHGL)
        {
            btnBatch.Visible = false;
            return;
        }
        int sourceIndex = formMain.radarDataManager.GetSourceIndex();
        if (sourceIndex < 6 && sourceIndex >= 0)
        {
            btnBatch.Enabled = (formMain.radarDataManager.Events.Count > 0);
            return;
        }
        btnBatch.Enabled = false;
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
    /// Designer layout. Both pickers and the event list send their change events to
    /// cmbEvents_SelectedIndexChanged, and the list's Sorted setting is turned off again in
    /// FormDatePicker_Load.
    /// </summary>
    private void InitializeComponent()
    {
        this.datEnd = new DropButtonDateTimePicker();
        this.datStart = new DropButtonDateTimePicker();
        this.label19 = new System.Windows.Forms.Label();
        this.label1 = new System.Windows.Forms.Label();
        this.btnOK = new Nevron.UI.WinForm.Controls.NButton();
        this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
        this.label2 = new System.Windows.Forms.Label();
        this.cmbEvents = new ComboBoxWithDefaultText();
        this.picArea = new System.Windows.Forms.PictureBox();
        this.barOptions = new StyledToolbar();
        this.optionsPopupCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.pageCommandOne = new Nevron.UI.WinForm.Controls.NCommand();
        this.lblText = new System.Windows.Forms.Label();
        this.btnBatch = new Nevron.UI.WinForm.Controls.NButton();
        this.chkAuto = new Nevron.UI.WinForm.Controls.NCheckBox();
        ((System.ComponentModel.ISupportInitialize)(this.picArea)).BeginInit();
        base.SuspendLayout();
        this.datEnd.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
        this.datEnd.CalendarForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        this.datEnd.CalendarMonthBackground = System.Drawing.Color.FromArgb(235, 235, 235);
        this.datEnd.CalendarTitleBackColor = System.Drawing.Color.FromArgb(76, 76, 76);
        this.datEnd.CalendarTitleForeColor = System.Drawing.Color.FromArgb(242, 242, 242);
        this.datEnd.CalendarTrailingForeColor = System.Drawing.Color.FromArgb(127, 127, 127);
        this.datEnd.CustomFormat = "MMM dd, yyyy hh:mm tt";
        this.datEnd.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        this.datEnd.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
        this.datEnd.Location = new System.Drawing.Point(318, 68);
        this.datEnd.Name = "datEnd";
        this.datEnd.Size = new System.Drawing.Size(159, 21);
        this.datEnd.TabIndex = 3;
        this.datEnd.ValueChanged += new System.EventHandler(this.cmbEvents_SelectedIndexChanged);
        this.datStart.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
        this.datStart.CalendarForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        this.datStart.CalendarMonthBackground = System.Drawing.Color.FromArgb(235, 235, 235);
        this.datStart.CalendarTitleBackColor = System.Drawing.Color.FromArgb(76, 76, 76);
        this.datStart.CalendarTitleForeColor = System.Drawing.Color.FromArgb(242, 242, 242);
        this.datStart.CalendarTrailingForeColor = System.Drawing.Color.FromArgb(127, 127, 127);
        this.datStart.CustomFormat = "MMM dd, yyyy hh:mm tt";
        this.datStart.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        this.datStart.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
        this.datStart.Location = new System.Drawing.Point(87, 69);
        this.datStart.Name = "datStart";
        this.datStart.Size = new System.Drawing.Size(159, 21);
        this.datStart.TabIndex = 2;
        this.datStart.ValueChanged += new System.EventHandler(this.cmbEvents_SelectedIndexChanged);
        this.label19.AutoSize = true;
        this.label19.Location = new System.Drawing.Point(259, 71);
        this.label19.Name = "label19";
        this.label19.Size = new System.Drawing.Size(53, 13);
        this.label19.TabIndex = 87;
        this.label19.Text = "End date:";
        this.label1.AutoSize = true;
        this.label1.Location = new System.Drawing.Point(25, 72);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(56, 13);
        this.label1.TabIndex = 90;
        this.label1.Text = "Start date:";
        this.btnOK.Location = new System.Drawing.Point(392, 191);
        this.btnOK.Name = "btnOK";
        this.btnOK.Size = new System.Drawing.Size(75, 23);
        this.btnOK.TabIndex = 6;
        this.btnOK.Text = "&OK";
        this.btnOK.UseVisualStyleBackColor = false;
        this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(473, 191);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(75, 23);
        this.btnCancel.TabIndex = 7;
        this.btnCancel.Text = "&Cancel";
        this.btnCancel.UseVisualStyleBackColor = false;
        this.label2.AutoSize = true;
        this.label2.Location = new System.Drawing.Point(25, 34);
        this.label2.Name = "label2";
        this.label2.Size = new System.Drawing.Size(38, 13);
        this.label2.TabIndex = 115;
        this.label2.Text = "Event:";
        this.cmbEvents.ListProperties.ColumnOnLeft = false;
        this.cmbEvents.ListProperties.Sorted = true;
        this.cmbEvents.Location = new System.Drawing.Point(87, 31);
        this.cmbEvents.Name = "cmbEvents";
        this.cmbEvents.Size = new System.Drawing.Size(390, 22);
        this.cmbEvents.TabIndex = 1;
        this.cmbEvents.SelectedIndexChanged += new System.EventHandler(this.cmbEvents_SelectedIndexChanged);
        this.picArea.Location = new System.Drawing.Point(28, 105);
        this.picArea.Name = "picArea";
        this.picArea.Size = new System.Drawing.Size(507, 46);
        this.picArea.TabIndex = 117;
        this.picArea.TabStop = false;
        this.picArea.MouseDown += new System.Windows.Forms.MouseEventHandler(this.picArea_MouseDown);
        this.picArea.MouseMove += new System.Windows.Forms.MouseEventHandler(this.picArea_MouseMove);
        this.picArea.MouseUp += new System.Windows.Forms.MouseEventHandler(this.picArea_MouseUp);
        this.barOptions.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[]
        {
            this.optionsPopupCommand,
            this.pageCommandOne
        });
        this.barOptions.HasGripper = false;
        this.barOptions.Location = new System.Drawing.Point(487, 29);
        this.barOptions.Name = "barOptions";
        this.barOptions.Size = new System.Drawing.Size(48, 26);
        this.barOptions.Text = "DHGL Options";
        this.optionsPopupCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_save;
        this.optionsPopupCommand.Properties.TooltipText = "Save event...";
        this.optionsPopupCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.optionsPopupCommand_Click);
        this.pageCommandOne.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_deleteShape;
        this.pageCommandOne.Properties.TooltipText = "Delete current event";
        this.pageCommandOne.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.pageCommandOne_Click);
        this.lblText.AutoSize = true;
        this.lblText.Location = new System.Drawing.Point(112, 170);
        this.lblText.Name = "lblText";
        this.lblText.Size = new System.Drawing.Size(0, 13);
        this.lblText.TabIndex = 118;
        this.btnBatch.Location = new System.Drawing.Point(28, 191);
        this.btnBatch.Name = "btnBatch";
        this.btnBatch.Size = new System.Drawing.Size(75, 23);
        this.btnBatch.TabIndex = 5;
        this.btnBatch.Text = "Batch run...";
        this.btnBatch.UseVisualStyleBackColor = false;
        this.btnBatch.Click += new System.EventHandler(this.btnBatch_Click);
        this.chkAuto.ButtonProperties.BorderOffset = 2;
        this.chkAuto.Location = new System.Drawing.Point(28, 161);
        this.chkAuto.Name = "chkAuto";
        this.chkAuto.Size = new System.Drawing.Size(292, 18);
        this.chkAuto.TabIndex = 4;
        this.chkAuto.Text = "Auto refresh";
        base.AcceptButton = this.btnOK;
        base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        base.CancelButton = this.btnCancel;
        base.ClientSize = new System.Drawing.Size(560, 226);
        base.Controls.Add(this.chkAuto);
        base.Controls.Add(this.btnBatch);
        base.Controls.Add(this.lblText);
        base.Controls.Add(this.barOptions);
        base.Controls.Add(this.picArea);
        base.Controls.Add(this.cmbEvents);
        base.Controls.Add(this.label2);
        base.Controls.Add(this.btnOK);
        base.Controls.Add(this.btnCancel);
        base.Controls.Add(this.label1);
        base.Controls.Add(this.datEnd);
        base.Controls.Add(this.datStart);
        base.Controls.Add(this.label19);
        base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
        base.MaximizeBox = false;
        base.MinimizeBox = false;
        base.Name = "FormDatePicker";
        base.ShowIcon = false;
        base.ShowInTaskbar = false;
        base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text = "Radar Rainfall Date Range";
        base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormDatePicker_FormClosing);
        base.Load += new System.EventHandler(this.FormDatePicker_Load);
        base.Shown += new System.EventHandler(this.FormDatePicker_Shown);
        ((System.ComponentModel.ISupportInitialize)(this.picArea)).EndInit();
        base.ResumeLayout(false);
        base.PerformLayout();
    }

    /// <summary>
    /// The three presets match combo indices 0, 1 and 2 in order. Custom covers any saved event or
    /// hand-picked range.
    /// </summary>
    internal enum TRefresh
    {
        Hour3,
        Hour24,
        Hour48,
        Custom
    }
}
