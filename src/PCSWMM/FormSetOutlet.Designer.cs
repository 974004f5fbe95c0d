using System;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

namespace PCSWMM
{
    partial class FormSetOutlet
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.grid = new Nevron.UI.WinForm.Controls.NListView();
            this.chkSelectedOnly = new Nevron.UI.WinForm.Controls.NCheckBox();
            this.chkCenterSelection = new Nevron.UI.WinForm.Controls.NCheckBox();
            this.btnAnalyze = new Nevron.UI.WinForm.Controls.NButton();
            this.lblResults = new System.Windows.Forms.Label();
            this.contextMenu = new TimedContextMenu();
            this.optionsPopupCommand = new Nevron.UI.WinForm.Controls.NCommand();
            this.pnlMain = new System.Windows.Forms.Panel();
            this.cmbTag = new ComboBoxWithDefaultText();
            this.chkUseTag = new Nevron.UI.WinForm.Controls.NCheckBox();
            this.chkExclude2DNodes = new Nevron.UI.WinForm.Controls.NCheckBox();
            this.optHighest = new Nevron.UI.WinForm.Controls.NRadioButton();
            this.chkWithin = new Nevron.UI.WinForm.Controls.NCheckBox();
            this.lblTitle = new System.Windows.Forms.Label();
            this.optCentral = new Nevron.UI.WinForm.Controls.NRadioButton();
            this.optLowest = new Nevron.UI.WinForm.Controls.NRadioButton();
            this.label2 = new System.Windows.Forms.Label();
            this.btnReport = new Nevron.UI.WinForm.Controls.NButton();
            this.btnCopy = new Nevron.UI.WinForm.Controls.NButton();
            this.pnlResults = new System.Windows.Forms.Panel();
            this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
            this.btnBack = new Nevron.UI.WinForm.Controls.NButton();
            this.pnlMain.SuspendLayout();
            this.pnlResults.SuspendLayout();
            this.SuspendLayout();
            // 
            // grid
            // 
            this.grid.AlternateRowColorBackColor = Color.Empty;
            this.grid.AlternateRows = true;
            this.grid.BackColor = Color.FromArgb(245, 245, 245);
            this.grid.ForeColor = Color.Red;
            this.grid.FullRowSelect = true;
            this.grid.GridLines = true;
            this.grid.HeaderHeight = 32;
            this.grid.HideSelection = false;
            this.grid.Location = new Point(2, 34);
            this.grid.Name = "grid";
            this.grid.Size = new Size(536, 359);
            this.grid.TabIndex = 9;
            this.grid.UseCompatibleStateImageBehavior = false;
            this.grid.View = System.Windows.Forms.View.Details;
            // 
            // chkSelectedOnly
            // 
            this.chkSelectedOnly.ButtonProperties.BorderOffset = 2;
            this.chkSelectedOnly.Location = new Point(28, 237);
            this.chkSelectedOnly.Name = "chkSelectedOnly";
            this.chkSelectedOnly.Size = new Size(172, 17);
            this.chkSelectedOnly.TabIndex = 8;
            this.chkSelectedOnly.Text = "Selected entities only";
            // 
            // chkCenterSelection
            // 
            this.chkCenterSelection.ButtonProperties.BorderOffset = 2;
            this.chkCenterSelection.Location = new Point(433, 9);
            this.chkCenterSelection.Name = "chkCenterSelection";
            this.chkCenterSelection.Size = new Size(107, 17);
            this.chkCenterSelection.TabIndex = 8;
            this.chkCenterSelection.Text = "Center selection";
            // 
            // btnAnalyze
            // 
            this.btnAnalyze.Location = new Point(322, 267);
            this.btnAnalyze.Name = "btnAnalyze";
            this.btnAnalyze.Size = new Size(75, 23);
            this.btnAnalyze.TabIndex = 9;
            this.btnAnalyze.Text = "Analyze...";
            // 
            // lblResults
            // 
            this.lblResults.AutoSize = true;
            this.lblResults.Location = new Point(3, 2);
            this.lblResults.Name = "lblResults";
            this.lblResults.Size = new Size(29, 13);
            this.lblResults.TabIndex = 53;
            this.lblResults.Text = "label";
            // 
            // contextMenu
            // 
            this.contextMenu.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
            this.optionsPopupCommand});
            this.contextMenu.MenuOptions.ColumnOnLeft = false;
            // 
            // optionsPopupCommand
            // 
            this.optionsPopupCommand.Properties.Shortcut = new Nevron.UI.WinForm.Controls.NShortcut((int)Keys.A, (int)Keys.Control);
            this.optionsPopupCommand.Properties.Text = "Select All";
            // 
            // pnlMain
            // 
            this.pnlMain.Controls.Add(this.cmbTag);
            this.pnlMain.Controls.Add(this.chkUseTag);
            this.pnlMain.Controls.Add(this.chkExclude2DNodes);
            this.pnlMain.Controls.Add(this.optHighest);
            this.pnlMain.Controls.Add(this.chkWithin);
            this.pnlMain.Controls.Add(this.lblTitle);
            this.pnlMain.Controls.Add(this.chkSelectedOnly);
            this.pnlMain.Controls.Add(this.optCentral);
            this.pnlMain.Controls.Add(this.optLowest);
            this.pnlMain.Controls.Add(this.label2);
            this.pnlMain.Location = new Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new Size(493, 262);
            this.pnlMain.TabIndex = 71;
            // 
            // cmbTag
            // 
            this.cmbTag.DefaultText = null;
            this.cmbTag.ListProperties.CheckBoxDataMember = "";
            this.cmbTag.ListProperties.DataSource = null;
            this.cmbTag.ListProperties.DisplayMember = "";
            this.cmbTag.Location = new Point(95, 181);
            this.cmbTag.Name = "cmbTag";
            this.cmbTag.Size = new Size(133, 21);
            this.cmbTag.TabIndex = 6;
            // 
            // chkUseTag
            // 
            this.chkUseTag.ButtonProperties.BorderOffset = 2;
            this.chkUseTag.Location = new Point(28, 183);
            this.chkUseTag.Name = "chkUseTag";
            this.chkUseTag.Size = new Size(172, 17);
            this.chkUseTag.TabIndex = 5;
            this.chkUseTag.Text = "Use tag";
            // 
            // chkExclude2DNodes
            // 
            this.chkExclude2DNodes.ButtonProperties.BorderOffset = 2;
            this.chkExclude2DNodes.Location = new Point(28, 210);
            this.chkExclude2DNodes.Name = "chkExclude2DNodes";
            this.chkExclude2DNodes.Size = new Size(172, 17);
            this.chkExclude2DNodes.TabIndex = 7;
            this.chkExclude2DNodes.Text = "Exclude 2D nodes";
            // 
            // optHighest
            // 
            this.optHighest.ButtonProperties.BorderOffset = 2;
            this.optHighest.Location = new Point(63, 99);
            this.optHighest.Name = "optHighest";
            this.optHighest.Size = new Size(352, 17);
            this.optHighest.TabIndex = 2;
            this.optHighest.Text = "Node with highest invert elevation within subcatchment shape";
            // 
            // chkWithin
            // 
            this.chkWithin.ButtonProperties.BorderOffset = 2;
            this.chkWithin.Location = new Point(85, 156);
            this.chkWithin.Name = "chkWithin";
            this.chkWithin.Size = new Size(172, 17);
            this.chkWithin.TabIndex = 3;
            this.chkWithin.Text = "Within subcatchment only";
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.Location = new Point(25, 19);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new Size(175, 13);
            this.lblTitle.TabIndex = 28;
            this.lblTitle.Text = "Compute subcatchment outlet";
            // 
            // optCentral
            // 
            this.optCentral.ButtonProperties.BorderOffset = 2;
            this.optCentral.Location = new Point(63, 128);
            this.optCentral.Name = "optCentral";
            this.optCentral.Size = new Size(289, 17);
            this.optCentral.TabIndex = 2;
            this.optCentral.Text = "Node closest to centroid of subcatchment shape";
            // 
            // optLowest
            // 
            this.optLowest.ButtonProperties.BorderOffset = 2;
            this.optLowest.Location = new Point(63, 70);
            this.optLowest.Name = "optLowest";
            this.optLowest.Size = new Size(352, 17);
            this.optLowest.TabIndex = 1;
            this.optLowest.Text = "Node with lowest invert elevation within subcatchment shape";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(25, 45);
            this.label2.Name = "label2";
            this.label2.Size = new Size(152, 13);
            this.label2.TabIndex = 25;
            this.label2.Text = "Assign subcatchment outlet to:";
            // 
            // btnReport
            // 
            this.btnReport.Location = new Point(313, 416);
            this.btnReport.Name = "btnReport";
            this.btnReport.Size = new Size(75, 23);
            this.btnReport.TabIndex = 67;
            this.btnReport.Text = "&Report";
            // 
            // btnCopy
            // 
            this.btnCopy.Location = new Point(232, 416);
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new Size(75, 23);
            this.btnCopy.TabIndex = 66;
            this.btnCopy.Text = "Copy";
            // 
            // pnlResults
            // 
            this.pnlResults.Controls.Add(this.grid);
            this.pnlResults.Controls.Add(this.chkCenterSelection);
            this.pnlResults.Controls.Add(this.lblResults);
            this.pnlResults.Location = new Point(573, 39);
            this.pnlResults.Name = "pnlResults";
            this.pnlResults.Size = new Size(540, 395);
            this.pnlResults.TabIndex = 70;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(418, 267);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 10;
            this.btnCancel.Text = "&Cancel";
            // 
            // btnBack
            // 
            this.btnBack.Location = new Point(151, 416);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new Size(75, 23);
            this.btnBack.TabIndex = 65;
            this.btnBack.Text = "Back";
            this.btnBack.Click += new System.EventHandler(btnBack_Click);
            // 
            // FormSetOutlet
            // 
            this.AcceptButton = this.btnAnalyze;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(1136, 468);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.btnAnalyze);
            this.Controls.Add(this.pnlMain);
            this.Controls.Add(this.btnReport);
            this.Controls.Add(this.btnCopy);
            this.Controls.Add(this.pnlResults);
            this.Controls.Add(this.btnCancel);
            this.Name = "FormSetOutlet";
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            this.pnlResults.ResumeLayout(false);
            this.pnlResults.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        private Nevron.UI.WinForm.Controls.NListView grid;
        private Nevron.UI.WinForm.Controls.NCheckBox chkSelectedOnly;
        private Nevron.UI.WinForm.Controls.NCheckBox chkCenterSelection;
        private Nevron.UI.WinForm.Controls.NButton btnAnalyze;
        private System.Windows.Forms.Label lblResults;
        private Nevron.UI.WinForm.Controls.NCommand optionsPopupCommand;
        private System.Windows.Forms.Panel pnlMain;
        private System.Windows.Forms.Label lblTitle;
        private Nevron.UI.WinForm.Controls.NRadioButton optCentral;
        private Nevron.UI.WinForm.Controls.NRadioButton optLowest;
        private System.Windows.Forms.Label label2;
        private Nevron.UI.WinForm.Controls.NButton btnReport;
        private Nevron.UI.WinForm.Controls.NButton btnCopy;
        private System.Windows.Forms.Panel pnlResults;
        private Nevron.UI.WinForm.Controls.NButton btnCancel;
        private Nevron.UI.WinForm.Controls.NCheckBox chkWithin;
        private Nevron.UI.WinForm.Controls.NButton btnBack;
        private Nevron.UI.WinForm.Controls.NRadioButton optHighest;
        private Nevron.UI.WinForm.Controls.NCheckBox chkExclude2DNodes;
        private TimedContextMenu contextMenu;
        private Nevron.UI.WinForm.Controls.NCheckBox chkUseTag;
        private ComboBoxWithDefaultText cmbTag;
    }
}
