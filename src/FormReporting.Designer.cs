partial class FormReporting
{    
    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
        this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
        this.btnOK = new Nevron.UI.WinForm.Controls.NButton();
        this.btnPublish = new Nevron.UI.WinForm.Controls.NButton();
        this.pnlGeneral = new Nevron.UI.WinForm.Controls.NUIPanel();
        this.pnlMap = new Nevron.UI.WinForm.Controls.NUIPanel();
        this.pnlKML = new Nevron.UI.WinForm.Controls.NUIPanel();
        this.pnlGraph = new Nevron.UI.WinForm.Controls.NUIPanel();
        this.pnlProfile = new Nevron.UI.WinForm.Controls.NUIPanel();
        this.lstItems = new ThemedListBox();
        this.pnlTS = new Nevron.UI.WinForm.Controls.NUIPanel();
        this.pnlTable = new Nevron.UI.WinForm.Controls.NUIPanel();
        this.pnlFTS = new Nevron.UI.WinForm.Controls.NUIPanel();
        this.pnlLeft = new PCSWMM.Scripts.FileManager();
        this.lblTitle = new System.Windows.Forms.Label();
        this.pnlSummary = new Nevron.UI.WinForm.Controls.NUIPanel();
        this.SuspendLayout();
        // 
        // btnCancel
        // 
        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(685, 604);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(75, 23);
        this.btnCancel.TabIndex = 19;
        this.btnCancel.Text = "&Cancel";
        // 
        // btnOK
        // 
        this.btnOK.Location = new System.Drawing.Point(604, 604);
        this.btnOK.Name = "btnOK";
        this.btnOK.Size = new System.Drawing.Size(75, 23);
        this.btnOK.TabIndex = 18;
        this.btnOK.Text = "&OK";
        // 
        // btnPublish
        // 
        this.btnPublish.Location = new System.Drawing.Point(462, 604);
        this.btnPublish.Name = "btnPublish";
        this.btnPublish.Size = new System.Drawing.Size(117, 23);
        this.btnPublish.TabIndex = 10;
        this.btnPublish.Text = "Publish now";
        this.btnPublish.UseVisualStyleBackColor = false;
        // 
        // pnlGeneral
        // 
        this.pnlGeneral.FillInfo.Draw = false;
        this.pnlGeneral.Location = new System.Drawing.Point(300, 34);
        this.pnlGeneral.Name = "pnlGeneral";
        this.pnlGeneral.Size = new System.Drawing.Size(631, 558);
        this.pnlGeneral.TabIndex = 1;
        this.pnlGeneral.UseCustomScrollBars = true;
        // 
        // pnlMap
        // 
        this.pnlMap.FillInfo.Draw = false;
        this.pnlMap.Location = new System.Drawing.Point(1119, 92);
        this.pnlMap.Name = "pnlMap";
        this.pnlMap.Size = new System.Drawing.Size(58, 58);
        this.pnlMap.TabIndex = 1;
        this.pnlMap.UseCustomScrollBars = true;
        // 
        // pnlKML
        // 
        this.pnlKML.FillInfo.Draw = false;
        this.pnlKML.Location = new System.Drawing.Point(976, 159);
        this.pnlKML.Name = "pnlKML";
        this.pnlKML.Size = new System.Drawing.Size(58, 58);
        this.pnlKML.TabIndex = 1;
        this.pnlKML.UseCustomScrollBars = true;
        // 
        // pnlGraph
        // 
        this.pnlGraph.FillInfo.Draw = false;
        this.pnlGraph.Location = new System.Drawing.Point(1119, 23);
        this.pnlGraph.Name = "pnlGraph";
        this.pnlGraph.Size = new System.Drawing.Size(58, 58);
        this.pnlGraph.TabIndex = 1;
        this.pnlGraph.UseCustomScrollBars = true;
        // 
        // pnlProfile
        // 
        this.pnlProfile.FillInfo.Draw = false;
        this.pnlProfile.Location = new System.Drawing.Point(976, 92);
        this.pnlProfile.Name = "pnlProfile";
        this.pnlProfile.Size = new System.Drawing.Size(58, 58);
        this.pnlProfile.TabIndex = 1;
        this.pnlProfile.UseCustomScrollBars = true;
        // 
        // lstItems
        // 
        this.lstItems.CheckBoxDataMember = "";
        this.lstItems.IntegralHeight = false;
        this.lstItems.Location = new System.Drawing.Point(184, 34);
        this.lstItems.Name = "lstItems";
        this.lstItems.Size = new System.Drawing.Size(117, 558);
        this.lstItems.TabIndex = 0;
        // 
        // pnlTS
        // 
        this.pnlTS.FillInfo.Draw = false;
        this.pnlTS.Location = new System.Drawing.Point(1048, 92);
        this.pnlTS.Name = "pnlTS";
        this.pnlTS.Size = new System.Drawing.Size(58, 58);
        this.pnlTS.TabIndex = 38;
        this.pnlTS.UseCustomScrollBars = true;
        // 
        // pnlTable
        // 
        this.pnlTable.FillInfo.Draw = false;
        this.pnlTable.Location = new System.Drawing.Point(1048, 23);
        this.pnlTable.Name = "pnlTable";
        this.pnlTable.Size = new System.Drawing.Size(58, 58);
        this.pnlTable.TabIndex = 40;
        this.pnlTable.UseCustomScrollBars = true;
        // 
        // pnlFTS
        // 
        this.pnlFTS.FillInfo.Draw = false;
        this.pnlFTS.Location = new System.Drawing.Point(976, 23);
        this.pnlFTS.Name = "pnlFTS";
        this.pnlFTS.Size = new System.Drawing.Size(58, 58);
        this.pnlFTS.TabIndex = 41;
        this.pnlFTS.UseCustomScrollBars = true;
        // 
        // pnlLeft
        // 
        this.pnlLeft.FillInfo.FillStyle = Nevron.UI.WinForm.Controls.FillStyle.Solid;
        this.pnlLeft.Location = new System.Drawing.Point(-1, -2);
        this.pnlLeft.Name = "pnlLeft";
        this.pnlLeft.Size = new System.Drawing.Size(186, 594);
        this.pnlLeft.TabIndex = 42;
        this.pnlLeft.Text = "fileManager1";
        this.pnlLeft.UseCustomScrollBars = true;
        // 
        // lblTitle
        // 
        this.lblTitle.AutoSize = true;
        this.lblTitle.BackColor = System.Drawing.Color.Transparent;
        this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.lblTitle.Location = new System.Drawing.Point(194, 11);
        this.lblTitle.Name = "lblTitle";
        this.lblTitle.Size = new System.Drawing.Size(56, 16);
        this.lblTitle.TabIndex = 43;
        this.lblTitle.Text = "Report -";
        // 
        // pnlSummary
        // 
        this.pnlSummary.FillInfo.Draw = false;
        this.pnlSummary.Location = new System.Drawing.Point(1048, 159);
        this.pnlSummary.Name = "pnlSummary";
        this.pnlSummary.Size = new System.Drawing.Size(58, 58);
        this.pnlSummary.TabIndex = 2;
        this.pnlSummary.UseCustomScrollBars = true;
        // 
        // FormReporting
        // 
        this.AcceptButton = this.btnOK;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.btnCancel;
        this.ClientSize = new System.Drawing.Size(1393, 690);
        this.Controls.Add(this.pnlSummary);
        this.Controls.Add(this.pnlProfile);
        this.Controls.Add(this.lblTitle);
        this.Controls.Add(this.pnlLeft);
        this.Controls.Add(this.pnlTS);
        this.Controls.Add(this.pnlMap);
        this.Controls.Add(this.pnlTable);
        this.Controls.Add(this.pnlGeneral);
        this.Controls.Add(this.lstItems);
        this.Controls.Add(this.pnlGraph);
        this.Controls.Add(this.pnlKML);
        this.Controls.Add(this.btnCancel);
        this.Controls.Add(this.btnOK);
        this.Controls.Add(this.btnPublish);
        this.Controls.Add(this.pnlFTS);
        this.Name = "FormReporting";
        this.Text = "Reporting";
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    #endregion

    private Nevron.UI.WinForm.Controls.NButton btnCancel;
    private Nevron.UI.WinForm.Controls.NButton btnOK;
    private Nevron.UI.WinForm.Controls.NButton btnPublish;
    private Nevron.UI.WinForm.Controls.NUIPanel pnlGeneral;
    private Nevron.UI.WinForm.Controls.NUIPanel pnlMap;
    private Nevron.UI.WinForm.Controls.NUIPanel pnlKML;
    private Nevron.UI.WinForm.Controls.NUIPanel pnlGraph;
    private Nevron.UI.WinForm.Controls.NUIPanel pnlProfile;
    private ThemedListBox lstItems;
    private Nevron.UI.WinForm.Controls.NUIPanel pnlTS;
    private Nevron.UI.WinForm.Controls.NUIPanel pnlTable;
    private Nevron.UI.WinForm.Controls.NUIPanel pnlFTS;
    private PCSWMM.Scripts.FileManager pnlLeft;
    private System.Windows.Forms.Label lblTitle;
    private Nevron.UI.WinForm.Controls.NUIPanel pnlSummary;
}
