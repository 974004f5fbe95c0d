/*
 * Runs a report-editing dialog. A file manager on the left lists saved report items, the list box
 * chooses which settings tab is visible, and the tab hosts edit the loaded report. The constructor
 * builds the toolbar, tabs and layout in a fixed order, and the Shown handler loads the file list.
 * LoadFile, the interface entry point for a chosen item, sets currentReport and passes it to every
 * tab. ApplyChanges is the shared gate for OK, Save and Publish, and on close the item list is
 * handed back to the report manager.
 */
using PCSWMM.Scripts;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PCSWMM;

public partial class FormReporting : HelpAwareForm, IFileManagerParent
{
    /// <summary>
    /// Static so the selected report carries over when the form is closed and opened again in the
    /// same process; it is written on close and passed to LoadSettings on load.
    /// </summary>
    private static string lastReportName = null;

    /// <summary>
    /// Also static; remembers the last visible tab across openings of the form.
    /// </summary>
    private static int lastTabIndex = 0;

    private bool hasChanged;

    private FormMain formMain;

    /// <summary>
    /// The report being edited, or null when none is loaded; publish then does nothing and
    /// ApplyChanges succeeds without doing anything.
    /// </summary>
    private ReportItem currentReport;

    private ReportGeneralTab generalTab;

    /// <summary>
    /// Tab hosts in list-box order; each is built with tabs.Count as its index, so a host's
    /// position here, its list-box row and its constructor index all match.
    /// </summary>
    private List<IReportHost> tabs;

    private ReportingToolbar toolbar;
    
    private IContainer components;

    /// <summary>
    /// Never below 28 pixels; larger only when formMain.int_16 is larger.
    /// </summary>
    public int ItemHeight => Math.Max(formMain.int_16, 28);

    public bool HasChanged
    {
        get => hasChanged;
        private set => hasChanged = value;
    }

    public FormReporting(FormMain mainForm)
    {
        formMain = mainForm;
        base.Owner = mainForm;
        HelpTopic = 130;
        // The designer controls must exist before anything below; CreateToolbar needs pnlLeft, and
        // FillTabList and ArrangeTabPanels read the list that CreateTabs fills.
        InitializeComponent();
        CreateToolbar();
        setText();
        CreateTabs();
        FormMain.ApplyButtonTheme(this);
        ArrangeButtons();
        FillTabList();
        ArrangeTabPanels();
        attachEventHandlers();
        Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
        BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
    }

    private void CreateToolbar()
    {
        toolbar = new ReportingToolbar(this, pnlLeft);
    }

    private void CreateTabs()
    {
        // The general tab is kept in a field as well as in tabs because Save and
        // TranslateGeneralText call it directly; it is always index 0, which Save relies on when
        // it selects row 0.
        generalTab = new ReportGeneralTab(0, Localizer2.GetLocalizedString("998"));
        tabs = new List<IReportHost>();
        tabs.Add(AddTab(pnlGeneral, generalTab));
        // Optional tabs shift the later indexes: with the SWMM engine the map tab gets index 2,
        // otherwise 1.
        if (formMain.IsSwmmEngine())
        {
            tabs.Add(AddTab(pnlSummary, new ReportSummaryTab(tabs.Count, Localizer2.GetLocalizedString("9929"))));
        }
        tabs.Add(AddTab(pnlMap, new ReportMapTab(tabs.Count, Localizer2.GetLocalizedString("471"))));
        tabs.Add(AddTab(pnlGraph, new ReportGraphTab(tabs.Count, Localizer2.GetLocalizedString("5176"))));
        if (formMain.IsSwmmEngine() || formMain.IsEpanetEngine())
        {
            tabs.Add(AddTab(pnlProfile, new ReportProfileTab(tabs.Count, Localizer2.GetLocalizedString("5879"))));
        }
        tabs.Add(AddTab(pnlTable, new ReportTableTab(tabs.Count, Localizer2.GetLocalizedString("6105"))));
        tabs.Add(AddTab(pnlTS, new ReportTimeseriesTab(tabs.Count, Localizer2.GetLocalizedString("299"))));
        tabs.Add(AddTab(pnlKML, new ReportLayersTab(tabs.Count, Localizer2.GetLocalizedString("10035"))));
        if (formMain.IsSwmmEngine() && FormMain.IsCompactMode)
        {
            tabs.Add(AddTab(pnlFTS, new ReportForecastTSTab(tabs.Count, Localizer2.GetLocalizedString("6106"))));
        }
    }

