/*
 * Builds a dialog that turns each storm event of a chosen event group into one row of a scenario
 * grid, then creates scenario files from those rows. When shown, it restores its settings from
 * formMain.gclass1_0, fills the group selector and creates the ScenarioGridBinder that owns the
 * grid rows. Changing the group, the destination text or the antecedent-period option rebuilds the
 * rows through RefreshGrid. Create and Run first pass ValidateAndSaveSettings, which writes the
 * inputs back to gclass1_0. Then CreateScenarios lets the binder execute every row while the
 * project options are saved and restored around it.
 */
using System;
using PCSWMM;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using Nevron.UI.WinForm.Controls;
using Nevron.UI.WinForm.Docking;

public class FormEventScenario : HelpAwareForm
{
    #region [ Fields ]
    #region Private
    /// <summary>
    /// Source of the stored settings that the dialog restores on Shown and writes back in
    /// ValidateAndSaveSettings.
    /// </summary>
    private FormMain formMain;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label lblNotes;
    private System.Windows.Forms.Label lblAntecedent;
    /// <summary>
    /// Not created by InitializeComponent but by LayoutGroupSelector, so it is null until the
    /// constructor has called that method.
    /// </summary>
    private ItemGridControl eventGroupSelector;
    private System.Windows.Forms.Label lblGroup;
    private System.Windows.Forms.Label lblDst;
    private CaptionTextBox txtDst;
    private StyledToolbar barDst;
    private NCommand optionsPopupCommand;
    private CaptionTextBox txtDays;
    private System.Windows.Forms.Label lblDays;
    private System.Windows.Forms.Label lblResults;
    private Nevron.UI.WinForm.Controls.NButton btnRun;
    private ScrollableDataGridView grid;
    private Nevron.UI.WinForm.Controls.NButton btnCreate;
    private Nevron.UI.WinForm.Controls.NButton btnCancel;

    /// <summary>
    /// Created only in FormEventScenario_Shown, so anything that reaches RefreshGrid before the
    /// form is shown would find it null.
    /// </summary>
    private ScenarioGridBinder scenarioBinder;
    private System.Windows.Forms.Label lblDays2;
    private System.Windows.Forms.Label lblDays1;
    private CaptionTextBox txtDays2;
    private Nevron.UI.WinForm.Controls.NRadioButton optStart;
    private CaptionTextBox txtDays1;
    private Nevron.UI.WinForm.Controls.NRadioButton optEnd;
    private Nevron.UI.WinForm.Controls.NRadioButton optFixed;
    private Nevron.UI.WinForm.Controls.NCheckBox chkDays2;
    private Nevron.UI.WinForm.Controls.NCheckBox chkDays1;
    /// <summary>
    /// Replaced on every RefreshGrid; ComputeDays indexes into it, so its order must match the
    /// order in which rows were added.
    /// </summary>
    private List<DisaggregationEngine.StormEvent> events;
    private System.Windows.Forms.Label lblAbbrPrefix;
    private CaptionTextBox txtAbbrPrefix;
    #endregion Private
    #endregion Fields

    #region [ C-tors ]
    public FormEventScenario(FormMain mainForm)
    {
        // Help topic read by the HelpAwareForm base.
        HelpTopic = 192;

        this.formMain = mainForm;
        this.Owner = mainForm;

        this.InitializeComponent();

        // Must run before setText, which reads eventGroupSelector.Location, and after
        // InitializeComponent, which positions the controls it measures.
        LayoutGroupSelector();
        setText();
        AppHelpers.ConfigureDialog(this, this.btnCreate, null, x => FormMain.ApplyButtonTheme(x));
        AppHelpers.ResizeCheckAndRadioButtons(this);
        // Runs after ResizeCheckAndRadioButtons because it places the day fields from chkDays2's
        // resized right edge.
        LayoutDayFields();

        Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
        
        this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;

        this.attachEventHandlers();
        
        LayoutHelpers.AlignRightOf(this.barDst, this.txtDst);
    }
    #endregion [ C-tors ]

    #region [ Overrides ]
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        // While a grid cell is being edited, Escape is left to the grid, so it cancels the edit
        // instead of closing the dialog.
        if (keyData == Keys.Escape && !this.grid.IsCurrentCellInEditMode)
        {
            this.Close();
            return true;
        }

