/*
 * Shows a popup that lists the project's scenarios with check boxes beside a gallery of run
 * choices, and starts a run when a gallery item is clicked. On load, the list is filled from
 * formMain.gclass1_0.list_0. The gallery gets built-in run items with int tags, followed by
 * engine-tagged scripts with string tags. A click reads the item's tag in getRunStyle and locks
 * the checked scenarios. It then runs a script, the current project alone, or all checked
 * scenarios through formMain.RunScenario with run settings changed only for that call. Row indices
 * must match list_0 indices, because selections are passed on as positions.
 */
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;
using PCSWMM.Scripts;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

public partial class RunScenario : MyPopup
{
    #region Variables

    /// <summary>
    /// Owning main form, which supplies the scenario list, the engine type, the run settings and
    /// the run and project-open calls used here.
    /// </summary>
    private FormMain formMain;
    private ThemedListBox lstScenarios;

    /// <summary>
    /// Gallery index that is selected once items finish loading. It is static, so every instance
    /// shares it. With the default of 1, a SWMM project starts on the second item, which is the
    /// parallel one.
    /// </summary>
    private static int smLastIndex = 1;

    #region SubMenu(Old Way)

    /// <summary>
    /// Run styles, used both as the int tags on the built-in gallery items and as the runStyle
    /// values that SetRunStyle maps onto formMain settings.
    /// </summary>
    private const int XI_SERIAL = 0;
    private const int XI_PARALLEL = 1;
    private const int XI_GRID = 2;

    #endregion

    #endregion

    #region Constructor

    public RunScenario(FormMain formMain)
    {
        this.formMain = formMain;
        HelpIndex = 206;

        InitializeComponent();

        lblRun.Text = Localizer2.GetLocalizedString("8102") + AppConstants.ColonSeparator();

        btnPrefer.Text = Localizer2.GetLocalizedString("1045") + "...";
        chkSelectAll.Text = Localizer2.GetLocalizedString("13");
        Title = Localizer2.GetLocalizedString("10249");
        chkReport.Text = Localizer2.GetLocalizedString("1291");
        btnClose.Text = Localizer2.GetLocalizedString("168");
        lblScenarios.Text = Localizer2.GetLocalizedString("10250");

        // Matching the list's back colour and making each item as wide as the panel gives the
        // gallery a list-like look.
        galScript.FillInfo.Color = lstScenarios.BackColor;
        galScript.ItemLayout = GalleryPanelLayout.Flow;
        galScript.ShowFocusRect = false;
        galScript.SelectionMode = GalleryPanelSelectionMode.Single;
        galScript.ItemSize = new NSize(this.galScript.Width, toolsBrowser.toolItemHeight);
        galScript.ItemClick += this.galScript_ItemClick;

        btnPrefer.Renderer = new ButtonThemeRenderer(this.btnPrefer);
        btnClose.Renderer = new ButtonThemeRenderer(this.btnClose);
        chkSelectAll.Renderer = new ButtonThemeRenderer(this.chkSelectAll);
        chkReport.Renderer = new ButtonThemeRenderer(this.chkReport);

        LayoutHelpers.FitClientToButton(btnClose, this);
    }

    #endregion

    #region Private Methods

    void galScript_ItemClick(object sender, NGalleryItemEventArgs e)
    {
        // Clicking an item starts a run straight away; there is no separate Run button.
        RunCurrentScenario(e.Item);
    }

    private void RunScenario_Load(object sender, EventArgs e)
    {
        NUIManager.ApplyPalette(this);
        BackColor = NUIManager.Palette.Control;

        ListScenarios();
        // Check boxes are resized before chkReport is placed, so its position uses the final width
        // of chkSelectAll plus a 6 px gap.
        AppHelpers.ResizeCheckAndRadioButtons(this);

        chkReport.Location = new Point(chkSelectAll.Location.X + chkSelectAll.Width + 6, chkSelectAll.Location.Y);
        chkReport.Checked = false;

        lstScenarios.IntegralHeight = false;
        // Stretches the list down to ControlGap above the Close button. IntegralHeight is turned
        // off first so the height is not rounded to whole rows.
        lstScenarios.Height = btnClose.Location.Y - LayoutHelpers.ControlGap - lstScenarios.Location.Y;

        LoadFileBasedItems();
    }