    /// <summary>
    /// Stacks every host's container at pnlGeneral's position, widened to reach the form's right
    /// edge, and hides it; the selection handler then shows one at a time. With a form width of 950
    /// and X at 300, each panel becomes 652 wide.
    /// </summary>
    private void ArrangeTabPanels()
    {
        Point p1 = pnlGeneral.Location;
        Size s = pnlGeneral.Size;
        s.Width = Width - pnlGeneral.Location.X + 2;
        for (int i = 0; i < tabs.Count; i++)
        {
            Control parent = tabs[i].Parent;
            parent.Location = p1;
            parent.BackColor = Color.White;
            parent.Size = s;
            parent.Visible = false;
        }
    }

    /// <summary>
    /// The tab is expected to be a Control; it fills the container, so container.Controls holds it
    /// and becomes its Parent.
    /// </summary>
    private IReportHost AddTab(Control container, IReportHost tab)
    {
        Control control = tab as Control;
        container.Controls.Add(control);
        control.Dock = DockStyle.Fill;
        return tab;
    }

    internal string TranslateGeneralText(string text)
    {
        return generalTab.BuildFolderPath(text);
    }

    /// <summary>
    /// Puts the buttons on one row 12 pixels below pnlGeneral, right-aligned to its edge, then
    /// sizes the client area to end 12 pixels past Cancel. With the designer values (panel at
    /// 300,34 sized 631x558, buttons 75, 75 and 117 wide): y = 604, Cancel x = 856, OK x = 775,
    /// Publish x = 630, client size 943x639.
    /// </summary>
    private void ArrangeButtons()
    {
        int y = pnlGeneral.Bounds.Bottom + 12;
        int left = pnlGeneral.Bounds.Right - btnCancel.Width;
        btnCancel.Location = new Point(left, y);
        btnOK.Location = new Point(left - 6 - btnOK.Width, y);
        btnPublish.Location = new Point(btnOK.Location.X - 28 - btnPublish.Width, y);
        lstItems.Height = pnlGeneral.Height;
        lstItems.ItemHeight = LayoutHelpers.RowHeight;
        int width = btnCancel.Bounds.Right + 12;
        int height = btnCancel.Bounds.Bottom + 12;
        ClientSize = new Size(width, height);
    }

    protected override void attachEventHandlers()
    {
        Shown += FormReporting_Shown;
        btnCancel.Click += btnCancel_Click;
        btnOK.Click += btnOK_Click;
        btnPublish.Click += btnPublish_Click;
        FormClosing += FormReporting_FormClosing;
        pnlLeft.Deleted += pnlLeft_Deleted;
        // Lets the form see shortcut keys before the focused child control does.
        KeyPreview = true;
        KeyDown += FormReporting_KeyDown;
    }