        return base.ProcessCmdKey(ref msg, keyData);
    }
    #endregion [ Overrides ]

    #region [ Methods ]

    #region Private

    private void LayoutGroupSelector()
    {
        // Places the selector right of whichever is wider, the group label or the fixed option.
        // With designer bounds: label right 25+68=93, option right 72+68=140, so X=146. txtDays
        // then sits at 146 and lblDays at 146+55+6=207.
        int X = lblGroup.Bounds.Right;
        if (this.optFixed.Bounds.Right > X)
        {
            X = this.optFixed.Bounds.Right;
        }
        X += 6;

        this.eventGroupSelector = new ItemGridControl();
        this.eventGroupSelector.Location = new Point(X, this.lblGroup.Location.Y - 2);
        this.eventGroupSelector.Size = new Size(188, lblGroup.Height + 6);
        this.eventGroupSelector.TabIndex = 1;
        this.Controls.Add(this.eventGroupSelector);

        this.txtDays.Location = new Point(X, this.txtDays.Location.Y);
        X = X + this.txtDays.Width + 6;
        this.lblDays.Location = new Point(X, this.lblDays.Location.Y);
    }

    private void LayoutDayFields()
    {
        // Both day text boxes share one column after chkDays2, and both unit labels share the next
        // one, 6 pixels apart.
        int X = this.chkDays2.Bounds.Right + 6;

        this.txtDays1.Location = new Point(X, this.txtDays1.Location.Y);
        this.txtDays2.Location = new Point(X, this.txtDays2.Location.Y);
        X = X + this.txtDays2.Width + 6;
        this.lblDays1.Location = new Point(X, this.lblDays1.Location.Y);
        this.lblDays2.Location = new Point(X, this.lblDays2.Location.Y);
    }

    #endregion Private

    #region Protected Overrides

    protected override void attachEventHandlers()
    {
        this.optionsPopupCommand.Click += new CommandEventHandler(this.optionsPopupCommand_Click);
        this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
        this.btnCreate.Click += new System.EventHandler(this.btnCreate_Click);
        this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
        this.Shown += new System.EventHandler(this.FormEventScenario_Shown);

        // All three day boxes use the same decimal key filter; the stored values are still parsed
        // with ParseDoubleOrZero, so text that does not parse becomes 0.
        this.txtDays.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        this.txtDays1.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        this.txtDays2.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);

        // One handler serves all three antecedent options.
        this.optFixed.CheckedChanged += new EventHandler(this.optEnd_CheckedChanged);
        this.optStart.CheckedChanged += new EventHandler(this.optEnd_CheckedChanged);
        this.optEnd.CheckedChanged += new EventHandler(this.optEnd_CheckedChanged);
        this.chkDays1.CheckedChanged += new EventHandler(chkDays1_CheckedChanged);
        this.chkDays2.CheckedChanged += new EventHandler(chkDays2_CheckedChanged);
    }

    protected override void setText()
    {
        this.lblNotes.Text = Localizer2.GetLocalizedString("8431");
        this.lblDst.Text = Localizer2.GetLocalizedString("8423");
        this.lblGroup.Text = Localizer2.GetLocalizedString("904") + AppConstants.ColonSeparator();
        this.lblAntecedent.Text = Localizer2.GetLocalizedString("8432");
        this.lblResults.Text = Localizer2.GetLocalizedString("1054") + ":";

        this.Text = Localizer2.GetLocalizedString("8140");
        this.btnRun.Text = Localizer2.GetLocalizedString("8429");
        this.btnCreate.Text = Localizer2.GetLocalizedString("598");
        this.btnCancel.Text = Localizer2.GetLocalizedString("32");

        this.lblDays.Text = Localizer2.GetLocalizedString("1183");
        this.optFixed.Text = Localizer2.GetLocalizedString("8427");
        this.optStart.Text = Localizer2.GetLocalizedString("8466");
        this.optEnd.Text = Localizer2.GetLocalizedString("8467");

        // Both checkboxes share one text, and both unit labels copy lblDays, so they must be set
        // after lblDays.
        this.chkDays1.Text = this.chkDays2.Text = Localizer2.GetLocalizedString("4732");
        this.lblDays1.Text = this.lblDays2.Text = this.lblDays.Text;

        this.lblAbbrPrefix.Text = Localizer2.GetLocalizedString("10072") + AppConstants.ColonSeparator();
        // The prefix box lines up with the group selector unless the prefix label is wider, in
        // which case it sits one margin past the label.
        this.txtAbbrPrefix.Left = Math.Max(this.lblAbbrPrefix.Right + LayoutHelpers.FormMargin, this.eventGroupSelector.Location.X);

    }

    private void chkDays2_CheckedChanged(object sender, EventArgs e)
    {
        // The checkbox's own Enabled state is part of the condition, so its text box stays
        // disabled while the matching option is not selected, even if the box is ticked.
        this.txtDays2.Enabled = this.lblDays2.Enabled = this.chkDays2.Enabled && this.chkDays2.Checked;
    }

    private void chkDays1_CheckedChanged(object sender, EventArgs e)
    {
        this.txtDays1.Enabled = this.lblDays1.Enabled = this.chkDays1.Enabled && this.chkDays1.Checked;
    }

    private void optEnd_CheckedChanged(object sender, EventArgs e)
    {
        // Switching options raises CheckedChanged on both the old and the new button; only the
        // newly checked one continues, so the grid is rebuilt once.
        if (((NRadioButton)sender).Checked)
        {
            // Fixed uses txtDays alone, Start enables only the first limit checkbox, and End
            // enables only the second; each text box follows its checkbox as in the checkbox
            // handlers.
            this.txtDays.Enabled = this.lblDays.Enabled = this.optFixed.Checked;

            this.chkDays1.Enabled = this.optStart.Checked;
            this.chkDays2.Enabled = this.optEnd.Checked;

            this.txtDays1.Enabled = this.lblDays1.Enabled = this.chkDays1.Enabled && this.chkDays1.Checked;
            this.txtDays2.Enabled = this.lblDays2.Enabled = this.chkDays2.Enabled && this.chkDays2.Checked;
            RefreshGrid();
        }
    }

    #endregion Protected Overrides

    #region Event Handlers

    private void FormEventScenario_Shown(object sender, EventArgs e)
    {
        // The binder is created before any setting below is applied, because setting a radio
        // option fires optEnd_CheckedChanged, which calls RefreshGrid and uses the binder.
        this.scenarioBinder = new ScenarioGridBinder(this.txtDst, this.txtAbbrPrefix, this.grid);
        this.scenarioBinder.SetupGrid();

        this.txtDst.Text = this.formMain.gclass1_0.string_136;
        // Subscribed after the stored folder is put in, so restoring the text does not rebuild the
        // grid early.
        this.txtDst.TextChanged += txtDst_TextChanged;

        string mainScenario = Localizer2.GetLocalizedString("2048");
        // Index 0 is always the main entry; stored groups follow in list order.
        eventGroupSelector.items.AddText(mainScenario);
        List<SeriesStyle> list = this.formMain.Graph.EventsManager.GetGroupList();
        if (list != null && list.Count > 0)
        {
            for (int i = 0; i < list.Count; i++)
            {
                this.eventGroupSelector.items.AddText(list[i].Name);
            }
        }

        // The main entry is matched against its localized text; any other stored name is located
        // by DisplayText, and if nothing matches, the index stays negative and falls back to 0.
        if (this.formMain.gclass1_0.string_137 == mainScenario)
        {
            this.eventGroupSelector.SelectedIndex(0);
        }
        else
        {
            this.eventGroupSelector.DisplayText(this.formMain.gclass1_0.string_137);
        }

        if (this.eventGroupSelector.SelectedIndex() < 0)
        {
            this.eventGroupSelector.SelectedIndex(0);
        }

        this.txtDays.Text = this.formMain.gclass1_0.double_1.ToString();

        this.txtDays1.Text = this.formMain.gclass1_0.double_2.ToString();
        this.txtDays2.Text = this.formMain.gclass1_0.double_3.ToString();

        this.chkDays1.Checked = this.formMain.gclass1_0.bool_8;
        this.chkDays2.Checked = this.formMain.gclass1_0.bool_9;

        // int_20 encodes the option: 1 is start, 2 is end, and any other value is fixed, the same
        // mapping ValidateAndSaveSettings writes back.
        if (this.formMain.gclass1_0.int_20 == 1)
        {
            this.optStart.Checked = true;
        }
        else if (this.formMain.gclass1_0.int_20 == 2)
        {
            this.optEnd.Checked = true;
        }
        else
        {
            this.optFixed.Checked = true;
        }

        this.txtAbbrPrefix.Text = this.formMain.gclass1_0.string_138;

        // Hooked last so restoring the selection above does not trigger a refresh.
        this.eventGroupSelector.SelectedIndexChanged(new EventHandler(this.EventGroup_SelectedIndexChanged));

        // Needed even though checking a radio button already refreshes: if the option was checked
        // already, no CheckedChanged fires.
        this.RefreshGrid();
    }

    private void EventGroup_SelectedIndexChanged(object sender, EventArgs e)
    {
        this.RefreshGrid();
    }

    private void txtDst_TextChanged(object sender, EventArgs e)
    {
        this.RefreshGrid();
    }

    private void btnRun_Click(object sender, EventArgs e)
    {
        if (!this.ValidateAndSaveSettings())
        {
            return;
        }

        List<string> buildFiles = new List<string>();

        if (this.CreateScenarios(buildFiles))
        {
            // Same path as Create, but stores the result of FindRaingageIndices for the files that
            // ExecuteRows collected in Tag before closing with OK.
            this.Tag = FormDesignStormScenario.FindRaingageIndices(buildFiles);
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }

    private void btnCreate_Click(object sender, EventArgs e)
    {
        if (!this.ValidateAndSaveSettings())
        {
            return;
        }

        List<string> list = new List<string>();

        if (this.CreateScenarios(list))
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        this.Close();
    }

    private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
    {
        // txtDst is handed to the file picker; any change to its text rebuilds the grid through
        // txtDst_TextChanged.
        this.formMain.GetPOIStore().SelectFile(this.lblDst.Text, this.txtDst, this.formMain.gclass1_0.string_104, this, null);
    }
    #endregion Event Handlers

    private bool ValidateAndSaveSettings()
    {
        // The destination must be non-empty and an existing directory; otherwise only the message
        // in the else branch is shown and nothing is saved.
        if (!string.IsNullOrEmpty(this.txtDst.Text) && Directory.Exists(this.txtDst.Text))
        {
            if (this.grid.Rows.Count == 0)
            {
                FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("5273"), GigaChart.DefaultFileLabel()), this.Text, MessageBoxIcon.Hand);
                return false;
            }

            // Keys are row start times at minute resolution, so two events starting, for example,
            // 15 and 45 seconds into the same minute get the same name and count as duplicates.
            Dictionary<string, int> dict = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            StringBuilder sb = new StringBuilder();

            DisaggregationEngine.StormEvent previousEvent;
            DisaggregationEngine.StormEvent currentEvent;
            string name;
            for (int i = 0; i < this.grid.Rows.Count; i++)
            {
                currentEvent = (DisaggregationEngine.StormEvent)this.scenarioBinder.GetRowObject(i);
                name = currentEvent.StartTime.ToString(FormEventScenario.TimestampFormat);

                // Duplicates are gathered and reported together after the loop; a duplicate row
                // also skips the overlap check below.
                if (dict.ContainsKey(name))
                {
                    sb.AppendLine("\t" + name);
                    continue;
                }

                dict.Add(name, i);

                // Overlap is checked only between neighbouring rows and only for the start and end
                // options; the first overlap found shows both time spans and stops validation.
                if (i > 0 && !this.optFixed.Checked)
                {
                    previousEvent = (DisaggregationEngine.StormEvent)this.scenarioBinder.GetRowObject(i - 1);

                    if (previousEvent.EndTime > currentEvent.StartTime)
                    {
                        FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("8469") + "\r\n\r\n" +
                            string.Format("{0} - {1}", previousEvent.StartTime, previousEvent.EndTime) + "\r\n" +
                            string.Format("{0} - {1}", currentEvent.StartTime, currentEvent.EndTime),
                            this.Text, MessageBoxIcon.Hand);

                        return false;
                    }
                }
            }

            if (sb.Length > 0)
            {
                FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("2619"), sb.ToString()), this.Text, MessageBoxIcon.Hand);
                return false;
            }

            // Settings are written back only after every check has passed, so a rejected attempt
            // leaves the stored values unchanged.
            this.formMain.gclass1_0.string_136 = this.txtDst.Text;
            this.formMain.gclass1_0.string_137 = this.eventGroupSelector.Text;

            this.formMain.gclass1_0.double_1 = AppHelpers.ParseDoubleOrZero(this.txtDays.Text);

            if (this.optStart.Checked)
            {
                this.formMain.gclass1_0.int_20 = 1;
            }
            else if (this.optEnd.Checked)
            {
                this.formMain.gclass1_0.int_20 = 2;
            }
            else
            {
                this.formMain.gclass1_0.int_20 = 0;
            }

            this.formMain.gclass1_0.double_2 = AppHelpers.ParseDoubleOrZero(this.txtDays1.Text);
            this.formMain.gclass1_0.double_3 = AppHelpers.ParseDoubleOrZero(this.txtDays2.Text);
            this.formMain.gclass1_0.bool_8 = this.chkDays1.Checked;
            this.formMain.gclass1_0.bool_9 = this.chkDays2.Checked;
            this.formMain.gclass1_0.string_138 = this.txtAbbrPrefix.Text;

            // Called after all fields above are assigned.
            this.formMain.gclass1_0.method_115();

            return true;
        }
        else
        {
            // The destination label is lower-cased and its last character dropped, on the
            // assumption that the label text ends in a trailing colon. An empty label stays empty.
            FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("1719"), this.lblDst.Text.ToLower().Substring(0, Math.Max(this.lblDst.Text.Length - 1, 0))),
                this.Text, MessageBoxIcon.Hand);

            this.txtDst.Focus();
        }
        return false;
    }

    private bool CreateScenarios(List<string> buildFiles)
    {
        StringBuilder sb = new StringBuilder();

        try
        {
            // The dialog is disabled while rows execute and re-enabled in the outer finally,
            // whichever way the method leaves.
            this.Enabled = false;

            // Returns false when the binder rejects its inputs; this method adds no message of its
            // own for that case.
            if (!this.scenarioBinder.ValidateInputs())
            {
                return false;
            }

            // The project options are captured first and restored in the inner finally, so they
            // come back even if ExecuteRows throws.
            string[] options = FormDesignStormScenario.GetProjectOptions(this.formMain.GetProject());

            try
            {
                this.scenarioBinder.ExecuteRows(buildFiles, sb, this, null);
            }
            finally
            {
                FormDesignStormScenario.SetProjectOptions(this.formMain.GetProject(), options);
            }

            this.formMain.ResetStatusDetails();
            this.formMain.gclass1_0.RefreshLinkedScenarios();

            return true;
        }
        catch (Exception ex)
        {
            // Exceptions are not rethrown; their details join any messages ExecuteRows wrote, and
            // the method returns false.
            sb.AppendLine(AppHelpers.GetExceptionDetails(ex));
        }
        finally
        {
            this.Enabled = true;
            // The log is written whenever sb has text, including after a successful run where
            // ExecuteRows appended messages.
            if (sb.Length > 0)
            {
                string s = string.Format(Localizer2.GetLocalizedString("6736"), this.Text);
                this.formMain.WriteLogMessage(sb.ToString(), s);
            }
        }

        return false;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }

        base.Dispose(disposing);
    }

    #region [ Code ]
    /// <summary>
    /// Shared by row names and the duplicate check, so the two always agree on what counts as the
    /// same event.
    /// </summary>
    internal const string TimestampFormat = "yyyy.MM.dd HH.mm";
    #region [ Methods ]
    /// <summary>
    /// Returns the antecedent period in days for the event at index. Fixed returns the stored
    /// double_1 unchanged. Otherwise it needs events[index + 1] to exist and measures to the next
    /// event's start from this event's start (start option) or end (end option). The period is
    /// capped by double_2 or double_3 when bool_8 or bool_9 is set, and negatives are raised to 0.
    /// Example: starts 36 hours apart give 1.5 days, and a cap of 1 lowers that to 1. The limits
    /// come from gclass1_0, so they reflect what ValidateAndSaveSettings last saved, not the
    /// current text boxes.
    /// </summary>
    internal double ComputeDays(int index)
    {
        DisaggregationEngine.StormEvent currentEvent;
        DisaggregationEngine.StormEvent nextEvent;
        double num;
        if (this.optFixed.Checked)
        {
            num = this.formMain.gclass1_0.double_1;
        }
        else
        {
            currentEvent = this.events[index];
            index++;
            nextEvent = this.events[index];
            if (this.optStart.Checked)
            {
                num = (nextEvent.StartTime - currentEvent.StartTime).TotalDays;
                if (this.formMain.gclass1_0.bool_8 && num > this.formMain.gclass1_0.double_2)
                {
                    num = this.formMain.gclass1_0.double_2;
                }
            }
            else
            {
                num = (nextEvent.StartTime - currentEvent.EndTime).TotalDays;
                if (this.formMain.gclass1_0.bool_9 && num > this.formMain.gclass1_0.double_3)
                {
                    num = this.formMain.gclass1_0.double_3;
                }
            }

            if (num < (double)0)
            {
                num = (double)0;
            }
        }

        return num;
    }

    private void RefreshGrid()
    {
        try
        {
            this.grid.Rows.Clear();

            Dictionary<string, SeriesStyle> dictionary = null;
            // Index 0 is the main entry and passes null; any other index passes a dictionary
            // holding only the selected group's name.
            if (this.eventGroupSelector.SelectedIndex() > 0)
            {
                dictionary = new Dictionary<string, SeriesStyle>(StringComparer.InvariantCultureIgnoreCase);
                SeriesStyle style = new SeriesStyle(this.eventGroupSelector.Text);
                dictionary.Add(this.eventGroupSelector.Text, style);
            }

            this.events = this.formMain.Graph.EventsManager.GetEventsInGroups(dictionary);

            // If the binder cannot read the destination folder, the grid stays empty, but the
            // finally block still resets the result label.
            if (!this.scenarioBinder.TryReadFolder())
            {
                return;
            }

            string format = FormDesignStormScenario.GetScenarioNameFormat();
            for (int i = 0; i < this.events.Count; i++)
            {
                // Outside the fixed option the first event gets no row, so every listed event has
                // an earlier event in the list.
                if (this.optFixed.Checked || i != 0)
                {
                    string startText = this.events[i].StartTime.ToString(FormEventScenario.TimestampFormat);
                    this.scenarioBinder.AddRow(string.Format(format, startText), this.events[i]);
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            this.lblResults.Text = Localizer2.GetLocalizedString("1054") + ":";
            // The label gains a count only when rows exist: more than one row uses the text from
            // key 2500 and a single row the text from key 5860; zero rows leave just the caption.
            if (this.grid.Rows.Count > 1)
            {
                this.lblResults.Text += string.Format(" {0} {1}", this.grid.Rows.Count, Localizer2.GetLocalizedString("2500").ToLower());
            }
            else if (this.grid.Rows.Count == 1)
            {
                this.lblResults.Text += string.Format(" {0} {1}", this.grid.Rows.Count, Localizer2.GetLocalizedString("5860").ToLower());
            }
        }
    }

    #endregion [ Methods ]
    #endregion [ Code ]

    #region InitializeComponent

    /// <summary>
    /// Designer texts such as "nButton1" are replaced by setText, and several positions are moved
    /// afterwards by LayoutGroupSelector and LayoutDayFields.
    /// </summary>
    private void InitializeComponent()
    {
            this.lblNotes = new System.Windows.Forms.Label();
            this.lblAntecedent = new System.Windows.Forms.Label();
            this.lblGroup = new System.Windows.Forms.Label();
            this.lblDst = new System.Windows.Forms.Label();
            this.txtDst = new CaptionTextBox();
            this.barDst = new StyledToolbar();
            this.optionsPopupCommand = new Nevron.UI.WinForm.Controls.NCommand();
            this.txtDays = new CaptionTextBox();
            this.lblDays = new System.Windows.Forms.Label();
            this.lblResults = new System.Windows.Forms.Label();
            this.btnRun = new Nevron.UI.WinForm.Controls.NButton();
            this.grid = new ScrollableDataGridView();
            this.btnCreate = new Nevron.UI.WinForm.Controls.NButton();
            this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
            this.lblDays2 = new System.Windows.Forms.Label();
            this.lblDays1 = new System.Windows.Forms.Label();
            this.txtDays2 = new CaptionTextBox();
            this.optStart = new Nevron.UI.WinForm.Controls.NRadioButton();
            this.txtDays1 = new CaptionTextBox();
            this.optEnd = new Nevron.UI.WinForm.Controls.NRadioButton();
            this.optFixed = new Nevron.UI.WinForm.Controls.NRadioButton();
            this.chkDays2 = new Nevron.UI.WinForm.Controls.NCheckBox();
            this.chkDays1 = new Nevron.UI.WinForm.Controls.NCheckBox();
            this.lblAbbrPrefix = new System.Windows.Forms.Label();
            this.txtAbbrPrefix = new CaptionTextBox();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            this.SuspendLayout();
            // 
            // lblNotes
            // 
            this.lblNotes.AutoSize = true;
            this.lblNotes.Location = new System.Drawing.Point(25, 19);
            this.lblNotes.Name = "lblNotes";
            this.lblNotes.Size = new System.Drawing.Size(338, 13);
            this.lblNotes.TabIndex = 0;
            this.lblNotes.Text = "Create a scenario for each event, based on the currently open project.";
            // 
            // lblAntecedent
            // 
            this.lblAntecedent.AutoSize = true;
            this.lblAntecedent.Location = new System.Drawing.Point(25, 125);
            this.lblAntecedent.Name = "lblAntecedent";
            this.lblAntecedent.Size = new System.Drawing.Size(97, 13);
            this.lblAntecedent.TabIndex = 2;
            this.lblAntecedent.Text = "Antecedent period:";
            // 
            // lblGroup
            // 
            this.lblGroup.AutoSize = true;
            this.lblGroup.Location = new System.Drawing.Point(25, 95);
            this.lblGroup.Name = "lblGroup";
            this.lblGroup.Size = new System.Drawing.Size(68, 13);
            this.lblGroup.TabIndex = 3;
            this.lblGroup.Text = "Event group:";
            // 
            // lblDst
            // 
            this.lblDst.AutoSize = true;
            this.lblDst.Location = new System.Drawing.Point(25, 47);
            this.lblDst.Name = "lblDst";
            this.lblDst.Size = new System.Drawing.Size(178, 13);
            this.lblDst.TabIndex = 4;
            this.lblDst.Text = "Destination folder for new scenarios:";
            // 
            // txtDst
            // 
            this.txtDst.Caption = null;
            this.txtDst.SetPasteFilterEnabled(false);
            this.txtDst.Location = new System.Drawing.Point(28, 63);
            this.txtDst.Name = "txtDst";
            this.txtDst.Size = new System.Drawing.Size(397, 18);
            this.txtDst.TabIndex = 0;
            // 
            // barDst
            // 
            this.barDst.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.System;
            this.barDst.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
            this.optionsPopupCommand});
            this.barDst.HasGripper = false;
            this.barDst.Location = new System.Drawing.Point(431, 55);
            this.barDst.Name = "barDst";
            this.barDst.Size = new System.Drawing.Size(26, 26);
            // 
            // optionsPopupCommand
            // 
            this.optionsPopupCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
            // 
            // txtDays
            // 
            this.txtDays.Caption = null;
            this.txtDays.SetPasteFilterEnabled(false);
            this.txtDays.Location = new System.Drawing.Point(146, 145);
            this.txtDays.Name = "txtDays";
            this.txtDays.Size = new System.Drawing.Size(55, 18);
            this.txtDays.TabIndex = 3;
            // 
            // lblDays
            // 
            this.lblDays.AutoSize = true;
            this.lblDays.Location = new System.Drawing.Point(210, 147);
            this.lblDays.Name = "lblDays";
            this.lblDays.Size = new System.Drawing.Size(29, 13);
            this.lblDays.TabIndex = 22;
            this.lblDays.Text = "days";
            // 
            // lblResults
            // 
            this.lblResults.AutoSize = true;
            this.lblResults.Location = new System.Drawing.Point(25, 303);
            this.lblResults.Name = "lblResults";
            this.lblResults.Size = new System.Drawing.Size(65, 13);
            this.lblResults.TabIndex = 23;
            this.lblResults.Text = "place holder";
            // 
            // btnRun
            // 
            this.btnRun.Location = new System.Drawing.Point(220, 508);
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new System.Drawing.Size(110, 23);
            this.btnRun.TabIndex = 16;
            this.btnRun.Text = "nButton3";
            // 
            // grid
            // 
            this.grid.AllowUserToAddRows = false;
            this.grid.AllowUserToDeleteRows = false;
            this.grid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.grid.Location = new System.Drawing.Point(26, 319);
            this.grid.Name = "grid";
            this.grid.ReadOnly = true;
            this.grid.Size = new System.Drawing.Size(452, 183);
            this.grid.TabIndex = 10;
            // 
            // btnCreate
            // 
            this.btnCreate.Location = new System.Drawing.Point(336, 508);
            this.btnCreate.Name = "btnCreate";
            this.btnCreate.Size = new System.Drawing.Size(75, 23);
            this.btnCreate.TabIndex = 17;
            this.btnCreate.Text = "nButton2";
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(417, 508);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 18;
            this.btnCancel.Text = "nButton1";
            // 
            // lblDays2
            // 
            this.lblDays2.AutoSize = true;
            this.lblDays2.Location = new System.Drawing.Point(207, 244);
            this.lblDays2.Name = "lblDays2";
            this.lblDays2.Size = new System.Drawing.Size(21, 13);
            this.lblDays2.TabIndex = 34;
            this.lblDays2.Text = "hrs";
            // 
            // lblDays1
            // 
            this.lblDays1.AutoSize = true;
            this.lblDays1.Location = new System.Drawing.Point(207, 196);
            this.lblDays1.Name = "lblDays1";
            this.lblDays1.Size = new System.Drawing.Size(21, 13);
            this.lblDays1.TabIndex = 33;
            this.lblDays1.Text = "hrs";
            // 
            // txtDays2
            // 
            this.txtDays2.Caption = null;
            this.txtDays2.SetPasteFilterEnabled(false);
            this.txtDays2.Location = new System.Drawing.Point(146, 241);
            this.txtDays2.Name = "txtDays2";
            this.txtDays2.Size = new System.Drawing.Size(55, 18);
            this.txtDays2.TabIndex = 9;
            // 
            // optStart
            // 
            this.optStart.ButtonProperties.BorderOffset = 2;
            this.optStart.Location = new System.Drawing.Point(72, 169);
            this.optStart.Name = "optStart";
            this.optStart.Size = new System.Drawing.Size(68, 18);
            this.optStart.TabIndex = 4;
            this.optStart.Text = "Fixed at";
            // 
            // txtDays1
            // 
            this.txtDays1.Caption = null;
            this.txtDays1.SetPasteFilterEnabled(false);
            this.txtDays1.Location = new System.Drawing.Point(146, 193);
            this.txtDays1.Name = "txtDays1";
            this.txtDays1.Size = new System.Drawing.Size(55, 18);
            this.txtDays1.TabIndex = 6;
            // 
            // optEnd
            // 
            this.optEnd.ButtonProperties.BorderOffset = 2;
            this.optEnd.Location = new System.Drawing.Point(72, 217);
            this.optEnd.Name = "optEnd";
            this.optEnd.Size = new System.Drawing.Size(95, 18);
            this.optEnd.TabIndex = 7;
            this.optEnd.Text = "Storm +";
            // 
            // optFixed
            // 
            this.optFixed.ButtonProperties.BorderOffset = 2;
            this.optFixed.Location = new System.Drawing.Point(72, 145);
            this.optFixed.Name = "optFixed";
            this.optFixed.Size = new System.Drawing.Size(68, 18);
            this.optFixed.TabIndex = 2;
            this.optFixed.Text = "Fixed at";
            // 
            // chkDays2
            // 
            this.chkDays2.ButtonProperties.BorderOffset = 2;
            this.chkDays2.Location = new System.Drawing.Point(106, 242);
            this.chkDays2.Name = "chkDays2";
            this.chkDays2.Size = new System.Drawing.Size(82, 17);
            this.chkDays2.TabIndex = 8;
            this.chkDays2.Text = "checkBox1";
            this.chkDays2.UseVisualStyleBackColor = true;
            // 
            // chkDays1
            // 
            this.chkDays1.ButtonProperties.BorderOffset = 2;
            this.chkDays1.Location = new System.Drawing.Point(106, 194);
            this.chkDays1.Name = "chkDays1";
            this.chkDays1.Size = new System.Drawing.Size(82, 17);
            this.chkDays1.TabIndex = 5;
            this.chkDays1.Text = "checkBox1";
            this.chkDays1.UseVisualStyleBackColor = true;
            // 
            // lblAbbrPrefix
            // 
            this.lblAbbrPrefix.AutoSize = true;
            this.lblAbbrPrefix.Location = new System.Drawing.Point(25, 274);
            this.lblAbbrPrefix.Name = "lblAbbrPrefix";
            this.lblAbbrPrefix.Size = new System.Drawing.Size(94, 13);
            this.lblAbbrPrefix.TabIndex = 37;
            this.lblAbbrPrefix.Text = "Abbreviation prefix";
            // 
            // txtAbbrPrefix
            // 
            this.txtAbbrPrefix.Caption = null;
            this.txtAbbrPrefix.SetPasteFilterEnabled(false);
            this.txtAbbrPrefix.Location = new System.Drawing.Point(133, 273);
            this.txtAbbrPrefix.Name = "txtAbbrPrefix";
            this.txtAbbrPrefix.Size = new System.Drawing.Size(55, 18);
            this.txtAbbrPrefix.TabIndex = 11;
            // 
            // FormEventScenario
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(504, 543);
            this.Controls.Add(this.lblAbbrPrefix);
            this.Controls.Add(this.txtAbbrPrefix);
            this.Controls.Add(this.chkDays1);
            this.Controls.Add(this.chkDays2);
            this.Controls.Add(this.optFixed);
            this.Controls.Add(this.lblDays2);
            this.Controls.Add(this.lblDays1);
            this.Controls.Add(this.txtDays2);
            this.Controls.Add(this.optStart);
            this.Controls.Add(this.txtDays1);
            this.Controls.Add(this.optEnd);
            this.Controls.Add(this.lblResults);
            this.Controls.Add(this.btnRun);
            this.Controls.Add(this.grid);
            this.Controls.Add(this.btnCreate);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblDays);
            this.Controls.Add(this.barDst);
            this.Controls.Add(this.txtDays);
            this.Controls.Add(this.lblAntecedent);
            this.Controls.Add(this.txtDst);
            this.Controls.Add(this.lblDst);
            this.Controls.Add(this.lblGroup);
            this.Controls.Add(this.lblNotes);
            this.Name = "FormEventScenario";
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

    }

    #endregion InitializeComponent
    #endregion Methods
}
