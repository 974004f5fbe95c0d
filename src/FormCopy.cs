/*
 * A popup for the profile view that edits its main and sub titles and its file path and file date
 * flags, and copies the rendered profile to the clipboard. On load it fills both title lists from
 * the active project's profiles and shows the current values. While that runs, isLoading blocks
 * ApplySettings, and the TextChanged handlers are attached only afterwards. After load, each title
 * or checkbox change writes every setting back to the view, saves the two flags to the registry
 * and repaints the panel. Copy renders the panel at its on-screen size. btnCopyPPT renders a fixed
 * 2700x1950 canvas and first tries to place a 300 dpi device-independent bitmap on the clipboard.
 */
using System;
using System.Text;
using PCSWMM;
using System.Windows.Forms;
using System.IO;

public class FormCopy : MyPopup
{
	/// <summary>
	/// The view whose flags and current profile this popup edits and whose panel it paints. It is
	/// set once by the constructor.
	/// </summary>
	private ProfileView profileView;

	/// <summary>
	/// True while FormCopy_Load fills the controls. Setting Checked there raises CheckedChanged,
	/// and this flag keeps ApplySettings from acting on those events.
	/// </summary>
	private bool isLoading;

	private System.ComponentModel.IContainer components;

	private Nevron.UI.WinForm.Controls.NButton btnCopy;

	private System.Windows.Forms.Label label1;

	private System.Windows.Forms.Label label2;

	private Nevron.UI.WinForm.Controls.NCheckBox chkFileDate;

	private Nevron.UI.WinForm.Controls.NCheckBox chkFileName;

	private ComboBoxWithDefaultText cmbMainTitle;

	private ComboBoxWithDefaultText cmbSubTitle;

	private Nevron.UI.WinForm.Controls.NButton btnClose;

	private Nevron.UI.WinForm.Controls.NButton btnCopyPPT;

	public FormCopy(ProfileView view)
	{
		this.HelpIndex = 191;
		this.profileView = view;
		// Must run before the text assignments below, because it creates the controls they set.
		this.InitializeComponent_1();


		this.btnCopy.Text = Localizer2.GetLocalizedString("451");
		this.label1.Text = Localizer2.GetLocalizedString("5903");
		this.label2.Text = Localizer2.GetLocalizedString("5904");
		this.chkFileDate.Text = Localizer2.GetLocalizedString("5172");
		this.chkFileName.Text = Localizer2.GetLocalizedString("5171");
		this.btnClose.Text = Localizer2.GetLocalizedString("168");
		this.Title = Localizer2.GetLocalizedString("5905");
		this.btnCopyPPT.Text = Localizer2.GetLocalizedString("9190");
		// The button needs its text width plus 12 px of padding. It is only widened, never shrunk.
		// When widened, it moves so it ends 6 px left of btnCopy: for btnCopy at X=234 and width
		// 120, X = 234-6-120 = 108.
		int width = AppHelpers.MeasureTextWidth(this.btnCopyPPT.Text, this.btnCopyPPT.Font) + 12;
		if (this.btnCopyPPT.Width < width)
		{
			this.btnCopyPPT.Width = width;
			this.btnCopyPPT.Location = new System.Drawing.Point(this.btnCopy.Location.X - 6 - width, this.btnCopy.Location.Y);
		}
		FormMain.ApplyButtonTheme(this);
		AppHelpers.ResizeCheckAndRadioButtons(this);
		// Together these handlers move focus on Tab in a fixed cycle: main title, sub title, file
		// path box, file date box, Copy, Close, then back to main title. None of them focus
		// btnCopyPPT.
		this.cmbMainTitle.EditControl.KeyDown += EditControl_KeyDown;
		this.cmbSubTitle.EditControl.KeyDown += EditControl_KeyDown;
		this.cmbMainTitle.EditControl.KeyPress += EditControl_KeyPress;
		this.cmbSubTitle.EditControl.KeyPress += EditControl_KeyPress;
		this.chkFileName.KeyDown += chkFileDate_KeyDown;
		this.chkFileDate.KeyDown += chkFileDate_KeyDown;
		this.btnCopy.KeyDown += btnClose_KeyDown;
		this.btnClose.KeyDown += btnClose_KeyDown;
		this.btnCopyPPT.Click += this.btnCopyPPT_Click;
		base.Load += FormCopy_Load;
	}

