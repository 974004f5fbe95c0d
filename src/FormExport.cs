/*
 * Runs a modal dialog that exports chosen functions of one time-series file to a new file. When
 * the form is shown, it builds a two-level tree of categories and functions from
 * formMain.Graph.method_96 and restores the options last used for the same source path. On export,
 * the checked functions are copied into a new FileType, which can be narrowed to the selected map
 * features before formMain.Graph.method_236 writes it. The options are stored on close in a static
 * dictionary, so they last across dialog instances for the whole process.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PCSWMM.Utility;
using PCSWMM;

using System.IO;
using System.Drawing.Imaging;
using System.Drawing;
using Nevron.UI.WinForm.Controls;

public class FormExport : HelpAwareForm
{

    /// <summary>
    /// Keyed by the source FilePath with the default case-sensitive comparer; being static, it
    /// outlives each form and is only ever added to.
    /// </summary>
    static Dictionary<string, ExportSettings> settingsByFile;

    FormMain formMain;
    FileType fileType;
    /// <summary>
    /// Output format index; -1 means it is worked out from the destination file's extension when
    /// exporting.
    /// </summary>
    int formatIndex;
    System.ComponentModel.IContainer components;

    System.Windows.Forms.Label lblFns;
    NCheckBox chkSelectAll;
    System.Windows.Forms.Label lblDstFile;
    MultiSelectTreeView treeFns;
    NButton btnExport;
    NButton btnCancel;
    System.Windows.Forms.Label lblTitle;
    System.Windows.Forms.Label lblNote;
    NCheckBox chkSelectedOnly;
    NCheckBox chkOverwriteFiles;
    StyledToolbar barFolder;
    NCommand optionsPopupCommand;
    CaptionTextBox txtDstFile;
    NCheckBox chkOpenFile;

    static FormExport()
    {
        settingsByFile = new Dictionary<string, ExportSettings>();
    }

    public FormExport(FileType file)
    {
        HelpTopic = 244;
        InitializeComponent();
        // The main form is both the owner of this dialog and the source of the engine state,
        // layers and graph used below.
        Owner = formMain = AppContext.MainForm;

        this.fileType = file;
        formatIndex = -1;

        setText();

        attachEventHandlers();

        AppHelpers.ResizeCheckAndRadioButtons(this);
        NUIManager.ApplyPalette(this);
        this.BackColor = NUIManager.Palette.Control;

        FormMain.ApplyButtonTheme(this);
    }

    protected override void setText()
    {
        lblTitle.Text = Localizer2.GetLocalizedString("10414");
        this.Text = AppHelpers.TitleCaseWords(lblTitle.Text);

        lblNote.Text = string.Format(Localizer2.GetLocalizedString("10415"), fileType.Name);
        lblFns.Text = Localizer2.GetLocalizedString("10416") + AppConstants.ColonSeparator();
        chkSelectAll.Text = Localizer2.GetLocalizedString("13");

        chkSelectedOnly.Text = Localizer2.GetLocalizedString("10417");

        lblDstFile.Text = Localizer2.GetLocalizedString("10418");
        optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("890");
        chkOverwriteFiles.Text = Localizer2.GetLocalizedString("10419");
        chkOpenFile.Text = Localizer2.GetLocalizedString("10420");

        btnExport.Text = Localizer2.GetLocalizedString("10421");
        btnCancel.Text = Localizer2.GetLocalizedString("32");

    }

    protected override void attachEventHandlers()
    {
        btnExport.Click += btnExport_Click;
        chkSelectAll.CheckedChanged += chkSelectAll_CheckedChanged;
        Shown += FormExport_Shown;
        treeFns.AfterCheck += treeFns_AfterCheck;
        optionsPopupCommand.Click += optionsPopupCommand_Click;
        txtDstFile.TextChanged += txtDstFile_TextChanged;
        FormClosing += FormExport_FormClosing;
    }

    void txtDstFile_TextChanged(object sender, EventArgs e)
    {
        // Any edit to the path drops a format picked in the save dialog, so the format comes from
        // the new extension instead.
        formatIndex = -1;
    }

    void optionsPopupCommand_Click(object sender, CommandEventArgs e)
    {
        string text;
        int num;
        bool flag;

        // The text is assigned before the index because setting Text raises TextChanged, which
        // resets formatIndex to -1; the other order would lose the chosen format.
        if (fileType.ShowSaveDialog(false, out text, out flag, out num))
        {
            txtDstFile.Text = text;
            formatIndex = num;
        }
    }

    void treeFns_AfterCheck(object sender, TreeViewEventArgs e)
    {
        // Only category nodes pass their state down. Each child set here raises AfterCheck again
        // at level 1, which stops the cascade.
        if (e.Node.Level == 0)
        {
            foreach (TreeNode treeNode in e.Node.Nodes)
            {
                treeNode.Checked = e.Node.Checked;
            }
        }
    }

    void FormExport_Shown(object sender, EventArgs e)
    {
        // The form is painted before the tree, which may take a while to build, is filled.
        this.Refresh();
        Application.DoEvents();

        if (formMain.IsSwmmEngine() || formMain.IsEpanetEngine())
        {
            // "Selected only" is offered only when a SWMM or EPANET engine is active, gclass1_0
            // exists, its string_110 equals this file's path, and some layer is editable.
            if (formMain.gclass1_0 != null && fileType.FilePath == formMain.gclass1_0.string_110)
            {
                chkSelectedOnly.Enabled = formMain.AnyLayerEditable();
            }
            else
            {
                chkSelectedOnly.Enabled = false;
            }
        }
        else
        {
            chkSelectedOnly.Enabled = false;
        }

        TreeNode treeNode = formMain.Graph.method_96(treeFns, fileType, false);
        treeFns.SuspendLayout();
        treeFns.Nodes.Clear();
        // The returned root is not shown itself; only its children become top-level nodes.
        foreach (TreeNode treeNode2 in treeNode.Nodes)
        {
            treeFns.Nodes.Add(treeNode2);
        }

        treeFns.CheckBoxes = true;
        treeFns.ExpandAll();
        if (treeFns.Nodes.Count > 0)
        {
            int selectedIndex = 0;
            treeFns.SelectedNode = treeFns.Nodes[selectedIndex];
            treeFns.Nodes[selectedIndex].EnsureVisible();
        }
        treeFns.ResumeLayout();

        // Runs after the tree is filled, because ApplySettings checks function nodes that must
        // already exist.
        if (settingsByFile.ContainsKey(fileType.FilePath))
        {
            ExportSettings settings;
            settingsByFile.TryGetValue(fileType.FilePath, out settings);
            ApplySettings(settings);
        }
    }

    /// <summary>
    /// Only sets check marks, never clears them. Setting the path text also resets formatIndex to
    /// -1, so the stored path's extension chooses the format again.
    /// </summary>
    void ApplySettings(ExportSettings settings)
    {
        chkSelectedOnly.Checked = settings.SelectedOnly;
        txtDstFile.Text = settings.DstFilePath;
        chkOverwriteFiles.Checked = settings.OverwriteFiles;
        chkOpenFile.Checked = settings.OpenFile;

        foreach (object obj in treeFns.Nodes)
        {
            foreach (object obj2 in ((TreeNode)obj).Nodes)
            {
                TreeNode treeNode = (TreeNode)obj2;
                FunctionType functionType = treeNode.Tag as FunctionType;
                // Names match against FunctionType.FullName; saved names that no longer exist in
                // the tree are skipped.
                if (functionType != null && settings.FullNames.Contains(functionType.FullName))
                {
                    treeNode.Checked = true;
                }
            }
        }

    }

    /// <summary>
    /// Called from FormClosing, so options are kept after both Export and Cancel.
    /// </summary>
    void SaveSettings()
    {
        ExportSettings settings;
        if (settingsByFile.ContainsKey(fileType.FilePath))
        {
            settingsByFile.TryGetValue(fileType.FilePath, out settings);
        }
        else
        {
            settings = new ExportSettings();
            settingsByFile.Add(fileType.FilePath, settings);
        }

        settings.SelectedOnly = chkSelectedOnly.Checked;
        settings.DstFilePath = txtDstFile.Text;
        settings.OverwriteFiles = chkOverwriteFiles.Checked;
        settings.OpenFile = chkOpenFile.Checked;

        // Rebuilt from scratch each time, holding the checked second-level nodes only.
        settings.FullNames.Clear();
        foreach (object obj in treeFns.Nodes)
        {
            foreach (object obj2 in ((TreeNode)obj).Nodes)
            {
                TreeNode treeNode = (TreeNode)obj2;
                FunctionType functionType = treeNode.Tag as FunctionType;
                if (functionType != null && treeNode.Checked)
                {
                    settings.FullNames.Add(functionType.FullName);
                }
            }
        }
    }

    void chkSelectAll_CheckedChanged(object sender, EventArgs e)
    {
        // Only category nodes are set here; treeFns_AfterCheck passes the state down to their
        // functions.
        foreach (object obj in treeFns.Nodes)
        {
            ((TreeNode)obj).Checked = chkSelectAll.Checked;
        }
    }

    void btnExport_Click(object sender, EventArgs e)
    {
        // Holds the raw text for the error message until ValidateDestination replaces it with the
        // trimmed path.
        string text = txtDstFile.Text;
        try
        {
            AppHelpers.ShowWaitCursor();

            List<FunctionType> list = GetCheckedFunctions();
            if (list.Count == 0)
            {
                FormMessage.ShowTextWithIcon(AppHelpers.FormatTitle(lblFns.Text), MessageBoxIcon.Hand);
            }
            else
            {
                int num;
                if (!ValidateDestination(out text, out num))
                {
                    txtDstFile.Focus();
                }
                else
                {
                    FileType newFile = FileType.FromPath(text);
                    for (int i = 0; i < list.Count; i++)
                    {
                        FunctionType functionType = list[i];
                        newFile.Fns.Add(functionType);
                        // Output-series functions that are not yet loaded are loaded by their own
                        // index before being added to the new file.
                        if (functionType.TSFile.IsOutput && functionType.Loaded == false)
                        {
                            functionType.Load(functionType.Index);
                        }
                    }

                    newFile.Format = fileType.Format;
                    newFile.TimeArray = fileType.TimeArray;

                    // Checked alone is not enough: a box disabled in FormExport_Shown can still
                    // keep a restored Checked value.
                    if (chkSelectedOnly.Checked && chkSelectedOnly.Enabled)
                    {
                        FilterToSelectedFeatures(newFile);
                    }

                    newFile.LoadAllSeries();
                    // The dialog closes after this call whether or not the write returned true;
                    // the file is opened only on success with the option checked.
                    if (formMain.Graph.method_236(newFile, text, num))
                    {
                        if (chkOpenFile.Checked)
                        {
                            formMain.Graph.method_89(text, false);
                        }
                    }
                    Close();
                }
            }

        }
        catch (Exception ex)
        {
            FormMessage.ShowText(string.Format(Localizer2.GetLocalizedString("5213"), text) + ex.Message);
        }
        finally
        {
            AppHelpers.ResetCursor();
        }

    }

    /// <summary>
    /// Replaces file.Fns with reduced copies holding only the locations whose ID is among the
    /// selected shape keys of the layer tied to the function's category. For example, a function
    /// with locations A, B and C, and "b" selected, becomes a copy holding only B. Functions in
    /// other categories, or whose layer has no selection, or where nothing matches, are dropped.
    /// </summary>
    void FilterToSelectedFeatures(FileType file)
    {
        List<FunctionType> list = new List<FunctionType>();

        // Each layer's keys are read once, outside the loop over functions.
        Dictionary<string, int> dictionary = ToKeySet(formMain.GetLowerLayerShapeKeys());
        Dictionary<string, int> dictionary2 = ToKeySet(formMain.GetUpperLayerShapeKeys());
        Dictionary<string, int> dictionary3 = ToKeySet(formMain.GetFirstLayerShapeKeys());

        for (int i = 0; i < file.Fns.Count; i++)
        {
            FunctionType functionType = file.Fns[i];

            Dictionary<string, int> dictionary4 = null;
            FunctionType functionType2 = null;

            if (functionType.Category == AppConstants.OpenMenuLabel)
            {
                dictionary4 = dictionary3;
            }
            else if (functionType.Category == AppConstants.SaveMenuLabel)
            {
                dictionary4 = dictionary;
            }
            else if (functionType.Category == AppConstants.PrintMenuTitle)
            {
                dictionary4 = dictionary2;
            }

            if (dictionary4 != null && dictionary4.Count != 0)
            {
                // The copy keeps only Category, DataUnits, Type and the matching locations; it
                // shares the same TimeSeriesType objects.
                functionType2 = new FunctionType();
                functionType2.Category = functionType.Category;
                functionType2.DataUnits = functionType.DataUnits;
                functionType2.Type = functionType.Type;

                for (int j = 0; j < functionType.Locations.Count; j++)
                {
                    TimeSeriesType timeSeriesType = functionType.Locations[j];
                    if (dictionary4.ContainsKey(timeSeriesType.ID))
                    {
                        functionType2.Locations.Add(timeSeriesType);
                    }
                }

                if (functionType2.Locations.Count > 0)
                {
                    list.Add(functionType2);
                }
            }
        }

        file.Fns.Clear();
        file.Fns.AddRange(list);
    }


    /// <summary>
    /// Only the keys are looked up, without regard to case; null, empty and duplicate keys are
    /// skipped, and every entry gets the same value.
    /// </summary>
    Dictionary<string, int> ToKeySet(List<string> keys)
    {
        Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        foreach (string item in keys)
        {
            if (!string.IsNullOrEmpty(item) && !dictionary.ContainsKey(item))
            {
                dictionary.Add(item, 8);
            }
        }
        return dictionary;
    }

    /// <summary>
    /// Returns false after telling the user when the path is blank, the format can't be found, or
    /// an existing file must not be replaced; on true, path is trimmed and format is not negative.
    /// </summary>
    bool ValidateDestination(out string path, out int format)
    {
        format = formatIndex;
        path = txtDstFile.Text.Trim();
        if (string.IsNullOrEmpty(path))
        {
            FormMessage.ShowTextWithIcon(AppHelpers.FormatTitle((lblDstFile.Text)), MessageBoxIcon.Hand);
            return false;
        }

        if (format < 0)
        {
            // With no format from the save dialog, formMain.Graph.method_222 works it out from the
            // path; a negative result means it is not supported.
            format = formMain.Graph.method_222(path);
        }

        if (format < 0)
        {
            FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("5233"), Path.GetExtension(path)), MessageBoxIcon.Hand);
            return false;
        }

        if (!chkOverwriteFiles.Checked && File.Exists(path))
        {
            // With overwrite off, an existing file brings a Yes/No prompt unless method_230
            // returns true, and any answer other than Yes stops the export. With overwrite on,
            // there is no prompt.
            if (!formMain.Graph.method_230(path))
            {
                if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("10422"), Path.GetFileName(path)), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Collects the Tag of each checked second-level node in tree order; a category's own check
    /// mark is not read here.
    /// </summary>
    List<FunctionType> GetCheckedFunctions()
    {
        List<FunctionType> list = new List<FunctionType>();
        foreach (object obj in treeFns.Nodes)
        {
            foreach (object obj2 in ((TreeNode)obj).Nodes)
            {
                TreeNode treeNode = (TreeNode)obj2;
                if (treeNode.Checked)
                {
                    FunctionType functionType = treeNode.Tag as FunctionType;
                    if (functionType != null)
                    {
                        list.Add(functionType);
                    }
                }
            }
        }

        return list;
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
    /// Lays out the controls; setText replaces the texts set here with localized strings.
    /// </summary>
    private void InitializeComponent()
    {
        lblFns = new System.Windows.Forms.Label();
        chkSelectAll = new NCheckBox();
        lblDstFile = new System.Windows.Forms.Label();
        treeFns = new MultiSelectTreeView();
        btnExport = new NButton();
        btnCancel = new NButton();
        lblTitle = new System.Windows.Forms.Label();
        lblNote = new System.Windows.Forms.Label();
        chkSelectedOnly = new NCheckBox();
        chkOverwriteFiles = new NCheckBox();
        barFolder = new StyledToolbar();
        optionsPopupCommand = new NCommand();
        txtDstFile = new CaptionTextBox();
        chkOpenFile = new NCheckBox();
        SuspendLayout();
        lblFns.AutoSize = true;
        lblFns.Location = new System.Drawing.Point(25, 69);
        lblFns.Name = "lblFns";
        lblFns.Size = new System.Drawing.Size(60, 13);
        lblFns.TabIndex = 36;
        lblFns.Text = "Image size:";
        chkSelectAll.ButtonProperties.BorderOffset = 2;
        chkSelectAll.Location = new System.Drawing.Point(25, 429);
        chkSelectAll.Name = "chkSelectAll";
        chkSelectAll.Size = new System.Drawing.Size(193, 17);
        chkSelectAll.TabIndex = 3;
        chkSelectAll.Text = "all";
        lblDstFile.AutoSize = true;
        lblDstFile.Location = new System.Drawing.Point(345, 122);
        lblDstFile.Name = "lblDstFile";
        lblDstFile.Size = new System.Drawing.Size(38, 13);
        lblDstFile.TabIndex = 32;
        lblDstFile.Text = "Width:";
        treeFns.BorderStyle = BorderStyle.None;
        treeFns.LineColor = System.Drawing.Color.FromArgb(127, 127, 127);
        treeFns.Location = new System.Drawing.Point(27, 85);
        treeFns.Name = "treeFns";
        treeFns.Size = new System.Drawing.Size(298, 338);
        treeFns.TabIndex = 1;
        btnExport.Location = new System.Drawing.Point(500, 440);
        btnExport.Name = "btnExport";
        btnExport.Size = new System.Drawing.Size(75, 23);
        btnExport.TabIndex = 12;
        btnExport.Text = "Extract";
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new System.Drawing.Point(581, 440);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new System.Drawing.Size(75, 23);
        btnCancel.TabIndex = 18;
        btnCancel.Text = "Cancel";
        lblTitle.AutoSize = true;
        lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
        lblTitle.Location = new System.Drawing.Point(25, 19);
        lblTitle.Name = "lblTitle";
        lblTitle.Size = new System.Drawing.Size(266, 13);
        lblTitle.TabIndex = 40;
        lblTitle.Text = "Compute missing node rim (ground) elevations";
        lblNote.AutoSize = true;
        lblNote.Location = new System.Drawing.Point(25, 39);
        lblNote.Name = "lblNote";
        lblNote.Size = new System.Drawing.Size(0, 13);
        lblNote.TabIndex = 39;
        chkSelectedOnly.ButtonProperties.BorderOffset = 2;
        chkSelectedOnly.Location = new System.Drawing.Point(346, 85);
        chkSelectedOnly.Name = "chkSelectedOnly";
        chkSelectedOnly.Size = new System.Drawing.Size(193, 17);
        chkSelectedOnly.TabIndex = 5;
        chkSelectedOnly.Text = "all";
        chkOverwriteFiles.ButtonProperties.BorderOffset = 2;
        chkOverwriteFiles.Location = new System.Drawing.Point(346, 163);
        chkOverwriteFiles.Name = "chkOverwriteFiles";
        chkOverwriteFiles.Size = new System.Drawing.Size(75, 15);
        chkOverwriteFiles.TabIndex = 8;
        chkOverwriteFiles.Text = "Overwrite existing file(s) if any";
        barFolder.BackgroundType = (BackgroundType)2;
        barFolder.Commands.AddRange(new NCommand[] { optionsPopupCommand });
        barFolder.HasGripper = false;
        barFolder.Location = new System.Drawing.Point(619, 135);
        barFolder.Name = "barFolder";
        barFolder.Size = new System.Drawing.Size(26, 26);
        barFolder.Tag = "";
        optionsPopupCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
        txtDstFile.Caption = null;
        txtDstFile.SetPasteFilterEnabled(false);
        txtDstFile.Location = new System.Drawing.Point(348, 138);
        txtDstFile.Name = "txtDstFile";
        txtDstFile.Size = new System.Drawing.Size(265, 19);
        txtDstFile.TabIndex = 6;
        chkOpenFile.ButtonProperties.BorderOffset = 2;
        chkOpenFile.Location = new System.Drawing.Point(346, 197);
        chkOpenFile.Name = "chkOpenFile";
        chkOpenFile.Size = new System.Drawing.Size(75, 15);
        chkOpenFile.TabIndex = 9;
        chkOpenFile.Text = "Overwrite existing file(s) if any";
        AcceptButton = btnExport;
        AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new System.Drawing.Size(668, 475);
        Controls.Add(chkOpenFile);
        Controls.Add(chkOverwriteFiles);
        Controls.Add(barFolder);
        Controls.Add(txtDstFile);
        Controls.Add(chkSelectedOnly);
        Controls.Add(lblTitle);
        Controls.Add(lblNote);
        Controls.Add(btnExport);
        Controls.Add(btnCancel);
        Controls.Add(lblFns);
        Controls.Add(chkSelectAll);
        Controls.Add(lblDstFile);
        Controls.Add(treeFns);
        Name = "FormExport";
        Text = "Extract Select Content";
        ResumeLayout(false);
        PerformLayout();
    }

    /// <summary>
    /// Saves on every close path, including Cancel and the window's close box.
    /// </summary>
    void FormExport_FormClosing(object sender, FormClosingEventArgs e)
    {
        SaveSettings();
    }




}

/// <summary>
/// Options remembered for one source file, keyed in settingsByFile.
/// </summary>
class ExportSettings
{
    /// <summary>
    /// Restored even when the check box is disabled for the current session.
    /// </summary>
    internal bool SelectedOnly;

    internal string DstFilePath;

    internal bool OverwriteFiles;

    internal bool OpenFile;

    /// <summary>
    /// FullName values of the functions that were checked; filled when the form closes and read
    /// when it is shown again.
    /// </summary>
    internal List<string> FullNames = new List<string>();
}
