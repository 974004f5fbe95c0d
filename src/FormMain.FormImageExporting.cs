/*
 * Hosts an ExportOptions panel with Export and Cancel buttons. On load the panel reads its
 * settings from the owner form. Export validates and applies them, and only then sets the
 * confirmation flag and closes. The closing handler turns that flag into DialogResult OK, so every
 * other way of closing (Cancel, Escape or the title bar) reports Cancel.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

public class FormExportImage : HelpAwareForm
{
	private FormMain formMain;

	private bool exportConfirmed;

	private IContainer components;

	internal ExportOptions exportOptions;

	private NButton btnCancel;

	private NButton btnOK;

	public FormExportImage(FormMain owner)
	{
		HelpTopic = 29;
		InitializeComponent();
		formMain = owner;
		((Form)this).Owner = owner;
		// Starts false so that a close without a successful Export yields Cancel.
		exportConfirmed = false;
		((Form)this).FormClosing += new FormClosingEventHandler(FormExportImage_FormClosing);
		((Control)btnCancel).Text = Localizer2.GetLocalizedString("32");
		((Control)btnOK).Text = Localizer2.GetLocalizedString("165");
		((Form)this).Text = Localizer2.GetLocalizedString("173");
		((Control)btnOK).Click += btnOK_Click;
		((NButtonBase)btnOK).Renderer = (NUIRenderer)new ButtonThemeRenderer((NButtonBase)(object)btnOK);
		((NButtonBase)btnCancel).Renderer = (NUIRenderer)new ButtonThemeRenderer((NButtonBase)(object)btnCancel);
	}

	private void FormExportImage_Load(object sender, EventArgs e)
	{
		NUIManager.ApplyPalette((Control)(object)this);
		((Control)this).BackColor = NUIManager.Palette.Control;
		((Control)exportOptions).BackColor = NUIManager.Palette.Control;
		// Fills the panel from the owner form each time the form loads.
		exportOptions.LoadOptions(formMain);
	}

	private void FormExportImage_FormClosing(object sender, FormClosingEventArgs e)
	{
		// This replaces any DialogResult already set by a button, including btnCancel's.
		if (exportConfirmed)
		{
			((Form)this).DialogResult = DialogResult.OK;
		}
		else
		{
			((Form)this).DialogResult = DialogResult.Cancel;
		}
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		// If validation fails, nothing is applied and the dialog stays open.
		if (exportOptions.ValidateOptions())
		{
			exportOptions.ApplyOptions();
			exportConfirmed = true;
			((Form)this).Close();
		}
	}

	[DebuggerNonUserCode]
	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	[DebuggerStepThrough]
	private void InitializeComponent()
	{
		exportOptions = new ExportOptions();
		btnCancel = new NButton();
		btnOK = new NButton();
		((Control)this).SuspendLayout();
		((Control)exportOptions).BackColor = Color.FromArgb(230, 230, 230);
		((Control)exportOptions).ForeColor = Color.FromArgb(0, 0, 0);
		((Control)exportOptions).Location = new Point(10, 9);
		((Control)exportOptions).Name = "exportOptions";
		((Control)exportOptions).Size = new Size(273, 391);
		((Control)exportOptions).TabIndex = 0;
		((Button)btnCancel).DialogResult = DialogResult.Cancel;
		((Control)btnCancel).Location = new Point(282, 373);
		((Control)btnCancel).Name = "btnCancel";
		((Control)btnCancel).Size = new Size(75, 23);
		((Control)btnCancel).TabIndex = 2;
		((Control)btnCancel).Text = "Cancel";
		((Control)btnOK).Location = new Point(282, 344);
		((Control)btnOK).Name = "btnOK";
		((Control)btnOK).Size = new Size(75, 23);
		((Control)btnOK).TabIndex = 1;
		((Control)btnOK).Text = "Export";
		((Form)this).AcceptButton = (IButtonControl)btnOK;
		((Form)this).AutoScaleDimensions = new SizeF(6f, 13f);
		((Form)this).AutoScaleMode = AutoScaleMode.Font;
		((Form)this).CancelButton = (IButtonControl)btnCancel;
		((Form)this).ClientSize = new Size(369, 408);
		((Control)this).Controls.Add((Control)(object)btnOK);
		((Control)this).Controls.Add((Control)(object)btnCancel);
		((Control)this).Controls.Add((Control)(object)exportOptions);
		((Form)this).FormBorderStyle = FormBorderStyle.Fixed3D;
		((Form)this).MaximizeBox = false;
		((Form)this).MinimizeBox = false;
		((Control)this).Name = "FormExportImage";
		((Form)this).ShowIcon = false;
		((Form)this).ShowInTaskbar = false;
		((Form)this).StartPosition = FormStartPosition.CenterScreen;
		((Form)this).Load += new EventHandler(FormExportImage_Load);
		((Control)this).ResumeLayout(false);
	}
}