	/// <summary>
	/// Tab on Close wraps to the main title, and Tab on Copy goes to Close.
	/// </summary>
	private void btnClose_KeyDown(object sender, KeyEventArgs e)
	{
		if (e.KeyCode == Keys.Tab)
		{
			if (sender == this.btnClose)
			{
				this.cmbMainTitle.Focus();
			}
			else
			{
				this.btnClose.Focus();
			}
		}
	}

	/// <summary>
	/// Tab on the file path box goes to the file date box, and Tab on the file date box goes to
	/// Copy.
	/// </summary>
	private void chkFileDate_KeyDown(object sender, KeyEventArgs e)
	{
		if (e.KeyCode == Keys.Tab)
		{
			if (sender == this.chkFileName)
			{
				this.chkFileDate.Focus();
			}
			else
			{
				this.btnCopy.Focus();
			}
		}
	}

	private void EditControl_KeyPress(object sender, KeyPressEventArgs e)
	{
		// Enter in either title editor does what the Copy button does, which also closes the
		// popup.
		if (e.KeyChar == '\r')
		{
			this.btnCopy_Click(null, null);
		}
	}

	private void EditControl_KeyDown(object sender, KeyEventArgs e)
	{
		if (e.KeyCode == Keys.Tab)
		{
			if (sender == this.cmbMainTitle.EditControl)
			{
				this.cmbSubTitle.Focus();
			}
			else
			{
				this.chkFileName.Focus();
			}
		}
	}

	private void FormCopy_Load(object sender, EventArgs e)
	{
		try
		{
			this.profileView.GetSelectedProfileName();
			this.profileView.Rendering = true;
			this.isLoading = true;
			// Every non-empty title of every profile in the active project is added without
			// de-duplication. A title shared by three profiles appears three times.
			foreach (PCSWMM.User_Controls.TProfileFavorite profile in this.profileView.mainForm.GetActiveProject().Profiles.Values)
			{
				if (!string.IsNullOrEmpty(profile.Properties.MainTitle))
				{
					this.cmbMainTitle.Items.Add(profile.Properties.MainTitle);
				}
				if (!string.IsNullOrEmpty(profile.Properties.SubTitle))
				{
					this.cmbSubTitle.Items.Add(profile.Properties.SubTitle);
				}
			}
			// With no current profile, the null-conditional gives null, so the box receives null.
			this.cmbMainTitle.Text = this.profileView.GetCurrentProfile()?.method_8().MainTitle;
			this.cmbSubTitle.Text = this.profileView.GetCurrentProfile()?.method_8().SubTitle;
			// Only true is written, since the boxes start unchecked from the designer.
			if (this.profileView.IncludeFileDate)
			{
				this.chkFileDate.Checked = true;
			}
			if (this.profileView.IncludeFileName)
			{
				this.chkFileName.Checked = true;
			}
			// Attached after the texts are set, so the initial assignments do not call
			// ApplySettings.
			this.cmbMainTitle.EditControl.TextChanged += cmbMainTitle_TextChanged;
			this.cmbSubTitle.EditControl.TextChanged += cmbSubTitle_TextChanged;
			this.isLoading = false;
			Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
			this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
			AppHelpers.ResizeCheckAndRadioButtons(this);
			// Re-lays out and repaints the panel so it shows the loaded settings.
			this.profileView.ResetLayout();
			this.profileView.pnlProfile.Refresh();
		}
		catch (Exception xx)
		{
			// A failure is reported in a dialog and the popup stays open.
			AppHelpers.ShowErrorDialog(xx, null);
		}
	}

	private void chkFileName_CheckedChanged(object sender, EventArgs e)
	{
		this.ApplySettings();
	}

	private void chkFileDate_CheckedChanged(object sender, EventArgs e)
	{
		this.ApplySettings();
	}

