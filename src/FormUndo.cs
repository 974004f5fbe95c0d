/*
 * Dialog that lets the user roll the project back to one of three restore points: the
 * session-start file, the last autosave or the older autosave. The constructor localizes the
 * labels. Load enables only the options whose files exist and adds each file's age to its label.
 * The Revert click asks for confirmation and records SelectedSource. FormClosing turns the
 * confirmation flag into the DialogResult. Callers should read SelectedSource only after an OK
 * result.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Utility;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

public class FormUndo : Form
{
	public enum RevertSource
	{
		LastAutoSave,
		OlderAutoSave,
		SessionStart
	}

	/// <summary>
	/// Set only by btnRevert_Click, and only for a confirmed choice. It is meaningful only when
	/// DialogResult is OK.
	/// </summary>
	internal RevertSource SelectedSource;

	/// <summary>
	/// Read in FormClosing to choose OK or Cancel. It stays true only after the user confirms a
	/// revert.
	/// </summary>
	private bool revertConfirmed;

	private FormMain formMain;

	private IContainer components;

	private NButton btnCancel;

	private NButton btnRevert;

	private Label lblTitle;

	private NRadioButton optStart;

	private NRadioButton optLastAutoSave;

	private Label lblNotes;

	private NRadioButton optOlderAutoSave;

	/// <summary>
	/// Format strings loaded once per dialog. Each takes a single count, in minutes or in seconds.
	/// </summary>
	private readonly string minutesAgoFormat = Localizer2.GetLocalizedString("1661");

	private readonly string secondsAgoFormat = Localizer2.GetLocalizedString("1662");

	public FormUndo(FormMain mainForm)
	{
		Owner = mainForm;
		formMain = mainForm;
		revertConfirmed = false;
		InitializeComponent();
		btnCancel.Text = Localizer2.GetLocalizedString("32");
		btnRevert.Text = Localizer2.GetLocalizedString("593");
		lblTitle.Text = Localizer2.GetLocalizedString("1663");
		optStart.Text = Localizer2.GetLocalizedString("1664");
		optLastAutoSave.Text = Localizer2.GetLocalizedString("1665");
		optOlderAutoSave.Text = Localizer2.GetLocalizedString("1666");
		Text = Localizer2.GetLocalizedString("1667");
		FormMain.ApplyFormSettings(this);
	}

	private void FormUndo_Load(object sender, EventArgs e)
	{
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		// This is the default only when no last autosave exists. That option is checked further
		// down if its file is found.
		optStart.Checked = true;
		string text;
		if (formMain.IsProjectSaved2)
		{
			text = Localizer2.GetLocalizedString("1668");
		}
		else
		{
			text = Localizer2.GetLocalizedString("1669");
		}
		lblNotes.Text = string.Format(Localizer2.GetLocalizedString("1670"), text);
		// One shared "now" means all three ages are measured from the same instant.
		DateTime now = DateTime.Now;
		bool flag = false;
		if (File.Exists(formMain.ProjectFiles.GetSessionStartFile()))
		{
			FileInfo fileInfo = new FileInfo(formMain.ProjectFiles.GetSessionStartFile());
			DateTime lastWriteTime = fileInfo.LastWriteTime;
			flag = true;
			TimeSpan timeSpan = now - lastWriteTime;
			// The cast truncates, and a zero result falls back to seconds. For example, 90 s gives
			// TotalMinutes 1.5, which becomes 1 and uses the minutes format, while 45 s gives 0
			// minutes and uses the seconds format with 45.
			int num = (int)timeSpan.TotalMinutes;
			if (formMain.IsProjectSaved2)
			{
				optStart.Text = Localizer2.GetLocalizedString("1671");
			}
			else
			{
				optStart.Text = Localizer2.GetLocalizedString("1664");
			}
			if (num > 0)
			{
				NRadioButton nRadioButton = optStart;
				nRadioButton.Text = nRadioButton.Text + " " + string.Format(minutesAgoFormat, num);
			}
			else
			{
				int num2 = (int)timeSpan.TotalSeconds;
				NRadioButton nRadioButton2 = optStart;
				nRadioButton2.Text = nRadioButton2.Text + " " + string.Format(secondsAgoFormat, num2);
			}
			// The timestamp is kept in Tag for the confirmation text. btnRevert_Click casts the
			// autosave Tags to DateTime, so each Tag must be set whenever its option is enabled.
			optStart.Tag = lastWriteTime;
		}
		else
		{
			// A missing file disables its option. btnRevert_Click checks Enabled before using any
			// option.
			optStart.Enabled = false;
		}
		optLastAutoSave.Checked = false;
		if (File.Exists(formMain.ProjectFiles.LastAutoSaveFile))
		{
			FileInfo fileInfo2 = new FileInfo(formMain.ProjectFiles.LastAutoSaveFile);
			DateTime lastWriteTime = fileInfo2.LastWriteTime;
			flag = true;
			optLastAutoSave.Checked = true;
			TimeSpan timeSpan = now - lastWriteTime;
			int num3 = (int)timeSpan.TotalMinutes;
			if (num3 > 0)
			{
				NRadioButton nRadioButton3 = optLastAutoSave;
				nRadioButton3.Text = nRadioButton3.Text + " " + string.Format(minutesAgoFormat, num3);
			}
			else
			{
				int num4 = (int)timeSpan.TotalSeconds;
				NRadioButton nRadioButton4 = optLastAutoSave;
				nRadioButton4.Text = nRadioButton4.Text + " " + string.Format(secondsAgoFormat, num4);
			}
			optLastAutoSave.Tag = lastWriteTime;
		}
		else
		{
			optLastAutoSave.Enabled = false;
		}
		if (File.Exists(formMain.ProjectFiles.OlderAutoSaveFile))
		{
			FileInfo fileInfo3 = new FileInfo(formMain.ProjectFiles.OlderAutoSaveFile);
			DateTime lastWriteTime = fileInfo3.LastWriteTime;
			flag = true;
			TimeSpan timeSpan = now - lastWriteTime;
			int num5 = (int)timeSpan.TotalMinutes;
			if (num5 > 0)
			{
				NRadioButton nRadioButton5 = optOlderAutoSave;
				nRadioButton5.Text = nRadioButton5.Text + " " + string.Format(minutesAgoFormat, num5);
			}
			else
			{
				int num6 = (int)timeSpan.TotalSeconds;
				NRadioButton nRadioButton6 = optOlderAutoSave;
				nRadioButton6.Text = nRadioButton6.Text + " " + string.Format(secondsAgoFormat, num6);
			}
			optOlderAutoSave.Tag = lastWriteTime;
		}
		else
		{
			optOlderAutoSave.Enabled = false;
		}
		// flag is true when at least one of the three files exists. Otherwise the user is told and
		// the dialog closes.
		if (!flag)
		{
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("1672"), MessageBoxIcon.Hand);
			Close();
		}
		AppHelpers.ResizeCheckAndRadioButtons(this);
		// If the notes label plus a 40 px margin is wider than the form, the form is widened and
		// the two buttons are recentred with a 6 px gap. For example, with client width 400 and 75
		// px buttons, Revert moves to (400-75-75-6)/2=122 and Cancel to 122+75+6=203.
		int num7 = lblNotes.Location.X + lblNotes.Width + 40;
		if (num7 > base.Width)
		{
			base.Width = num7;
			num7 = (base.ClientSize.Width - btnCancel.Width - btnRevert.Width - 6) / 2;
			btnRevert.Location = new Point(num7, btnRevert.Location.Y);
			num7 += btnRevert.Width + 6;
			btnCancel.Location = new Point(num7, btnCancel.Location.Y);
		}
	}

	/// <summary>
	/// Closing by the title-bar button, Esc or Cancel all give Cancel unless a revert was
	/// confirmed.
	/// </summary>
	private void FormUndo_FormClosing(object sender, FormClosingEventArgs e)
	{
		if (revertConfirmed)
		{
			DialogResult = DialogResult.OK;
		}
		else
		{
			DialogResult = DialogResult.Cancel;
		}
	}

	private void btnRevert_Click(object sender, EventArgs e)
	{
		// The flag is set up front and cleared on every path that declines or finds nothing
		// selected. The autosave options are tested before session start, and each must be both
		// enabled and checked.
		revertConfirmed = true;
		string text;
		string text2;
		string text3;
		if (formMain.IsProjectSaved2)
		{
			text2 = Localizer2.GetLocalizedString("1673");
			text3 = Localizer2.GetLocalizedString("1674");
		}
		else
		{
			text2 = Localizer2.GetLocalizedString("1675");
			text3 = Localizer2.GetLocalizedString("1676");
		}
		text = Localizer2.GetLocalizedString("1677");
		string text4 = Localizer2.GetLocalizedString("1678");
		DateTime dateTime;
		string text6;
		int num;
		if (optLastAutoSave.Enabled && optLastAutoSave.Checked)
		{
			SelectedSource = RevertSource.LastAutoSave;
			dateTime = (DateTime)optLastAutoSave.Tag;
			string text5 = optLastAutoSave.Text;
			// If " (" occurs after the first character, only the label text from there on is
			// appended to the message. Otherwise the whole label is appended.
			num = text5.IndexOf(" (");
			if (num > 0)
			{
				text5 = text5.Substring(num);
			}
			// The message template is formatted with the timestamp from the option's Tag.
			text4 = string.Format(text4, dateTime) + text5 + ".\r\n\r\n" + Localizer2.GetLocalizedString("1679");
			FormMessage formMessage = new FormMessage(text4, text, MessageButtons.YesCancel, MessageBoxIcon.Question);
			formMessage.SetYesText(Localizer2.GetLocalizedString("593"));
			formMessage.ShowDialog();
			// The answer is read from the static FormMessage.LastResult after ShowDialog returns
			// and before the message form is disposed.
			DlgResult result = FormMessage.LastResult;
			formMessage.Dispose();
			if (result == DlgResult.Cancel)
			{
				revertConfirmed = false;
				return;
			}
		}
		else if (optOlderAutoSave.Enabled && optOlderAutoSave.Checked)
		{
			SelectedSource = RevertSource.OlderAutoSave;
			dateTime = (DateTime)optOlderAutoSave.Tag;
			string text7 = optOlderAutoSave.Text;
			num = text7.IndexOf(" (");
			if (num > 0)
			{
				text7 = text7.Substring(num);
			}
			text4 = string.Format(text4, dateTime) + text7 + ".\r\n\r\n" + Localizer2.GetLocalizedString("1679");
			FormMessage formMessage2 = new FormMessage(text4, text, MessageButtons.YesCancel, MessageBoxIcon.Question);
			formMessage2.SetYesText(Localizer2.GetLocalizedString("593"));
			formMessage2.ShowDialog();
			DlgResult result = FormMessage.LastResult;
			formMessage2.Dispose();
			if (result == DlgResult.Cancel)
			{
				revertConfirmed = false;
				return;
			}
		}
		else
		{
			// With no usable option selected, nothing happens and the dialog stays open.
			if (!optStart.Enabled || !optStart.Checked)
			{
				revertConfirmed = false;
				return;
			}
			SelectedSource = RevertSource.SessionStart;
			text6 = optStart.Text;
			num = text6.IndexOf(" (");
			if (num > 0)
			{
				text6 = text6.Substring(num);
			}
			// Session start uses its own title and message pair, chosen by IsProjectSaved2, and no
			// timestamp is formatted into it.
			text3 = text3 + text6 + ".\r\n\r\n" + Localizer2.GetLocalizedString("1679");
			FormMessage formMessage3 = new FormMessage(text3, text2, MessageButtons.YesCancel, MessageBoxIcon.Question);
			formMessage3.SetYesText(Localizer2.GetLocalizedString("593"));
			formMessage3.ShowDialog();
			DlgResult result = FormMessage.LastResult;
			formMessage3.Dispose();
			if (result == DlgResult.Cancel)
			{
				revertConfirmed = false;
				return;
			}
		}
		// Close raises FormClosing, which turns the set flag into DialogResult.OK.
		Close();
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		revertConfirmed = false;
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

	/// <summary>
	/// Designer layout. This is also where Load and FormClosing are wired, and where Revert and
	/// Cancel become the Accept and Cancel buttons.
	/// </summary>
	private void InitializeComponent()
	{
		btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		btnRevert = new Nevron.UI.WinForm.Controls.NButton();
		lblTitle = new System.Windows.Forms.Label();
		optStart = new Nevron.UI.WinForm.Controls.NRadioButton();
		optLastAutoSave = new Nevron.UI.WinForm.Controls.NRadioButton();
		lblNotes = new System.Windows.Forms.Label();
		optOlderAutoSave = new Nevron.UI.WinForm.Controls.NRadioButton();
		SuspendLayout();
		btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		btnCancel.Location = new System.Drawing.Point(195, 174);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new System.Drawing.Size(75, 23);
		btnCancel.TabIndex = 5;
		btnCancel.Text = "Cancel";
		btnCancel.Click += new System.EventHandler(btnCancel_Click);
		btnRevert.Location = new System.Drawing.Point(114, 174);
		btnRevert.Name = "btnRevert";
		btnRevert.Size = new System.Drawing.Size(75, 23);
		btnRevert.TabIndex = 4;
		btnRevert.Text = "Revert";
		btnRevert.Click += new System.EventHandler(btnRevert_Click);
		lblTitle.AutoSize = true;
		lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
		lblTitle.Location = new System.Drawing.Point(25, 19);
		lblTitle.Name = "lblTitle";
		lblTitle.Size = new System.Drawing.Size(228, 13);
		lblTitle.TabIndex = 26;
		lblTitle.Text = "Roll back to auto-save/start of session";
		optStart.ButtonProperties.BorderOffset = 2;
		optStart.Location = new System.Drawing.Point(69, 145);
		optStart.Name = "optStart";
		optStart.Size = new System.Drawing.Size(284, 17);
		optStart.TabIndex = 3;
		optStart.Text = "Revert to start of session";
		optLastAutoSave.ButtonProperties.BorderOffset = 2;
		optLastAutoSave.Checked = true;
		optLastAutoSave.Location = new System.Drawing.Point(69, 99);
		optLastAutoSave.Name = "optLastAutoSave";
		optLastAutoSave.Size = new System.Drawing.Size(284, 17);
		optLastAutoSave.TabIndex = 1;
		optLastAutoSave.TabStop = true;
		optLastAutoSave.Text = "Revert to last autosave";
		lblNotes.AutoSize = true;
		lblNotes.Location = new System.Drawing.Point(25, 39);
		lblNotes.Name = "lblNotes";
		lblNotes.Size = new System.Drawing.Size(65, 13);
		lblNotes.TabIndex = 29;
		lblNotes.Text = "place holder";
		optOlderAutoSave.ButtonProperties.BorderOffset = 2;
		optOlderAutoSave.Location = new System.Drawing.Point(69, 122);
		optOlderAutoSave.Name = "optOlderAutoSave";
		optOlderAutoSave.Size = new System.Drawing.Size(284, 17);
		optOlderAutoSave.TabIndex = 2;
		optOlderAutoSave.Text = "Revert to older autosave";
		base.AcceptButton = btnRevert;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.CancelButton = btnCancel;
		base.ClientSize = new System.Drawing.Size(385, 209);
		base.Controls.Add(optOlderAutoSave);
		base.Controls.Add(lblNotes);
		base.Controls.Add(btnCancel);
		base.Controls.Add(btnRevert);
		base.Controls.Add(lblTitle);
		base.Controls.Add(optStart);
		base.Controls.Add(optLastAutoSave);
		base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = "FormUndo";
		base.ShowIcon = false;
		base.ShowInTaskbar = false;
		base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		Text = "Undo Edit";
		base.Load += new System.EventHandler(FormUndo_Load);
		base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(FormUndo_FormClosing);
		ResumeLayout(false);
		PerformLayout();
	}
}
