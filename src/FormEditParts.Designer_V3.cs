/*
 * Lays out the dialog: a part grid left of a TatukGIS preview map, a Keep holes check box, and
 * Delete, OK and Cancel buttons, wiring the Delete click and the form's Load handler.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK.WinForms;


public partial class FormEditParts : HelpAwareForm
{
    private IContainer components = null;
    private Label lblList;
    private NButton btnCancel;
    private NButton btnDelete;
    internal ScrollableDataGridView grid;
    internal TGIS_ViewerWnd GIS;
    private Label lblNotes;
    private NButton btnSeparate;
    private NCheckBox chkKeepHoles;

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
        this.lblList = new Label();
        this.btnCancel = new NButton();
        this.btnDelete = new NButton();
        this.grid = new ScrollableDataGridView();
        this.GIS = new TGIS_ViewerWnd();
        this.lblNotes = new Label();
        this.btnSeparate = new NButton();
        this.chkKeepHoles = new NCheckBox();
        ((ISupportInitialize)this.grid).BeginInit();
        base.SuspendLayout();
        this.lblList.AutoSize = true;
        this.lblList.Location = new System.Drawing.Point(12, 9);
        this.lblList.Name = "lblList";
        this.lblList.Size = new System.Drawing.Size(66, 13);
        this.lblList.TabIndex = 10;
        this.lblList.Text = "Select parts:";
        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(703, 535);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(75, 23);
        this.btnCancel.TabIndex = 5;
        this.btnCancel.Text = "&Cancel";
        this.btnDelete.Location = new System.Drawing.Point(541, 535);
        this.btnDelete.Name = "btnDelete";
        this.btnDelete.Size = new System.Drawing.Size(75, 23);
        this.btnDelete.TabIndex = 2;
        this.btnDelete.Text = "Delete";
        this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
        this.grid.AllowUserToAddRows = false;
        this.grid.AllowUserToDeleteRows = false;
        this.grid.AllowUserToResizeRows = false;
        this.grid.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.grid.EnableHeadersVisualStyles = false;
        this.grid.Location = new System.Drawing.Point(15, 25);
        this.grid.Name = "grid";
        this.grid.RowHeadersVisible = false;
        this.grid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
        this.grid.Size = new System.Drawing.Size(116, 498);
        this.grid.TabIndex = 14;
        this.GIS.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.GIS.AutoStyle = true;
        this.GIS.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
        this.GIS.CausesValidation = false;
        this.GIS.Cursor = System.Windows.Forms.Cursors.Default;
        this.GIS.Level = 28.14018997928761;
        this.GIS.Location = new System.Drawing.Point(137, 25);
        this.GIS.Mode = TatukGIS.NDK.TGIS_ViewerMode.Pan;
        this.GIS.Name = "GIS";
        this.GIS.RestrictedDrag = false;
        this.GIS.SelectionColor = System.Drawing.Color.FromArgb(0, 0, 255);
        this.GIS.SelectionTransparency = 50;
        this.GIS.Size = new System.Drawing.Size(641, 498);
        this.GIS.TabIndex = 1;
        this.lblNotes.AutoSize = true;
        this.lblNotes.Location = new System.Drawing.Point(134, 9);
        this.lblNotes.Name = "lblNotes";
        this.lblNotes.Size = new System.Drawing.Size(65, 13);
        this.lblNotes.TabIndex = 16;
        this.lblNotes.Text = "place holder";
        this.btnSeparate.Location = new System.Drawing.Point(622, 535);
        this.btnSeparate.Name = "btnSeparate";
        this.btnSeparate.Size = new System.Drawing.Size(75, 23);
        this.btnSeparate.TabIndex = 3;
        this.btnSeparate.Text = "&OK";
        this.chkKeepHoles.ButtonProperties.BorderOffset = 2;
        this.chkKeepHoles.Location = new System.Drawing.Point(15, 539);
        this.chkKeepHoles.Name = "chkKeepHoles";
        this.chkKeepHoles.Size = new System.Drawing.Size(250, 17);
        this.chkKeepHoles.TabIndex = 1;
        this.chkKeepHoles.Text = "Keep holes";
        base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        base.CancelButton = this.btnCancel;
        base.ClientSize = new System.Drawing.Size(790, 570);
        base.Controls.Add(this.chkKeepHoles);
        base.Controls.Add(this.btnSeparate);
        base.Controls.Add(this.lblNotes);
        base.Controls.Add(this.GIS);
        base.Controls.Add(this.grid);
        base.Controls.Add(this.lblList);
        base.Controls.Add(this.btnCancel);
        base.Controls.Add(this.btnDelete);
        base.Name = "FormEditParts";
        this.Text = "Remove Parts";
        this.Load += new System.EventHandler(this.FormEditParts_Load);
        ((ISupportInitialize)this.grid).EndInit();
        base.ResumeLayout(false);
        base.PerformLayout();
    }
}
