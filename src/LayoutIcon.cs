/*
 * Builds a miniature layout preview from two side-by-side panels: the left one has a header over
 * three columns (pnl1 docked left, pnl2 docked right, pnl3 between them), and the right one has a
 * header over a three-page tab control with its tabs on the left. The constructor must run
 * InitializeComponent first, then overwrite the designer's empty header texts and rebuild the tab
 * pages.
 */
using Nevron.UI.WinForm.Controls;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public class LayoutIcon : UserControl
{
    private IContainer components;

    private NUIPanel nuiPanel2;

    private Control4 nTabControl1;

    private NTabPage ntpT1;

    private NTabPage ntpT2;

    private NTabPage ntpT3;

    private PanelHeader hdrGraph;

    private NUIPanel nuiPanel1;

    private NUIPanel pnl3;

    private PanelHeader hdrMap;

    private NUIPanel pnl2;

    private PanelHeader hdrAttr;

    private NUIPanel pnl1;

    private PanelHeader hdrLayer;

    private PanelHeader hdrPCSWMM;

    public LayoutIcon()
    {
        InitializeComponent();
        hdrPCSWMM.HeaderText = "";
        hdrGraph.HeaderText = "Graph";
        hdrLayer.HeaderText = "Lay...";
        hdrMap.HeaderText = "Map";
        hdrAttr.HeaderText = "Att...";
        ntpT1.Text = "T1...";
        ntpT2.Text = "T2...";
        ntpT3.Text = "T3...";
        // Clearing and re-adding the pages fixes their order as T1, T2, T3.
        nTabControl1.TabPages.Clear();
        nTabControl1.TabPages.Add(ntpT1);
        nTabControl1.TabPages.Add(ntpT2);
        nTabControl1.TabPages.Add(ntpT3);
        // The solid palette fill sets the middle column apart from the two side columns.
        pnl3.FillInfo.FillStyle = FillStyle.Solid;
        pnl3.FillInfo.Color = NUIManager.Palette.ControlLight;
    }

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
        this.nuiPanel2 = new Nevron.UI.WinForm.Controls.NUIPanel();
        this.nTabControl1 = new Control4();
        this.ntpT1 = new Nevron.UI.WinForm.Controls.NTabPage();
        this.ntpT2 = new Nevron.UI.WinForm.Controls.NTabPage();
        this.ntpT3 = new Nevron.UI.WinForm.Controls.NTabPage();
        this.hdrGraph = new PanelHeader();
        this.nuiPanel1 = new Nevron.UI.WinForm.Controls.NUIPanel();
        this.pnl3 = new Nevron.UI.WinForm.Controls.NUIPanel();
        this.hdrMap = new PanelHeader();
        this.pnl2 = new Nevron.UI.WinForm.Controls.NUIPanel();
        this.hdrAttr = new PanelHeader();
        this.pnl1 = new Nevron.UI.WinForm.Controls.NUIPanel();
        this.hdrLayer = new PanelHeader();
        this.hdrPCSWMM = new PanelHeader();
        this.nuiPanel2.SuspendLayout();
        this.nTabControl1.SuspendLayout();
        this.nuiPanel1.SuspendLayout();
        this.pnl3.SuspendLayout();
        this.pnl2.SuspendLayout();
        this.pnl1.SuspendLayout();
        this.SuspendLayout();
        // nuiPanel2
        this.nuiPanel2.Controls.Add(this.nTabControl1);
        this.nuiPanel2.Controls.Add(this.hdrGraph);
        this.nuiPanel2.Location = new System.Drawing.Point(205, 57);
        this.nuiPanel2.Name = "nuiPanel2";
        this.nuiPanel2.Size = new System.Drawing.Size(178, 124);
        this.nuiPanel2.TabIndex = 10;
        this.nuiPanel2.Text = "nuiPanel3";
        // nTabControl1
        this.nTabControl1.Controls.Add(this.ntpT1);
        this.nTabControl1.Controls.Add(this.ntpT2);
        this.nTabControl1.Controls.Add(this.ntpT3);
        this.nTabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.nTabControl1.Location = new System.Drawing.Point(0, 23);
        this.nTabControl1.Name = "nTabControl1";
        this.nTabControl1.Padding = new System.Windows.Forms.Padding(4, 4, 4, 29);
        this.nTabControl1.Selectable = true;
        this.nTabControl1.SelectedIndex = 2;
        this.nTabControl1.Size = new System.Drawing.Size(176, 99);
        this.nTabControl1.TabAlign = Nevron.UI.WinForm.Controls.TabAlign.Left;
        this.nTabControl1.TabFitMode = Nevron.UI.WinForm.Controls.TabFitMode.Fixed;
        this.nTabControl1.TabIndex = 1;
        // ntpT1
        this.ntpT1.Location = new System.Drawing.Point(4, 4);
        this.ntpT1.Name = "ntpT1";
        this.ntpT1.Size = new System.Drawing.Size(168, 66);
        this.ntpT1.TabIndex = 1;
        // ntpT2
        this.ntpT2.Location = new System.Drawing.Point(4, 4);
        this.ntpT2.Name = "ntpT2";
        this.ntpT2.Size = new System.Drawing.Size(168, 66);
        this.ntpT2.TabIndex = 2;
        // ntpT3
        this.ntpT3.Location = new System.Drawing.Point(4, 4);
        this.ntpT3.Name = "ntpT3";
        this.ntpT3.Size = new System.Drawing.Size(168, 66);
        this.ntpT3.TabIndex = 3;
        // hdrGraph
        this.hdrGraph.Dock = System.Windows.Forms.DockStyle.Top;
        this.hdrGraph.Location = new System.Drawing.Point(0, 0);
        this.hdrGraph.Name = "hdrGraph";
        this.hdrGraph.Size = new System.Drawing.Size(176, 23);
        this.hdrGraph.TabIndex = 0;
        this.hdrGraph.HeaderText = "";
        // nuiPanel1
        this.nuiPanel1.Controls.Add(this.pnl3);
        this.nuiPanel1.Controls.Add(this.pnl2);
        this.nuiPanel1.Controls.Add(this.pnl1);
        this.nuiPanel1.Controls.Add(this.hdrPCSWMM);
        this.nuiPanel1.Location = new System.Drawing.Point(23, 57);
        this.nuiPanel1.Name = "nuiPanel1";
        this.nuiPanel1.Size = new System.Drawing.Size(178, 124);
        this.nuiPanel1.TabIndex = 9;
        this.nuiPanel1.Text = "nuiPanel1";
        // pnl3
        this.pnl3.Controls.Add(this.hdrMap);
        this.pnl3.Location = new System.Drawing.Point(44, 23);
        this.pnl3.Name = "pnl3";
        this.pnl3.Size = new System.Drawing.Size(88, 99);
        this.pnl3.TabIndex = 7;
        this.pnl3.Text = "nuiPanel3";
        // hdrMap
        this.hdrMap.Dock = System.Windows.Forms.DockStyle.Top;
        this.hdrMap.Location = new System.Drawing.Point(0, 0);
        this.hdrMap.Name = "hdrMap";
        this.hdrMap.Size = new System.Drawing.Size(86, 23);
        this.hdrMap.TabIndex = 0;
        this.hdrMap.HeaderText = "";
        // pnl2
        this.pnl2.Controls.Add(this.hdrAttr);
        this.pnl2.Dock = System.Windows.Forms.DockStyle.Right;
        this.pnl2.Location = new System.Drawing.Point(131, 23);
        this.pnl2.Name = "pnl2";
        this.pnl2.Size = new System.Drawing.Size(45, 99);
        this.pnl2.TabIndex = 7;
        this.pnl2.Text = "nuiPanel4";
        // hdrAttr
        this.hdrAttr.Dock = System.Windows.Forms.DockStyle.Top;
        this.hdrAttr.Location = new System.Drawing.Point(0, 0);
        this.hdrAttr.Name = "hdrAttr";
        this.hdrAttr.Size = new System.Drawing.Size(43, 23);
        this.hdrAttr.TabIndex = 0;
        this.hdrAttr.HeaderText = "";
        // pnl1
        this.pnl1.Controls.Add(this.hdrLayer);
        this.pnl1.Dock = System.Windows.Forms.DockStyle.Left;
        this.pnl1.Location = new System.Drawing.Point(0, 23);
        this.pnl1.Name = "pnl1";
        this.pnl1.Size = new System.Drawing.Size(45, 99);
        this.pnl1.TabIndex = 6;
        this.pnl1.Text = "nuiPanel2";
        // hdrLayer
        this.hdrLayer.Dock = System.Windows.Forms.DockStyle.Top;
        this.hdrLayer.Location = new System.Drawing.Point(0, 0);
        this.hdrLayer.Name = "hdrLayer";
        this.hdrLayer.Size = new System.Drawing.Size(43, 23);
        this.hdrLayer.TabIndex = 0;
        this.hdrLayer.HeaderText = "";
        // hdrPCSWMM
        this.hdrPCSWMM.Dock = System.Windows.Forms.DockStyle.Top;
        this.hdrPCSWMM.Location = new System.Drawing.Point(0, 0);
        this.hdrPCSWMM.Name = "hdrPCSWMM";
        this.hdrPCSWMM.Size = new System.Drawing.Size(176, 23);
        this.hdrPCSWMM.TabIndex = 0;
        this.hdrPCSWMM.HeaderText = "";
        // LayoutIcon
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.nuiPanel2);
        this.Controls.Add(this.nuiPanel1);
        this.Name = "LayoutIcon";
        this.Size = new System.Drawing.Size(471, 296);
        this.nuiPanel2.ResumeLayout(false);
        this.nTabControl1.ResumeLayout(false);
        this.nuiPanel1.ResumeLayout(false);
        this.pnl3.ResumeLayout(false);
        this.pnl2.ResumeLayout(false);
        this.pnl1.ResumeLayout(false);
        this.ResumeLayout(false);
    }
}
