/*
 * Edits the summary-table export settings of one report item: the destination (database file, SQL
 * link, or none), which summary tables to produce, and for which scenarios. Show copies a
 * ReportItem's TimeseriesSection into the destination combo and the two checked lists, IsVisible
 * validates the choices and may create the output file, and Hide writes the selections back into
 * that same section. The shared m_options reference is set only by Show, and Hide, IsVisible and
 * the browse handler dereference it without a null check, so Show must run before them. The
 * destination index (0, 1, other) maps the same way in ChangeTableSource, Show, Hide and
 * IsVisible.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;
using PCSWMM.Timeseries;
using PCSWMM.Enums;
using PCSWMM;

public partial class ReportSummaryTab : UserControl, IReportHost
{
    /// <summary>
    /// Passed to TranslateGeneralText in IsVisible; the returned text is prefixed to a bare file
    /// name that has no directory part.
    /// </summary>
    internal const string        SummaryKey = "summary";

    #region Private Members

    private int                 m_tabIndex;
    private string              m_title;

    private ReportItem          m_options;
    private FormMain            formMain;
    private FormReporting       m_reportForm;
    /// <summary>
    /// Set while the select-all boxes are synced in code, so their CheckedChanged handlers do not
    /// check or uncheck every list item.
    /// </summary>
    private bool                m_ignoreEvents;

    #endregion

    #region Properties

    public int GetTabId()
    {
        return m_tabIndex;
    }

    private void SetTabId(int value)
    {
        m_tabIndex = value;
    }

    public string GetTitle()
    {
        return m_title;
    }

    private void SetTitle(string value)
    {
        m_title = value;
    }

    #endregion

    #region Constructors

    public ReportSummaryTab(int tabIndex, string title)
    {
        SetTitle(title);
        SetTabId(tabIndex);

        // Initialize
        InitializeComponent();

        formMain = AppContext.MainForm;

        if (DesignMode == false)
        {
            // Translate
            TranslateGUI();

            // Initialize controls
            ReportTableTab.PopulateDestinations(cmbDest);
            InitializeEvents();

            picTable.BackColor         = Color.Transparent;
            picTable.BackgroundImage   = Resources._32_Table;
            picTable.BackgroundImageLayout = ImageLayout.Center;
            lstSummaryTable.ShowFocusRect = false;

            // The setup button sits on top of the browse button; SetupTableMDB and SetupTableSQL
            // each make only one of them visible.
            btnSetupTable.Location = btnBrowseTable.Location;

            AppHelpers.ResizeCheckAndRadioButtons(this);
        }

        // Runs with m_options still null, so the path box ends up empty whichever destination is
        // selected.
        ChangeTableSource(null, null);
    }

    #endregion

    #region Methods

    private void TranslateGUI()
    {
        lblSummary.Text                 = Localizer2.GetLocalizedString("9938");
        btnSetupTable.Text              = Localizer2.GetLocalizedString("6093");
        btnBrowseTable.Text             = Localizer2.GetLocalizedString("178");
        chkAllTable.Text                = Localizer2.GetLocalizedString("13");
        lblSummaryList.Text             = Localizer2.GetLocalizedString("9939");
        lblDest.Text                    = Localizer2.GetLocalizedString("6140") + AppConstants.ColonSeparator();
        lblScenarios.Text               = Localizer2.GetLocalizedString("2500") + AppConstants.ColonSeparator();
        chkAllScenarios.Text            = chkAllTable.Text;

        // Only widens the button when the translated caption does not fit; it never shrinks it.
        int prevWidth = AppHelpers.GetControlTextWidth(btnSetupTable);
        if (prevWidth > btnSetupTable.Width)
        {
            btnSetupTable.Width = prevWidth;
        }
    }

    private void InitializeEvents()
    {
        chkAllTable.CheckedChanged  += chkAllTable_CheckedChanged;
        cmbDest.SelectedIndexChanged(ChangeTableSource);
        btnBrowseTable.Click        += btnBrowseTable_Click;
        btnSetupTable.Click         += btnSetupTable_Click;
        chkAllScenarios.CheckedChanged += chkAllScenarios_CheckedChanged;
    }

    private void ChangeTableSource(object sender, EventArgs e)
    {
        // Index 0 is the database file, 1 is SQL, and any other index, including -1, means no
        // table destination.
        if (cmbDest.SelectedIndex() == 0)
            SetupTableMDB();
        else if(cmbDest.SelectedIndex() == 1)
            SetupTableSQL();
        else
            SetupTableNone();
    }

    private void SetupTableMDB()
    {
        btnBrowseTable.Visible = true;
        btnBrowseTable.Enabled = true;
        btnSetupTable.Visible = false;
        // The null-conditional is needed because this also runs from the constructor, before Show
        // has supplied m_options.
        txtTablePath.Text = m_options?.TimeseriesSection.outputPath;
        txtTablePath.Enabled = true;
    }
    private void SetupTableSQL()
    {
        btnBrowseTable.Visible = false;
        btnSetupTable.Visible = true;
        btnSetupTable.Enabled = true;
        txtTablePath.Enabled = false;

        SetupTableText();
    }
    private void SetupTableNone()
    {
        btnBrowseTable.Enabled = false;
        btnSetupTable.Enabled = false;
        txtTablePath.Enabled = false;
        txtTablePath.Text = null;
    }
    private void btnBrowseTable_Click(object sender, EventArgs e)
    {
        string path = ReportTableTab.BrowseForTableFile();
        if (path != null)
        {
            // The chosen path goes to both the text box and the options at once; a cancelled
            // browse returns null and leaves both unchanged.
            txtTablePath.Text = m_options.TimeseriesSection.outputPath = path;
        }
    }

    private void btnSetupTable_Click(object sender, EventArgs e)
    {
        if (m_options == null)
            return;

        // A null link means the dialog was cancelled, so the existing link and format are kept.
        TimeseriesLink link = ReportTableTab.ShowSqlSetupDialog(m_options.TimeseriesSection.link);
        if (link != null)
        {
            // Format and link are stored immediately, not deferred to Hide, so SetupTableText can
            // show the new connection text.
            m_options.TimeseriesSection.format = TableFormat.SQL;
            m_options.TimeseriesSection.link = link;
            SetupTableText();
        }
    }

    private void SetupTableText()
    {
        if (m_options != null && m_options.TimeseriesSection.format == TableFormat.SQL)
        {
            txtTablePath.Text = m_options.TimeseriesSection.GetConnectionText();
        }
        else
        {
            txtTablePath.Text = null;
        }
    }

    private void chkAllTable_CheckedChanged(object sender, EventArgs e)
    {
        if (m_ignoreEvents)
            return;

        ListBoxExtensions.SetAllChecked(lstSummaryTable, chkAllTable.Checked);
    }

    void chkAllScenarios_CheckedChanged(object sender, EventArgs e)
    {
        if (m_ignoreEvents)
            return;

        ListBoxExtensions.SetAllChecked(lstScenarios, chkAllScenarios.Checked);
    }

    public void Show(ReportItem options, FormReporting form)
    {
        m_options   = options;
        m_reportForm = form;

        PopulateSummaryList();
        PopulateScenarioList();

        // Any format other than SQL or MDB, such as TEXT, selects the third destination; the
        // explicit Setup call then sets buttons and path text for that choice.
        if(options.TimeseriesSection.format == TableFormat.SQL)
        {
            cmbDest.SelectedIndex(1);
            SetupTableSQL();
        }
        else if (options.TimeseriesSection.format == TableFormat.MDB)
        {
            cmbDest.SelectedIndex(0);
            SetupTableMDB();
        }
        else
        {
            cmbDest.SelectedIndex(2);
            SetupTableNone();
        }
    }

    private void PopulateScenarioList()
    {
        lstScenarios.Items.Clear();

        int count = 0;

        if (formMain.ActiveProject != null)
        {
            for( int i = 0; i < formMain.ActiveProject.m_scenarioArray.Count; i++)
            {
                // Each item wraps the scenario object, but only its name is saved by Hide, so the
                // saved selection is matched back by name here.
                NListBoxItem item = new NListBoxItem(formMain.ActiveProject.m_scenarioArray[i]);
                item.Text = formMain.ActiveProject.m_scenarioArray[i].GetName();
                lstScenarios.Items.Add(item);

                if (m_options.TimeseriesSection.scenarioNames.Contains(formMain.ActiveProject.m_scenarioArray[i].GetName()))
                {
                    item.Checked = true;
                    count++;
                }
            }
        }

        // Select-all is checked only if at least one item exists and every item is checked; with 3
        // scenarios and 3 saved names it is checked, with an empty list it stays unchecked.
        m_ignoreEvents = true;
        chkAllScenarios.Checked = count > 0 && count == lstScenarios.Items.Count;
        m_ignoreEvents = false;
    }

    private void PopulateSummaryList()
    {
        int checkedCount = 0;
        lstSummaryTable.Items.Clear();

        // Populate list with all results possible
        foreach (string result in GetSummaryVars())
        {
            lstSummaryTable.Items.Add(result);
            // Check the item if its saved in model
            for (int i = 0; i < m_options.TimeseriesSection.tableNames.Count; ++i)
            {
                if (m_options.TimeseriesSection.tableNames[i] == result)
                {
                    lstSummaryTable.Items[lstSummaryTable.Items.Count - 1].Checked = true;
                    checkedCount++;
                    break;
                }
            }
        }

        m_ignoreEvents = true;
        chkAllTable.Checked = checkedCount > 0 && checkedCount == lstSummaryTable.Items.Count;
        m_ignoreEvents = false;
    }

    /// <summary>
    /// Builds the list as category names, then standard table names, then the active project's
    /// custom summary names; duplicates are not removed.
    /// </summary>
    private List<string> GetSummaryVars()
    {
        var allVars = new List<string>();

        allVars.AddRange(SummaryTableBuilder.GetCategoryNames());

        // Summary Vars
        allVars.AddRange(FormSummary.BuildTableNames());

        // Custom Summary Vars
        if (formMain.ActiveProject != null)
        {
            foreach (var result in formMain.ActiveProject.m_customSummaries.Values)
            {
                allVars.Add(result.Name);
            }
        }

        return allVars;
    }

    /// <summary>
    /// Hides Control.Hide with new and does not call the base method; it only writes the tab's
    /// state back into m_options.
    /// </summary>
    public new void Hide()
    {
        // Add export type
        if (cmbDest.SelectedIndex() == 0)
        {
            // Only the file destination stores the path; for SQL the link was already saved by the
            // setup dialog, and other destinations leave outputPath as it was.
            m_options.TimeseriesSection.format = TableFormat.MDB;
            m_options.TimeseriesSection.outputPath   = txtTablePath.Text;
        }
        else if (cmbDest.SelectedIndex() == 1)
        {
            m_options.TimeseriesSection.format = TableFormat.SQL;
        }
        else
        {
            m_options.TimeseriesSection.format = TableFormat.TEXT;
        }


        // Export Results
        m_options.TimeseriesSection.tableNames.Clear();
        for (int i = 0; i < lstSummaryTable.Items.Count; i++)
        {
            if (lstSummaryTable.Items[i].Checked)
                m_options.TimeseriesSection.tableNames.Add(lstSummaryTable.Items[i].Text);
        }

        // Export Scenarios
        m_options.TimeseriesSection.scenarioNames.Clear();
        for (int i = 0; i < lstScenarios.Items.Count; i++)
        {
            if (lstScenarios.Items[i].Checked)
                m_options.TimeseriesSection.scenarioNames.Add(lstScenarios.Items[i].Text);
        }

    }

    /// <summary>
    /// Acts as the tab's validation: on failure it reports the error on the offending control and
    /// returns false. With no active project every check is skipped.
    /// </summary>
    public bool IsVisible()
    {
        // No active project?
        if ( formMain.ActiveProject == null)
            return true;

        if(cmbDest.SelectedIndex() == 1)
        {
            // A null connection is treated as a failed link; the error is shown with no message,
            // anchored on the setup button.
            if(m_options.TimeseriesSection.link.OpenConnection() == null)
            {
                m_reportForm.ShowValidationError(null, GetTabId(), btnSetupTable);
                return false;
            }
        }

        // Make sure an file was selected if results should be exported
        else if (cmbDest.SelectedIndex() == 0)
        {
            if (string.IsNullOrEmpty(txtTablePath.Text))
            {
                m_reportForm.ShowValidationError(Localizer2.GetLocalizedString("6169"), GetTabId(), txtTablePath);
                return false;
            }

            string path = txtTablePath.Text;
            string ext = Path.GetExtension(path);

            // A bare name such as "out.mdb" has no directory part, so it gets the translated
            // summary prefix and the text box is updated to match.
            if (string.IsNullOrEmpty(Path.GetDirectoryName(path))) 
            {
                path = txtTablePath.Text = m_reportForm.TranslateGeneralText(SummaryKey) + path; // relative path
            }
            
            // An existing file is used as is, whatever its extension; only a new file is created
            // here.
            if (!File.Exists(path))  // new file
            {
                // Anything that is not .accdb or .mdb becomes an .xls workbook: "r.xlsx" becomes
                // "r.xls", "r" becomes "r.xls", and "r.csv" becomes "r.csv.xls". Extensions are
                // compared trimmed and case-insensitively.
                if (!AppHelpers.EqualsIgnoreCaseTrimmed(ext, ".accdb") && !AppHelpers.EqualsIgnoreCaseTrimmed(ext, ".mdb"))
                {
                    // adjust extension name
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(ext, ".xlsx"))  // Excel
                    {
                        path = Path.ChangeExtension(path, ".xls");
                        txtTablePath.Text = path;
                        ext = ".xls";
                    }
                    if (!AppHelpers.EqualsIgnoreCaseTrimmed(ext, ".xls"))
                    {
                        path += ".xls";
                        txtTablePath.Text = path;
                    }
                    FormImport.CreateExcelDatabase(path, "Report");
                }
                else
                {
                    AppHelpers.EnsureDatabaseFile(path);
                }
            }
        }

        // This selection check runs for every destination, including the third one.
        if (!isAnyScenarioOrSummaryTableSelected())
        {
            m_reportForm.ShowValidationError(Localizer2.GetLocalizedString("8138"), GetTabId(), txtTablePath);
            return false;
        }

        return true;
    }

    /// <summary>
    /// If no summary table is checked it returns true; otherwise at least one scenario must be
    /// checked. For example, two tables with no scenarios gives false, and no tables gives true
    /// whatever the scenarios.
    /// </summary>
    private bool isAnyScenarioOrSummaryTableSelected()
    {
        var anyItemsChecked = false;
        for (int i = 0; i < lstSummaryTable.Items.Count; i++)
        {
            if (lstSummaryTable.Items[i].Checked)
            {
                anyItemsChecked = true;
            }
        }

        if (!anyItemsChecked) return true;  // continue from Null Scenario

        for (int i = 0; i < lstScenarios.Items.Count; i++)
        {
            if (lstScenarios.Items[i].Checked)
            {
                return true;  // continue from valid scenario
            }
        }

        return false;
    }
    #endregion

    #region IReportHost Members
    /// <summary>
    /// Explicit interface member that exposes the control's container through IReportHost.
    /// </summary>
    Control IReportHost.Parent
    {
        get { return this.Parent; }
    }
    #endregion

    #region IComponent Members
    /// <summary>
    /// Disposes the designer's components container only when called with disposing true, then
    /// defers to the base control.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
    #endregion
}
