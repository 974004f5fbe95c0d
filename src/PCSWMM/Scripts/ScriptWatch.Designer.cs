using Nevron.UI.WinForm.Controls;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace PCSWMM.Scripts
{
    partial class ScriptWatch
    {
        private IContainer components;
        private TreeView treeWatch;
        private ToolbarDecorator pnlHeader;
        private Label lblHeader;
        private StyledToolbar barAddRemove;
        private NCommand cmdAddWatch;
        private NCommand cmdRemoveWatch;
        private NCommand cmdHideWatch;
        private SeparatorLine lnOverOutputHeader;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.treeWatch = new TreeView();
            this.pnlHeader = new ToolbarDecorator();
            this.lblHeader = new Label();
            this.barAddRemove = new StyledToolbar();
            this.cmdAddWatch = new NCommand();
            this.cmdRemoveWatch = new NCommand();
            this.cmdHideWatch = new NCommand();
            this.lnOverOutputHeader = new SeparatorLine();
            ((ISupportInitialize)(this.pnlHeader)).BeginInit();
            this.pnlHeader.SuspendLayout();
            this.SuspendLayout();
            // 
            // treeWatch
            // 
            this.treeWatch.AllowDrop = true;
            this.treeWatch.BorderStyle = BorderStyle.None;
            this.treeWatch.Dock = DockStyle.Fill;
            this.treeWatch.LineColor = Color.FromArgb(127, 127, 127);
            this.treeWatch.Location = new Point(0, 28);
            this.treeWatch.Name = "treeWatch";
            this.treeWatch.Size = new Size(150, 122);
            this.treeWatch.TabIndex = 21;
            // 
            // pnlHeader
            // 
            this.pnlHeader.Controls.Add(this.lblHeader);
            this.pnlHeader.Controls.Add(this.barAddRemove);
            this.pnlHeader.Dock = DockStyle.Top;
            this.pnlHeader.FillInfo.FillStyle = FillStyle.Gradient;
            this.pnlHeader.Location = new Point(0, 0);
            this.pnlHeader.Name = "pnlHeader";
            this.pnlHeader.SetRowCount(1);
            this.pnlHeader.Size = new Size(150, 27);
            this.pnlHeader.StrokeInfo.Draw = false;
            this.pnlHeader.TabIndex = 22;
            this.pnlHeader.TabStop = false;
            this.pnlHeader.Text = "Script Manager";
            // 
            // lblHeader
            // 
            this.lblHeader.AutoSize = true;
            this.lblHeader.BackColor = Color.Transparent;
            this.lblHeader.ForeColor = SystemColors.ControlText;
            this.lblHeader.Location = new Point(3, 8);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.Padding = new Padding(2, 0, 0, 0);
            this.lblHeader.Size = new Size(41, 13);
            this.lblHeader.TabIndex = 0;
            this.lblHeader.Text = "Watch";
            this.lblHeader.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // barAddRemove
            // 
            this.barAddRemove.BackgroundType = BackgroundType.Transparent;
            this.barAddRemove.Commands.AddRange(new NCommand[] {
                this.cmdAddWatch,
                this.cmdRemoveWatch,
                this.cmdHideWatch});
            this.barAddRemove.Dock = DockStyle.Right;
            this.barAddRemove.HasGripper = false;
            this.barAddRemove.Location = new Point(81, 0);
            this.barAddRemove.Name = "barAddRemove";
            this.barAddRemove.Size = new Size(70, 26);
            this.barAddRemove.Text = "tToolbar1";
            // 
            // cmdAddWatch
            // 
            this.cmdAddWatch.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.add_watch;
            this.cmdAddWatch.Click += new CommandEventHandler(this.cmdAddWatch_Click);
            // 
            // cmdRemoveWatch
            // 
            this.cmdRemoveWatch.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.remove_watch;
            this.cmdRemoveWatch.Click += new CommandEventHandler(this.cmdRemoveWatch_Click);
            // 
            // cmdHideWatch
            // 
            this.cmdHideWatch.Click += new CommandEventHandler(this.cmdHideWatch_Click);
            // 
            // lnOverOutputHeader
            // 
            this.lnOverOutputHeader.BackColor = Color.Transparent;
            this.lnOverOutputHeader.Dock = DockStyle.Top;
            this.lnOverOutputHeader.Expandable = false;
            this.lnOverOutputHeader.ScrollPosition = 0;
            this.lnOverOutputHeader.LineColor = Color.FromArgb(180, 180, 180);
            this.lnOverOutputHeader.LineStyle = DashStyle.Solid;
            this.lnOverOutputHeader.Thickness = 1;
            this.lnOverOutputHeader.GalleryPanel = null;
            this.lnOverOutputHeader.Location = new Point(0, 27);
            this.lnOverOutputHeader.Name = "lnOverOutputHeader";
            this.lnOverOutputHeader.Direction = ToggleState.Value0;
            this.lnOverOutputHeader.Size = new Size(150, 1);
            this.lnOverOutputHeader.TabIndex = 23;
            this.lnOverOutputHeader.TabStop = false;
            this.lnOverOutputHeader.Text = "line1";
            // 
            // ScriptWatch
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.treeWatch);
            this.Controls.Add(this.lnOverOutputHeader);
            this.Controls.Add(this.pnlHeader);
            this.Name = "ScriptWatch";
            ((ISupportInitialize)(this.pnlHeader)).EndInit();
            this.pnlHeader.ResumeLayout(false);
            this.pnlHeader.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
