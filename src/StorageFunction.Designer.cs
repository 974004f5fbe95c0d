using System.Drawing;
using System.Windows.Forms;

partial class StorageFunction
{
    private System.ComponentModel.IContainer components;

    private Label lblFlowUnits;

    private Label lblUnits;

    private CaptionTextBox txtInitStorage;

    private Label label19;

    private Label txtStorage;

    private Label lblFnDate;

    private CaptionTextBox txtMaxFlow;

    private Label lblMaxFlow;

    private ItemGridControl cmbList;

    private Label lblTitle;

    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.lblFlowUnits = new Label();
        this.lblUnits = new Label();
        this.txtInitStorage = new CaptionTextBox();
        this.label19 = new Label();
        this.txtStorage = new Label();
        this.lblFnDate = new Label();
        this.txtMaxFlow = new CaptionTextBox();
        this.lblMaxFlow = new Label();
        this.cmbList = new ItemGridControl();
        this.lblTitle = new Label();
        base.SuspendLayout();
        this.lblFlowUnits.AutoSize = true;
        this.lblFlowUnits.BackColor = System.Drawing.Color.Transparent;
        this.lblFlowUnits.Location = new System.Drawing.Point(277, 87);
        this.lblFlowUnits.Name = "lblFlowUnits";
        this.lblFlowUnits.Size = new System.Drawing.Size(65, 13);
        this.lblFlowUnits.TabIndex = 33;
        this.lblFlowUnits.Text = "place holder";
        this.lblUnits.AutoSize = true;
        this.lblUnits.BackColor = System.Drawing.Color.Transparent;
        this.lblUnits.Location = new System.Drawing.Point(277, 63);
        this.lblUnits.Name = "lblUnits";
        this.lblUnits.Size = new System.Drawing.Size(65, 13);
        this.lblUnits.TabIndex = 32;
        this.lblUnits.Text = "place holder";
        this.txtInitStorage.Location = new System.Drawing.Point(212, 61);
        this.txtInitStorage.Name = "txtInitStorage";
        this.txtInitStorage.Size = new System.Drawing.Size(59, 18);
        this.txtInitStorage.TabIndex = 31;
        this.label19.AutoSize = true;
        this.label19.BackColor = System.Drawing.Color.Transparent;
        this.label19.Location = new System.Drawing.Point(45, 63);
        this.label19.Name = "label19";
        this.label19.Size = new System.Drawing.Size(161, 13);
        this.label19.TabIndex = 30;
        this.label19.Text = "Available storage before outflow:";
        this.txtStorage.AutoSize = false;
        this.txtStorage.TextAlign = ContentAlignment.TopLeft;
        this.txtStorage.Location = new System.Drawing.Point(45, 122);
        this.txtStorage.Name = "txtStorage";
        this.txtStorage.Size = new System.Drawing.Size(376, 64);
        this.txtStorage.TabIndex = 29;
        this.txtStorage.Text = "place holder";
        this.lblFnDate.AutoSize = true;
        this.lblFnDate.BackColor = System.Drawing.Color.Transparent;
        this.lblFnDate.Location = new System.Drawing.Point(5, 29);
        this.lblFnDate.Name = "lblFnDate";
        this.lblFnDate.Size = new System.Drawing.Size(65, 13);
        this.lblFnDate.TabIndex = 28;
        this.lblFnDate.Text = "place holder";
        this.txtMaxFlow.Location = new System.Drawing.Point(212, 85);
        this.txtMaxFlow.Name = "txtMaxFlow";
        this.txtMaxFlow.Size = new System.Drawing.Size(59, 18);
        this.txtMaxFlow.TabIndex = 27;
        this.lblMaxFlow.AutoSize = true;
        this.lblMaxFlow.BackColor = System.Drawing.Color.Transparent;
        this.lblMaxFlow.Location = new System.Drawing.Point(81, 87);
        this.lblMaxFlow.Name = "lblMaxFlow";
        this.lblMaxFlow.Size = new System.Drawing.Size(125, 13);
        this.lblMaxFlow.TabIndex = 26;
        this.lblMaxFlow.Text = "Maximum design outflow:";
        this.cmbList.Location = new System.Drawing.Point(111, 2);
        this.cmbList.Name = "cmbList";
        this.cmbList.Size = new System.Drawing.Size(282, 21);
        this.cmbList.TabIndex = 35;
        this.lblTitle.AutoSize = true;
        this.lblTitle.BackColor = System.Drawing.Color.Transparent;
        this.lblTitle.Location = new System.Drawing.Point(5, 5);
        this.lblTitle.Name = "lblTitle";
        this.lblTitle.Size = new System.Drawing.Size(100, 13);
        this.lblTitle.TabIndex = 34;
        this.lblTitle.Text = "Storage required for";
        base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.Controls.Add(this.cmbList);
        base.Controls.Add(this.lblTitle);
        base.Controls.Add(this.lblFlowUnits);
        base.Controls.Add(this.lblUnits);
        base.Controls.Add(this.txtInitStorage);
        base.Controls.Add(this.label19);
        base.Controls.Add(this.txtStorage);
        base.Controls.Add(this.lblFnDate);
        base.Controls.Add(this.txtMaxFlow);
        base.Controls.Add(this.lblMaxFlow);
        base.Name = "StorageFunction";
        base.Size = new System.Drawing.Size(646, 283);
        base.ResumeLayout(false);
        base.PerformLayout();
    }
}
