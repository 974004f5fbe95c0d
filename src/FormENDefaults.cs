/*
 * A modal dialog that edits project defaults in three tabs: ID prefixes and the ID increment,
 * default node and link properties, and hydraulic options. On Load, LoadValues copies project data
 * into three string lists, one per tab, and each tab page's Tag gives its tab index. One shared
 * property grid is moved to whichever tab is selected and rebuilt from that tab's list. The grid
 * reads values through ApplyDefaults and writes them through Properties_SetValue, and both index
 * the current list by row index. OK validates the prefixes, writes the lists back through
 * SaveValues and may persist settings. A static coordinate system is cached apart from the lists
 * and changes as soon as it is edited, even if the dialog is then cancelled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;

public class FormENDefaults : Form {
    /// <summary>
    /// Static cache shared by every instance of the dialog. It stays null until GetCoordinateSystem
    /// or SetCoordinateSystem first runs.
    /// </summary>
    private static TatukGIS.NDK.TGIS_CSCoordinateSystem coordinateSystem;

    private const int TabCount = 3;

    /// <summary>
    /// One list per tab, indexed 0 to 2. Within each list, the position of a value is the grid row
    /// index, so LoadTab, the Fill methods and SaveValues must all use the same order.
    /// </summary>
    private List<string>[] values;

    private CustomProperty properties;

    private int currentTab;

    /// <summary>
    /// Set only when a row other than the coordinate-system row is edited. btnOK_Click then writes
    /// the settings file.
    /// </summary>
    private bool modified;

    private FormMain formMain;

    private TBaseProject project;

    private int unitSystem;

    /// <summary>
    /// Flow units captured at construction. They are used to detect a units change on OK and are
    /// restored when a switch is refused.
    /// </summary>
    private string originalFlowUnits;

    private OptionGroup optionGroup;

    private IContainer components;

    private NButton btnOK;

    private NButton btnCancel;

    private Control4 ntc;

    private NTabPage ntpID;

    private NTabPage ntpHydraulics;

    private NTabPage ntpProps;

    private NCheckBox chkDefaults;

    private ExtendedPropertyGrid grid;

    /// <summary>
    /// Starts with an unknown coordinate system, then replaces it with the one read from
    /// epanet2.ini in the app data directory if that file exists. The result is cached, so the file
    /// is read at most once until the value is reset.
    /// </summary>
    internal static TatukGIS.NDK.TGIS_CSCoordinateSystem GetCoordinateSystem() {
        if (coordinateSystem == null) {
            coordinateSystem = new TatukGIS.NDK.TGIS_CSUnknownCoordinateSystem();
            string text = AppHelpers.GetAppDataDirectory() + "epanet2.ini";
            if (File.Exists(text)) {
                coordinateSystem = ProjectFile.ReadCoordinateSystem(new IniFile(text));
            }
        }
        return coordinateSystem;
    }

    internal static void SetCoordinateSystem(TatukGIS.NDK.TGIS_CSCoordinateSystem value) {
        coordinateSystem = value;
    }

    public FormENDefaults() {
        // The active project is read once here, so the dialog edits whichever project was active
        // when it was created.
        Owner = formMain = AppContext.MainForm;
        InitializeComponent();
        ((Control) (object) btnOK).Text = Localizer2.GetLocalizedString("66");
        ((Control) (object) btnCancel).Text = Localizer2.GetLocalizedString("32");
        ((Control) (object) ntpHydraulics).Text = Localizer2.GetLocalizedString("440");
        ((Control) (object) ntpProps).Text = Localizer2.GetLocalizedString("2716");
        ((Control) (object) ntpID).Text = Localizer2.GetLocalizedString("137");
        ((Control) (object) chkDefaults).Text = Localizer2.GetLocalizedString("138");
        Text = Localizer2.GetLocalizedString("139");
        modified = false;
        FormMain.ApplyButtonTheme(this);
        project = formMain.GetActiveProject();
        unitSystem = (int)project.UnitSystem;
        originalFlowUnits = project.Options.Data[0];
        properties = new CustomProperty();
        // The grid does not keep the values itself: every read calls ApplyDefaults and every write
        // calls Properties_SetValue.
        properties.GetValue += ApplyDefaults;
        properties.SetValue += Properties_SetValue;
        grid.PropertySort = PropertySort.NoSort;
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese) {
            Font = formMain.Font;
        }
    }

    private void FormENDefaults_Load(object sender, EventArgs e) {
        try {
            NUIManager.ApplyPalette(this);
            BackColor = NUIManager.Palette.Control;
            grid.BackColor = BackColor;
            // LoadValues must run before the tabs are re-added and selected, because filling a
            // tab's grid indexes into the value lists.
            LoadValues();
            ((System.Collections.CollectionBase) (object) ntc.TabPages).Clear();
            ntc.TabPages.Add(ntpID);
            ntc.TabPages.Add(ntpProps);
            ntc.TabPages.Add(ntpHydraulics);
            ntc.SelectedTab = ntpID;
            AppHelpers.ResizeCheckAndRadioButtons(this);
            AppHelpers.SetDocCommentLines(grid, 4);
        } catch (Exception x) {
            AppHelpers.ShowErrorDialog(x, null);
        }
    }

    /// <summary>
    /// Null changes are ignored. A new coordinate system goes into the static cache, the row shows
    /// its description, and modified is not set. Any other value is stored as a string at its row
    /// index in the current tab's list and echoed back to the row.
    /// </summary>
    private void Properties_SetValue(object sender, PropertyEventArgs e) {
        if (e.GetChangedValue() != null) {
            if (e.GetPropertyItem().editor != null && e.GetPropertyItem().editor == typeof(CoordinateSystemEditor)) {
                if (e.GetChangedValue() is TatukGIS.NDK.TGIS_CSCoordinateSystem) {
                    coordinateSystem = (TatukGIS.NDK.TGIS_CSCoordinateSystem)e.GetChangedValue();
                    e.GetPropertyItem().SetCurrentValue(formMain.GetCsDescription(GetCoordinateSystem()));
                }
            } else {
                e.GetPropertyItem().SetCurrentValue(values[currentTab][e.GetPropertyItem().GetRowIndex()] = e.GetChangedValue().ToString());
                modified = true;
            }
        }
    }

    /// <summary>
    /// For rows with edit style 3 or 4, this first publishes the option group's choices for that
    /// row to AppContext.string_0. The row's value then comes either from the cached coordinate
    /// system's description or from the current tab's list.
    /// </summary>
    private void ApplyDefaults(object sender, PropertyEventArgs e) {
        if (e.GetPropertyItem().GetEditStyle() == 3 || e.GetPropertyItem().GetEditStyle() == 4) {
            AppContext.string_0 = optionGroup.GetChoices(e.GetPropertyItem().GetRowIndex());
        }
        if (e.GetPropertyItem().editor != null && e.GetPropertyItem().editor == typeof(CoordinateSystemEditor)) {
            e.SetChangedValue(formMain.GetCsDescription(GetCoordinateSystem()));
        } else {
            e.SetChangedValue(values[currentTab][e.GetPropertyItem().GetRowIndex()]);
        }
    }

    private void LoadValues() {
        // The option group, set to kind 0, supplies the choice lists that ApplyDefaults publishes.
        optionGroup = new OptionGroup(string.Empty, null);
        optionGroup.SetKind(0);
        values = new List<string>[3];
        for (int i = 0; i < 3; i++) {
            values[i] = new List<string>();
        }
        for (int j = 0; j < 3; j++) {
            LoadTab(j);
        }
    }

    /// <summary>
    /// The order of the Add calls fixes the row indices. Tab 0 holds eight prefixes and then the
    /// increment at index 8. Tab 1 holds six values from DefProp entries 0, 2 and 3. Tab 2 holds
    /// Options.Data[0] to Options.Data[10], eleven entries.
    /// </summary>
    private void LoadTab(int tab) {
        switch (tab) {
            case 0: {
                    values[tab].Add(project.IDPrefix[0].Prefix);
                    values[tab].Add(project.IDPrefix[1].Prefix);
                    values[tab].Add(project.IDPrefix[2].Prefix);
                    values[tab].Add(project.IDPrefix[3].Prefix);
                    values[tab].Add(project.IDPrefix[4].Prefix);
                    values[tab].Add(project.IDPrefix[5].Prefix);
                    values[tab].Add(project.IDPrefix[6].Prefix);
                    values[tab].Add(project.IDPrefix[7].Prefix);
                    values[tab].Add(project.IDincrement.ToString() ?? "");
                    break;
                }
            case 1: {
                    values[tab].Add(project.DefProp[0].Data[5]);
                    values[tab].Add(project.DefProp[2].Data[9]);
                    values[tab].Add(project.DefProp[2].Data[8]);
                    values[tab].Add(project.DefProp[3].Data[5]);
                    values[tab].Add(project.DefProp[3].Data[6]);
                    values[tab].Add(project.DefProp[3].Data[7]);
                    break;
                }
            case 2: {
                    for (int i = 0; i <= 10; i++) {
                        values[tab].Add(project.Options.Data[i]);
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// The flow units in values[2][0] are checked first. If they differ and the main form refuses
    /// the switch, the Hydraulics tab is shown, the original units are restored and false is
    /// returned before anything else is written.
    /// </summary>
    private bool SaveValues() {
        bool result = false;
        string array = values[2][0];
        if (project.Options.Data[0] != array) {
            result = true;
            if (!formMain.ConfirmProjectSwitch(array)) {
                if (ntc.SelectedTab != ntpHydraulics) {
                    ntc.SelectedTab = ntpHydraulics;
                }
                project.Options.Data[0] = originalFlowUnits;
                return false;
            }
        }

        project.IDPrefix[0] = new TIDPrefix(values[0][0]);
        project.IDPrefix[1] = new TIDPrefix(values[0][1]);
        project.IDPrefix[2] = new TIDPrefix(values[0][2]);
        project.IDPrefix[3] = new TIDPrefix(values[0][3]);
        project.IDPrefix[4] = new TIDPrefix(values[0][4]);
        project.IDPrefix[5] = new TIDPrefix(values[0][5]);
        project.IDPrefix[6] = new TIDPrefix(values[0][6]);
        project.IDPrefix[7] = new TIDPrefix(values[0][7]);
        // A value that is not a number, zero or negative becomes 1. For example, "abc" or "-2"
        // gives an increment of 1.
        int num = AppHelpers.ToIntOrZero(values[0][8]);
        if (num <= 0) {
            num = 1;
        }
        project.IDincrement = num;
        // For each of the 11 index positions, NextID moves on by the increment when it already
        // exceeds the increment and that list has objects. Otherwise it is reset to the increment.
        // With an increment of 1, a NextID of 5 on a non-empty list becomes 6, and an empty list
        // becomes 1.
        for (int i = 0; i < 11; i++) {
            if (project.IDPrefix[i].NextID > num && project.Lists[i].Count > 0) {
                project.IDPrefix[i].NextID += num;
            } else {
                project.IDPrefix[i].NextID = num;
            }
        }
        // One grid value fills Data[5] of DefProp entries 0, 1 and 2. Likewise, values[1][4] fills
        // both DefProp[3].Data[6] and DefProp[5].Data[5].
        project.DefProp[0].Data[5] = (project.DefProp[1].Data[5] = (project.DefProp[2].Data[5] = values[1][0]));
        project.DefProp[2].Data[9] = values[1][1];
        project.DefProp[2].Data[8] = values[1][2];
        project.DefProp[3].Data[5] = values[1][3];
        project.DefProp[3].Data[6] = (project.DefProp[5].Data[5] = values[1][4]);
        project.DefProp[3].Data[7] = values[1][5];
        for (int i = 0; i <= 10; i++) {
            project.Options.Data[i] = values[2][i];
        }
        // result is true only when the flow units changed and the switch was confirmed.
        if (result) {
            formMain.RefreshStatusSafe(true);
        }

        return true;
    }

    private void btnCancel_Click(object sender, EventArgs e) {
        Close();
    }

    private void btnOK_Click(object sender, EventArgs e) {
        // When the realtime run manager's method_0 returns true, help is shown and the dialog
        // closes without validating or saving anything.
        if (formMain.GetRealtimeRunManager().method_0()) {
            formMain.GetRealtimeRunManager().ShowHelp();
            Close();
            return;
        }

        // Only the eight prefixes are checked. The first invalid one stops OK and leaves the
        // dialog open on the ID tab.
        for (int i = 0; i <= 7; i++) {
            if (!ValidatePrefix(values[0][i])) {
                return;
            }
        }

        // A refused flow-unit switch leaves the dialog open with the project unchanged.
        if (!SaveValues()) {
            return;
        }

        if (project.IDincrement <= 0) {
            project.IDincrement = 1;
        }
        // When the check box is ticked, the settings are also written to the path returned by
        // GetTsFilePath.
        if (chkDefaults.Checked) {
            formMain.GetEpanetProject().SaveSettings(ModelConstants.GetTsFilePath(), true);
        }
        // This block runs only when a non-coordinate row was edited.
        if (modified) {
            project.SetHasChanged(false);
            formMain.DetailsPanel.SetPendingRefresh(true);
            formMain.GetEpanetProject().SaveSettings(formMain.gclass1_0.IniFilePath2, false);
        }
        // The comparison is trimmed and ignores case, so " GPM" and "gpm" count as unchanged. A
        // real change refreshes the units button, the unit system, the attributes and the view.
        if (!AppHelpers.EqualsIgnoreCaseTrimmed(project.Options.Data[0], originalFlowUnits)) {
            formMain.UpdateFlowUnitsButton();
            project.UpdateUnitSystem();
            formMain.RefreshAttributesAsync();
            formMain.RefreshStableView();

        }

        Close();
    }

    private void ntc_SelectedTabChanged(object sender, EventArgs e) {
        // The Tag strings "0", "1" and "2" become currentTab, and a Tag that cannot be parsed
        // gives 0. The single grid is moved onto the selected page and rebuilt.
        currentTab = AppHelpers.ToIntOrZero(ntc.SelectedTab.Tag);
        grid.SelectedObject = null;
        ntc.SelectedTab.Controls.Add(grid);
        grid.Dock = DockStyle.Fill;
        FillGrid();
        if (AppHelpers.IsDefaultColorScheme()) {
            grid.LineColor = Color.LightGray;
        }
    }

    /// <summary>
    /// Clears the shared property list and builds rows for currentTab. It then binds the list to
    /// the grid and publishes it through AppContext.customProperty_0.
    /// </summary>
    private void FillGrid() {
        properties.Properties.Clear();
        switch (currentTab) {
            case 0:
                FillIdProperties();
                break;
            case 1:
                FillDefaultProperties();
                break;
            case 2:
                FillOptionProperties();
                break;
        }

        grid.SelectedObject = properties;
        AppContext.customProperty_0 = properties;
        properties.RefreshRows();
    }

    /// <summary>
    /// Rows 0 to 7 take their labels from OutletLabelList, except rows 6 and 7, which use localized
    /// labels. Each row's help text formats its label into template "144" and adds string "140" on
    /// a new line.
    /// </summary>
    private void FillIdProperties() {
        string text = "\r\n" + Localizer2.GetLocalizedString("140");
        string arg = Localizer2.GetLocalizedString("144");
        int i;
        for (i = 0; i < 8; i++) {
            string label;
            if (i == 6) {
                label = Localizer2.GetLocalizedString("5118");
            } else if (i == 7) {
                label = Localizer2.GetLocalizedString("291");
            } else {
                label = ModelConstants.OutletLabelList()[i];
            }

            CustomPropertyItem item = new CustomPropertyItem(label, typeof(string), AppConstants.IndentText, string.Format(arg, label) + text, values[0][i], false, null, null, 0, i);
            properties.Properties.Add(item);
        }

        // After the loop i is 8, so the increment row reads values[0][8] and has row index 8. It
        // is typed int, unlike the prefix rows.
        CustomPropertyItem item2 = new CustomPropertyItem(Localizer2.GetLocalizedString("145"), typeof(int), AppConstants.IndentText, Localizer2.GetLocalizedString("146"), values[0][i], false, null, null, 0, i);
        properties.Properties.Add(item2);
    }

    /// <summary>
    /// An empty or null prefix is accepted. After trimming, any remaining space is inside the
    /// prefix and is rejected. The '#' characters must form one unbroken run: the loops skip to the
    /// first '#', skip that run, and reject any later '#'. "J##" passes, "J#1#" fails on its last
    /// '#', and "A B" fails on its space.
    /// </summary>
    private bool ValidatePrefix(string prefix) {
        if (string.IsNullOrEmpty(prefix)) {
            return true;
        }

        prefix = prefix.Trim();
        if (prefix.IndexOf(' ') > 0) {
            if (ntc.SelectedTab != ntpID) {
                ntc.SelectedTab = ntpID;
            }

            FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("147"), prefix) + "\r\n\r\n" + Localizer2.GetLocalizedString("148"), MessageBoxIcon.Hand);
            return false;
        }

        char[] array = prefix.ToCharArray();
        int i;
        for (i = 0; i < array.Length && array[i] != '#'; i++) {
        }
        for (; i < array.Length && array[i] == '#'; i++) {
        }
        for (; i < array.Length; i++) {
            if (array[i] == '#') {
                if (ntc.SelectedTab != ntpID) {
                    ntc.SelectedTab = ntpID;
                }
                FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("147"), prefix) + "\r\n\r\n" + Localizer2.GetLocalizedString("149"), MessageBoxIcon.Hand);
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Eleven rows, each carrying its field's type, editor, converter and style. Row i maps to
    /// values[2][i] and to Options.Data[i].
    /// </summary>
    private void FillOptionProperties() {
        List<string> list = values[2];
        for (int i = 0; i <= 10; i++) {
            FieldCatalog.FieldDefinition tOption = ModelConstants.OptionColumnList()[i];
            CustomPropertyItem item = new CustomPropertyItem(tOption.CaptionText, tOption.GetDataType(), AppConstants.DeepIndentText, tOption.DescriptionText, list[i], false, tOption.GetEditorType(), tOption.GetTypeConverter(-1), (int)tOption.Style, i);
            properties.Properties.Add(item);
        }
    }

    /// <summary>
    /// Six rows in the same order as LoadTab's case 1. Each caption has a group label in front, and
    /// each description has the unit suffix for the unit system captured at construction added
    /// after it. Row 5 is typed string and the other rows double.
    /// </summary>
    private void FillDefaultProperties() {
        List<string> list = values[1];
        string text = Localizer2.GetLocalizedString("5942") + AppConstants.WordSpacing();
        FieldCatalog.FieldDefinition tDesign = ModelConstants.JunctionColumnList()[5];
        CustomPropertyItem item = new CustomPropertyItem(text + tDesign.CaptionText, tDesign.ShortName, typeof(double), AppConstants.DeepIndentText, tDesign.DescriptionText + tDesign.Suffixes[unitSystem], list[0], false, null, null, 0, 0);
        properties.Properties.Add(item);
        string text2 = ModelConstants.InletLabelList()[2] + AppConstants.WordSpacing();
        tDesign = ModelConstants.TankColumnList()[9];
        item = new CustomPropertyItem(text2 + tDesign.CaptionText, tDesign.ShortName, typeof(double), AppConstants.DeepIndentText, tDesign.DescriptionText + tDesign.Suffixes[unitSystem], list[1], false, null, null, 0, 1);
        properties.Properties.Add(item);
        tDesign = ModelConstants.TankColumnList()[8];
        item = new CustomPropertyItem(text2 + tDesign.CaptionText, tDesign.ShortName, typeof(double), AppConstants.DeepIndentText, tDesign.DescriptionText + tDesign.Suffixes[unitSystem], list[2], false, null, null, 0, 2);
        properties.Properties.Add(item);
        string text3 = ModelConstants.InletLabelList()[3] + AppConstants.WordSpacing();
        tDesign = ModelConstants.PipeColumnList()[5];
        item = new CustomPropertyItem(text3 + tDesign.CaptionText, tDesign.ShortName, typeof(double), AppConstants.DeepIndentText, tDesign.DescriptionText + tDesign.Suffixes[unitSystem], list[3], false, null, null, (int)tDesign.Style, 3);
        properties.Properties.Add(item);
        tDesign = ModelConstants.PipeColumnList()[6];
        item = new CustomPropertyItem(text3 + tDesign.CaptionText, tDesign.ShortName, typeof(double), AppConstants.DeepIndentText, tDesign.DescriptionText + tDesign.Suffixes[unitSystem], list[4], false, null, null, (int)tDesign.Style, 4);
        properties.Properties.Add(item);
        tDesign = ModelConstants.PipeColumnList()[7];
        item = new CustomPropertyItem(text3 + tDesign.CaptionText, tDesign.ShortName, typeof(string), AppConstants.DeepIndentText, tDesign.DescriptionText + tDesign.Suffixes[unitSystem], list[5], false, null, null, (int)tDesign.Style, 5);
        properties.Properties.Add(item);
    }

    /// <summary>
    /// Clears the application-wide flag for this dialog whenever it closes, whether by OK or
    /// Cancel.
    /// </summary>
    private void FormENDefaults_FormClosing(object sender, FormClosingEventArgs e) {
        AppContext.DefaultsDialogOpen = false;
    }

    protected override void Dispose(bool disposing) {
        if (disposing && components != null) {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// In the designer layout the grid starts on ntpID. Each tab's Tag supplies its tab index, and
    /// btnCancel is both the CancelButton and has DialogResult.Cancel, so Esc closes the dialog.
    /// </summary>
    private void InitializeComponent() {
        btnOK = new Nevron.UI.WinForm.Controls.NButton();
        btnCancel = new Nevron.UI.WinForm.Controls.NButton();
        ntc = new Control4();
        ntpHydraulics = new Nevron.UI.WinForm.Controls.NTabPage();
        ntpProps = new Nevron.UI.WinForm.Controls.NTabPage();
        ntpID = new Nevron.UI.WinForm.Controls.NTabPage();
        grid = new ExtendedPropertyGrid();
        chkDefaults = new Nevron.UI.WinForm.Controls.NCheckBox();
        ((Control) (object) ntc).SuspendLayout();
        ((Control) (object) ntpID).SuspendLayout();
        SuspendLayout();
        ((Control) (object) btnOK).Location = new Point(116, 450);
        ((Control) (object) btnOK).Name = "btnOK";
        ((Control) (object) btnOK).Size = new Size(75, 23);
        ((Control) (object) btnOK).TabIndex = 5;
        ((Control) (object) btnOK).Text = "OK";
        ((Control) (object) btnOK).Click += new System.EventHandler(btnOK_Click);
        btnCancel.DialogResult = DialogResult.Cancel;
        ((Control) (object) btnCancel).Location = new Point(197, 450);
        ((Control) (object) btnCancel).Name = "btnCancel";
        ((Control) (object) btnCancel).Size = new Size(75, 23);
        ((Control) (object) btnCancel).TabIndex = 6;
        ((Control) (object) btnCancel).Text = "Cancel";
        ((Control) (object) btnCancel).Click += new System.EventHandler(btnCancel_Click);
        ntc.CloseTabOnMiddleClick = false;
        ((Control) (object) ntc).Controls.Add((Control) (object) ntpHydraulics);
        ((Control) (object) ntc).Controls.Add((Control) (object) ntpProps);
        ((Control) (object) ntc).Controls.Add((Control) (object) ntpID);
        ntc.HasArrows = false;
        ((Control) (object) ntc).Location = new Point(12, 12);
        ((Control) (object) ntc).Name = "ntc";
        ((Control) (object) ntc).Padding = new Padding(4, 29, 4, 4);
        ntc.Selectable = true;
        ntc.SelectedIndex = 0;
        ntc.ShowFocusRect = false;
        ((Control) (object) ntc).Size = new Size(364, 409);
        ntc.TabCurveWidth = 0;
        ntc.TabFitMode = (TabFitMode)0;
        ((Control) (object) ntc).TabIndex = 0;
        ntc.SelectedTabChanged += new System.EventHandler(ntc_SelectedTabChanged);
        ((Control) (object) ntpHydraulics).Location = new Point(4, 29);
        ((Control) (object) ntpHydraulics).Name = "ntpHydraulics";
        ((Control) (object) ntpHydraulics).Size = new Size(356, 376);
        ((Control) (object) ntpHydraulics).TabIndex = 3;
        ((Control) (object) ntpHydraulics).Tag = "2";
        ((Control) (object) ntpHydraulics).Text = "Hydraulics";
        ((Control) (object) ntpProps).Location = new Point(4, 29);
        ((Control) (object) ntpProps).Name = "ntpProps";
        ((Control) (object) ntpProps).Size = new Size(356, 376);
        ((Control) (object) ntpProps).TabIndex = 1;
        ((Control) (object) ntpProps).Tag = "1";
        ((Control) (object) ntpProps).Text = "Nodes/Links";
        ((Control) (object) ntpID).Controls.Add((Control) (object) grid);
        ((Control) (object) ntpID).Location = new Point(4, 29);
        ((Control) (object) ntpID).Name = "ntpID";
        ((Control) (object) ntpID).Size = new Size(356, 376);
        ((Control) (object) ntpID).TabIndex = 2;
        ((Control) (object) ntpID).Tag = "0";
        ((Control) (object) ntpID).Text = "ID Labels";
        grid.CategoryForeColor = Color.FromArgb(0, 0, 0);
        grid.Dock = DockStyle.Fill;
        grid.HelpBackColor = Color.FromArgb(251, 251, 253);
        grid.LineColor = Color.FromArgb(251, 251, 253);
        grid.Location = new Point(0, 0);
        grid.Name = "grid";
        grid.Size = new Size(356, 376);
        grid.TabIndex = 2;
        grid.ToolbarVisible = false;
        grid.ViewBackColor = Color.FromArgb(230, 230, 230);
        chkDefaults.ButtonProperties.BorderOffset = 2;
        ((Control) (object) chkDefaults).Location = new Point(12, 427);
        ((Control) (object) chkDefaults).Name = "chkDefaults";
        ((Control) (object) chkDefaults).Size = new Size(307, 17);
        ((Control) (object) chkDefaults).TabIndex = 4;
        ((Control) (object) chkDefaults).Text = "Save as defaults for all new projects";
        base.AcceptButton = btnOK;
        AutoScaleDimensions = new SizeF(6f, 13f);
        AutoScaleMode = AutoScaleMode.Font;
        base.CancelButton = btnCancel;
        ClientSize = new Size(388, 485);
        Controls.Add((Control) (object) chkDefaults);
        Controls.Add((Control) (object) ntc);
        Controls.Add((Control) (object) btnCancel);
        Controls.Add((Control) (object) btnOK);
        FormBorderStyle = FormBorderStyle.Fixed3D;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "FormENDefaults";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Project Defaults";
        base.FormClosing += new FormClosingEventHandler(FormENDefaults_FormClosing);
        base.Load += new System.EventHandler(FormENDefaults_Load);
        ((Control) (object) ntc).ResumeLayout(false);
        ((Control) (object) ntpID).ResumeLayout(false);
        ResumeLayout(false);
    }
}
