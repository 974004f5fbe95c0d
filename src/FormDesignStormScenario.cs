/*
 * Builds one SWMM scenario per design-storm time series, taken either from the series currently
 * graphed or from files the user picks. When the dialog is shown it reads its saved settings from
 * formMain.gclass1_0, loads any listed files, and fills the grid through a ScenarioGridBinder with
 * one row for each storm series found. Create and Run first check the inputs and write the
 * settings back. CreateScenarios then takes a snapshot of the project's options, rain gages,
 * timeseries and gage assignments, swaps in empty gage and timeseries lists, lets
 * gridBinder.ExecuteRows do the per-row work, and restores the whole snapshot in a finally block.
 * TryAddTimeSeries is exposed internally to install one storm as the only new gage and timeseries
 * and point every subcatchment and hydrograph at it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PCSWMM;
using System.Text;
using System.IO;
using System.Drawing;
using Nevron.UI.WinForm.Controls;
using Nevron.GraphicsCore;

/// <summary>
/// Holds the state that grid refresh and scenario creation share: stormSeries is rebuilt on every
/// refresh, and the validation and overwrite checks read it.
/// </summary>
public class FormDesignStormScenario : HelpAwareForm
{
    #region Private Variables

    /// <summary>
    /// Source of the project, the persisted settings (gclass1_0), the log and the runoff settings;
    /// set once in the constructor.
    /// </summary>
    private FormMain formMain = null;
    /// <summary>
    /// Parsed files from the lines of txtFile; LoadFiles clears it each time and keeps only files
    /// whose LoadContents returned true.
    /// </summary>
    private List<PCSWMM.FileType> loadedFiles = new List<PCSWMM.FileType>();
    /// <summary>
    /// Rebuilt by CollectStormSeries on each RefreshGrid; every entry becomes one grid row named
    /// through GetScenarioNameFormat.
    /// </summary>
    private List<PCSWMM.TimeSeriesType> stormSeries = new List<PCSWMM.TimeSeriesType>();
    /// <summary>
    /// Created in the Shown handler; the handlers that call RefreshGrid are attached only after
    /// that, so they never see it null.
    /// </summary>
    private ScenarioGridBinder gridBinder = null;

    /// <summary>
    /// The project's original Lists[2] and Lists[22], captured by CreateScenarios; ReplaceRaingages
    /// and ReplaceTimeseries rebuild the working lists from these, and CreateScenarios puts them
    /// back when it finishes.
    /// </summary>
    private Dictionary<string, PCSWMM.TObject> savedRaingages = null;
    private Dictionary<string, PCSWMM.TObject> savedTimeseries = null;

    private System.ComponentModel.IContainer components = null;
    private Label lblNotes;
    private Label lblResults;
    private Label lblDuration;
    private Label lblSrc;
    private Label lblDst;
    private CaptionTextBox txtDst;
    private StyledToolbar barDst;
    private NCommand optionsPopupCommand;
    private NRadioButton optGraph;
    private NRadioButton optFile;
    private NRadioButton optFixed;
    private NRadioButton optStorm;
    private ScrollableDataGridView grid;
    private StyledToolbar barFile;
    private NCommand pageCommandOne;
    private CaptionTextBox txtFile;
    private NButton btnCancel;
    private NButton btnCreate;
    private NButton btnRun;
    private CaptionTextBox txtFixed;
    private CaptionTextBox txtStorm;
    private Label lblHrs1;
    private Label lblHrs2;
    private Panel pnl;
    private Label lblAbbrPrefix;
    private CaptionTextBox txtAbbrPrefix;
    #endregion

    /// <summary>
    /// InitializeComponent must run before setText, which writes into the controls. AlignInputs
    /// runs after the radio buttons are resized because it reads their Bounds.
    /// </summary>
    public FormDesignStormScenario(FormMain mainForm)
    {
        HelpTopic = 193;
        formMain = mainForm;

        Owner = mainForm;
        InitializeComponent();
        setText();

        AppHelpers.ConfigureDialog(this, btnCreate, null, new Action<Form>(FormMain.ApplyButtonTheme));
        attachEventHandlers();

        AppHelpers.ResizeCheckAndRadioButtons(this);
        AppHelpers.ResizeCheckAndRadioButtons(pnl);

        AlignInputs();

        // The prefix box starts at whichever is further right: the end of its label or the left
        // edge of txtFixed.
        this.txtAbbrPrefix.Left = Math.Max(this.lblAbbrPrefix.Right, this.txtFixed.Location.X);

        LayoutHelpers.AlignRightOf(this.barDst, this.txtDst);
        LayoutHelpers.AlignRightOf(this.barFile, this.txtFile);
        this.txtFile.ScrollBars = ScrollBars.Both;

        NUIManager.ApplyPalette((Control)this);
        this.BackColor = NUIManager.Palette.Control;
    }

    /// <summary>
    /// Escape closes the dialog unless a grid cell is being edited; in that case the key goes to
    /// the base handler so the grid can cancel the edit.
    /// </summary>
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        if (keyData == Keys.Escape)
        {
            if (!grid.IsCurrentCellInEditMode)
            {
                this.Close();
                return true;
            }
        }

        return base.ProcessCmdKey(ref msg, keyData);
    }

    /// <summary>
    /// Finds one shared left edge for the input boxes: the larger right edge of optFixed and
    /// optStorm plus 6, but no less than optFile's right edge plus 6. Example: right edges 123, 203
    /// and 203 give x = 209.
    /// </summary>
    private void AlignInputs()
    {
        int x = optFixed.Bounds.Right;
        if (optStorm.Bounds.Right > x)
        {
            x = optStorm.Bounds.Right;
        }

        x += 6;
        if (x < optFile.Bounds.Right + 6) x = optFile.Bounds.Right + 6;

        if (x != txtFile.Location.X)
        {
            // Keeps txtFile's right edge fixed while its left edge moves; a right edge of 445 with
            // x = 209 gives a width of 236.
            txtFile.Width = txtFile.Bounds.Right - x;
            txtFile.Location = new Point(x, txtFile.Location.Y);
        }

        if (x != txtFixed.Location.X)
        {
            this.txtFixed.Location = new Point(x, this.txtFixed.Location.Y);
            this.txtStorm.Location = new Point(x, this.txtStorm.Location.Y);

            // The hour labels follow the storm box; with x = 209 and a width of 55 they land at
            // 270.
            x = x + this.txtStorm.Width + 6;
            this.lblHrs1.Location = new Point(x, this.lblHrs1.Location.Y);
            this.lblHrs2.Location = new Point(x, this.lblHrs2.Location.Y);
        }
    }

    #region ***** HelpAwareForm Overrides ***************************************

    /// <summary>
    /// The radio CheckedChanged and txtDst TextChanged handlers are deliberately not attached here;
    /// the Shown handler attaches them after the settings have been loaded.
    /// </summary>
    protected override void attachEventHandlers()
    {
        this.optionsPopupCommand.Click += this.optionsPopupCommand_Click;
        this.pageCommandOne.Click += this.pageCommandOne_Click;
        this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
        this.btnCreate.Click += new EventHandler(this.btnCreate_Click);
        this.btnRun.Click += new EventHandler(this.btnRun_Click);
        
        this.Shown += this.FormDesignStormScenario_Shown;

        // Both duration boxes accept integer keystrokes only.
        this.txtFixed.KeyPress += new KeyPressEventHandler(AppHelpers.HandleIntegerKeyPress);
        this.txtStorm.KeyPress += new KeyPressEventHandler(AppHelpers.HandleIntegerKeyPress);
    }

    protected override void setText()
    {
        this.lblNotes.Text = Localizer2.GetLocalizedString("8422");// "Create a scenario for each design storm, based on the currently open project.";

        this.lblDst.Text = Localizer2.GetLocalizedString("8423");// "Destination folder for new scenarios:";
        this.lblSrc.Text = Localizer2.GetLocalizedString("8424");// "Design storm source:";

        this.optGraph.Text = Localizer2.GetLocalizedString("8425");//"Currently graphed";
        this.optFile.Text = Localizer2.GetLocalizedString("8426");//"From file";

        this.lblDuration.Text = Localizer2.GetLocalizedString("1238");//"Simulation period:";
        this.optFixed.Text = Localizer2.GetLocalizedString("8427");//"Fixed at";
        optStorm.Text = Localizer2.GetLocalizedString("8420") + " +";//"Storm +";

        this.lblResults.Text = Localizer2.GetLocalizedString("1054") + ":";
        this.Text = Localizer2.GetLocalizedString("8428");
        this.btnRun.Text = Localizer2.GetLocalizedString("8429");
        this.btnCreate.Text = Localizer2.GetLocalizedString("598");
        this.btnCancel.Text = Localizer2.GetLocalizedString("32");

        lblHrs1.Text = lblHrs2.Text = Localizer2.GetLocalizedString("4296");//"hrs";
        this.lblAbbrPrefix.Text = Localizer2.GetLocalizedString("10072") + AppConstants.ColonSeparator();
    }
    #endregion

    #region ***** Event Handlers ***************************************
    /// <summary>
    /// The order matters. The binder must exist and LoadFiles must fill loadedFiles before anything
    /// can refresh the grid.
    /// </summary>
    private void FormDesignStormScenario_Shown(object sender, EventArgs e)
    {
        gridBinder = new ScenarioGridBinder(txtDst, txtAbbrPrefix, grid);
        gridBinder.SetupGrid();
        LoadSettings();
        LoadFiles();

        // Attached only now, so that LoadSettings setting the radios does not trigger refreshes
        // against an empty loadedFiles.
        this.optFile.CheckedChanged += new EventHandler(this.optFile_CheckedChanged);
        optStorm.CheckedChanged += new EventHandler(this.optStorm_CheckedChanged);
        optFixed.CheckedChanged += new EventHandler(this.optFixed_CheckedChanged);

        // Calling the handlers directly brings the enabled states in line with the radios that
        // LoadSettings set. The optFile call also triggers the first grid fill.
        this.optFixed_CheckedChanged(null, null);
        this.optStorm_CheckedChanged(null, null);
        this.optFile_CheckedChanged(null, null);

        this.txtDst.TextChanged += this.txtDst_TextChanged;
    }

    /// <summary>
    /// Reads persisted values. list_5 holds the file paths, and a non-empty list selects file mode.
    /// int_17 equal to 1 selects storm-plus mode and any other value selects fixed mode. int_18 and
    /// int_19 are the hours for each mode, as ValidateAndSaveSettings writes them.
    /// </summary>
    private void LoadSettings()
    {
        this.txtDst.Text = formMain.gclass1_0.string_134;

        // Creating the list when it is missing lets the Count here and the Clear in
        // ValidateAndSaveSettings run without a null check.
        if (formMain.gclass1_0.list_5 == null) formMain.gclass1_0.list_5 = new List<string>();

        optFile.Checked = formMain.gclass1_0.list_5.Count > 0;
        optGraph.Checked = !optFile.Checked;

        optFixed.Checked = formMain.gclass1_0.int_17 != 1;
        optStorm.Checked = !optFixed.Checked;

        txtFixed.Text = formMain.gclass1_0.int_18.ToString();
        txtStorm.Text = formMain.gclass1_0.int_19.ToString();

        StringBuilder stringBuilder = new StringBuilder();
        for (int x = 0; x < formMain.gclass1_0.list_5.Count; x++)
        {
            stringBuilder.AppendLine(formMain.gclass1_0.list_5[x]);
        }

        // With no stored paths the box keeps its current text, which the designer leaves empty.
        if (stringBuilder.Length > 0)
        {
            this.txtFile.Text = stringBuilder.ToString();
        }

        // Read-only, so the path list changes only through the file picker, which also reloads the
        // files.
        this.txtFile.ReadOnly = true;

        this.txtAbbrPrefix.Text = formMain.gclass1_0.string_135;
    }

    /// <summary>
    /// Acts only on cells of a button column whose template is a ColorButtonCell. Header clicks,
    /// with an index of -1, return false. The cell value falls back to blue when it cannot be cast
    /// to Color, for example when it is null.
    /// </summary>
    internal static bool HandleColorCellClick(ScrollableDataGridView dataGrid, DataGridViewCellEventArgs e)
    {
        if (e.ColumnIndex >= 0 && e.RowIndex >= 0)
        {
            if (dataGrid.Columns[e.ColumnIndex] is DataGridViewButtonColumn && dataGrid.Columns[e.ColumnIndex].CellTemplate is ColorButtonCell)
            {
                Color value = Color.Blue;
                try
                {
                    value = (Color)dataGrid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
                }
                catch { }
                Rectangle cellDisplayRectangle = dataGrid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);
                // The picker's anchor y is the cell bottom minus the grid height minus 1; a cell
                // bottom of 60 in a grid 185 high gives -126.
                NPoint nPoint = new NPoint(0, cellDisplayRectangle.Bottom - dataGrid.Height - 1);
                cellDisplayRectangle.Inflate(-3, -3);
                Point p = dataGrid.PointToClient(MousePosition);
                // The click must land inside the cell shrunk by 3 px on each side. The method
                // returns true only when a colour was picked and written back.
                if (cellDisplayRectangle.Contains(p) && ColorRamp.PickColor(dataGrid, value, nPoint, out value))
                {
                    dataGrid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = value;
                    return true;
                }
            }
            return false;
        }
        return false;
    }


    /// <summary>
    /// Any change to the destination rebuilds the grid; gridBinder was given txtDst and reads the
    /// folder from it in TryReadFolder.
    /// </summary>
    private void txtDst_TextChanged(object sender, EventArgs e)
    {
        RefreshGrid();
    }
    #endregion

    /// <summary>
    /// The hours box and its label are enabled only while their option is selected.
    /// </summary>
    private void optFixed_CheckedChanged(object sender, EventArgs e)
    {
        txtFixed.Enabled = lblHrs1.Enabled = optFixed.Checked;
    }

    private void optStorm_CheckedChanged(object sender, EventArgs e)
    {
        txtStorm.Enabled = lblHrs2.Enabled = optStorm.Checked;
    }

    /// <summary>
    /// The path box and the browse command are enabled only in file mode. The grid is rebuilt
    /// because the source of the storms has changed.
    /// </summary>
    private void optFile_CheckedChanged(object sender, EventArgs e)
    {
        txtFile.Enabled = pageCommandOne.Enabled = optFile.Checked;
        this.RefreshGrid();
    }

    /// <summary>
    /// Does the same as Create, and also stores in Tag the positions in gclass1_0.list_0 whose
    /// InputPath matches the names that ExecuteRows added to the list.
    /// </summary>
    private void btnRun_Click(object sender, EventArgs e)
    {
        if (!ValidateAndSaveSettings()) return;

        List<string> list = new List<string>();
        if (!CreateScenarios(list)) return;

        Tag = FormDesignStormScenario.FindRaingageIndices(list);
        DialogResult = DialogResult.OK;
        Close();
    }

    private void btnCreate_Click(object sender, EventArgs e)
    {
        if (!ValidateAndSaveSettings()) return;

        List<string> list = new List<string>();
        if (!CreateScenarios(list)) return;

        DialogResult = System.Windows.Forms.DialogResult.OK;
        Close();
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        this.Close();
    }

    /// <summary>
    /// Each chosen path is written on its own line with AppendLine, which matches the CRLF split in
    /// LoadFiles. LoadFiles must run before RefreshGrid because CollectStormSeries reads
    /// loadedFiles.
    /// </summary>
    private void pageCommandOne_Click(object sender, CommandEventArgs e)
    {
        OpenFileDialog openFileDialog = new OpenFileDialog();
        try
        {
            openFileDialog.Multiselect = true;
            openFileDialog.Filter = GigaChart.FileDialogFilter();
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                StringBuilder stringBuilder = new StringBuilder();
                for (int i = 0; i < openFileDialog.FileNames.Length; i++)
                {
                    stringBuilder.AppendLine(openFileDialog.FileNames[i]);
                }

                txtFile.Text = stringBuilder.ToString();
                LoadFiles();
                RefreshGrid();
            }

        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            // The dialog is disposed whether the selection succeeded, was cancelled or threw.
            openFileDialog.Dispose();
            openFileDialog = null;
        }
    }

    private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
    {
        // The chosen folder is written into txtDst, and its TextChanged handler then rebuilds the
        // grid.
        formMain.GetPOIStore().SelectFile(lblDst.Text, txtDst, formMain.gclass1_0.string_104, this, null);
    }

    /// <summary>
    /// Checks run in this order: the destination folder exists, at least one storm was found, no
    /// storm ID repeats, and in fixed mode the hours are positive. Settings are written only after
    /// every check passes, and method_115 is then called on gclass1_0.
    /// </summary>
    private bool ValidateAndSaveSettings()
    {
        if (!string.IsNullOrEmpty(txtDst.Text) && Directory.Exists(txtDst.Text))
        {
            if (stormSeries.Count == 0)
            {
                FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("5273"), GigaChart.DefaultFileLabel()), this.Text, MessageBoxIcon.Hand);
                return false;
            }
            // Case-insensitive, so "Storm1" and "STORM1" clash. The first occurrence is kept and
            // each later one is listed tab-indented; an ID that appears three times is listed
            // twice.
            Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < stormSeries.Count; i++)
            {
                if (dictionary.ContainsKey(stormSeries[i].ID))
                {
                    stringBuilder.AppendLine("\t" + stormSeries[i].ID);
                }
                else
                {
                    dictionary.Add(stormSeries[i].ID, i);
                }
            }

            if (stringBuilder.Length > 0)
            {
                FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("4506") + "\r\n\r\n" + stringBuilder.ToString(), this.Text, MessageBoxIcon.Hand);
                return false;
            }
            int num;
            if (optFixed.Checked)
            {
                try
                {
                    num = Convert.ToInt32(txtFixed.Text);
                }
                catch
                {
                    num = 0;
                }
                if (num <= 0)
                {
                    FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("100"), this.Text, MessageBoxIcon.Hand);
                    txtFixed.Focus();
                    return false;
                }
            }
            else
            {
                // In storm mode, text that does not parse becomes 0 and is accepted.
                // CreateStormEvent adds the extra hours only when they are above 0, so the event
                // then ends at the storm's last time.
                try
                {
                    num = Convert.ToInt32(txtStorm.Text);
                }
                catch
                {
                    num = 0;
                }
            }

            formMain.gclass1_0.string_134 = txtDst.Text;
            if (optFixed.Checked)
            {
                formMain.gclass1_0.int_17 = 0;
                formMain.gclass1_0.int_18 = num;
            }
            else
            {
                formMain.gclass1_0.int_17 = 1;
                formMain.gclass1_0.int_19 = num;
            }

            formMain.gclass1_0.string_135 = txtAbbrPrefix.Text;

            // Cleared in both modes, so graph mode saves an empty list, and LoadSettings reads an
            // empty list as graph mode next time.
            formMain.gclass1_0.list_5.Clear();
            if (optFile.Checked)
            {
                string text = txtFile.Text;
                string[] array = new string[]
                {
                    "\r\n"
                };
                if (!string.IsNullOrEmpty(text))
                {
                    // Splitting on CRLF with empty entries removed drops the blank entry that the
                    // trailing newline would otherwise produce.
                    array = text.Split(array, StringSplitOptions.RemoveEmptyEntries);
                    if (array.Length != 0)
                    {
                        formMain.gclass1_0.list_5.AddRange(array);
                    }
                }

            }

            formMain.gclass1_0.method_115();
            return true;
        }
        // The label text is lower-cased with its last character dropped, so "Destination folder
        // for new scenarios:" becomes "destination folder for new scenarios". Math.Max keeps
        // Substring valid when the label is empty.
        FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("1719"), lblDst.Text.ToLower().Substring(0, Math.Max(lblDst.Text.Length - 1, 0))), this.Text, MessageBoxIcon.Hand);
        txtDst.Focus();
        return false;
    }

    /// <summary>
    /// The form stays disabled while this runs. Messages collected in the log, including the
    /// start-time warnings from CheckStormTimes, are written even on success. The method returns
    /// true only when no exception escaped; warnings do not block creation.
    /// </summary>
    private bool CreateScenarios(List<string> scenarioNames)
    {
        StringBuilder stringBuilder = new StringBuilder();
        Dictionary<string, string> dictionary = null;
        try
        {
            this.Enabled = false;
            // Returning here happens before any snapshot is taken; the outer finally still
            // re-enables the form.
            if (!gridBinder.ValidateInputs()) return false;

            // Captured before ConfirmOverwrite, which checks the live lists; at that point these
            // are still the originals.
            this.savedRaingages = formMain.GetProject().Lists[2];
            this.savedTimeseries = formMain.GetProject().Lists[22];

            if (!this.ConfirmOverwrite()) return false;


            // Snapshots of the options, the subcatchment gages and the runoff gage map, restored
            // in the inner finally.
            string[] array = FormDesignStormScenario.GetProjectOptions(formMain.GetProject());
            Dictionary<string, string> dictionary2 = this.GetSubcatchRaingages();
            Dictionary<string, string> dictionary3 = formMain.GetRunoffSettings().ReadRainGageMap();
            // Empty case-insensitive replacements; TryAddTimeSeries refills them from the saved
            // originals plus one new entry each time.
            formMain.GetProject().Lists[2] = new Dictionary<string, PCSWMM.TObject>(StringComparer.InvariantCultureIgnoreCase);
            formMain.GetProject().Lists[22] = new Dictionary<string, PCSWMM.TObject>(StringComparer.InvariantCultureIgnoreCase);
            try
            {
                CheckStormTimes(stormSeries, stringBuilder);
                // Taken inside the inner try, so if CheckStormTimes throws, dictionary stays null
                // and RestoreHydrographRaingages returns at once.
                dictionary = GetHydrographRaingages();

                
                gridBinder.ExecuteRows(scenarioNames, stringBuilder, this, null);
            }
            finally
            {
                // Restoration runs even when ExecuteRows throws, so the open project returns to
                // its earlier options, gages and timeseries.
                FormDesignStormScenario.SetProjectOptions(formMain.GetProject(), array);
                RestoreSubcatchRaingages(dictionary2);
                formMain.GetRunoffSettings().ApplyRainGageMap(dictionary3);
                formMain.GetProject().Lists[2] = savedRaingages;
                formMain.GetProject().Lists[22] = savedTimeseries;
                RestoreHydrographRaingages(dictionary);
            }
            // Reached only when no exception escaped.
            formMain.ResetStatusDetails();
            formMain.gclass1_0.RefreshLinkedScenarios();
            return true;
        }
        catch (Exception ex)
        {
            // The exception text joins the log written below, and the method falls through to
            // return false.
            stringBuilder.AppendLine(AppHelpers.GetExceptionDetails(ex));
        }
        finally
        {
            this.Enabled = true;
            if (stringBuilder.Length > 0)
            {
                string caption = string.Format(Localizer2.GetLocalizedString("6736"), this.Text);
                formMain.WriteLogMessage(stringBuilder.ToString(), caption);
            }
        }
        return false;
    }

    /// <summary>
    /// Returns false with stormEvent null when the series cannot be converted. Both lists are
    /// rebuilt from the saved originals on each call, so only the latest storm's gage and
    /// timeseries sit beside the original entries. Every subcatchment, the runoff settings and
    /// every hydrograph are pointed at that gage.
    /// </summary>
    internal bool TryAddTimeSeries(PCSWMM.TimeSeriesType series, System.Text.StringBuilder log, out DisaggregationEngine.StormEvent stormEvent)
    {
        TRaingage rgOne;
        TTimeseries tsOne;

        stormEvent = null;

        if (!FormTSEditor.ToProjectTimeseries(series, series.Fn.IsRainfall, series.Fn.Name, out tsOne))
        {
            string text = string.Format(Localizer2.GetLocalizedString("8430"), Localizer2.GetLocalizedString("299").ToLower()) + ": ";
            log.AppendLine(text + series.ID);
            return false;
        }

        // The timeseries is installed first because the new gage takes tsOne.ID as its own ID.
        this.ReplaceTimeseries(this.savedTimeseries, tsOne);
        rgOne = CreateRaingage(series, tsOne.ID);
        this.ReplaceRaingages(this.savedRaingages, rgOne);
        this.AssignRaingageToSubcatchments(rgOne.ID);
        formMain.GetRunoffSettings().SetAllRainGages(rgOne.ID);
        this.AssignRaingageToHydrographs(rgOne.ID);
        stormEvent = CreateStormEvent(series);

        return true;
    }

    /// <summary>
    /// Maps each subcatchment ID in Lists[3] to its gage value in Data[5], for
    /// RestoreSubcatchRaingages.
    /// </summary>
    private Dictionary<string, string> GetSubcatchRaingages()
    {
        Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        foreach (PCSWMM.TSubcatch item in formMain.GetProject().Lists[3].Values)
        {
            dictionary.Add(item.ID, item.Data[5]);
        }
        return dictionary;
    }

    /// <summary>
    /// Spaces in an ID become underscores before the lookup, so "100 yr" is checked as "100_yr"
    /// against the live gage and timeseries lists. Only the first collision asks the user: button 0
    /// continues, and any other result, including the default button 1, cancels.
    /// </summary>
    private bool ConfirmOverwrite()
    {
        for (int i = 0; i < stormSeries.Count; i++)
        {
            string text = stormSeries[i].ID;
            if (text.IndexOf(' ') >= 0)
            {
                text = text.Replace(' ', '_');
            }
            if (formMain.GetProject().Lists[2].ContainsKey(text) || formMain.GetProject().Lists[22].ContainsKey(text))
            {
                TaskDialog taskDialog = new TaskDialog(this);
                taskDialog.AddButtonWithDetail(0, null, Localizer2.GetLocalizedString("963"), Localizer2.GetLocalizedString("8433"));
                taskDialog.AddButtonWithDetail(1, null, Localizer2.GetLocalizedString("32"), Localizer2.GetLocalizedString("8434"));
                taskDialog.ConfigureDialogWithDetails(this.Text, Localizer2.GetLocalizedString("8435"), string.Empty, TaskDialogButtons.None, 1);

                if (taskDialog.ShowDialog() != 0) return false;
                break;
            }
        }

        return true;
    }

    /// <summary>
    /// Needs the saved settings, so ValidateAndSaveSettings must run first. In fixed mode the event
    /// ends int_18 hours after the first time; a start of 00:00 with 24 gives 00:00 the next day.
    /// In storm mode a last time of 06:00 with int_19 of 12 gives 18:00.
    /// </summary>
    private DisaggregationEngine.StormEvent CreateStormEvent(PCSWMM.TimeSeriesType series)
    {
        DisaggregationEngine.StormEvent result = new DisaggregationEngine.StormEvent();
        result.StartTime = series.Time[0];
        if (optFixed.Checked)
        {
            result.EndTime = result.StartTime.AddHours(formMain.gclass1_0.int_18);
        }
        else
        {
            result.EndTime = series.Time[series.Time.Length - 1];
            if (formMain.gclass1_0.int_19 > 0)
            {
                result.EndTime = result.EndTime.AddHours(formMain.gclass1_0.int_19);
            }
        }
        return result;
    }

    /// <summary>
    /// A subcatchment missing from the snapshot gets null, because TryGetValue leaves s null. The
    /// matching GIS shape, when method_55 finds one, gets the same value in its RainGage field.
    /// </summary>
    private void RestoreSubcatchRaingages(Dictionary<string, string> saved)
    {
        foreach (PCSWMM.TObject current in formMain.GetProject().Lists[3].Values)
        {
            TSubcatch tSubcatch = (TSubcatch)current;

            saved.TryGetValue(tSubcatch.ID, out string s);
            tSubcatch.Data[5] = s;
            TatukGIS.NDK.TGIS_Shape shape = formMain.gclass27_0.method_55(current.ID);
            if (shape != null)
            {
                shape.SetField("RainGage", s);
            }
        }
    }

    /// <summary>
    /// Writes to both the model object and its GIS shape so that the two stay in step.
    /// </summary>
    private void AssignRaingageToSubcatchments(string raingageId)
    {
        foreach (PCSWMM.TObject current in formMain.GetProject().Lists[3].Values)
        {
            TSubcatch tSubcatch = (TSubcatch)current;
            tSubcatch.Data[5] = raingageId;
            TatukGIS.NDK.TGIS_Shape shape = formMain.gclass27_0.method_55(current.ID);
            if (shape != null)
            {
                shape.SetField("RainGage", raingageId);
            }
        }
    }

    /// <summary>
    /// Clears the working list, which is the fresh dictionary from CreateScenarios and not the
    /// saved one. Saved entries are copied back except one whose key matches the new ID ignoring
    /// case and trimming, so saved RG1 and Storm_A plus a new "storm_a" leave RG1 and the new gage.
    /// </summary>
    private void ReplaceRaingages(Dictionary<string, PCSWMM.TObject> saved, TRaingage raingage)
    {
        this.formMain.GetProject().Lists[2].Clear();
        foreach (System.Collections.Generic.KeyValuePair<string, PCSWMM.TObject> current in saved)
        {
            if (!AppHelpers.EqualsIgnoreCaseTrimmed(current.Key, raingage.ID))
            {
                this.formMain.GetProject().Lists[2].Add(current.Key, current.Value);
            }
        }
        this.formMain.GetProject().Lists[2].Add(raingage.ID, raingage);
    }

    /// <summary>
    /// Works the same way as ReplaceRaingages, but for the timeseries list.
    /// </summary>
    private void ReplaceTimeseries(Dictionary<string, PCSWMM.TObject> saved, TTimeseries timeseries)
    {
        this.formMain.GetProject().Lists[22].Clear();
        foreach (System.Collections.Generic.KeyValuePair<string, PCSWMM.TObject> current in saved)
        {
            if (!AppHelpers.EqualsIgnoreCaseTrimmed(current.Key, timeseries.ID))
            {
                this.formMain.GetProject().Lists[22].Add(current.Key, current.Value);
            }
        }
        this.formMain.GetProject().Lists[22].Add(timeseries.ID, timeseries);
    }

    /// <summary>
    /// Copies FormRaingage.DefaultGageData into Data as the starting values, then overwrites the rain
    /// format, the interval and the series name.
    /// </summary>
    private TRaingage CreateRaingage(PCSWMM.TimeSeriesType series, string raingageId)
    {
        TRaingage tRaingage = new TRaingage();
        tRaingage.ID = raingageId;

        // tRaingage.Data must be at least as long as DefaultGageData.
        Array.Copy(FormRaingage.DefaultGageData, tRaingage.Data, FormRaingage.DefaultGageData.Length);

        tRaingage.Data[5] = GetRainFormat(series.Fn);
        tRaingage.Data[6] = GetMinimumInterval(series);
        tRaingage.Data[10] = raingageId;

        return tRaingage;
    }

    /// <summary>
    /// Series are loaded on demand. The first series' start time is the reference, and every later
    /// series that starts elsewhere is logged with both times. If the list is empty, DateTime.Now
    /// stays as a placeholder and nothing is logged.
    /// </summary>
    private void CheckStormTimes(List<PCSWMM.TimeSeriesType> seriesList, StringBuilder log)
    {
        DateTime dateTime = DateTime.Now;
        for (int i = 0; i < seriesList.Count; i++)
        {
            PCSWMM.TimeSeriesType timeSeriesType = seriesList[i];
            if (timeSeriesType.Time == null && !timeSeriesType.IsLoaded)
            {
                timeSeriesType.EnsureLoaded();
            }
            if (i == 0)
            {
                dateTime = timeSeriesType.Time[0];
            }
            else if (timeSeriesType.Time[0] != dateTime)
            {
                log.AppendLine(string.Format(Localizer2.GetLocalizedString("8436"), timeSeriesType.ID, timeSeriesType.Time[0], dateTime));
            }
        }
        // In fixed mode, any series ending after the reference plus int_18 hours is logged; with
        // 24 hours, a series ending at 01:00 the next day is reported. These are warnings only.
        if (optFixed.Checked)
        {
            DateTime dateTime2 = dateTime.AddHours(formMain.gclass1_0.int_18);
            for (int j = 0; j < seriesList.Count; j++)
            {
                PCSWMM.TimeSeriesType timeSeriesType = seriesList[j];
                if (timeSeriesType.Time[timeSeriesType.Time.Length - 1] > dateTime2)
                {
                    log.AppendLine(string.Format(Localizer2.GetLocalizedString("8437"), timeSeriesType.ID));
                }
            }
        }
    }

    /// <summary>
    /// Returns the smallest gap between consecutive times, so the series needs at least two points.
    /// Times at 0, 15, 20 and 50 minutes give gaps of 15, 5 and 30, and the result is
    /// FormatMinutes(5).
    /// </summary>
    private string GetMinimumInterval(PCSWMM.TimeSeriesType series)
    {
        TimeSpan t = series.Time[1] - series.Time[0];
        for (int i = 2; i < series.Time.Length; i++)
        {
            TimeSpan t2 = series.Time[i] - series.Time[i - 1];
            if (t2.TotalMinutes < t.TotalMinutes)
            {
                t = t2;
            }
        }
        return FormTSEditor.FormatMinutes(t.TotalMinutes);
    }

    /// <summary>
    /// Index 0 is used for rate units ending in "/hr" or "/h", index 2 for the rainfall type name,
    /// and index 1 for anything else. The index picks from FieldCatalog.RainFormatKeywords.
    /// </summary>
    private string GetRainFormat(PCSWMM.FunctionType function)
    {
        int num;
        // The null check guards EndsWith. The suffix test is case-sensitive, so "mm/hr" selects 0
        // but "mm/HR" falls through to the type test.
        if (function.DataUnits != null && (function.DataUnits.EndsWith("/hr") || function.DataUnits.EndsWith("/h")))
        {
            num = 0;
        }
        else if (function.Type == GigaChart.GetRainfallTypeName())
		{
			num = 2;
		}
		else
		{
			num = 1;
		}
		return FieldCatalog.RainFormatKeywords[num];
    }

    /// <summary>
    /// Maps each hydrograph ID in Lists[25] to its gage, for RestoreHydrographRaingages.
    /// </summary>
    private Dictionary<string, string> GetHydrographRaingages()
    {
        Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        foreach (PCSWMM.TObject current in formMain.GetProject().Lists[25].Values)
        {
            PCSWMM.THydrograph tHydrograph = (PCSWMM.THydrograph)current;
            dictionary.Add(tHydrograph.ID, tHydrograph.Raingage);
        }
        return dictionary;
    }

    private void AssignRaingageToHydrographs(string raingageId)
    {
        foreach (PCSWMM.TObject current in formMain.GetProject().Lists[25].Values)
        {
            PCSWMM.THydrograph tHydrograph = (PCSWMM.THydrograph)current;
            tHydrograph.Raingage = raingageId;
        }
    }

    /// <summary>
    /// Restores through FindHydrograph, so IDs that no longer resolve are skipped; a null or empty
    /// snapshot changes nothing.
    /// </summary>
    private void RestoreHydrographRaingages(Dictionary<string, string> saved)
    {
        if (saved == null || saved.Count == 0) return;
        PCSWMM.THydrograph tHydrograph;
        foreach (KeyValuePair<string, string> current in saved)
        {
            tHydrograph = formMain.GetProject().FindHydrograph(current.Key);
            if (tHydrograph != null)
            {
                tHydrograph.Raingage = current.Value;
            }
        }
    }

    /// <summary>
    /// The inverse of GetProjectOptions: array slots 0 to 5 map to Data 3, 5, 4, 6, 7 and 8 in that
    /// order, so the array must hold at least six entries and the two methods must be changed
    /// together.
    /// </summary>
    internal static void SetProjectOptions(TProject project, string[] options)
    {
        project.Options.Data[3] = options[0];
        project.Options.Data[5] = options[1];
        project.Options.Data[4] = options[2];
        project.Options.Data[6] = options[3];
        project.Options.Data[7] = options[4];
        project.Options.Data[8] = options[5];
    }

    internal static string[] GetProjectOptions(TProject project)
    {
        return new string[]
        {
            project.Options.Data[3],
            project.Options.Data[5],
            project.Options.Data[4],
            project.Options.Data[6],
            project.Options.Data[7],
            project.Options.Data[8]
        };
    }
    /// <summary>
    /// For each name, takes the first position in gclass1_0.list_0 whose InputPath matches it
    /// ignoring case and trimming. Names without a match add nothing, so the result can be shorter
    /// than names.
    /// </summary>
    internal static List<int> FindRaingageIndices(List<string> names)
    {
        FormMain formMain = AppContext.MainForm;
        List<int> list = new List<int>();
        for (int i = 0; i < names.Count; i++)
        {
            for (int j = 0; j < formMain.gclass1_0.list_0.Count; j++)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(formMain.gclass1_0.list_0[j].InputPath, names[i]))
                {
                    list.Add(j);
                    break;
                }
            }
        }
        return list;
    }
    /// <summary>
    /// Clamps the count to 1 through 10, so 12 paths still show 10 lines; the height is lines ×
    /// ButtonHeight. Moving pnl 6 px below the box and resetting the client height to pnl's bottom
    /// grows or shrinks the dialog with the list.
    /// </summary>
    private void SetFileLineCount(int lineCount)
    {
        if (lineCount < 1)
        {
            lineCount = 1;
        }
        if (lineCount > 10)
        {
            lineCount = 10;
        }
        int height = lineCount * LayoutHelpers.ButtonHeight;
        if (txtFile.Height != height)
        {
            txtFile.Multiline = (lineCount > 1);
            txtFile.Height = height;
            pnl.Location = new Point(pnl.Location.X, txtFile.Bounds.Bottom + 6);
            ClientSize = new Size(ClientSize.Width, pnl.Bounds.Bottom);
        }
    }
    /// <summary>
    /// loadedFiles is cleared first, so an empty or failed load leaves no stale files. Missing
    /// files, unreadable files and exceptions are all collected and written as one log message at
    /// the end.
    /// </summary>
    private void LoadFiles()
    {
        int i;
        string[] arr = new string[]
        {
            "\r\n"
        };
        StringBuilder stringBuilder = new StringBuilder();
        string text = Localizer2.GetLocalizedString("376");
        string text2 = Localizer2.GetLocalizedString("5301");
        try
        {
            loadedFiles.Clear();
            if (string.IsNullOrEmpty(txtFile.Text))
            {
                SetFileLineCount(1);
                return;
            }
            // One path per CRLF line, as the file picker and LoadSettings write them.
            string[] paths = txtFile.Text.Split(arr, StringSplitOptions.RemoveEmptyEntries);
            this.SetFileLineCount(paths.Length);
            for (i = 0; i < paths.Length; i++)
            {
                if (!File.Exists(paths[i]))
                {
                    stringBuilder.AppendLine(string.Format(text, paths[i]));
                }
                else
                {
                    FileType fileType = PCSWMM.FileType.FromPath(paths[i]);
                    // Only files whose contents load are kept; the others are logged with a tab
                    // before the path.
                    if (fileType.LoadContents(false))
                    {
                        loadedFiles.Add(fileType);
                    }
                    else
                    {
                        stringBuilder.AppendLine(text2 + "\t" + paths[i]);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            stringBuilder.AppendLine(AppHelpers.GetExceptionDetails(ex));
        }
        if (stringBuilder.Length > 0)
        {
            formMain.WriteLogMessage(stringBuilder.ToString(), AppConstants.ApplicationTitle);
        }
    }

    /// <summary>
    /// Uses the project file name without its extension (string_108); "Main.inp" gives "Main, {0}",
    /// and a storm "Storm1" then becomes "Main, Storm1".
    /// </summary>
    internal static string GetScenarioNameFormat()
    {
        return Path.GetFileNameWithoutExtension(AppContext.MainForm.gclass1_0.string_108) + ", {0}";
    }
    private void RefreshGrid()
    {
        try
        {
            // Rows are cleared first, so a folder that gridBinder cannot read leaves the grid
            // empty.
            grid.Rows.Clear();
            if (!gridBinder.TryReadFolder()) return;
            CollectStormSeries();

            string format = FormDesignStormScenario.GetScenarioNameFormat();

            for (int i = 0; i < stormSeries.Count; i++)
            {
                string name = string.Format(format, stormSeries[i].ID);
                gridBinder.AddRow(name, stormSeries[i]);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            // Rebuilt in finally so the count matches the grid even after an error: a plural word
            // above 1 row, a singular word at exactly 1, and no count at 0.
            lblResults.Text = Localizer2.GetLocalizedString("1054") + ":";
            if (grid.Rows.Count > 1)
            {
                lblResults.Text += string.Format(" {0} {1}", grid.Rows.Count, Localizer2.GetLocalizedString("2500").ToLower());
            }
            else if (grid.Rows.Count == 1)
            {
                lblResults.Text += string.Format(" {0} {1}", grid.Rows.Count, Localizer2.GetLocalizedString("5860").ToLower());
            }
        }
    }

    /// <summary>
    /// Graph mode keeps each graphed series whose function passes IsStormFunction. File mode adds
    /// every location series of each passing function in each loaded file, and adds nothing when no
    /// file loaded.
    /// </summary>
    private void CollectStormSeries()
    {
        this.stormSeries.Clear();
        if (optGraph.Checked)
        {
            for (int j = 0; j < this.formMain.Graph.timeSeriesTypes.Count; j++)
            {
                PCSWMM.TimeSeriesType timeSeriesType = this.formMain.Graph.timeSeriesTypes[j];
                if (this.IsStormFunction(timeSeriesType.Fn))
                {
                    this.stormSeries.Add(timeSeriesType);
                }
            }
            return;
        }
        if (this.loadedFiles.Count > 0)
        {
            for (int i = 0; i < this.loadedFiles.Count; i++)
            {
                if (this.loadedFiles[i].Fns != null)
                {
                    for (int k = 0; k < this.loadedFiles[i].Fns.Count; k++)
                    {
                        PCSWMM.FunctionType functionType = this.loadedFiles[i].Fns[k];
                        if (functionType.Locations != null && this.IsStormFunction(functionType))
                        {
                            for (int j = 0; j < functionType.Locations.Count; j++)
                            {
                                this.stormSeries.Add(functionType.Locations[j]);
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Null gives false. Rainfall functions are accepted only by their lower-cased unit: the six
    /// listed units or any name from GigaChart.RateUnitNames(). Other functions pass only when
    /// their Type equals the rainfall type name.
    /// </summary>
    private bool IsStormFunction(PCSWMM.FunctionType function)
    {
        if (function == null)
        {
            return false;
        }
        if (function.IsRainfall)
        {
            string text = function.DataUnits.ToLower();
            if (text == "mm/hr" || text == "in/hr" || text == "mm/h" || text == "in/h" || text == "mm" || text == "in")
            {
                return true;
            }
            for (int i = 0; i < GigaChart.RateUnitNames().Length; i++)
            {
                if (text == GigaChart.RateUnitNames()[i])
                {
                    return true;
                }
            }
            return false;
        }
        return function.Type == GigaChart.GetRainfallTypeName();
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
    /// Designer layout; setText later replaces the texts set here. Controls inside pnl use panel
    /// coordinates, so SetFileLineCount can move that whole lower block by moving pnl.
    /// </summary>
    private void InitializeComponent()
    {
        lblNotes = new Label();
        lblResults = new Label();
        lblDuration = new Label();
        lblSrc = new Label();
        lblDst = new Label();
        txtDst = new CaptionTextBox();
        barDst = new StyledToolbar();
        optionsPopupCommand = new NCommand();
        optGraph = new NRadioButton();
        optFile = new NRadioButton();
        optFixed = new NRadioButton();
        optStorm = new NRadioButton();
        grid = new ScrollableDataGridView();
        barFile = new StyledToolbar();
        pageCommandOne = new NCommand();
        txtFile = new CaptionTextBox();
        btnCancel = new NButton();
        btnCreate = new NButton();
        btnRun = new NButton();
        txtFixed = new CaptionTextBox();
        txtStorm = new CaptionTextBox();
        lblHrs1 = new Label();
        lblHrs2 = new Label();
        pnl = new Panel();
        lblAbbrPrefix = new Label();
        txtAbbrPrefix = new CaptionTextBox();
        ((System.ComponentModel.ISupportInitialize)grid).BeginInit();
        pnl.SuspendLayout();
        SuspendLayout();
        // 
        // lblNotes
        // 
        lblNotes.AutoSize = true;
        lblNotes.Location = new System.Drawing.Point(25, 19);
        lblNotes.Name = "lblNotes";
        lblNotes.Size = new System.Drawing.Size(370, 13);
        lblNotes.TabIndex = 0;
        lblNotes.Text = "Create a scenario for each design storm, based on the currently open project.";
        // 
        // lblResults
        // 
        lblResults.AutoSize = true;
        lblResults.Location = new System.Drawing.Point(25, 113);
        lblResults.Name = "lblResults";
        lblResults.Size = new System.Drawing.Size(65, 13);
        lblResults.TabIndex = 1;
        lblResults.Text = "place holder";
        // 
        // lblDuration
        // 
        lblDuration.AutoSize = true;
        lblDuration.Location = new System.Drawing.Point(25, 9);
        lblDuration.Name = "lblDuration";
        lblDuration.Size = new System.Drawing.Size(90, 13);
        lblDuration.TabIndex = 2;
        lblDuration.Text = "Simulation period:";
        // 
        // lblSrc
        // 
        lblSrc.AutoSize = true;
        lblSrc.Location = new System.Drawing.Point(25, 95);
        lblSrc.Name = "lblSrc";
        lblSrc.Size = new System.Drawing.Size(106, 13);
        lblSrc.TabIndex = 3;
        lblSrc.Text = "Design storm source:";
        // 
        // lblDst
        // 
        lblDst.AutoSize = true;
        lblDst.Location = new System.Drawing.Point(25, 47);
        lblDst.Name = "lblDst";
        lblDst.Size = new System.Drawing.Size(178, 13);
        lblDst.TabIndex = 4;
        lblDst.Text = "Destination folder for new scenarios:";
        // 
        // txtDst
        // 
        txtDst.Caption = null;
        txtDst.SetPasteFilterEnabled(false);
        txtDst.Location = new System.Drawing.Point(28, 63);
        txtDst.Name = "txtDst";
        txtDst.Size = new System.Drawing.Size(417, 18);
        txtDst.TabIndex = 1;
        // 
        // barDst
        // 
        barDst.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Office2007;
        barDst.Commands.AddRange(new NCommand[] {
            optionsPopupCommand});
        barDst.HasGripper = false;
        barDst.Location = new System.Drawing.Point(451, 55);
        barDst.Name = "barDst";
        barDst.Size = new System.Drawing.Size(26, 26);
        // 
        // optionsPopupCommand
        // 
        optionsPopupCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_openProject;
        // 
        // optGraph
        // 
        optGraph.ButtonProperties.BorderOffset = 2;
        optGraph.Location = new System.Drawing.Point(55, 115);
        optGraph.Name = "optGraph";
        optGraph.Size = new System.Drawing.Size(148, 18);
        optGraph.TabIndex = 2;
        optGraph.Text = "Currently graphed";
        // 
        // optFile
        // 
        optFile.ButtonProperties.BorderOffset = 2;
        optFile.Location = new System.Drawing.Point(55, 139);
        optFile.Name = "optFile";
        optFile.Size = new System.Drawing.Size(148, 18);
        optFile.TabIndex = 3;
        optFile.Text = "From file";
        // 
        // optFixed
        // 
        optFixed.ButtonProperties.BorderOffset = 2;
        optFixed.Location = new System.Drawing.Point(55, 29);
        optFixed.Name = "optFixed";
        optFixed.Size = new System.Drawing.Size(68, 18);
        optFixed.TabIndex = 5;
        optFixed.Text = "Fixed at";
        // 
        // optStorm
        // 
        optStorm.ButtonProperties.BorderOffset = 2;
        optStorm.Location = new System.Drawing.Point(55, 53);
        optStorm.Name = "optStorm";
        optStorm.Size = new System.Drawing.Size(148, 18);
        optStorm.TabIndex = 7;
        optStorm.Text = "Storm +";
        // 
        // grid
        // 
        grid.AllowUserToAddRows = false;
        grid.AllowUserToDeleteRows = false;
        grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        grid.Location = new System.Drawing.Point(27, 129);
        grid.Name = "grid";
        grid.ReadOnly = true;
        grid.Size = new System.Drawing.Size(491, 185);
        grid.TabIndex = 9;
        // 
        // barFile
        // 
        barFile.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Office2007;
        barFile.Commands.AddRange(new NCommand[] {
            pageCommandOne});
        barFile.HasGripper = false;
        barFile.Location = new System.Drawing.Point(451, 131);
        barFile.Name = "barFile";
        barFile.Size = new System.Drawing.Size(26, 26);
        // 
        // pageCommandOne
        // 
        pageCommandOne.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_openProject;
        // 
        // txtFile
        // 
        txtFile.Caption = null;
        txtFile.SetPasteFilterEnabled(false);
        txtFile.Location = new System.Drawing.Point(129, 139);
        txtFile.Name = "txtFile";
        txtFile.Size = new System.Drawing.Size(316, 18);
        txtFile.TabIndex = 4;
        // 
        // btnCancel
        // 
        btnCancel.Location = new System.Drawing.Point(457, 323);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new System.Drawing.Size(75, 23);
        btnCancel.TabIndex = 18;
        btnCancel.Text = "nButton1";
        // 
        // btnCreate
        // 
        btnCreate.Location = new System.Drawing.Point(376, 323);
        btnCreate.Name = "btnCreate";
        btnCreate.Size = new System.Drawing.Size(75, 23);
        btnCreate.TabIndex = 12;
        btnCreate.Text = "nButton2";
        // 
        // btnRun
        // 
        btnRun.Location = new System.Drawing.Point(260, 323);
        btnRun.Name = "btnRun";
        btnRun.Size = new System.Drawing.Size(110, 23);
        btnRun.TabIndex = 11;
        btnRun.Text = "nButton3";
        // 
        // txtFixed
        // 
        txtFixed.Caption = null;
        txtFixed.SetPasteFilterEnabled(false);
        txtFixed.Location = new System.Drawing.Point(129, 29);
        txtFixed.Name = "txtFixed";
        txtFixed.Size = new System.Drawing.Size(55, 18);
        txtFixed.TabIndex = 6;
        // 
        // txtStorm
        // 
        txtStorm.Caption = null;
        txtStorm.SetPasteFilterEnabled(false);
        txtStorm.Location = new System.Drawing.Point(129, 53);
        txtStorm.Name = "txtStorm";
        txtStorm.Size = new System.Drawing.Size(55, 18);
        txtStorm.TabIndex = 8;
        // 
        // lblHrs1
        // 
        lblHrs1.AutoSize = true;
        lblHrs1.Location = new System.Drawing.Point(190, 31);
        lblHrs1.Name = "lblHrs1";
        lblHrs1.Size = new System.Drawing.Size(21, 13);
        lblHrs1.TabIndex = 21;
        lblHrs1.Text = "hrs";
        // 
        // lblHrs2
        // 
        lblHrs2.AutoSize = true;
        lblHrs2.Location = new System.Drawing.Point(190, 55);
        lblHrs2.Name = "lblHrs2";
        lblHrs2.Size = new System.Drawing.Size(21, 13);
        lblHrs2.TabIndex = 22;
        lblHrs2.Text = "hrs";
        // 
        // pnl
        // 
        pnl.Controls.Add(lblAbbrPrefix);
        pnl.Controls.Add(txtAbbrPrefix);
        pnl.Controls.Add(lblHrs2);
        pnl.Controls.Add(lblDuration);
        pnl.Controls.Add(lblHrs1);
        pnl.Controls.Add(lblResults);
        pnl.Controls.Add(txtStorm);
        pnl.Controls.Add(optFixed);
        pnl.Controls.Add(txtFixed);
        pnl.Controls.Add(optStorm);
        pnl.Controls.Add(btnRun);
        pnl.Controls.Add(grid);
        pnl.Controls.Add(btnCreate);
        pnl.Controls.Add(btnCancel);
        pnl.Location = new System.Drawing.Point(0, 165);
        pnl.Name = "pnl";
        pnl.Size = new System.Drawing.Size(545, 358);
        pnl.TabIndex = 5;
        // 
        // lblAbbrPrefix
        // 
        lblAbbrPrefix.AutoSize = true;
        lblAbbrPrefix.Location = new System.Drawing.Point(25, 84);
        lblAbbrPrefix.Name = "lblAbbrPrefix";
        lblAbbrPrefix.Size = new System.Drawing.Size(94, 13);
        lblAbbrPrefix.TabIndex = 23;
        lblAbbrPrefix.Text = "Abbreviation prefix";
        // 
        // txtAbbrPrefix
        // 
        txtAbbrPrefix.Caption = null;
        txtAbbrPrefix.SetPasteFilterEnabled(false);
        txtAbbrPrefix.Location = new System.Drawing.Point(129, 83);
        txtAbbrPrefix.Name = "txtAbbrPrefix";
        txtAbbrPrefix.Size = new System.Drawing.Size(55, 18);
        txtAbbrPrefix.TabIndex = 9;
        // 
        // FormDesignStormScenario
        // 
        AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        ClientSize = new System.Drawing.Size(544, 523);
        Controls.Add(barFile);
        Controls.Add(txtFile);
        Controls.Add(optFile);
        Controls.Add(optGraph);
        Controls.Add(barDst);
        Controls.Add(txtDst);
        Controls.Add(lblDst);
        Controls.Add(lblSrc);
        Controls.Add(lblNotes);
        Controls.Add(pnl);
        Name = "FormDesignStormScenario";
        Text = "FormDesignStormScenario";
        ((System.ComponentModel.ISupportInitialize)grid).EndInit();
        pnl.ResumeLayout(false);
        pnl.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }
}
