partial class RunScenario
{
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
        this.lstScenarios = new ThemedListBox();
        this.btnPrefer = new Nevron.UI.WinForm.Controls.NButton();
        this.chkSelectAll = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.chkReport = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.btnClose = new Nevron.UI.WinForm.Controls.NButton();
        this.lblScenarios = new System.Windows.Forms.Label();
        this.lblRun = new System.Windows.Forms.Label();
        this.galScript = new Nevron.UI.WinForm.Controls.NGalleryPanel();
        ((System.ComponentModel.ISupportInitialize)(this.galScript)).BeginInit();
        this.SuspendLayout();
        // 
        // lstScenarios
        // 
        this.lstScenarios.CheckBoxDataMember = "";
        this.lstScenarios.CheckBoxes = true;
        this.lstScenarios.Location = new System.Drawing.Point(5, 49);
        this.lstScenarios.Name = "lstScenarios";
        this.lstScenarios.Size = new System.Drawing.Size(282, 304);
        this.lstScenarios.TabIndex = 1;
        // 
        // btnPrefer
        // 
        this.btnPrefer.Location = new System.Drawing.Point(293, 359);
        this.btnPrefer.Name = "btnPrefer";
        this.btnPrefer.Size = new System.Drawing.Size(92, 23);
        this.btnPrefer.TabIndex = 4;
        this.btnPrefer.Text = "Preferences...";
        this.btnPrefer.Click += new System.EventHandler(this.btnPrefer_Click);
        // 
        // chkSelectAll
        // 
        this.chkSelectAll.ButtonProperties.BorderOffset = 2;
        this.chkSelectAll.Location = new System.Drawing.Point(5, 360);
        this.chkSelectAll.Name = "chkSelectAll";
        this.chkSelectAll.Size = new System.Drawing.Size(83, 17);
        this.chkSelectAll.TabIndex = 2;
        this.chkSelectAll.Text = "Select all";
        this.chkSelectAll.CheckedChanged += new System.EventHandler(this.chkSelectAll_CheckedChanged);
        // 
        // chkReport
        // 
        this.chkReport.ButtonProperties.BorderOffset = 2;
        this.chkReport.Location = new System.Drawing.Point(94, 360);
        this.chkReport.Name = "chkReport";
        this.chkReport.Size = new System.Drawing.Size(73, 17);
        this.chkReport.TabIndex = 3;
        this.chkReport.Text = "Report";
        // 
        // btnClose
        // 
        this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnClose.Location = new System.Drawing.Point(556, 359);
        this.btnClose.Name = "btnClose";
        this.btnClose.Size = new System.Drawing.Size(75, 23);
        this.btnClose.TabIndex = 6;
        this.btnClose.Text = "&Close";
        this.btnClose.UseVisualStyleBackColor = false;
        this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
        // 
        // lblScenarios
        // 
        this.lblScenarios.AutoSize = true;
        this.lblScenarios.Location = new System.Drawing.Point(3, 33);
        this.lblScenarios.Name = "lblScenarios";
        this.lblScenarios.Size = new System.Drawing.Size(91, 13);
        this.lblScenarios.TabIndex = 119;
        this.lblScenarios.Text = "Choose scenarios";
        // 
        // lblRun
        // 
        this.lblRun.AutoSize = true;
        this.lblRun.Location = new System.Drawing.Point(290, 33);
        this.lblRun.Name = "lblRun";
        this.lblRun.Size = new System.Drawing.Size(27, 13);
        this.lblRun.TabIndex = 120;
        this.lblRun.Text = "Run";
        // 
        // galScript
        // 
        this.galScript.FillInfo.FillStyle = Nevron.UI.WinForm.Controls.FillStyle.Solid;
        this.galScript.HScrollVisibility = Nevron.UI.ScrollVisibility.Never;
        this.galScript.Location = new System.Drawing.Point(293, 49);
        this.galScript.Name = "galScript";
        this.galScript.ShadowInfo.Draw = false;
        this.galScript.Size = new System.Drawing.Size(338, 304);
        this.galScript.TabIndex = 121;
        // 
        // RunScenario
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.galScript);
        this.Controls.Add(this.lblRun);
        this.Controls.Add(this.lblScenarios);
        this.Controls.Add(this.btnClose);
        this.Controls.Add(this.chkReport);
        this.Controls.Add(this.lstScenarios);
        this.Controls.Add(this.chkSelectAll);
        this.Controls.Add(this.btnPrefer);
        this.Name = "RunScenario";
        this.Size = new System.Drawing.Size(640, 391);
        this.Load += new System.EventHandler(this.RunScenario_Load);
        this.Controls.SetChildIndex(this.btnPrefer, 0);
        this.Controls.SetChildIndex(this.chkSelectAll, 0);
        this.Controls.SetChildIndex(this.lstScenarios, 0);
        this.Controls.SetChildIndex(this.chkReport, 0);
        this.Controls.SetChildIndex(this.btnClose, 0);
        this.Controls.SetChildIndex(this.lblScenarios, 0);
        this.Controls.SetChildIndex(this.lblRun, 0);
        this.Controls.SetChildIndex(this.galScript, 0);
        ((System.ComponentModel.ISupportInitialize)(this.galScript)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    #endregion

    private Nevron.UI.WinForm.Controls.NButton btnPrefer;
    private Nevron.UI.WinForm.Controls.NCheckBox chkSelectAll;
    private Nevron.UI.WinForm.Controls.NCheckBox chkReport;
    private Nevron.UI.WinForm.Controls.NButton btnClose;
    private System.Windows.Forms.Label lblScenarios;
    private System.Windows.Forms.Label lblRun;
    private Nevron.UI.WinForm.Controls.NGalleryPanel galScript;
}