	/// <summary>
	/// Pushes all four values on every change, no matter which control raised it. The panel then
	/// reflects the edit at once.
	/// </summary>
	private void ApplySettings()
	{
		if (!this.isLoading)
		{
			if (this.chkFileDate.Checked)
			{
				this.profileView.IncludeFileDate = true;
			}
			else
			{
				this.profileView.IncludeFileDate = false;
			}
			if (this.chkFileName.Checked)
			{
				this.profileView.IncludeFileName = true;
			}
			else
			{
				this.profileView.IncludeFileName = false;
			}
			// Without a current profile the titles are not stored, but the flags are still saved
			// and the panel still redrawn.
			PCSWMM.Profile.ProfileProperties profileProperties = this.profileView.GetCurrentProfile()?.method_8();
			if (profileProperties != null)
			{
				profileProperties.MainTitle = this.cmbMainTitle.Text;
				profileProperties.SubTitle = this.cmbSubTitle.Text;
			}
			// The flags go to the registry under Profile/General, and the titles do not.
			AppHelpers.WriteRegistryObject("Profile", "General", "IncludeFileName", this.profileView.IncludeFileName);
			AppHelpers.WriteRegistryObject("Profile", "General", "IncludeFileDate", this.profileView.IncludeFileDate);
			this.profileView.ResetLayout();
			this.profileView.pnlProfile.Refresh();
		}
	}

	private void cmbMainTitle_TextChanged(object sender, EventArgs e)
	{
		this.ApplySettings();
	}

	private void cmbSubTitle_TextChanged(object sender, EventArgs e)
	{
		this.ApplySettings();
	}

	private void btnCopy_Click(object sender, EventArgs e)
	{
		this.CopyPanelToClipboard();
	}

