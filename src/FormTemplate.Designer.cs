using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using Nevron.UI;
using Nevron.UI.WinForm.Controls;

public partial class FormTemplate : System.Windows.Forms.Form, INamedForm
{
    public enum TemplateMode
    {
        FirstOption = 0,
        SecondOption = 1,
        ThirdOption = 2
    }

    /// <summary>
    /// Counter is scaled horizontally and FilterColumnWidth vertically, so each follows that axis
    /// of the display scaling.
    /// </summary>
    internal static int Counter = AppHelpers.ScaleHorizontal(150);
    internal static int FilterColumnWidth = AppHelpers.ScaleVertical(130);

    string INamedForm.Name
    {
        get { return this.Name; }
    }

    private void InitializeComponent()
    {
        this.pnlToolbar = new NUIPanel();
        this.pnlLeft = new NUIPanel();
        this.pnlFilter = new NDecorator();
        this.cmbFilter = new ComboBoxWithDefaultText();
        this.lblFilter = new Label();
        this.pnlTplToolbar = new NUIPanel();
        this.titleTemplates = new PanelHeader();
        this.galPages = new NGalleryPanel();
        this.pnlMain = new NUIPanel();
        this.pnlPage = new Panel();
        this.pnlAttributes = new NUIPanel();
        this.titleAttributes = new PanelHeader();
        this.propGrid = new PropertyTabGrid();
        this.pnlObjects = new NUIPanel();
        this.pnlObjToolbar = new NUIPanel();
        this.titleObjects = new PanelHeader();
        this.objectsSplitter = new SideSplitter();
        this.spltRight = new SideSplitter();
        this.spltLeft = new SideSplitter();
        this.pnlLeft.SuspendLayout();
        ((ISupportInitialize)this.pnlFilter).BeginInit();
        this.pnlFilter.SuspendLayout();
        ((ISupportInitialize)this.galPages).BeginInit();
        this.pnlMain.SuspendLayout();
        this.pnlAttributes.SuspendLayout();
        this.pnlObjects.SuspendLayout();
        this.SuspendLayout();
        // 
        // pnlToolbar
        // 
        this.pnlToolbar.Border.Style = BorderStyle3D.Flat;
        this.pnlToolbar.Dock = DockStyle.Top;
        this.pnlToolbar.Location = new Point(0, 0);
        this.pnlToolbar.Name = "pnlToolbar";
        this.pnlToolbar.Size = new Size(1277, 66);
        this.pnlToolbar.TabIndex = 5;
        this.pnlToolbar.Text = "nuiPanel1";
        this.pnlToolbar.UseCustomScrollBars = true;
        // 
        // pnlLeft
        // 
        this.pnlLeft.Controls.Add(this.pnlFilter);
        this.pnlLeft.Controls.Add(this.pnlTplToolbar);
        this.pnlLeft.Controls.Add(this.titleTemplates);
        this.pnlLeft.Controls.Add(this.galPages);
        this.pnlLeft.Dock = DockStyle.Left;
        this.pnlLeft.Location = new Point(0, 66);
        this.pnlLeft.Name = "pnlLeft";
        this.pnlLeft.Size = new Size(186, 654);
        this.pnlLeft.TabIndex = 6;
        this.pnlLeft.Text = "nuiPanel2";
        this.pnlLeft.UseCustomScrollBars = true;
        // 
        // pnlFilter
        // 
        this.pnlFilter.Controls.Add(this.cmbFilter);
        this.pnlFilter.Controls.Add(this.lblFilter);
        this.pnlFilter.Location = new Point(-1, 57);
        this.pnlFilter.Name = "pnlFilter";
        this.pnlFilter.Size = new Size(186, 36);
        this.pnlFilter.TabIndex = 3;
        this.pnlFilter.Text = "nDecorator1";
        // 
        // cmbFilter
        // 
        this.cmbFilter.DefaultText = null;
        this.cmbFilter.ListProperties.ColumnWidth = 130;
        this.cmbFilter.Location = new Point(50, 7);
        this.cmbFilter.Name = "cmbFilter";
        this.cmbFilter.Size = new Size(130, 21);
        this.cmbFilter.TabIndex = 3;
        // 
        // lblFilter
        // 
        this.lblFilter.AutoSize = true;
        this.lblFilter.BackColor = Color.Transparent;
        this.lblFilter.Location = new Point(7, 12);
        this.lblFilter.Name = "lblFilter";
        this.lblFilter.Size = new Size(32, 13);
        this.lblFilter.TabIndex = 3;
        this.lblFilter.Text = "Filter:";
        // 
        // pnlTplToolbar
        // 
        this.pnlTplToolbar.Location = new Point(-1, 22);
        this.pnlTplToolbar.Name = "pnlTplToolbar";
        this.pnlTplToolbar.Size = new Size(186, 36);
        this.pnlTplToolbar.TabIndex = 3;
        this.pnlTplToolbar.Text = "nuiPanel1";
        this.pnlTplToolbar.UseCustomScrollBars = true;
        // 
        // titleTemplates
        // 
        this.titleTemplates.Dock = DockStyle.Top;
        this.titleTemplates.Location = new Point(0, 0);
        this.titleTemplates.Margin = new Padding(4, 5, 4, 5);
        this.titleTemplates.Name = "titleTemplates";
        this.titleTemplates.ShowSelectedOnly = false;
        this.titleTemplates.Size = new Size(184, 23);
        this.titleTemplates.TabIndex = 11;
        this.titleTemplates.HeaderText = "Pages";
        // 
        // galPages
        // 
        this.galPages.Location = new Point(-1, 92);
        this.galPages.Name = "galPages";
        this.galPages.ShadowInfo.Draw = false;
        this.galPages.Size = new Size(186, 118);
        this.galPages.TabIndex = 10;
        this.galPages.Text = "nGalleryPanel1";
        // 
        // pnlMain
        // 
        this.pnlMain.Controls.Add(this.pnlPage);
        this.pnlMain.Dock = DockStyle.Left;
        this.pnlMain.Location = new Point(191, 66);
        this.pnlMain.Name = "pnlMain";
        this.pnlMain.Size = new Size(904, 654);
        this.pnlMain.TabIndex = 8;
        this.pnlMain.Text = "nuiPanel2";
        this.pnlMain.UseCustomScrollBars = true;
        // 
        // pnlPage
        // 
        this.pnlPage.Location = new Point(183, 175);
        this.pnlPage.Name = "pnlPage";
        this.pnlPage.Size = new Size(387, 262);
        this.pnlPage.TabIndex = 2;
        // 
        // pnlAttributes
        // 
        this.pnlAttributes.Controls.Add(this.titleAttributes);
        this.pnlAttributes.Controls.Add(this.propGrid);
        this.pnlAttributes.Dock = DockStyle.Top;
        this.pnlAttributes.Location = new Point(1100, 66);
        this.pnlAttributes.MinimumSize = new Size(222, 0);
        this.pnlAttributes.Name = "pnlAttributes";
        this.pnlAttributes.Size = new Size(222, 438);
        this.pnlAttributes.TabIndex = 10;
        this.pnlAttributes.Text = "nuiPanel2";
        this.pnlAttributes.UseCustomScrollBars = true;
        // 
        // titleAttributes
        // 
        this.titleAttributes.Dock = DockStyle.Top;
        this.titleAttributes.Location = new Point(0, 0);
        this.titleAttributes.Margin = new Padding(4, 5, 4, 5);
        this.titleAttributes.Name = "titleAttributes";
        this.titleAttributes.ShowSelectedOnly = false;
        this.titleAttributes.Size = new Size(220, 23);
        this.titleAttributes.TabIndex = 9;
        this.titleAttributes.HeaderText = "Properties";
        // 
        // propGrid
        // 
        this.propGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.propGrid.CategoryForeColor = Color.FromArgb(0, 0, 0);
        this.propGrid.HelpBackColor = Color.FromArgb(230, 230, 230);
        this.propGrid.HelpForeColor = Color.FromArgb(0, 0, 0);
        this.propGrid.LineColor = Color.FromArgb(230, 230, 230);
        this.propGrid.Location = new Point(-1, 22);
        this.propGrid.Name = "propGrid";
        this.propGrid.PropertySort = PropertySort.Categorized;
        this.propGrid.Size = new Size(198, 388);
        this.propGrid.TabIndex = 10;
        this.propGrid.ToolbarVisible = false;
        this.propGrid.ViewBackColor = Color.FromArgb(245, 245, 245);
        this.propGrid.ViewForeColor = Color.FromArgb(0, 0, 0);
        // 
        // pnlObjects
        // 
        this.pnlObjects.Controls.Add(this.pnlObjToolbar);
        this.pnlObjects.Controls.Add(this.titleObjects);
        this.pnlObjects.Dock = DockStyle.Fill;
        this.pnlObjects.Location = new Point(1100, 509);
        this.pnlObjects.Name = "pnlObjects";
        this.pnlObjects.Size = new Size(177, 211);
        this.pnlObjects.TabIndex = 12;
        this.pnlObjects.Text = "nuiPanel2";
        this.pnlObjects.UseCustomScrollBars = true;
        // 
        // pnlObjToolbar
        // 
        this.pnlObjToolbar.Location = new Point(-1, 22);
        this.pnlObjToolbar.Name = "pnlObjToolbar";
        this.pnlObjToolbar.Size = new Size(226, 36);
        this.pnlObjToolbar.TabIndex = 4;
        this.pnlObjToolbar.Text = "nuiPanel1";
        this.pnlObjToolbar.UseCustomScrollBars = true;
        // 
        // titleObjects
        // 
        this.titleObjects.Dock = DockStyle.Top;
        this.titleObjects.Location = new Point(0, 0);
        this.titleObjects.Margin = new Padding(4, 5, 4, 5);
        this.titleObjects.Name = "titleObjects";
        this.titleObjects.ShowSelectedOnly = false;
        this.titleObjects.Size = new Size(175, 23);
        this.titleObjects.TabIndex = 10;
        this.titleObjects.HeaderText = "Objects";
        // 
        // objectsSplitter
        // 
        this.objectsSplitter.Dock = DockStyle.Top;
        this.objectsSplitter.Location = new Point(1100, 504);
        this.objectsSplitter.MinimumSize = new Size(34, 5);
        this.objectsSplitter.MinSize = 168;
        this.objectsSplitter.Name = "spltRV";
        this.objectsSplitter.Size = new Size(177, 5);
        this.objectsSplitter.TabIndex = 11;
        this.objectsSplitter.TabStop = false;
        // 
        // spltRight
        // 
        this.spltRight.Enabled = false;
        this.spltRight.Location = new Point(1095, 66);
        this.spltRight.MinimumSize = new Size(5, 34);
        this.spltRight.MinSize = 150;
        this.spltRight.Name = "spltRight";
        this.spltRight.Size = new Size(5, 654);
        this.spltRight.TabIndex = 9;
        this.spltRight.TabStop = false;
        // 
        // spltLeft
        // 
        this.spltLeft.Enabled = false;
        this.spltLeft.Location = new Point(186, 66);
        this.spltLeft.MinimumSize = new Size(5, 34);
        this.spltLeft.MinSize = 168;
        this.spltLeft.Name = "spltLeft";
        this.spltLeft.Size = new Size(5, 654);
        this.spltLeft.TabIndex = 7;
        this.spltLeft.TabStop = false;
        this.spltLeft.SplitterMoved += new SplitterEventHandler(this.spltLeft_SplitterMoved);
        // 
        // FormTemplate
        // 
        this.AutoScaleDimensions = new SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new Size(1277, 720);
        this.Controls.Add(this.pnlObjects);
        this.Controls.Add(this.objectsSplitter);
        this.Controls.Add(this.pnlAttributes);
        this.Controls.Add(this.spltRight);
        this.Controls.Add(this.pnlMain);
        this.Controls.Add(this.spltLeft);
        this.Controls.Add(this.pnlLeft);
        this.Controls.Add(this.pnlToolbar);
        this.KeyPreview = true;
        this.MinimumSize = new Size(768, 408);
        this.Name = "FormTemplate";
        this.ShowIcon = false;
        this.StartPosition = FormStartPosition.Manual;
        this.Text = "FormTemplate";
        this.pnlLeft.ResumeLayout(false);
        ((ISupportInitialize)this.pnlFilter).EndInit();
        this.pnlFilter.ResumeLayout(false);
        this.pnlFilter.PerformLayout();
        ((ISupportInitialize)this.galPages).EndInit();
        this.pnlMain.ResumeLayout(false);
        this.pnlAttributes.ResumeLayout(false);
        this.pnlObjects.ResumeLayout(false);
        this.ResumeLayout(false);
    }
}