    private async void LoadFileBasedItems()
    {
        // Built-in items are added first so their indices are fixed: serial is 0, and for the SWMM
        // engine parallel is 1 and grid is 2.
        Add_A_Scenario(Resources.Serial32, ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("10251"), false), ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("10252"), false), XI_SERIAL);

        if (formMain.IsSwmmEngine())
        {
            Add_A_Scenario(Resources.Parallel32, ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("10253"), false), ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("10254"), false), XI_PARALLEL);
            Add_A_Scenario(Resources.Grid32, Localizer2.GetLocalizedString("10255"), ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("10256"), false), XI_GRID);
        }

        // Scripts are filtered by the engine's tag, and ConfigureAwait(true) resumes on the UI
        // thread before the gallery is changed. Each script item is tagged with its module name as
        // a string, which getRunStyle later treats as a script to run.
        var script_items = await CodeExplorer.GetScriptsByTagAsync(formMain.IsSwmmEngine() ? "RunSWMM" : "RunEPANET", null).ConfigureAwait(true);

        foreach (var item in script_items)
        {
            Backstage.AddGalleryItem(galScript, Resources.Run_Script32, toolsBrowser.FormatToolLabel(item.ToolName, item.GetDescription()), item.GetModuleName());
        }

        // Selection happens only after the scripts are added, so smLastIndex can point at a script
        // item.
        DeslectAllButOne();
    }

    private void Add_A_Scenario(Image image, string header, string footer, int tag)
    {
        Backstage.AddGalleryItem(galScript, image, toolsBrowser.FormatToolLabel(header, footer), tag);
    }

    private void DeslectAllButOne()
    {
        try
        {
            // An index past the end falls back to the first item. For example, an EPANET project
            // with no scripts has one item, so index 1 becomes 0. With an empty gallery the
            // indexer throws, and the catch leaves nothing selected.
            if(smLastIndex >= this.galScript.Items.Count)
                smLastIndex = 0;
            var item = this.galScript.Items[smLastIndex];
            this.galScript.DeselectAllButOne(item);
            item.Selected = true;
        }
        catch { }
    }

    private void ListScenarios()
    {
        lstScenarios.Items.Clear();

        // With no gclass1_0 the list stays empty, and any later click stops at the
        // nothing-selected message.
        if (formMain.gclass1_0 != null)
        {
            for (int I = 0; I < formMain.gclass1_0.list_0.Count; I++)
            {
                // One row is added per list_0 entry in the same order, so a row index is also a
                // list_0 index. The row whose InputPath matches string_108, ignoring case and
                // outer spaces, starts checked.
                lstScenarios.Items.Add(formMain.gclass1_0.list_0[I].BaseName);
                if (AppHelpers.EqualsIgnoreCaseTrimmed(formMain.gclass1_0.list_0[I].InputPath, formMain.gclass1_0.string_108))
                    lstScenarios.Items[I].Checked = true;
            }
        }

        Refresh();
    }

    private void RunCurrentScenario(NGalleryItem item)
    {
        int i;
        bool isCurrentScenario = false;
        try
        {
            //Adding selected scenarios to List
            var selectedScenarios = new List<int>();
            for (i = 0; i < this.lstScenarios.Items.Count; i++)
            {
                if (lstScenarios.Items[i].Checked)
                    selectedScenarios.Add(i);
            }

            if (selectedScenarios.Count == 0)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("8138"), MessageBoxIcon.Hand);
                return;
            }

            // A null item, or a tag that is neither int nor string, stops here.
            if (!getRunStyle(item, out int runStyle, out string runScriptFilename))
            {
                //Show error messages
                FormMessage.ShowTextWithIcon(AppHelpers.FormatTitle(lblRun.Text), MessageBoxIcon.Hand);
                return;
            }

            // Locking happens before the branch below, so the checked scenarios are locked in
            // list_0 even when a script or the current project is run instead.
            var allScenarios = SetSelectedScenariosRunStatus(selectedScenarios);

            // Only a single checked row whose text (BaseName) equals string_124 counts as the
            // current scenario. Two or more checked rows always take the multi-scenario path.
            if (selectedScenarios.Count == 1)
            {
                // Check whether only the current project is selected
                if (AppHelpers.EqualsIgnoreCaseTrimmed(this.lstScenarios.Items[selectedScenarios[0]].Text, formMain.gclass1_0.string_124))
                    isCurrentScenario = true;
            }

            if (this.popup != null && popup.IsDisplayed)
            {
                popup.Close();
                popup.Dispose();
            }

            // A script tag takes priority, then the current-scenario case, and otherwise the
            // built-in run style is used.
            if (runScriptFilename != null)
            {
                CodeExplorer.RunScript(runScriptFilename);
            }
            else if (isCurrentScenario)
            {
                this.formMain.RunSimulation(false, false, true, null);
            }
            else
            {
                RunSelectedemario(selectedScenarios, allScenarios, runStyle);
            }
        }
        catch (Exception exc)
        {
            AppHelpers.ShowErrorDialog(exc, null);
        }
    }

    private void RunSelectedemario(List<int> selectedScenarios, List<string> allScenarios, int runStyle)
    {
        // With Report checked, a false result from method_345(false) cancels the run before any
        // settings change.
        if (chkReport.Checked)
            if (!formMain.Graph.method_345(false))
                return;

        // Save initial settings
        bool preferSerial = formMain.IsScenarioRunning;
        // Both values are restored in the finally block, so the run style chosen here never
        // outlasts this call, even if the run throws.
        bool runConcurrent = formMain.bool_28;

        try
        {
            // Change form settings as script is run
            if (formMain.IsEpanetEngine())
                if (runStyle == XI_PARALLEL || runStyle == XI_GRID)
                    runStyle = XI_SERIAL;
            // Parallel and grid styles are forced to serial under the EPANET engine before being
            // applied.
            SetRunStyle(runStyle);

            // Get project settings and open the project(s) & Run
            DialogResult Result = formMain.RunScenario(selectedScenarios, false);

            // Get report settings
            if (chkReport.Checked && Result == DialogResult.OK)
            {
                // string_108 is captured before the loop because reopening each scenario changes
                // which project is loaded. Each path in allScenarios is opened in turn and its
                // logs are written; a path is skipped when CloseProjectInternal returns false.
                // Afterwards the original project is reopened.
                String currentScen = formMain.gclass1_0.string_108;
                for (int I = 0; I < allScenarios.Count; I++)
                {
                    if (formMain.CloseProjectInternal(true, true, false, true, true, null))
                    {
                        formMain.OpenProjectFile(allScenarios[I]);
                        formMain.GetReportManager().WriteAllLogs(false);
                    }
                }
                if (formMain.CloseProjectInternal(true, true, false, true, true, null))
                {
                    formMain.Graph.EventsManager.ClearAllEvents();
                    formMain.OpenProjectFile(currentScen);
                }
            }
        }
        finally
        {
            // Revert back to initial settings
            formMain.IsScenarioRunning = preferSerial;
            formMain.bool_28 = runConcurrent;
        }
    }

    /// <summary>
    /// Returns true with runStyle set for an int tag, or with runScript set for a string tag.
    /// runScript stays null for int tags, which is how RunCurrentScenario tells the two cases
    /// apart.
    /// </summary>
    private bool getRunStyle(NGalleryItem item, out int runStyle, out string runScript)
    {
        runScript = null;
        runStyle = 0;
        if (item == null)
            return false;

        var tag = item.Label.Tag;
        if (tag is int)
        {
            var i = (int)tag;
            runStyle = i;
            return true;
        }
        if (item.Label.Tag is string scriptFilename)
        {
            runScript = scriptFilename;
            return true;
        }

        return false;
    }

    private void SetRunStyle(int runStyle)
    {
        // Serial sets only IsScenarioRunning and leaves bool_28 as it was. Parallel and grid clear
        // IsScenarioRunning and set bool_28 to false and true respectively. Any other value
        // changes nothing.
        switch (runStyle)
        {
            case XI_SERIAL:
                this.formMain.IsScenarioRunning = true;
                break;
            case XI_PARALLEL:
                this.formMain.IsScenarioRunning = false;
                this.formMain.bool_28 = false;
                break;
            case XI_GRID:
                this.formMain.IsScenarioRunning = false;
                this.formMain.bool_28 = true;
                break;
        }
    }

    /// <summary>
    /// Unlocks every scenario, locks only the selected ones, and returns their InputPath values in
    /// selection order. For example, selected rows [0, 2] lock list_0[0] and list_0[2] and return
    /// those two paths.
    /// </summary>
    private List<string> SetSelectedScenariosRunStatus(List<int> selectedScenarios)
    {
        // Select none
        foreach (ProjectScenario gcscenario in this.formMain.gclass1_0.list_0)
            gcscenario.IsLocked = false;

        // Select only the scenarios to run
        var showReport = new List<string>();
        for (int i = 0; i < selectedScenarios.Count; i++)
        {
            this.formMain.gclass1_0.list_0[selectedScenarios[i]].IsLocked = true;
            var name = this.formMain.gclass1_0.list_0[selectedScenarios[i]].InputPath;
            showReport.Add(name);
        }

        return showReport;
    }

    #endregion

    #region Event Handlers

	private void btnPrefer_Click(object sender, EventArgs e)
	{
		formMain.ShowPreferences(false, false, true);
	}

	private void chkSelectAll_CheckedChanged(object sender, EventArgs e)
	{
		// Sets every row to the box's state, so unchecking also clears the row that was checked on
		// load.
		for (int I = 0; I < lstScenarios.Items.Count; I++)
			lstScenarios.Items[I].Checked = chkSelectAll.Checked;
	}

    private void btnClose_Click(object sender, EventArgs e)
    {
        ClosePopup();
    }
    #endregion
}