	internal void CopyPanelToClipboard()
	{
		Clipboard.Clear();
		// The bitmap matches the panel's pixel size. No new layout is computed, so PaintProfile
		// uses the layout already built for the on-screen panel.
		System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(this.profileView.pnlProfile.Width, this.profileView.pnlProfile.Height);
		System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap);
		graphics.Clear(this.profileView.pnlProfile.BackColor);
		this.profileView.PaintProfile(graphics, new System.Drawing.RectangleF(0f, 0f, bitmap.Width, bitmap.Height), false);
		Clipboard.SetImage(bitmap);
		graphics.Dispose();
		bitmap.Dispose();
		// The graphics and bitmap are already disposed here. The clipboard received its image
		// through SetImage before that.
		this.ClosePopup();
	}

	private void btnClose_Click(object sender, EventArgs e)
	{
		this.ClosePopup();
	}

	private void btnCopyPPT_Click(object sender, EventArgs e)
	{
		System.Drawing.Bitmap bitmap = null;
		try
		{
			Clipboard.Clear();
			// 2700x1950 pixels at the 300 dpi written below is 9 by 6.5 inches.
			bitmap = new System.Drawing.Bitmap(2700, 1950, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
			System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap);
			graphics.Clear(this.profileView.pnlProfile.BackColor);
			// Stays true only for the layout and paint below. The finally block clears it even
			// when rendering throws.
			this.profileView.isExporting = true;
			// Layout is recomputed for the export canvas before painting, unlike
			// CopyPanelToClipboard.
			this.profileView.LayoutProfile(graphics, new System.Drawing.RectangleF(0f, 0f, 2700f, 1950f), false);
			this.profileView.PaintProfile(graphics, new System.Drawing.RectangleF(0f, 0f, bitmap.Width, bitmap.Height), false);
			// If the DIB route fails for any reason, the plain clipboard image is used without any
			// resolution set.
			if (!this.SetClipboardImageWithDpi(bitmap, 300))
			{
				Clipboard.SetImage(bitmap);
			}
			graphics.Dispose();
			bitmap.Dispose();
			bitmap = null;
		}
		catch (Exception bx)
		{
			AppHelpers.ShowErrorDialog(bx, null);
		}
		finally
		{
			this.profileView.isExporting = false;
		}
		// Outside the try, so the popup closes after a failure too, once the error dialog is
		// shown.
		this.ClosePopup();
	}

	/// <summary>
	/// Returns true only when the native clipboard calls ran and the clipboard then reports an
	/// image. Every exception is swallowed and yields false.
	/// </summary>
	private bool SetClipboardImageWithDpi(System.Drawing.Bitmap bitmap, int dpi)
	{
		bool result = false;
		try
		{
			MemoryStream memoryStream = new MemoryStream();
			bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Bmp);
			byte[] bmpBytes = memoryStream.ToArray();
			memoryStream.Close();
			// Checks for the 'BM' signature and a 40-byte BITMAPINFOHEADER at offset 14. Any other
			// header leaves the clipboard alone and returns false.
			if (bmpBytes[0] == 66 && bmpBytes[1] == 77 && bmpBytes[14] == 40)
			{
				// Converts dots per inch to pixels per metre at 39.37 inches per metre: 300 dpi
				// gives 11811. BitConverter's little-endian bytes match the BMP layout on Windows.
				byte[] bytes = BitConverter.GetBytes((int)((double)dpi * 39.37));
				// Offsets 38 and 42 are the header's horizontal and vertical pixels-per-metre
				// fields, 24 and 28 bytes into the info header.
				Array.Copy(bytes, 0, bmpBytes, 38, 4);
				Array.Copy(bytes, 0, bmpBytes, 42, 4);
				if (NativeMethods.OpenClipboard(IntPtr.Zero))
				{
					// Copying from offset 14 drops the 14-byte file header, leaving the packed DIB
					// that the clipboard's DIB format (8) expects.
					IntPtr intPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(bmpBytes.Length - 14);
					System.Runtime.InteropServices.Marshal.Copy(bmpBytes, 14, intPtr, bmpBytes.Length - 14);
					bmpBytes = null;
					NativeMethods.EmptyClipboard();
					bool dataSet = NativeMethods.SetClipboardData(8u, intPtr) != IntPtr.Zero;
					NativeMethods.CloseClipboard();
					// On success the clipboard owns the memory, so it is freed only when
					// SetClipboardData fails.
					if (!dataSet)
					{
						System.Runtime.InteropServices.Marshal.FreeHGlobal(intPtr);
					}
					result = Clipboard.ContainsImage();
				}
			}
		}
		catch
		{
		}
		return result;
	}

	internal void FocusMainTitle()
	{
		// Focus goes to the main title combo when the popup becomes active.
		base.ActiveControl = this.cmbMainTitle;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Builds the controls at their designer positions. The English texts set here are replaced by
	/// localized strings in the constructor. The CheckedChanged handlers attached here are the ones
	/// that fire during load.
	/// </summary>
	private void InitializeComponent_1()
	{
		this.btnCopy = new Nevron.UI.WinForm.Controls.NButton();
		this.label1 = new System.Windows.Forms.Label();
		this.label2 = new System.Windows.Forms.Label();
		this.chkFileDate = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.chkFileName = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.cmbMainTitle = new ComboBoxWithDefaultText();
		this.cmbSubTitle = new ComboBoxWithDefaultText();
		this.btnClose = new Nevron.UI.WinForm.Controls.NButton();
		this.btnCopyPPT = new Nevron.UI.WinForm.Controls.NButton();
		base.SuspendLayout();
		this.btnCopy.Location = new System.Drawing.Point(234, 138);
		this.btnCopy.Name = "btnCopy";
		this.btnCopy.Size = new System.Drawing.Size(75, 23);
		this.btnCopy.TabIndex = 7;
		this.btnCopy.Text = "Copy";
		this.btnCopy.Click += new System.EventHandler(btnCopy_Click);
		this.label1.AutoSize = true;
		this.label1.Location = new System.Drawing.Point(3, 27);
		this.label1.Name = "label1";
		this.label1.Size = new System.Drawing.Size(52, 13);
		this.label1.TabIndex = 3;
		this.label1.Text = "Main title:";
		this.label2.AutoSize = true;
		this.label2.Location = new System.Drawing.Point(3, 67);
		this.label2.Name = "label2";
		this.label2.Size = new System.Drawing.Size(48, 13);
		this.label2.TabIndex = 4;
		this.label2.Text = "Sub title:";
		this.chkFileDate.ButtonProperties.BorderOffset = 2;
		this.chkFileDate.Location = new System.Drawing.Point(228, 115);
		this.chkFileDate.Name = "chkFileDate";
		this.chkFileDate.Size = new System.Drawing.Size(151, 17);
		this.chkFileDate.TabIndex = 4;
		this.chkFileDate.Text = "Include file date";
		this.chkFileDate.CheckedChanged += new System.EventHandler(chkFileDate_CheckedChanged);
		this.chkFileName.ButtonProperties.BorderOffset = 2;
		this.chkFileName.Location = new System.Drawing.Point(6, 115);
		this.chkFileName.Name = "chkFileName";
		this.chkFileName.Size = new System.Drawing.Size(157, 17);
		this.chkFileName.TabIndex = 3;
		this.chkFileName.Text = "Include file path";
		this.chkFileName.CheckedChanged += new System.EventHandler(chkFileName_CheckedChanged);
		this.cmbMainTitle.DefaultText = null;
		this.cmbMainTitle.Editable = true;
		this.cmbMainTitle.ListProperties.CheckBoxDataMember = "";
		this.cmbMainTitle.ListProperties.DataSource = null;
		this.cmbMainTitle.ListProperties.DisplayMember = "";
		this.cmbMainTitle.Location = new System.Drawing.Point(6, 43);
		this.cmbMainTitle.Name = "cmbMainTitle";
		this.cmbMainTitle.Size = new System.Drawing.Size(384, 21);
		this.cmbMainTitle.TabIndex = 1;
		this.cmbSubTitle.DefaultText = null;
		this.cmbSubTitle.Editable = true;
		this.cmbSubTitle.ListProperties.CheckBoxDataMember = "";
		this.cmbSubTitle.ListProperties.DataSource = null;
		this.cmbSubTitle.ListProperties.DisplayMember = "";
		this.cmbSubTitle.Location = new System.Drawing.Point(6, 83);
		this.cmbSubTitle.Name = "cmbSubTitle";
		this.cmbSubTitle.Size = new System.Drawing.Size(384, 21);
		this.cmbSubTitle.TabIndex = 2;
		// Marks Close as the cancel button as well as wiring its click to ClosePopup.
		this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btnClose.Location = new System.Drawing.Point(315, 138);
		this.btnClose.Name = "btnClose";
		this.btnClose.Size = new System.Drawing.Size(75, 23);
		this.btnClose.TabIndex = 8;
		this.btnClose.Text = "&Close";
		this.btnClose.UseVisualStyleBackColor = false;
		this.btnClose.Click += new System.EventHandler(btnClose_Click);
		this.btnCopyPPT.Location = new System.Drawing.Point(120, 138);
		this.btnCopyPPT.Name = "btnCopyPPT";
		this.btnCopyPPT.Size = new System.Drawing.Size(108, 23);
		this.btnCopyPPT.TabIndex = 6;
		this.btnCopyPPT.Text = "Copy";
		// Font-based scaling against a 6x13 base font rescales the layout for other system fonts.
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.Controls.Add(this.btnCopyPPT);
		base.Controls.Add(this.btnClose);
		base.Controls.Add(this.cmbSubTitle);
		base.Controls.Add(this.cmbMainTitle);
		base.Controls.Add(this.chkFileDate);
		base.Controls.Add(this.chkFileName);
		base.Controls.Add(this.btnCopy);
		base.Controls.Add(this.label1);
		base.Controls.Add(this.label2);
		base.Name = "FormCopy";
		base.Size = new System.Drawing.Size(399, 173);
		// Moving each control to index 0 in turn places all nine ahead of any other children. They
		// end up in the same order in which they were added.
		base.Controls.SetChildIndex(this.label2, 0);
		base.Controls.SetChildIndex(this.label1, 0);
		base.Controls.SetChildIndex(this.btnCopy, 0);
		base.Controls.SetChildIndex(this.chkFileName, 0);
		base.Controls.SetChildIndex(this.chkFileDate, 0);
		base.Controls.SetChildIndex(this.cmbMainTitle, 0);
		base.Controls.SetChildIndex(this.cmbSubTitle, 0);
		base.Controls.SetChildIndex(this.btnClose, 0);
		base.Controls.SetChildIndex(this.btnCopyPPT, 0);
		base.ResumeLayout(false);
		base.PerformLayout();
	}
}
