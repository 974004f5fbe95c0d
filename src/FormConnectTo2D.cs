using System;
using System.ComponentModel;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

/// <summary>
/// Dialog that links the 1D network to 2D cells, either through bottom orifices or directly to 1D
/// nodes.
/// </summary>
public class FormConnectTo2D : HelpAwareForm
{
	private FormMain formMain;

	private IContainer components;

	private Label lblTitle;

	private NButton btnOK;

	private NButton btnCancel;

	private NRadioButton optOrifices;

	private NRadioButton optDirect;

	public FormConnectTo2D(FormMain mainForm)
	{
		HelpTopic = 177;
		Owner = mainForm;
		formMain = mainForm;
		InitializeComponent();
		lblTitle.Text = Localizer2.GetLocalizedString("837");
		((Control)btnOK).Text = Localizer2.GetLocalizedString("66");
		((Control)btnCancel).Text = Localizer2.GetLocalizedString("32");
		((Control)optOrifices).Text = Localizer2.GetLocalizedString("1786");
		((Control)optDirect).Text = Localizer2.GetLocalizedString("1787");
		base.Text = lblTitle.Text;
		base.Load += new EventHandler(FormConnectTo2D_Load);
		FormMain.ApplyFormStyle(this);
	}

	/// <summary>
	/// Click handlers are attached here rather than in the constructor. Orifices is the default on
	/// every open.
	/// </summary>
	private void FormConnectTo2D_Load(object sender, EventArgs e)
	{
		BackColor = NUIManager.Palette.Control;
		NUIManager.ApplyPalette(this);
		AppHelpers.ResizeCheckAndRadioButtons(this);
		((Control)btnOK).Click += btnOK_Click;
		((Control)btnCancel).Click += btnCancel_Click;
		((RadioButton)optOrifices).Checked = true;
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		if (((RadioButton)optOrifices).Checked)
		{
			// true connects through bottom orifices, false connects the cells to the 1D nodes
			// directly.
			formMain.GetMeshBuilder().SyncJunctions(true);
		}
		else
		{
			formMain.GetMeshBuilder().SyncJunctions(false);
		}
		Close();
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		Close();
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
		lblTitle = new Label();
		btnOK = new NButton();
		btnCancel = new NButton();
		optOrifices = new NRadioButton();
		optDirect = new NRadioButton();
		SuspendLayout();
		lblTitle.AutoSize = true;
		lblTitle.Location = new System.Drawing.Point(31, 18);
		lblTitle.Name = "lbl";
		lblTitle.Size = new System.Drawing.Size(93, 13);
		lblTitle.TabIndex = 43;
		lblTitle.Text = "Connect 1D to 2D";
		((Control)btnOK).Location = new System.Drawing.Point(152, 100);
		((Control)btnOK).Name = "btnOK";
		((Control)btnOK).Size = new System.Drawing.Size(75, 23);
		((Control)btnOK).TabIndex = 8;
		((Control)btnOK).Text = "OK";
		((ButtonBase)btnOK).UseVisualStyleBackColor = false;
		btnCancel.DialogResult = DialogResult.Cancel;
		((Control)btnCancel).Location = new System.Drawing.Point(233, 100);
		((Control)btnCancel).Name = "btnCancel";
		((Control)btnCancel).Size = new System.Drawing.Size(75, 23);
		((Control)btnCancel).TabIndex = 9;
		((Control)btnCancel).Text = "Cancel";
		((ButtonBase)btnCancel).UseVisualStyleBackColor = false;
		optOrifices.ButtonProperties.BorderOffset = 2;
		((Control)optOrifices).Location = new System.Drawing.Point(53, 45);
		((Control)optOrifices).Name = "optOrifices";
		((Control)optOrifices).Size = new System.Drawing.Size(183, 17);
		((Control)optOrifices).TabIndex = 1;
		((Control)optOrifices).Text = "Use Bottom Orifices";
		optDirect.ButtonProperties.BorderOffset = 2;
		((Control)optDirect).Location = new System.Drawing.Point(53, 68);
		((Control)optDirect).Name = "optDirect";
		((Control)optDirect).Size = new System.Drawing.Size(183, 17);
		((Control)optDirect).TabIndex = 2;
		((Control)optDirect).Text = "Connect to 1D nodes directly";
		base.AcceptButton = btnOK;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.CancelButton = btnCancel;
		base.ClientSize = new System.Drawing.Size(323, 134);
		base.Controls.Add(optDirect);
		base.Controls.Add(optOrifices);
		base.Controls.Add(lblTitle);
		base.Controls.Add(btnOK);
		base.Controls.Add(btnCancel);
		base.FormBorderStyle = FormBorderStyle.Fixed3D;
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = "FormConnectTo2D";
		base.ShowIcon = false;
		base.ShowInTaskbar = false;
		base.StartPosition = FormStartPosition.CenterScreen;
		ResumeLayout(false);
		PerformLayout();
	}
}
