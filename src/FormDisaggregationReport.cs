/*
 * A dialog that shows the text logs collected by a DisaggregationEngine, one read-only text box
 * per tab. The tabs are built when the form is first shown: the general log, the result log, the
 * hourly summary and then one tab per run. Copy puts the text of the selected tab on the
 * clipboard. The resize handler keeps the tab control filling the form and the two buttons centred
 * below it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

public class FormDisaggregationReport : Form {
	private DisaggregationEngine engine;

    private string resultTitle;

    private System.ComponentModel.IContainer components;
    private NButton btnCopy;
    private NButton btnCancel;
    private Control4 tabControl;

	/// <summary>
	/// The owner is the graph's top-level form when there is one, otherwise formMain itself, which
	/// is null if formMain is.
	/// </summary>
	public FormDisaggregationReport(DisaggregationEngine engine, FormMain formMain, string resultTitle) {
		this.resultTitle = resultTitle;
		this.engine = engine;
		this.InitializeComponent();
		this.btnCopy.Text = Localizer2.GetLocalizedString("451");
		this.btnCancel.Text = Localizer2.GetLocalizedString("199");
		if (formMain != null && formMain.Graph.TopLevelControl is Form) {
			base.Owner = (Form)formMain.Graph.TopLevelControl;
		}
		else {
			base.Owner = (Form)formMain;
		}
        FormMain.ApplyButtonTheme(this);
	}

	private void FormDisaggregationReport_Load(object sender, EventArgs e) {

        NUIManager.ApplyPalette(this);
        this.BackColor = NUIManager.Palette.Control;

        // Shrinks the client height to 12 px below the buttons when it is taller. With the
        // designer values, 529 + 23 + 12 = 564 matches the height, so nothing changes.
        int tmp = btnCopy.Bounds.Bottom + 12;
		if (this.ClientSize.Height > tmp) {
			this.ClientSize = new Size(this.ClientSize.Width, tmp);
		}
	}

	private void btnCancel_Click(object sender, EventArgs e) {
		this.Close();
	}

	/// <summary>
	/// Reads the first control of the selected tab as the NTextBox that AddReportTab placed there.
	/// The clipboard is cleared first, so copying an empty tab leaves it empty.
	/// </summary>
	private void btnCopy_Click(object sender, EventArgs e) {
		try {
            NTabPage nTabPage = tabControl.SelectedTab;
			if (nTabPage != null) {
                NTextBox textBox = (NTextBox)nTabPage.Controls[0];
				Clipboard.Clear();
				if (textBox != null && !string.IsNullOrEmpty(textBox.Text)) {
					Clipboard.SetText(textBox.Text);
				}
				else {
					return;
				}
				return;
			}
		}
		catch (Exception exc) {
			AppHelpers.ShowErrorDialog(exc, null);
		}
	}

	private void FormDisaggregationReport_Shown(object sender, EventArgs e) {
		try {
			// Paints the form before the possibly long log texts are loaded into tabs.
			this.Refresh();
			this.AddReportTab(Localizer2.GetLocalizedString("2714"), this.engine.logBuilder.ToString());
			this.AddReportTab(resultTitle, this.engine.resultLog.ToString());
			this.AddReportTab(this.engine.hourlySummary.SeriesId, this.engine.hourlySummary.Report.ToString());
			for (int i = 0; i < this.engine.runList.Count; i++) {
				this.AddReportTab(this.engine.runList[i].SeriesId, this.engine.runList[i].Report.ToString());
			}
			this.tabControl.SelectedIndex = 0;
			// Runs the resize layout by hand when the tabs or buttons overlap or spill past the
			// client area.
			if (this.tabControl.Bounds.Bottom + 8 > this.btnCancel.Location.Y || this.tabControl.Bounds.Right + 12 > this.ClientSize.Width || this.btnCancel.Bounds.Bottom + 12 > this.ClientSize.Height) {
				this.FormDisaggregationReport_Resize(null, null);
			}
		}
		catch (Exception ex) {
			Console.Write(ex.ToString());
		}
	}

	private void AddReportTab(string title, string text) {
		NTabPage nTabPage = new NTabPage();
		nTabPage.Text = title;
		NTextBox nTextBox = new NTextBox();
		nTextBox.Multiline = true;
		nTextBox.ScrollBars = ScrollBars.Both;
		nTextBox.WordWrap = false;
		nTextBox.ReadOnly = true;
		nTabPage.Controls.Add(nTextBox);
		nTextBox.Dock = DockStyle.Fill;
		this.tabControl.TabPages.Add(nTabPage);
		nTextBox.Text = text;
	}

	/// <summary>
	/// Horizontal layout applies only when the width is more than three buttons wide; vertical
	/// layout only when the height leaves room. Example: width 784 with 75 px buttons gives (784 -
	/// 75 - 75 - 6) / 2 = 314 for Copy and 395 for Close. Height 564 gives a 505 px tab control and
	/// buttons at 12 + 505 + 12 = 529.
	/// </summary>
	private void FormDisaggregationReport_Resize(object sender, EventArgs e) {
		int tmp1 = this.ClientSize.Width;
		int tmp2 = this.ClientSize.Height;
		if (tmp1 > this.btnCancel.Width * 3) {
			this.tabControl.Width = tmp1 - 24;
            tmp1 = (tmp1 - this.btnCancel.Width - this.btnCopy.Width - 6) / 2;
			this.btnCopy.Location = new Point(tmp1, this.btnCopy.Location.Y);
            tmp1 = tmp1 + this.btnCopy.Width + 6;
			this.btnCancel.Location = new Point(tmp1, this.btnCancel.Location.Y);
		}
		tmp2 = tmp2 - this.btnCancel.Height - 36;
		if (tmp2 > 0) {
			this.tabControl.Height = tmp2;
			tmp2 = this.tabControl.Location.Y + this.tabControl.Height + 12;
			this.btnCopy.Location = new Point(this.btnCopy.Location.X, tmp2);
            this.btnCancel.Location = new Point(this.btnCancel.Location.X, tmp2);
		}
	}

	protected override void Dispose(bool disposing) {
		if (disposing && this.components != null) {
            this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Close is both the accept and the cancel button, so Enter and Escape both close the dialog.
	/// </summary>
	private void InitializeComponent() {
        this.btnCopy = new NButton();
        this.btnCancel = new NButton();
        this.tabControl = new Control4();
        this.SuspendLayout();
        //
        // btnCopy
        //
        this.btnCopy.Location = new System.Drawing.Point(314, 529);
        this.btnCopy.Name = "btnCopy";
        this.btnCopy.Size = new System.Drawing.Size(75, 23);
        this.btnCopy.TabIndex = 2;
        this.btnCopy.Text = "Copy";
        this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
        //
        // btnCancel
        //
        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(395, 529);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(75, 23);
        this.btnCancel.TabIndex = 3;
        this.btnCancel.Text = "Close";
        this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
        //
        // tabControl
        //
        this.tabControl.Location = new System.Drawing.Point(12, 12);
        this.tabControl.Name = "ntc";
        this.tabControl.Padding = new System.Windows.Forms.Padding(4, 24, 4, 4);
        this.tabControl.Selectable = true;
        this.tabControl.SelectedIndex = -1;
        this.tabControl.Size = new System.Drawing.Size(760, 511);
        this.tabControl.TabIndex = 1;
        //
        // FormDisaggregationReport
        //
        this.AcceptButton = this.btnCancel;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.btnCancel;
        this.ClientSize = new System.Drawing.Size(784, 564);
        this.Controls.Add(this.tabControl);
        this.Controls.Add(this.btnCopy);
        this.Controls.Add(this.btnCancel);
        this.MinimizeBox = false;
        this.Name = "FormDisaggregationReport";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Load += new System.EventHandler(this.FormDisaggregationReport_Load);
        this.Shown += new System.EventHandler(this.FormDisaggregationReport_Shown);
        this.Resize += new System.EventHandler(this.FormDisaggregationReport_Resize);
        this.ResumeLayout(false);
	}
}
