/// <summary>
/// Lets the user pick one name from the keys of a dictionary of time series, passed in along with
/// the owning FormDisaggregation, and stores it in selectedSeriesName. Load fills the list in the
/// dictionary's key order and selects the first entry. Add records the combo text only while an
/// entry is selected, sets confirmed and closes. FormClosing then maps that flag to OK or Cancel.
/// Only the keys are read; the series values are not used.
/// </summary>
public class FormAddSourceTS : HelpAwareForm {
    private System.Collections.Generic.Dictionary<string, PCSWMM.TimeSeriesType> seriesByName;

    private bool confirmed;

    internal string selectedSeriesName;

    private System.ComponentModel.IContainer components;

    private ItemGridControl cmbTarget;

    private System.Windows.Forms.Label lblText;

    private Nevron.UI.WinForm.Controls.NButton btnAdd;

    private Nevron.UI.WinForm.Controls.NButton btnCancel;

    public FormAddSourceTS(FormDisaggregation owner, System.Collections.Generic.Dictionary<string, PCSWMM.TimeSeriesType> seriesByName) {
        base.HelpTopic = 24;
        base.Owner = owner;
        this.seriesByName = seriesByName;
        this.confirmed = false;
        this.InitializeComponent();
        this.lblText.Text = Localizer2.GetLocalizedString("4799");
        this.btnAdd.Text = Localizer2.GetLocalizedString("37");
        this.btnCancel.Text = Localizer2.GetLocalizedString("3");
        this.Text = Localizer2.GetLocalizedString("4800");
        FormMain.CenterForm(this);
    }

    private void FormAddSourceTS_Load(object sender, System.EventArgs e) {
        Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
        this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
        foreach (string item in this.seriesByName.Keys) {
            this.cmbTarget.items.Add(item);
        }
        this.cmbTarget.SelectedIndex(0);
    }

    private void btnAdd_Click(object sender, System.EventArgs e) {
        // With no selection (index below zero), Add does nothing and the dialog stays open.
        if (this.cmbTarget.SelectedIndex() >= 0) {
            this.selectedSeriesName = this.cmbTarget.Text;
            this.confirmed = true;
            base.Close();
        }
    }

    private void FormAddSourceTS_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e) {
        // Closing through Cancel, Escape (CancelButton) or the title bar leaves confirmed false
        // and yields Cancel.
        if (this.confirmed) {
            base.DialogResult = System.Windows.Forms.DialogResult.OK;
            return;
        }
        base.DialogResult = System.Windows.Forms.DialogResult.Cancel;
    }

    protected override void Dispose(bool disposing) {
        if (disposing && this.components != null) {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent() {
        this.cmbTarget = new ItemGridControl();
        this.lblText = new System.Windows.Forms.Label();
        this.btnAdd = new Nevron.UI.WinForm.Controls.NButton();
        this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
        base.SuspendLayout();
        this.cmbTarget.Location = new System.Drawing.Point(28, 39);
        this.cmbTarget.Name = "cmbTarget";
        this.cmbTarget.Size = new System.Drawing.Size(329, 19);
        this.cmbTarget.TabIndex = 1;
        this.lblText.AutoSize = true;
        this.lblText.Location = new System.Drawing.Point(25, 23);
        this.lblText.Name = "lblText";
        this.lblText.Size = new System.Drawing.Size(201, 13);
        this.lblText.TabIndex = 81;
        this.lblText.Text = "High resolution sample rainfall time series:";
        this.btnAdd.Location = new System.Drawing.Point(114, 84);
        this.btnAdd.Name = "btnAdd";
        this.btnAdd.Size = new System.Drawing.Size(75, 23);
        this.btnAdd.TabIndex = 2;
        this.btnAdd.Text = "Add";
        this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(195, 84);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(75, 23);
        this.btnCancel.TabIndex = 3;
        this.btnCancel.Text = "&Cancel";
        base.AcceptButton = this.btnAdd;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        base.CancelButton = this.btnCancel;
        base.ClientSize = new System.Drawing.Size(384, 119);
        base.Controls.Add(this.btnAdd);
        base.Controls.Add(this.btnCancel);
        base.Controls.Add(this.cmbTarget);
        base.Controls.Add(this.lblText);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        base.Name = "FormAddSourceTS";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text = "Add High Resolution Sample Rainfall Time Series";
        base.Load += new System.EventHandler(this.FormAddSourceTS_Load);
        base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormAddSourceTS_FormClosing);
        base.ResumeLayout(false);
        base.PerformLayout();
    }
}
