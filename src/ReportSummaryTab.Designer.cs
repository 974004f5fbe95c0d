partial class ReportSummaryTab
{
    private System.ComponentModel.IContainer components = null;

    #region Windows Form Designer generated code
    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.chkAllTable = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.lstSummaryTable = new ThemedListBox();
        this.lblSummaryList = new System.Windows.Forms.Label();
        this.btnSetupTable = new Nevron.UI.WinForm.Controls.NButton();
        this.btnBrowseTable = new Nevron.UI.WinForm.Controls.NButton();
        this.cmbDest = new ItemGridControl();
        this.lblDest = new System.Windows.Forms.Label();
        this.picTable = new System.Windows.Forms.PictureBox();
        this.lblSummary = new System.Windows.Forms.Label();
        this.lstScenarios = new ThemedListBox();
        this.lblScenarios = new System.Windows.Forms.Label();
        this.chkAllScenarios = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.txtTablePath = new CaptionTextBox();
        ((System.ComponentModel.ISupportInitialize)(this.picTable)).BeginInit();
        this.SuspendLayout();
        // 
        // chkAllTable
        // 
        this.chkAllTable.ButtonProperties.BorderOffset = 2;
        this.chkAllTable.Location = new System.Drawing.Point(16, 533);
        this.chkAllTable.Name = "chkAllTable";
        this.chkAllTable.Size = new System.Drawing.Size(203, 17);
        this.chkAllTable.TabIndex = 7;
        this.chkAllTable.Text = "Select all";
        // 
        // lstSummaryTable
        // 
        this.lstSummaryTable.CheckBoxDataMember = "";
        this.lstSummaryTable.CheckBoxes = true;
        this.lstSummaryTable.IntegralHeight = false;
        this.lstSummaryTable.Location = new System.Drawing.Point(18, 160);
        this.lstSummaryTable.Name = "lstSummaryTable";
        this.lstSummaryTable.ShowFocusRect = true;
        this.lstSummaryTable.Size = new System.Drawing.Size(288, 367);
        this.lstSummaryTable.TabIndex = 6;
        // 
        // lblSummaryList
        // 
        this.lblSummaryList.AutoSize = true;
        this.lblSummaryList.Location = new System.Drawing.Point(14, 140);
        this.lblSummaryList.Name = "lblSummaryList";
        this.lblSummaryList.Size = new System.Drawing.Size(98, 13);
        this.lblSummaryList.TabIndex = 68;
        this.lblSummaryList.Text = "Choose summaries:";
        // 
        // btnSetupTable
        // 
        this.btnSetupTable.Location = new System.Drawing.Point(536, 69);
        this.btnSetupTable.Name = "btnSetupTable";
        this.btnSetupTable.Size = new System.Drawing.Size(75, 23);
        this.btnSetupTable.TabIndex = 5;
        this.btnSetupTable.Text = "Setup...";
        this.btnSetupTable.UseVisualStyleBackColor = false;
        // 
        // btnBrowseTable
        // 
        this.btnBrowseTable.Location = new System.Drawing.Point(536, 105);
        this.btnBrowseTable.Name = "btnBrowseTable";
        this.btnBrowseTable.Size = new System.Drawing.Size(75, 23);
        this.btnBrowseTable.TabIndex = 3;
        this.btnBrowseTable.Text = "Browse...";
        this.btnBrowseTable.UseVisualStyleBackColor = false;
        // 
        // cmbDest
        // 
        this.cmbDest.Location = new System.Drawing.Point(18, 71);
        this.cmbDest.Name = "cmbDest";
        this.cmbDest.Size = new System.Drawing.Size(288, 21);
        this.cmbDest.TabIndex = 1;
        // 
        // lblDest
        // 
        this.lblDest.AutoSize = true;
        this.lblDest.Location = new System.Drawing.Point(14, 53);
        this.lblDest.Name = "lblDest";
        this.lblDest.Size = new System.Drawing.Size(60, 13);
        this.lblDest.TabIndex = 67;
        this.lblDest.Text = "Destination";
        // 
        // picTable
        // 
        this.picTable.Location = new System.Drawing.Point(18, 12);
        this.picTable.Name = "picTable";
        this.picTable.Size = new System.Drawing.Size(32, 32);
        this.picTable.TabIndex = 66;
        this.picTable.TabStop = false;
        // 
        // lblSummary
        // 
        this.lblSummary.AutoSize = true;
        this.lblSummary.BackColor = System.Drawing.Color.Transparent;
        this.lblSummary.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.lblSummary.Location = new System.Drawing.Point(56, 20);
        this.lblSummary.Name = "lblSummary";
        this.lblSummary.Size = new System.Drawing.Size(162, 16);
        this.lblSummary.TabIndex = 65;
        this.lblSummary.Text = "Generate summary tables";
        // 
        // lstScenarios
        // 
        this.lstScenarios.CheckBoxDataMember = "";
        this.lstScenarios.CheckBoxes = true;
        this.lstScenarios.IntegralHeight = false;
        this.lstScenarios.Location = new System.Drawing.Point(323, 160);
        this.lstScenarios.Name = "lstScenarios";
        this.lstScenarios.ShowFocusRect = true;
        this.lstScenarios.Size = new System.Drawing.Size(288, 367);
        this.lstScenarios.TabIndex = 8;
        // 
        // lblScenarios
        // 
        this.lblScenarios.AutoSize = true;
        this.lblScenarios.Location = new System.Drawing.Point(319, 140);
        this.lblScenarios.Name = "lblScenarios";
        this.lblScenarios.Size = new System.Drawing.Size(98, 13);
        this.lblScenarios.TabIndex = 70;
        this.lblScenarios.Text = "Choose summaries:";
        // 
        // chkAllScenarios
        // 
        this.chkAllScenarios.ButtonProperties.BorderOffset = 2;
        this.chkAllScenarios.Location = new System.Drawing.Point(321, 533);
        this.chkAllScenarios.Name = "chkAllScenarios";
        this.chkAllScenarios.Size = new System.Drawing.Size(203, 17);
        this.chkAllScenarios.TabIndex = 9;
        this.chkAllScenarios.Text = "Select all";
        // 
        // txtTablePath
        // 
        this.txtTablePath.Caption = null;
        this.txtTablePath.SetPasteFilterEnabled(false);
        this.txtTablePath.Location = new System.Drawing.Point(18, 108);
        this.txtTablePath.Name = "txtTablePath";
        this.txtTablePath.Size = new System.Drawing.Size(512, 18);
        this.txtTablePath.TabIndex = 2;
        // 
        // ReportSummaryTab
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.chkAllScenarios);
        this.Controls.Add(this.lstScenarios);
        this.Controls.Add(this.lblScenarios);
        this.Controls.Add(this.chkAllTable);
        this.Controls.Add(this.lstSummaryTable);
        this.Controls.Add(this.lblSummaryList);
        this.Controls.Add(this.btnSetupTable);
        this.Controls.Add(this.txtTablePath);
        this.Controls.Add(this.btnBrowseTable);
        this.Controls.Add(this.cmbDest);
        this.Controls.Add(this.lblDest);
        this.Controls.Add(this.picTable);
        this.Controls.Add(this.lblSummary);
        this.Name = "ReportSummaryTab";
        this.Size = new System.Drawing.Size(631, 558);
        ((System.ComponentModel.ISupportInitialize)(this.picTable)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    #endregion

    private Nevron.UI.WinForm.Controls.NCheckBox chkAllTable;
    private ThemedListBox lstSummaryTable;
    private System.Windows.Forms.Label lblSummaryList;
    private Nevron.UI.WinForm.Controls.NButton btnSetupTable;
    private CaptionTextBox txtTablePath;
    private Nevron.UI.WinForm.Controls.NButton btnBrowseTable;
    private ItemGridControl cmbDest;
    private System.Windows.Forms.Label lblDest;
    private System.Windows.Forms.PictureBox picTable;
    private System.Windows.Forms.Label lblSummary;
    private ThemedListBox lstScenarios;
    private System.Windows.Forms.Label lblScenarios;
    private Nevron.UI.WinForm.Controls.NCheckBox chkAllScenarios;
}
