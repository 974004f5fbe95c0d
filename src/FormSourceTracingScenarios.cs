/*
 * Dialog that creates one scenario per source name taken from the open EPANET project. On Shown it
 * collects the names, sets up a ScenarioGridBinder over the grid, and fills the destination from
 * formMain.gclass1_0.targetName. It then lists one row per name, and any edit to the folder text
 * rebuilds the rows. Create and Run check the folder first. CreateScenarios then swaps in a
 * duplicate project, zeros its initial quality and lets the binder write each row. After each
 * scenario a hidden viewer zeros the quality field in its shapefiles, and the original project is
 * restored at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.EPANET;
using PCSWMM.Properties;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

public class FormSourceTracingScenarios : HelpAwareForm
{
    private FormMain formMain;

    private List<string> sourceNames;

    /// <summary>
    /// An invisible viewer used only to open a scenario's shapefiles while their quality field is
    /// reset; ResetScenarioLayers closes it after each scenario.
    /// </summary>
    private TGIS_ViewerWnd hiddenViewer;

    private ScenarioGridBinder gridBinder;

    private System.ComponentModel.IContainer components;
    private Label lblResults;
    private NButton btnRun;
    private ScrollableDataGridView grid;
    private NButton btnCreate;
    private NButton btnCancel;
    private NCommand optionsPopupCommand;
    private StyledToolbar barDst;
    private CaptionTextBox txtDst;
    private Label lblDst;
    private Label lblNotes;
    private Label lblAbbrPrefix;
    private CaptionTextBox txtAbbrPrefix;

    public FormSourceTracingScenarios()
    {
        HelpTopic = 194;
        base.Owner = (formMain = AppContext.MainForm);
        InitializeComponent();
        CreateHiddenViewer();
        setText();
        AppHelpers.ConfigureDialog(this, this.btnCreate, null, (Form form) => FormMain.ApplyButtonTheme(form));
        NUIManager.ApplyPalette(this);
        BackColor = NUIManager.Palette.Control;
        attachEventHandlers();
        LayoutHelpers.AlignRightOf(barDst, txtDst);
    }

    /// <summary>
    /// Escape closes the dialog only when no grid cell is being edited, so during an edit the key
    /// is passed on instead.
    /// </summary>
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        if (keyData == Keys.Escape && !grid.IsCurrentCellInEditMode)
        {
            Close();
            return true;
        }
        return base.ProcessCmdKey(ref msg, keyData);
    }

    private void CreateHiddenViewer()
    {
        hiddenViewer = new TGIS_ViewerWnd();
        Controls.Add(hiddenViewer);
        hiddenViewer.SendToBack();
        hiddenViewer.Dock = DockStyle.Fill;
        hiddenViewer.Visible = false;
    }

    protected override void setText()
    {
        lblNotes.Text = Localizer2.GetLocalizedString("9496");
        lblDst.Text = Localizer2.GetLocalizedString("8423");
        lblResults.Text = Localizer2.GetLocalizedString("1054") + ":";
        base.Text = Localizer2.GetLocalizedString("9497");
        this.btnRun.Text = Localizer2.GetLocalizedString("8429");
        this.btnCreate.Text = Localizer2.GetLocalizedString("598");
        this.btnCancel.Text = Localizer2.GetLocalizedString("32");
        lblAbbrPrefix.Text = Localizer2.GetLocalizedString("10072") + AppConstants.ColonSeparator();
        // If the localized notes text runs past the form width, the client area is widened and the
        // buttons are laid out again from right to left. Example: notes ending at 600 gives width
        // 612, Cancel at 612-12-75=525, Create at 525-6-75=444 and Run at 444-6-110=328.
        int x = lblNotes.Bounds.Right + 12;
        if (x > base.Width)
        {
            base.ClientSize = new Size(x, base.ClientSize.Height);
            x = x - 12 - btnCancel.Width;
            this.btnCancel.Location = new Point(x, btnCancel.Location.Y);
            x = x - 6 - btnCreate.Width;
            this.btnCreate.Location = new Point(x, btnCreate.Location.Y);
            x = x - 6 - btnRun.Width;
            this.btnRun.Location = new Point(x, btnRun.Location.Y);
        }
    }

    protected override void attachEventHandlers()
    {
        this.optionsPopupCommand.Click += optionsPopupCommand_Click;
        btnCancel.Click += btnCancel_Click;
        btnCreate.Click += btnCreate_Click;
        btnRun.Click += btnRun_Click;
        txtDst.TextChanged += txtDst_TextChanged;
        base.Shown += FormSourceTracingScenarios_Shown;
    }

    /// <summary>
    /// gridBinder is created here, so RefreshGrid and CreateScenarios depend on this handler having
    /// run. The explicit RefreshGrid call covers the case where assigning the text raises no
    /// TextChanged.
    /// </summary>
    private void FormSourceTracingScenarios_Shown(object sender, EventArgs e)
    {
        sourceNames = GetSourceNames();
        gridBinder = new ScenarioGridBinder(txtDst, txtAbbrPrefix, grid);
        gridBinder.SetupGrid();
        this.txtDst.Text = formMain.gclass1_0.targetName;
        RefreshGrid();
    }

    private void txtDst_TextChanged(object sender, EventArgs e)
    {
        RefreshGrid();
    }

    /// <summary>
    /// Differs from Create only in storing the raingage indices of the created scenarios in Tag for
    /// the caller.
    /// </summary>
    private void btnRun_Click(object sender, EventArgs e)
    {
        if (ValidateDestination())
        {
            List<string> createdScenarios = new List<string>();
            if (CreateScenarios(createdScenarios))
            {
                Tag = FormDesignStormScenario.FindRaingageIndices(createdScenarios);
                DialogResult = DialogResult.OK;
                Close();
            }
        }
    }

    private void btnCreate_Click(object sender, EventArgs e)
    {
        if (ValidateDestination())
        {
            List<string> createdScenarios = new List<string>();
            if (CreateScenarios(createdScenarios))
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        Close();
    }

    private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
    {
        formMain.GetPOIStore().SelectFile(this.lblDst.Text, this.txtDst, formMain.gclass1_0.BaseDirectory, this, null);
    }

    /// <summary>
    /// The destination passes only if it names an existing directory and the grid has at least one
    /// row. A changed folder is written back to gclass1_0.targetName before a refresh is requested.
    /// </summary>
    private bool ValidateDestination()
    {
        if (!string.IsNullOrEmpty(txtDst.Text) && Directory.Exists(this.txtDst.Text))
        {
            if (this.grid.Rows.Count == 0)
            {
                FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("9498"), this.Text, MessageBoxIcon.Hand);
                return false;
            }
            if (formMain.gclass1_0.targetName != this.txtDst.Text)
            {
                formMain.gclass1_0.targetName = this.txtDst.Text;
                formMain.gclass1_0.RequestRefresh();
            }
            return true;
        }
        // Substring drops the last character of the label, which the designer text shows as a
        // trailing colon; an empty label stays empty.
        FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("1719"), lblDst.Text.ToLower().Substring(0, Math.Max(lblDst.Text.Length - 1, 0))), this.Text, MessageBoxIcon.Hand);
        txtDst.Focus();
        return false;
    }

    /// <summary>
    /// Returns true only when the binder's validation passes and nothing throws. An exception is
    /// appended to log, and any log text is written to the main log under a heading built from this
    /// form's title. The form stays disabled while the work runs.
    /// </summary>
    private bool CreateScenarios(List<string> scenarios)
    {
        StringBuilder log = new StringBuilder();
        try
        {
            Enabled = false;
            if (!gridBinder.ValidateInputs())
            {
                return false;
            }
            TProject2 project = formMain.GetEpanetProject();
            // Later edits reach only the duplicate, because GetEpanetProject now returns it. The
            // inner finally puts the original project back even if ExecuteRows throws.
            formMain.SetProject2AndNotifyLayers(project.DuplicateModel() as TProject2);
            formMain.GetEpanetProject().Options.Data[11] = ModelConstants.QualityTypeNames[2];
            ResetInitialQuality();
            try
            {
                gridBinder.ExecuteRows(scenarios, log, this, ResetScenarioLayers);
            }
            finally
            {
                formMain.SetProject2AndNotifyLayers(project);
            }
            formMain.ResetStatusDetails();
            formMain.gclass1_0.RefreshLinkedScenarios();
            return true;
        }
        catch (System.Exception ex)
        {
            log.AppendLine(AppHelpers.GetExceptionDetails(ex));
        }
        finally
        {
            Enabled = true;
            if (log.Length > 0)
            {
                string set = string.Format(Localizer2.GetLocalizedString("6736"), Text);
                formMain.WriteLogMessage(log.ToString(), set);
            }
        }
        return false;
    }

    /// <summary>
    /// Callback run by ExecuteRows for each scenario path. A trailing backslash is added to the
    /// layer directory so that concatenating it with a layer name forms a valid path. The parameter
    /// is then reused to hold each shapefile path.
    /// </summary>
    private void ResetScenarioLayers(string scenarioPath)
    {
        ProjectFile scenarioProject = new ProjectFile(scenarioPath, false);
        if (!scenarioProject.LayerDirectory.EndsWith("\\"))
        {
            scenarioProject.LayerDirectory += "\\";
        }
        // Covers groups 0 to 2, the same range as ResetInitialQuality. A group whose shapefile
        // does not exist is skipped.
        for (int i = 0; i <= 2; i++)
        {
            scenarioPath = scenarioProject.LayerDirectory + ModelConstants.ObjectGroupNames[i] + ".shp";
            if (File.Exists(scenarioPath))
            {
                TGIS_Layer layer = TGIS_Utils.GisCreateLayer(ModelConstants.ObjectGroupNames[i], scenarioPath);
                hiddenViewer.Add(layer);
                ResetQualityField(layer.Name);
            }
        }
        hiddenViewer.Close();
    }

    private void ResetQualityField(string layerName)
    {
        TGIS_LayerVector layer = hiddenViewer.Get(layerName) as TGIS_LayerVector;
        if (layer == null)
        {
            return;
        }
        // The same field name, taken from the junction column list, is used for every layer passed
        // in.
        string qualityField = ModelConstants.JunctionColumnList()[10].GetLayerFieldName();
        List<long> shapeIds = AppHelpers.GetAllShapeIds(layer);
        for (int i = 0; i < shapeIds.Count; i++)
        {
            TGIS_Shape shape = layer.GetShape(shapeIds[i]);
            shape.MakeEditable().SetField(qualityField, 0);
        }
        // Each layer is saved once, after all of its shapes have been edited.
        ProjectFile.SaveLayerSafely(layer);
    }

    /// <summary>
    /// Writes "0" into the initial-quality slot of every object in project lists 0 to 2. The Data
    /// index differs per list: 10 for list 0, 7 for list 1 and 15 for list 2. Called after the
    /// swap, so it changes only the duplicate.
    /// </summary>
    private void ResetInitialQuality()
    {
        for (int i = 0; i <= 2; i++)
        {
            int qualityIndex;
            switch (i)
            {
                case 1:
                    qualityIndex = 7;
                    break;
                case 2:
                    qualityIndex = 15;
                    break;
                default:
                    qualityIndex = 10;
                    break;
            }
            foreach (TObject value in formMain.GetEpanetProject().Lists[i].Values)
            {
                (value as TNode2).Data[qualityIndex] = "0";
            }
        }
    }

    /// <summary>
    /// Rows are added only if the binder can read the folder. Each name is placed into the scenario
    /// name format; for example, format "{0}" and source R1 give "Source Tracing, R1". In finally,
    /// the label gets the row count with the plural word for more than one row, the singular word
    /// for exactly one, and nothing for zero.
    /// </summary>
    private void RefreshGrid()
    {
        try
        {
            grid.Rows.Clear();
            if (!gridBinder.TryReadFolder())
            {
                return;
            }
            string format = FormDesignStormScenario.GetScenarioNameFormat();
            for (int i = 0; i < sourceNames.Count; i++)
            {
                gridBinder.AddRow(string.Format(format, "Source Tracing, " + sourceNames[i]), sourceNames[i]);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            lblResults.Text = Localizer2.GetLocalizedString("1054") + ":";
            if (this.grid.Rows.Count > 1)
            {
                lblResults.Text += string.Format(" {0} {1}", this.grid.Rows.Count, Localizer2.GetLocalizedString("2500").ToLower());
            }
            else if (this.grid.Rows.Count == 1)
            {
                lblResults.Text += string.Format(" {0} {1}", this.grid.Rows.Count, Localizer2.GetLocalizedString("5860").ToLower());
            }
        }
    }

    /// <summary>
    /// Takes every key of list 1 first, then each junction in list 0 that has a valid pattern
    /// according to the project's pattern index. Names found in both lists are not removed.
    /// </summary>
    private List<string> GetSourceNames()
    {
        List<string> list = new List<string>();
        foreach (string key in formMain.GetEpanetProject().Lists[1].Keys)
        {
            list.Add(key);
        }
        Dictionary<string, int> patternIndex = formMain.GetEpanetProject().GetPatternIndex();
        foreach (KeyValuePair<string, TObject> item in formMain.GetEpanetProject().Lists[0])
        {
            if ((item.Value as TJunc).HasValidPattern(patternIndex))
            {
                list.Add(item.Key);
            }
        }
        return list;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.lblResults = new System.Windows.Forms.Label();
        this.btnRun = new Nevron.UI.WinForm.Controls.NButton();
        this.grid = new ScrollableDataGridView();
        this.btnCreate = new Nevron.UI.WinForm.Controls.NButton();
        this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
        this.optionsPopupCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.barDst = new StyledToolbar();
        this.txtDst = new CaptionTextBox();
        this.lblDst = new System.Windows.Forms.Label();
        this.lblNotes = new System.Windows.Forms.Label();
        this.lblAbbrPrefix = new System.Windows.Forms.Label();
        this.txtAbbrPrefix = new CaptionTextBox();
        ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
        this.SuspendLayout();
        // 
        // lblResults
        // 
        this.lblResults.AutoSize = true;
        this.lblResults.Location = new System.Drawing.Point(25, 147);
        this.lblResults.Name = "lblResults";
        this.lblResults.Size = new System.Drawing.Size(65, 13);
        this.lblResults.TabIndex = 54;
        this.lblResults.Text = "place holder";
        // 
        // btnRun
        // 
        this.btnRun.Location = new System.Drawing.Point(220, 392);
        this.btnRun.Name = "btnRun";
        this.btnRun.Size = new System.Drawing.Size(110, 23);
        this.btnRun.TabIndex = 7;
        this.btnRun.Text = "nButton3";
        // 
        // grid
        // 
        this.grid.AllowUserToAddRows = false;
        this.grid.AllowUserToDeleteRows = false;
        this.grid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        this.grid.Location = new System.Drawing.Point(28, 162);
        this.grid.Name = "grid";
        this.grid.ReadOnly = true;
        this.grid.Size = new System.Drawing.Size(452, 224);
        this.grid.TabIndex = 49;
        // 
        // btnCreate
        // 
        this.btnCreate.Location = new System.Drawing.Point(336, 392);
        this.btnCreate.Name = "btnCreate";
        this.btnCreate.Size = new System.Drawing.Size(75, 23);
        this.btnCreate.TabIndex = 8;
        this.btnCreate.Text = "nButton2";
        // 
        // btnCancel
        // 
        this.btnCancel.Location = new System.Drawing.Point(417, 392);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(75, 23);
        this.btnCancel.TabIndex = 9;
        this.btnCancel.Text = "nButton1";
        // 
        // optionsPopupCommand
        // 
        this.optionsPopupCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
        // 
        // barDst
        // 
        this.barDst.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Metal;
        this.barDst.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
            this.optionsPopupCommand});
        this.barDst.HasGripper = false;
        this.barDst.Location = new System.Drawing.Point(431, 55);
        this.barDst.Name = "barDst";
        this.barDst.Size = new System.Drawing.Size(26, 26);
        // 
        // txtDst
        // 
        this.txtDst.Caption = null;
        this.txtDst.SetPasteFilterEnabled(false);
        this.txtDst.Location = new System.Drawing.Point(28, 63);
        this.txtDst.Name = "txtDst";
        this.txtDst.Size = new System.Drawing.Size(397, 18);
        this.txtDst.TabIndex = 1;
        // 
        // lblDst
        // 
        this.lblDst.AutoSize = true;
        this.lblDst.Location = new System.Drawing.Point(25, 47);
        this.lblDst.Name = "lblDst";
        this.lblDst.Size = new System.Drawing.Size(178, 13);
        this.lblDst.TabIndex = 42;
        this.lblDst.Text = "Destination folder for new scenarios:";
        // 
        // lblNotes
        // 
        this.lblNotes.AutoSize = true;
        this.lblNotes.Location = new System.Drawing.Point(25, 19);
        this.lblNotes.Name = "lblNotes";
        this.lblNotes.Size = new System.Drawing.Size(338, 13);
        this.lblNotes.TabIndex = 36;
        this.lblNotes.Text = "Create a scenario for each event, based on the currently open project.";
        // 
        // lblAbbrPrefix
        // 
        this.lblAbbrPrefix.AutoSize = true;
        this.lblAbbrPrefix.Location = new System.Drawing.Point(25, 97);
        this.lblAbbrPrefix.Name = "lblAbbrPrefix";
        this.lblAbbrPrefix.Size = new System.Drawing.Size(94, 13);
        this.lblAbbrPrefix.TabIndex = 57;
        this.lblAbbrPrefix.Text = "Abbreviation prefix";
        // 
        // txtAbbrPrefix
        // 
        this.txtAbbrPrefix.Caption = null;
        this.txtAbbrPrefix.SetPasteFilterEnabled(false);
        this.txtAbbrPrefix.Location = new System.Drawing.Point(129, 117);
        this.txtAbbrPrefix.Name = "txtAbbrPrefix";
        this.txtAbbrPrefix.Size = new System.Drawing.Size(55, 18);
        this.txtAbbrPrefix.TabIndex = 3;
        // 
        // FormSourceTracingScenarios
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(504, 427);
        this.Controls.Add(this.lblAbbrPrefix);
        this.Controls.Add(this.txtAbbrPrefix);
        this.Controls.Add(this.lblResults);
        this.Controls.Add(this.btnRun);
        this.Controls.Add(this.grid);
        this.Controls.Add(this.btnCreate);
        this.Controls.Add(this.btnCancel);
        this.Controls.Add(this.barDst);
        this.Controls.Add(this.txtDst);
        this.Controls.Add(this.lblDst);
        this.Controls.Add(this.lblNotes);
        this.Name = "FormSourceTracingScenarios";
        this.Text = "FormSourceTracingScenarios";
        ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    #endregion

}
