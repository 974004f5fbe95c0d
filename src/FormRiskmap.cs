/*
 * Dialog for choosing a polygon layer and editing a table of zones, each with a name, SQL text,
 * filter and fill color, which on Create replaces formMain.gclass1_0.analysisSteps. On load,
 * LoadSteps copies the current steps into the grid. CollectSteps turns grid rows back into
 * AnalysisStep objects for both Create and saving to a file. Toolbar commands clear the table,
 * load it from a file or save it. Static fields carry the chosen layer name, the split checkbox
 * and the last file name over to the next time the dialog is opened. DialogResult is OK only after
 * a successful Create; callers then read IsSplit and RiskmapName.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

public class FormRiskmap : HelpAwareForm
{
    public bool IsSplit
    {
        get
        {
            return this.chkSplit.Checked;
        }
    }

    public string RiskmapName
    {
        get
        {
            return this.cmbRiskmap.Text;
        }
    }

    /// <summary>
    /// Wires every handler and replaces the designer texts with localized strings before layout
    /// adjustments, because the localized label text can change the label width used below.
    /// </summary>
    public FormRiskmap(FormMain ownerForm)
    {
        this.HelpTopic = 179;
        this.formMain = ownerForm;
        base.Owner = ownerForm;
        this.isCreated = false;
        this.InitializeComponent();
        AppHelpers.ConfigureDialog(this, this.btnCreate, this.btnCancel, new Action<Form>(FormMain.ApplyButtonTheme));
        this.lblBounding.Text = Localizer2.GetLocalizedString("1803");
        this.btnCreate.Text = Localizer2.GetLocalizedString("598");
        this.btnCancel.Text = Localizer2.GetLocalizedString("3");
        this.label1.Text = Localizer2.GetLocalizedString("1804");
        this.Text = (this.lblTitle.Text = Localizer2.GetLocalizedString("839"));
        this.lblNotes.Text = Localizer2.GetLocalizedString("1805");
        this.optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("218");
        this.optionsPopupCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1806");
        this.pageCommandOne.Properties.Text = Localizer2.GetLocalizedString("220");
        this.pageCommandOne.Properties.TooltipText = Localizer2.GetLocalizedString("1807");
        this.chkSplit.Text = Localizer2.GetLocalizedString("1795");
        this.pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("243");
        this.pageCommandTwo.Properties.TooltipText = Localizer2.GetLocalizedString("1808");
        this.pageCommandTwo.Click += this.pageCommandTwo_Click;
        this.pageCommandThree.Properties.Text = Localizer2.GetLocalizedString("218");
        this.pageCommandThree.Properties.TooltipText = Localizer2.GetLocalizedString("1809");
        this.pageCommandThree.Click += this.pageCommandThree_Click;
        this.editShapeCommand.Properties.Text = Localizer2.GetLocalizedString("1163");
        this.editShapeCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1810");
        this.editShapeCommand.Click += this.editShapeCommand_Click;
        base.Load += this.FormRiskmap_Load;
        this.FormClosing += this.FormRiskmap_FormClosing;
        this.btnCancel.Click += this.btnCancel_Click;
        this.btnCreate.Click += this.btnCreate_Click;
        this.pageCommandOne.Click += this.pageCommandOne_Click;
        this.optionsPopupCommand.Click += this.optionsPopupCommand_Click;
        // Keeps a 6-pixel gap after the localized label and only ever moves the combo right. With
        // the designer label at x 25 and width 79, Right is 104 and comboX is 110, which is less
        // than 112, so nothing moves. A label widened to 100 gives 131 and shifts the combo.
        int comboX = this.lblBounding.Bounds.Right + 6;
        if (comboX > this.cmbRiskmap.Location.X)
        {
            this.cmbRiskmap.Location = new Point(comboX, this.cmbRiskmap.Location.Y);
        }
        LayoutHelpers.AlignRightOf(this.barRiskmap, this.cmbRiskmap);
        LayoutHelpers.AlignAboveRight(this.barGrid, this.grid);
    }

    /// <summary>
    /// Runs for Create, Cancel and the window close box alike, so the layer name and split choice
    /// are remembered even when the dialog is cancelled.
    /// </summary>
    private void FormRiskmap_FormClosing(object sender, FormClosingEventArgs e)
    {
        FormRiskmap.lastRiskmapName = this.cmbRiskmap.Text;
        FormRiskmap.lastSplit = this.chkSplit.Checked;
        // isCreated is set only by btnCreate_Click after validation passes, so every other way of
        // closing reports Cancel.
        if (this.isCreated)
        {
            base.DialogResult = DialogResult.OK;
            return;
        }
        base.DialogResult = DialogResult.Cancel;
    }

    /// <summary>
    /// Columns and grid options are built here rather than in the designer. AllowUserToAddRows is
    /// switched on before LoadSteps, which relies on it to account for the extra new row.
    /// </summary>
    private void FormRiskmap_Load(object sender, EventArgs e)
    {
        NUIManager.ApplyPalette(this);
        this.BackColor = NUIManager.Palette.Control;
        AppHelpers.ResizeCheckAndRadioButtons(this);
        for (int i = 0; i < this.formMain.tgis_ViewerWnd_0.Items.Count; i++)
        {
            TatukGIS.NDK.TGIS_Layer tgis_Layer = (TatukGIS.NDK.TGIS_Layer)this.formMain.tgis_ViewerWnd_0.Items.get_Items(i);
            TatukGIS.NDK.TGIS_LayerVector vectorLayer = this.formMain.tgis_ViewerWnd_0.Items.get_Items(i) as TatukGIS.NDK.TGIS_LayerVector;
            // Only polygon vector layers that have a file path and are not cell layers can be
            // offered as the target layer.
            if (vectorLayer != null && !string.IsNullOrEmpty(vectorLayer.Path) && !VectorLayerExtensions.IsCellLayerType(vectorLayer) && vectorLayer.DefaultShapeType == TatukGIS.NDK.TGIS_ShapeType.Polygon)
            {
                this.cmbRiskmap.items.AddText(vectorLayer.Name);
            }
        }
        // Restores the previous choice. On the first opening, lastRiskmapName is null.
        this.cmbRiskmap.ApplyText(FormRiskmap.lastRiskmapName);
        this.chkSplit.Checked = FormRiskmap.lastSplit;
        // Column order is fixed: 0 row number, 1 color swatch, 2 zone name, 3 SQL text, 4 filter
        // (headed "SQL"), 5 button that edits the filter. Every index used below depends on this
        // order.
        this.grid.Columns.Add("col0", string.Empty);
        this.grid.Columns.Add("col1", string.Empty);
        this.grid.Columns.Add("col5", Localizer2.GetLocalizedString("119"));
        this.grid.Columns.Add("col2", Localizer2.GetLocalizedString("1811"));
        this.grid.Columns.Add("col3", "SQL");
        string name = "col4";
        DataGridViewButtonColumn dataGridViewButtonColumn = new DataGridViewButtonColumn();
        dataGridViewButtonColumn.HeaderText = string.Empty;
        dataGridViewButtonColumn.Name = name;
        dataGridViewButtonColumn.Width = 28;
        dataGridViewButtonColumn.Text = "...";
        dataGridViewButtonColumn.UseColumnTextForButtonValue = true;
        dataGridViewButtonColumn.FlatStyle = FlatStyle.System;
        this.grid.Columns.Add(dataGridViewButtonColumn);
        AppHelpers.ApplyGridStyle(this.grid, false, 28, false);
        this.grid.RowHeadersVisible = false;
        this.grid.Columns[0].Width = 32;
        this.grid.Columns[1].Width = AppHelpers.ScaleHorizontal(22);
        this.grid.Columns[2].Width = 78;
        this.grid.Columns[3].Width = 128;
        // Column 4 takes the width left over after the other columns, a scrollbar allowance of 18
        // and a margin of 5. With the designer width 688 and a scaled value of 22, this leaves
        // 377.
        this.grid.Columns[4].Width = this.grid.Width - 32 - AppHelpers.ScaleHorizontal(22) - 78 - 128 - 28 - 18 - 5;
        this.grid.ScrollBars = ScrollBars.Both;
        DataGridViewCellStyle dataGridViewCellStyle = this.grid.ColumnHeadersDefaultCellStyle.Clone();
        dataGridViewCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
        // A clone is used so that centering the row numbers does not change the header style
        // itself.
        this.grid.Columns[0].DefaultCellStyle = dataGridViewCellStyle;
        this.grid.Columns[0].ReadOnly = true;
        this.grid.Columns[0].Frozen = true;
        this.grid.RowsAdded += this.grid_RowsAdded;
        this.grid.AllowUserToAddRows = true;
        this.grid.CellContentClick += this.grid_CellContentClick;
        this.grid.CellClick += this.grid_CellClick;
        this.grid.EditMode = DataGridViewEditMode.EditOnEnter;
        // The color column is read-only so that a click opens the color dialog in grid_CellClick
        // instead of a text editor.
        this.grid.Columns[1].ReadOnly = true;
        this.LoadSteps(this.formMain.gclass1_0.analysisSteps);
    }

    /// <summary>
    /// Rebuilds the grid from steps, always showing at least 9 numbered rows plus the user's new
    /// row. Extra rows are added when there are more than 9 steps. An empty list resets the grid to
    /// 9 blank rows.
    /// </summary>
    private void LoadSteps(List<AnalysisStep> steps)
    {
        this.grid.Rows.Clear();
        int row = 0;
        while (row < 9)
        {
            this.grid.Rows.Add();
            this.grid.Rows[row].Cells[0].Value = row + 1;
            row++;
        }
        // With AllowUserToAddRows on, the trailing new row sits at index 9 after the loop, and
        // this numbers it 10.
        if (row < this.grid.Rows.Count)
        {
            this.grid.Rows[row].Cells[0].Value = row + 1;
        }
        // Counts data rows only, excluding the new row. After the loop above this is 9, so rows
        // are appended only when steps has more than 9 entries. For example, 12 steps add rows 10
        // to 12.
        int count = this.grid.AllowUserToAddRows ? this.grid.Rows.Count - 1 : this.grid.Rows.Count;
        if (count < steps.Count)
        {
            row = count;
            while (row < steps.Count)
            {
                this.grid.Rows.Add();
                this.grid.Rows[row].Cells[0].Value = row + 1;
                row++;
            }
        }
        row = 0;
        while (row < steps.Count)
        {
            this.grid.Rows[row].Cells[2].Value = steps[row].ZoneName;
            this.grid.Rows[row].Cells[3].Value = steps[row].Sql;
            this.grid.Rows[row].Cells[4].Value = steps[row].Filter;
            // The color is kept in the cell style rather than in the Value, and is set for both
            // normal and selected state so the swatch stays visible while selected.
            this.grid.Rows[row].Cells[1].Style.BackColor = steps[row].FillColor;
            this.grid.Rows[row].Cells[1].Style.SelectionBackColor = steps[row].FillColor;
            row++;
        }
    }

    /// <summary>
    /// Clicking a color cell opens a color dialog seeded with the current swatch. The chosen color
    /// is written back the same way LoadSteps writes it, so CollectSteps reads it from
    /// Style.BackColor.
    /// </summary>
    private void grid_CellClick(object sender, DataGridViewCellEventArgs e)
    {
        try
        {
            // Negative indexes come from header clicks and are ignored.
            if (e.ColumnIndex >= 0 && e.RowIndex >= 0)
            {
                if (e.ColumnIndex == 1)
                {
                    Color backColor = this.grid.Rows[e.RowIndex].Cells[1].Style.BackColor;
                    NColorDialog ncolorDialog = new NColorDialog(backColor);
                    ncolorDialog.Owner = this;
                    if (ncolorDialog.ShowDialog() == DialogResult.OK)
                    {
                        backColor = ncolorDialog.Color;
                        this.grid.Rows[e.RowIndex].Cells[1].Style.BackColor = backColor;
                        this.grid.Rows[e.RowIndex].Cells[1].Style.SelectionBackColor = backColor;
                    }
                }
            }
        }
        catch (Exception exc)
        {
            AppHelpers.ShowErrorDialog(exc, null);
        }
    }

    /// <summary>
    /// The button in column 5 opens the query builder on the current filter text from column 4,
    /// with the builder bound to the layer named "2D cells". Only an OK result overwrites the cell.
    /// </summary>
    private void grid_CellContentClick(object sender, DataGridViewCellEventArgs e)
    {
        try
        {
            if (e.ColumnIndex >= 0 && e.RowIndex >= 0)
            {
                if (this.grid.Columns[e.ColumnIndex] is DataGridViewButtonColumn)
                {
                    string filter = string.Empty;
                    if (this.grid.Rows[e.RowIndex].Cells[4].Value != null)
                    {
                        filter = this.grid.Rows[e.RowIndex].Cells[4].Value.ToString();
                    }
                    FormBuildQuery formBuildQuery = new FormBuildQuery(this.formMain);
                    formBuildQuery.ResultQuery = filter;
                    formBuildQuery.Owner = this;
                    TatukGIS.NDK.TGIS_LayerVector cellsLayer = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get("2D cells");
                    formBuildQuery.InitializeForLayer(cellsLayer);
                    if (formBuildQuery.ShowDialog() == DialogResult.OK)
                    {
                        this.grid.Rows[e.RowIndex].Cells[4].Value = formBuildQuery.ResultQuery;
                    }
                }
            }
        }
        catch (Exception exc)
        {
            AppHelpers.ShowErrorDialog(exc, null);
        }
    }

    /// <summary>
    /// Numbers rows added after the grid is built, such as rows the user adds through the new row.
    /// Index 0 is skipped, and LoadSteps sets its own numbers directly.
    /// </summary>
    private void grid_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
    {
        if (e.RowIndex > 0 && e.RowIndex < this.grid.Rows.Count)
        {
            this.grid.Rows[e.RowIndex].Cells[0].Value = e.RowIndex + 1;
        }
    }

    /// <summary>
    /// Lets the user pick a polygon layer file and passes the combo to the chooser.
    /// </summary>
    private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
    {
        string message = Localizer2.GetLocalizedString("1812");
        string path = Localizer2.GetLocalizedString("1813");
        Form2DSetup.ChooseLayerFile(TatukGIS.NDK.TGIS_ShapeType.Polygon, message, path, this.cmbRiskmap);
    }

    /// <summary>
    /// Prompts for a new polygon layer, offering "RiskMap" as the name. Only when the prompt
    /// succeeds is the layer name added to the combo and a selection made from its items.
    /// </summary>
    private void pageCommandOne_Click(object sender, CommandEventArgs e)
    {
        string layerName = "RiskMap";
        TatukGIS.NDK.TGIS_LayerVector newLayer;
        if (MeshBuilder.PromptNewLayer(TatukGIS.NDK.TGIS_ShapeType.Polygon, layerName, Localizer2.GetLocalizedString("1814"), out newLayer, true))
        {
            this.cmbRiskmap.items.AddText(newLayer.Name);
            this.cmbRiskmap.SelectedIndex(this.cmbRiskmap.items.method_2() - 1);
        }
    }

    private void editShapeCommand_Click(object sender, CommandEventArgs e)
    {
        // EndEdit commits a cell still being edited so its value is included. If the edit cannot
        // be committed, nothing is saved.
        if (!this.grid.EndEdit())
        {
            return;
        }
        List<AnalysisStep> list = this.CollectSteps();
        // Rows lacking a zone name or a filter are dropped by CollectSteps, so with no complete
        // row there is nothing to save and the method returns quietly.
        if (list.Count == 0)
        {
            return;
        }
        SaveFileDialog saveFileDialog = new SaveFileDialog();
        try
        {
            saveFileDialog.OverwritePrompt = true;
            saveFileDialog.Filter = MeshBuilder.LayerLabel();
            saveFileDialog.FileName = FormRiskmap.lastFileName;
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                // Only the file name is kept, not the folder, and it is reused as the suggested
                // name the next time the save dialog opens.
                FormRiskmap.lastFileName = Path.GetFileName(saveFileDialog.FileName);
                ProjectFile.SaveLegendEntries(saveFileDialog.FileName, list);
            }
        }
        catch (Exception exc)
        {
            AppHelpers.ShowErrorDialog(exc, null);
        }
        finally
        {
            saveFileDialog.Dispose();
        }
    }

    /// <summary>
    /// Clearing the grid reuses LoadSteps with an empty list, which leaves 9 blank numbered rows.
    /// </summary>
    private void pageCommandTwo_Click(object sender, CommandEventArgs e)
    {
        try
        {
            List<AnalysisStep> list = new List<AnalysisStep>();
            this.LoadSteps(list);
        }
        catch (Exception exc)
        {
            AppHelpers.ShowErrorDialog(exc, null);
        }
    }

    /// <summary>
    /// Steps are read into a fresh list first, so if reading the file throws, the grid keeps its
    /// current contents and the error is shown.
    /// </summary>
    private void pageCommandThree_Click(object sender, CommandEventArgs e)
    {
        OpenFileDialog openFileDialog = new OpenFileDialog();
        try
        {
            openFileDialog.Filter = MeshBuilder.LayerLabel();
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                List<AnalysisStep> list = new List<AnalysisStep>();
                ProjectFile.ReadLegendEntriesFromFile(openFileDialog.FileName, list);
                this.LoadSteps(list);
            }
        }
        catch (Exception exc)
        {
            AppHelpers.ShowErrorDialog(exc, null);
        }
        finally
        {
            openFileDialog.Dispose();
            openFileDialog = null;
        }
    }

    /// <summary>
    /// Validation runs in a fixed order: a layer must be selected, at least one complete row must
    /// exist, and no zone name may contain an apostrophe. Each failure shows a message, focuses the
    /// offending control and keeps the dialog open.
    /// </summary>
    private void btnCreate_Click(object sender, EventArgs e)
    {
        if (this.cmbRiskmap.SelectedIndex() < 0)
        {
            FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("1815"), this.Text, MessageBoxIcon.Hand);
            this.cmbRiskmap.Focus();
            return;
        }
        List<AnalysisStep> list = this.CollectSteps();
        if (list.Count == 0)
        {
            FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("1816"), this.Text, MessageBoxIcon.Hand);
            this.grid.Focus();
            return;
        }
        for (int i = 0; i < list.Count; i++)
        {
            // ZoneName cannot be null here, because CollectSteps only builds steps whose zone name
            // is non-null.
            if (list[i].ZoneName.IndexOf('\'') >= 0)
            {
                FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("7803"), this.Text, MessageBoxIcon.Hand);
                this.grid.Focus();
                return;
            }
        }
        // The old list object is emptied before being replaced, so any other holder of that list
        // also sees it empty. The new list is then stored and a refresh is requested.
        this.formMain.gclass1_0.analysisSteps.Clear();
        this.formMain.gclass1_0.analysisSteps = list;
        this.formMain.gclass1_0.RequestRefresh();
        // isCreated must be set before Close so that FormClosing reports OK.
        this.isCreated = true;
        base.Close();
    }

    /// <summary>
    /// Reads every grid row, including the new row, whose null cells exclude it. A row becomes a
    /// step only if both zone name and filter are non-null, while SQL may be null. A row whose
    /// color was never chosen yields the style's unset BackColor, Color.Empty.
    /// </summary>
    private List<AnalysisStep> CollectSteps()
    {
        List<AnalysisStep> list = new List<AnalysisStep>();
        for (int i = 0; i < this.grid.Rows.Count; i++)
        {
            string zoneName;
            if (this.grid.Rows[i].Cells[2].Value == null)
            {
                zoneName = null;
            }
            else
            {
                zoneName = this.grid.Rows[i].Cells[2].Value.ToString();
            }
            string sql;
            if (this.grid.Rows[i].Cells[3].Value == null)
            {
                sql = null;
            }
            else
            {
                sql = this.grid.Rows[i].Cells[3].Value.ToString();
            }
            string filter;
            if (this.grid.Rows[i].Cells[4].Value == null)
            {
                filter = null;
            }
            else
            {
                filter = this.grid.Rows[i].Cells[4].Value.ToString();
            }
            if (zoneName != null && filter != null)
            {
                AnalysisStep item = new AnalysisStep
                {
                    ZoneName = zoneName,
                    Sql = sql,
                    Filter = filter,
                    FillColor = this.grid.Rows[i].Cells[1].Style.BackColor
                };
                list.Add(item);
            }
        }
        return list;
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        base.Close();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout. It turns AllowUserToAddRows off, FormRiskmap_Load turns it back on, and the
    /// constructor replaces the "place holder" and button texts.
    /// </summary>
    private void InitializeComponent()
    {
        this.optionsPopupCommand = new NCommand();
        this.pageCommandOne = new NCommand();
        this.barRiskmap = new StyledToolbar();
        this.cmbRiskmap = new ItemGridControl();
        this.lblBounding = new Label();
        this.chkSplit = new NCheckBox();
        this.btnCreate = new NButton();
        this.btnCancel = new NButton();
        this.lblTitle = new Label();
        this.lblNotes = new Label();
        this.label1 = new Label();
        this.grid = new ScrollableDataGridView();
        this.barGrid = new StyledToolbar();
        this.pageCommandTwo = new NCommand();
        this.pageCommandThree = new NCommand();
        this.editShapeCommand = new NCommand();
        ((System.ComponentModel.ISupportInitialize)this.grid).BeginInit();
        base.SuspendLayout();
        this.optionsPopupCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_openProject;
        this.pageCommandOne.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_newProject;
        this.barRiskmap.Commands.AddRange(new NCommand[]
        {
            this.optionsPopupCommand,
            this.pageCommandOne
        });
        this.barRiskmap.HasGripper = false;
        this.barRiskmap.Location = new Point(335, 64);
        this.barRiskmap.Name = "barRiskmap";
        this.barRiskmap.Size = new Size(48, 26);
        this.barRiskmap.Tag = "";
        this.cmbRiskmap.Location = new Point(112, 67);
        this.cmbRiskmap.Name = "cmbRiskmap";
        this.cmbRiskmap.Size = new Size(217, 20);
        this.cmbRiskmap.TabIndex = 1;
        this.lblBounding.AutoSize = true;
        this.lblBounding.Location = new Point(25, 69);
        this.lblBounding.Name = "lblBounding";
        this.lblBounding.Size = new Size(79, 13);
        this.lblBounding.TabIndex = 89;
        this.lblBounding.Text = "Risk map layer:";
        this.chkSplit.ButtonProperties.BorderOffset = 2;
        this.chkSplit.Location = new Point(28, 372);
        this.chkSplit.Name = "chkSplit";
        this.chkSplit.Size = new Size(286, 17);
        this.chkSplit.TabIndex = 3;
        this.chkSplit.Text = "place holder";
        this.btnCreate.Location = new Point(574, 395);
        this.btnCreate.Name = "btnCreate";
        this.btnCreate.Size = new Size(75, 23);
        this.btnCreate.TabIndex = 8;
        this.btnCreate.Text = "Create";
        this.btnCancel.DialogResult = DialogResult.Cancel;
        this.btnCancel.Location = new Point(655, 395);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new Size(75, 23);
        this.btnCancel.TabIndex = 9;
        this.btnCancel.Text = "&Cancel";
        this.lblTitle.AutoSize = true;
        this.lblTitle.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
        this.lblTitle.Location = new Point(25, 19);
        this.lblTitle.Name = "lblTitle";
        this.lblTitle.Size = new Size(77, 13);
        this.lblTitle.TabIndex = 88;
        this.lblTitle.Text = "place holder";
        this.lblNotes.AutoSize = true;
        this.lblNotes.Location = new Point(25, 39);
        this.lblNotes.Name = "lblNotes";
        this.lblNotes.Size = new Size(65, 13);
        this.lblNotes.TabIndex = 87;
        this.lblNotes.Text = "place holder";
        this.label1.AutoSize = true;
        this.label1.Location = new Point(25, 98);
        this.label1.Name = "label1";
        this.label1.Size = new Size(40, 13);
        this.label1.TabIndex = 93;
        this.label1.Text = "Zones:";
        this.grid.AllowUserToAddRows = false;
        this.grid.AllowUserToDeleteRows = false;
        this.grid.AllowUserToResizeRows = false;
        this.grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        this.grid.Location = new Point(28, 117);
        this.grid.Name = "grid";
        this.grid.SelectionMode = DataGridViewSelectionMode.CellSelect;
        this.grid.Size = new Size(688, 249);
        this.grid.TabIndex = 2;
        this.barGrid.Commands.AddRange(new NCommand[]
        {
            this.pageCommandTwo,
            this.pageCommandThree,
            this.editShapeCommand
        });
        this.barGrid.HasGripper = false;
        this.barGrid.Location = new Point(646, 85);
        this.barGrid.Name = "barGrid";
        this.barGrid.Size = new Size(70, 26);
        this.barGrid.Tag = "";
        this.pageCommandTwo.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_newProject;
        this.pageCommandThree.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_openProject;
        this.editShapeCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_save;
        base.AutoScaleDimensions = new SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.ClientSize = new Size(742, 430);
        base.Controls.Add(this.barGrid);
        base.Controls.Add(this.grid);
        base.Controls.Add(this.label1);
        base.Controls.Add(this.barRiskmap);
        base.Controls.Add(this.cmbRiskmap);
        base.Controls.Add(this.lblBounding);
        base.Controls.Add(this.chkSplit);
        base.Controls.Add(this.btnCreate);
        base.Controls.Add(this.btnCancel);
        base.Controls.Add(this.lblTitle);
        base.Controls.Add(this.lblNotes);
        base.Name = "FormRiskmap";
        ((System.ComponentModel.ISupportInitialize)this.grid).EndInit();
        base.ResumeLayout(false);
        base.PerformLayout();
    }

    /// <summary>
    /// Named indices of the grid columns. The methods above use the same numbers as literals.
    /// </summary>
    private const int ColorColumn = 1;

    private const int NameColumn = 2;

    private const int SqlColumn = 3;

    private const int FilterColumn = 4;

    /// <summary>
    /// Static, so the value survives between openings of the dialog for the life of the process.
    /// </summary>
    private static string lastRiskmapName;

    private static bool lastSplit;

    private static string lastFileName;

    private FormMain formMain;

    /// <summary>
    /// Set only by a successful Create and read by FormRiskmap_FormClosing to choose the
    /// DialogResult.
    /// </summary>
    private bool isCreated;

    private IContainer components;

    private NCommand optionsPopupCommand;

    private NCommand pageCommandOne;

    private StyledToolbar barRiskmap;

    private ItemGridControl cmbRiskmap;

    private Label lblBounding;

    private NCheckBox chkSplit;

    private NButton btnCreate;

    private NButton btnCancel;

    private Label lblTitle;

    private Label lblNotes;

    private Label label1;

    private ScrollableDataGridView grid;

    private StyledToolbar barGrid;

    private NCommand pageCommandTwo;

    private NCommand pageCommandThree;

    private NCommand editShapeCommand;
}