    private void FormReporting_KeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            // Ctrl+N creates, Ctrl+S saves, Delete removes the selected item only when the file
            // manager allows it, and F6 publishes; errors go to an error dialog.
            if (e.Control && e.KeyCode == Keys.N)
            {
                pnlLeft.New(null);
            }
            else if (e.Control && e.KeyCode == Keys.S)
            {
                pnlLeft.Save();
            }
            else if (e.KeyCode == Keys.Delete)
            {
                if (pnlLeft.CanDelete())
                {
                    pnlLeft.Delete();
                }
            }
            else if (e.KeyCode == Keys.F6)
            {
                btnPublish_Click(null, null);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void pnlLeft_Deleted(object sender, FileItemDeletedEventsArgs e)
    {
        // Drops the current report if it was the deleted item, so later publish and apply calls
        // treat it as absent.
        if (currentReport != null && currentReport.Name == e.DeletedItem)
        {
            currentReport = null;
        }
        // Once the list is empty, the tab list and all tab panels are disabled.
        if (pnlLeft.NumItems == 0)
        {
            UpdateEnabledState();
        }
    }

    private void FillTabList()
    {
        for (int i = 0; i < tabs.Count; i++)
        {
            lstItems.Items.Add(tabs[i].GetTitle());
        }
        lstItems.SelectionMode = SelectionMode.One;
        lstItems.SelectedValueChanged += lstItems_SelectedValueChanged;
    }

    protected override void setText()
    {
        btnCancel.Text = Localizer2.GetLocalizedString("32");
        btnOK.Text = Localizer2.GetLocalizedString("66");
        btnPublish.Text = Localizer2.GetLocalizedString("1635");
        Text = Localizer2.GetLocalizedString("853");
    }

    private void FormReporting_FormClosing(object sender, FormClosingEventArgs e)
    {
        // SaveChanges returning false cancels the close and keeps the form open.
        if (!pnlLeft.SaveChanges(true))
        {
            e.Cancel = true;
            return;
        }
        // Remembered for the next opening; null when the file manager has no last item.
        lastReportName = pnlLeft.LastFileItem?.Name;
        List<IFileItem> allFiles = pnlLeft.GetAllFiles();
        formMain.GetReportManager().SetFileItems(allFiles);
    }

    private void FormReporting_Shown(object sender, EventArgs e)
    {
        try
        {
            SetToolTips();
            LoadFileManager();
            UpdateEnabledState();
            ShowCurrentReport();
            ResizeCheckBoxes();
            // Clamps the remembered index into the current tab count, which varies with the
            // engine; for example 7 saved from a nine-tab session becomes 5 when only six tabs
            // exist.
            if (lastTabIndex < 0)
            {
                lastTabIndex = 0;
            }
            if (lastTabIndex >= lstItems.Items.Count)
            {
                lastTabIndex = lstItems.Items.Count - 1;
            }
            lstItems.SelectedIndex = lastTabIndex;
            Refresh();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void UpdateEnabledState()
    {
        // Enabled only while the file manager holds at least one item.
        lstItems.Enabled = pnlLeft.NumItems > 0;
        for (int i = 0; i < tabs.Count; i++)
        {
            tabs[i].Parent.Enabled = lstItems.Enabled;
        }
    }

    private void LoadFileManager()
    {
        pnlLeft.HideFilter();
        pnlLeft.LoadFiles(this);
        pnlLeft.LoadSettings(lastReportName);
    }

    private void ResizeCheckBoxes()
    {
        AppHelpers.ResizeCheckAndRadioButtons(pnlGeneral);
        AppHelpers.ResizeCheckAndRadioButtons(pnlMap);
        AppHelpers.ResizeCheckAndRadioButtons(pnlKML);
        AppHelpers.ResizeCheckAndRadioButtons(pnlGraph);
        AppHelpers.ResizeCheckAndRadioButtons(pnlProfile);
        AppHelpers.ResizeCheckAndRadioButtons(pnlTS);
        AppHelpers.ResizeCheckAndRadioButtons(pnlTable);
        AppHelpers.ResizeCheckAndRadioButtons(pnlFTS);
    }

    private void ShowCurrentReport()
    {
        // Nothing to show without a report; otherwise its name becomes the title and every host
        // receives it along with this form.
        if (currentReport == null)
        {
            return;
        }
        lblTitle.Text = currentReport.Name;
        for (int i = 0; i < tabs.Count; i++)
        {
            tabs[i].Show(currentReport, this);
        }
    }

    private void btnPublish_Click(object sender, EventArgs e)
    {
        // Changes are applied first, so logs are written only after validation succeeds, and only
        // for the current report.
        if (currentReport != null && ApplyChanges())
        {
            formMain.GetReportManager().WriteReportLogs(new List<ReportItem>
            {
                currentReport
            }, true);
        }
    }

    private void btnOK_Click(object sender, EventArgs e)
    {
        // Closes only when ApplyChanges succeeds; the closing handler then still runs SaveChanges.
        if (ApplyChanges())
        {
            Close();
        }
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Stops at the first host whose IsVisible returns false, selects that row so its panel comes
    /// into view, and returns false; hosts after it are not checked.
    /// </summary>
    private bool ValidateTabs()
    {
        for (int i = 0; i < tabs.Count; i++)
        {
            if (!tabs[i].IsVisible())
            {
                lstItems.SelectedIndex = i;
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Switches to the given tab, focuses the control if one is given, and shows a message only for
    /// non-empty text, so null text just navigates.
    /// </summary>
    internal void ShowValidationError(string text, int tabIndex, Control control)
    {
        lstItems.SelectedIndex = tabIndex;
        control?.Focus();
        if (!string.IsNullOrEmpty(text))
        {
            FormMessage.ShowTextWithIcon(text, MessageBoxIcon.Hand);
        }
    }

    private bool ApplyChanges()
    {
        if (currentReport == null)
        {
            return true;
        }
        // Every tab must pass before any is hidden, so a failure leaves all hosts as they were.
        if (!ValidateTabs())
        {
            return false;
        }
        for (int i = 0; i < tabs.Count; i++)
        {
            tabs[i].Hide();
        }
        // Refreshes through formMain.gclass1_0.method_115 when that member is set, otherwise
        // through radarDataManager.
        if (formMain.gclass1_0 != null)
        {
            formMain.gclass1_0.method_115();
        }
        else
        {
            formMain.radarDataManager.RequestProjectRefresh();
        }
        return true;
    }

    private void lstItems_SelectedValueChanged(object sender, EventArgs e)
    {
        try
        {
            // Ignores -1 (no selection) and out-of-range rows; the index is stored for the next
            // opening.
            if (lstItems.SelectedIndex >= 0 && lstItems.SelectedIndex < tabs.Count)
            {
                lastTabIndex = lstItems.SelectedIndex;
                // Layout is suspended while exactly one host panel becomes visible and the others
                // are hidden.
                SuspendLayout();
                tabs[lastTabIndex].Parent.Visible = true;
                for (int i = 0; i < tabs.Count; i++)
                {
                    if (i == lastTabIndex)
                    {
                        tabs[i].Parent.Visible = true;
                    }
                    else
                    {
                        tabs[i].Parent.Visible = false;
                    }
                }
                ResumeLayout();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void SetToolTips()
    {
        // Each tip is a bold heading, two line breaks, then the description; New and Save append
        // their shortcut, matching the key handler.
        toolbar.NewTips = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("220")) + Localizer2.GetLocalizedString("9824") + " (Ctrl+N)" + AppConstants.SentenceEnd();
        toolbar.DuplicateTips = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("4608")) + Localizer2.GetLocalizedString("9825");
        toolbar.ArrangeTips = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("5659")) + Localizer2.GetLocalizedString("9826");
        toolbar.RenameTips = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("111")) + Localizer2.GetLocalizedString("9827");
        toolbar.SaveTips = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("1163")) + Localizer2.GetLocalizedString("9828") + " (Ctrl+S)" + AppConstants.SentenceEnd();
        toolbar.DeleteTips = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("35")) + Localizer2.GetLocalizedString("9829");
        pnlLeft.NewTitle = Localizer2.GetLocalizedString("9830");
        pnlLeft.NewName = Localizer2.GetLocalizedString("9831") + AppConstants.ColonSeparator();
        pnlLeft.DuplicateTitle = Localizer2.GetLocalizedString("9832");
        pnlLeft.RenameTitle = Localizer2.GetLocalizedString("9833");
    }

    public List<IFileItem> GetFileList()
    {
        return formMain.GetReportManager().GetFileItems();
    }

    public void LoadFile(IFileItem temp)
    {
        // A ReportItem is used as is; any other item becomes a new ReportItem with the same name,
        // and null gives one with a null name.
        if (temp is ReportItem)
        {
            currentReport = (ReportItem)temp;
        }
        else
        {
            currentReport = new ReportItem(temp?.Name);
        }
        ShowCurrentReport();
        UpdateEnabledState();
    }

    public bool FileExists(string name)
    {
        return true;
    }

    public bool Save(IFileItem lastScript, string title, bool askForSave = true)
    {
        // A loaded report with no publish folder is refused: row 0 (the general tab) is selected
        // and its folder input is focused.
        if (currentReport != null && string.IsNullOrEmpty(generalTab.GetPublishFolder()))
        {
            lstItems.SelectedIndex = 0;
            generalTab.FocusFolderInput();
            return false;
        }
        // Otherwise the result depends on ApplyChanges; the parameters are not used.
        return ApplyChanges();
    }

    public IFileItem CreateCopy(IFileItem lastScript, string name)
    {
        // Settings are copied by a round trip through a temporary INI file in the Reporting
        // section, with the source writing and the copy reading; a source that is not a ReportItem
        // gives a report with only the new name.
        ReportItem copy = new ReportItem(name);
        if (lastScript is ReportItem source)
        {
            string tempFileName = Path.GetTempFileName();
            IniFile ini = new IniFile(tempFileName);
            source.SaveSettings(ini.WriteSetting, "Reporting");
            copy.LoadSettings(ini.ReadSetting, "Reporting");
            try
            {
                // A failed delete of the temporary file is ignored and does not stop the copy.
                File.Delete(tempFileName);
            }
            catch
            {
            }
        }
        formMain.SaveAll();
        return copy;
    }

    public IFileItem CreateOne(string name)
    {
        ReportItem report = new ReportItem(name);
        formMain.SaveAll();
        return report;
    }

    public void UpdateProjectList(Nevron.UI.WinForm.Controls.NGalleryPanel galPages)
    {
    }

    public List<IFileItem> GetProjectList(List<IFileItem> templates)
    {
        return null;
    }

    public void UpdateProjectListForDuplicate(string oldName, string name)
    {
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
}
