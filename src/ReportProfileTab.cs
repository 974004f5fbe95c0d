/*
 * A report options page where the user sets the pixel size of profile images, can turn on
 * thumbnails with their own size, and picks which saved profiles of the active project to include.
 * Show copies a ReportItem's settings into the controls and lists the project's profiles, checking
 * those the item names. Hide writes the controls back into that same item, so Show must run first.
 * IsVisible checks the sizes and reports the first failure through the FormReporting given to
 * Show.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Properties;

public class ReportProfileTab : UserControl, IReportHost
{
	private int pageIndex;

	private string title;

	private ReportItem reportItem;

	private FormMain formMain;

	private FormReporting formReporting;

	/// <summary>
	/// True only while Show sets the select-all box, so that box's CheckedChanged handler leaves
	/// alone the per-profile checks Show just loaded.
	/// </summary>
	private bool updatingSelection;

	private Label timeLabel;

	private IContainer components;

	private CaptionTextBox txtProfileHeight;

	private CaptionTextBox txtProfileWidth;

	private Label lblHeight;

	private Label lblWidth;

	private Label lblSize;

	private CaptionTextBox txtProfileHeightTH;

	private CaptionTextBox txtProfileWidthTH;

	private Label lblHeightTH;

	private Label lblWidthTH;

	private NCheckBox chkProfileThumbnail;

	private PictureBox picProfile;

	private Label lblProfile;

	private NCheckBox chkAllProfile;

	private ThemedListBox lstProfile;

	private Label lblList;

	public int PageIndex
	{
		get
		{
			return pageIndex;
		}
		private set
		{
			pageIndex = value;
		}
	}

	public string GetTitle()
	{
		return title;
	}

	private void SetTitle(string value)
	{
		title = value;
	}

	public ReportProfileTab(int pageIndex, string title)
	{
		SetTitle(title);
		PageIndex = pageIndex;
		InitializeComponent();
		formMain = AppContext.MainForm;
		if (!base.DesignMode)
		{
			LocalizeText();
			AttachEvents();
			lstProfile.ShowFocusRect = false;
			picProfile.BackColor = Color.Transparent;
			picProfile.BackgroundImage = Resources._32_Profile;
			picProfile.BackgroundImageLayout = ImageLayout.Center;
			AppHelpers.ResizeCheckAndRadioButtons(this);
		}
		// Called directly once so the thumbnail size fields start enabled or disabled to match the
		// checkbox, even in design mode; sender and e are not used.
		chkProfileThumbnail_CheckedChanged(null, null);
		// Hidden label over the list that Show displays when the project has no saved profiles.
		timeLabel = ReportGraphTab.CreateHiddenLabel(lstProfile);
	}

	private void LocalizeText()
	{
		((Control)chkAllProfile).Text = Localizer2.GetLocalizedString("13");
		lblProfile.Text = Localizer2.GetLocalizedString("6134");
		lblList.Text = Localizer2.GetLocalizedString("10038") + AppConstants.ColonSeparator();
		lblHeightTH.Text = lblHeight.Text = Localizer2.GetLocalizedString("3103") + AppConstants.ColonSeparator();
		lblWidthTH.Text = lblWidth.Text = Localizer2.GetLocalizedString("1159") + AppConstants.ColonSeparator();
		lblSize.Text = Localizer2.GetLocalizedString("4866");
		((Control)chkProfileThumbnail).Text = Localizer2.GetLocalizedString("6123") + AppConstants.ColonSeparator();
	}

	private void AttachEvents()
	{
		((Control)txtProfileHeight).KeyPress += AppHelpers.HandleIntegerKeyPress;
		((Control)txtProfileWidth).KeyPress += AppHelpers.HandleIntegerKeyPress;
		((Control)txtProfileHeightTH).KeyPress += AppHelpers.HandleIntegerKeyPress;
		((Control)txtProfileWidthTH).KeyPress += AppHelpers.HandleIntegerKeyPress;
		((CheckBox)chkProfileThumbnail).CheckedChanged += chkProfileThumbnail_CheckedChanged;
		((CheckBox)chkAllProfile).CheckedChanged += chkAllProfile_CheckedChanged;
	}

	private void chkProfileThumbnail_CheckedChanged(object sender, EventArgs e)
	{
		// The label and text box both follow the checkbox, so thumbnail sizes can be edited only
		// while thumbnails are on.
		lblHeightTH.Enabled = ((Control)txtProfileHeightTH).Enabled = ((CheckBox)chkProfileThumbnail).Checked;
		lblWidthTH.Enabled = ((Control)txtProfileWidthTH).Enabled = ((CheckBox)chkProfileThumbnail).Checked;
	}

	private void chkAllProfile_CheckedChanged(object sender, EventArgs e)
	{
		// Skipped during Show; otherwise checking select-all would check every profile, ignoring
		// the saved selection.
		if (!updatingSelection)
		{
			ListBoxExtensions.SetAllChecked(lstProfile, ((CheckBox)chkAllProfile).Checked);
		}
	}

	public void Show(ReportItem item, FormReporting form)
	{
		reportItem = item;
		formReporting = form;
		// When gclass1_0 is null the controls keep their previous values and the list is not
		// rebuilt.
		if (formMain.gclass1_0 != null)
		{
			((Control)txtProfileWidth).Text = item.ProfileWidth.ToString();
			((Control)txtProfileHeight).Text = item.ProfileHeight.ToString();
			((CheckBox)chkProfileThumbnail).Checked = item.ProfileThumbnail;
			((Control)txtProfileWidthTH).Text = item.ProfileThumbWidth.ToString();
			((Control)txtProfileHeightTH).Text = item.ProfileThumbHeight.ToString();
			lstProfile.Items.Clear();
			int checkedCount = 0;
			foreach (PCSWMM.User_Controls.TProfileFavorite profile in formMain.GetActiveProject().Profiles.Values)
			{
				lstProfile.Items.Add((object)profile.Name);
				// Names are matched by exact string. Example: ProfileNames ["A","C"] with project
				// profiles A, B, C checks A and C, giving checkedCount 2.
				for (int i = 0; i < item.ProfileNames.Count; i++)
				{
					if (item.ProfileNames[i] == profile.Name)
					{
						// The profile just added is always the last entry, so Count - 1 addresses
						// it.
						lstProfile.Items[((ListBox.ObjectCollection)lstProfile.Items).Count - 1].Checked = true;
						checkedCount++;
						break;
					}
				}
			}
			// Select-all ends up checked only if the list is non-empty and every entry is checked.
			// In the A, B, C example, 2 of 3 are checked, so it stays unchecked.
			updatingSelection = true;
			((CheckBox)chkAllProfile).Checked = checkedCount > 0 && checkedCount == ((ListBox.ObjectCollection)lstProfile.Items).Count;
			updatingSelection = false;
			if (((ListBox.ObjectCollection)lstProfile.Items).Count == 0)
			{
				ReportGraphTab.ShowCenteredLabel(lstProfile, timeLabel, Localizer2.GetLocalizedString("10039"));
			}
		}
	}

	public new void Hide()
	{
		// Sizes are stored as the integers ToIntOrZero returns. The text is not checked here;
		// IsVisible checks it.
		reportItem.ProfileWidth = AppHelpers.ToIntOrZero(((Control)txtProfileWidth).Text);
		reportItem.ProfileHeight = AppHelpers.ToIntOrZero(((Control)txtProfileHeight).Text);
		reportItem.ProfileThumbnail = ((CheckBox)chkProfileThumbnail).Checked;
		// With thumbnails off, the item keeps its earlier thumbnail sizes instead of clearing
		// them.
		if (reportItem.ProfileThumbnail)
		{
			reportItem.ProfileThumbWidth = AppHelpers.ToIntOrZero(((Control)txtProfileWidthTH).Text);
			reportItem.ProfileThumbHeight = AppHelpers.ToIntOrZero(((Control)txtProfileHeightTH).Text);
		}
		// The selection is rebuilt in list order from the checked entries only.
		reportItem.ProfileNames.Clear();
		for (int i = 0; i < ((ListBox.ObjectCollection)lstProfile.Items).Count; i++)
		{
			if (lstProfile.Items[i].Checked)
			{
				reportItem.ProfileNames.Add(lstProfile.Items[i].Text);
			}
		}
	}

	public bool IsVisible()
	{
		// Without gclass1_0 nothing is checked and the page always passes.
		if (formMain.gclass1_0 == null)
		{
			return true;
		}
		// The main size is checked before the thumbnail size; the first failure stops the check,
		// so only one error shows at a time.
		if (!ValidateSize())
		{
			return false;
		}
		if (!ValidateThumbnailSize())
		{
			return false;
		}
		return true;
	}

	private bool ValidateSize()
	{
		string message = Localizer2.GetLocalizedString("6161");
		int value = AppHelpers.ToIntOrZero(((Control)txtProfileWidth).Text);
		// Width and height must each be 300 to 2000 inclusive. Width 250 selects the width box and
		// fails. Width 800 with height 2500 selects the height box instead. Both cases use the
		// same message.
		if (value >= 300 && value <= 2000)
		{
			value = AppHelpers.ToIntOrZero(((Control)txtProfileHeight).Text);
			if (value >= 300 && value <= 2000)
			{
				return true;
			}
			((TextBoxBase)txtProfileHeight).SelectAll();
			// The tab's page index and the failing box go to the reporting form along with the
			// message.
			formReporting.ShowValidationError(message, PageIndex, txtProfileHeight);
			return false;
		}
		((TextBoxBase)txtProfileWidth).SelectAll();
		formReporting.ShowValidationError(message, PageIndex, txtProfileWidth);
		return false;
	}

	private bool ValidateThumbnailSize()
	{
		// Thumbnail sizes are checked only when thumbnails are on. Each needs at least 10, with no
		// upper limit, and the entered text is formatted into the message.
		if (((CheckBox)chkProfileThumbnail).Checked)
		{
			if (AppHelpers.ToIntOrZero(((Control)txtProfileWidthTH).Text) < 10)
			{
				((TextBoxBase)txtProfileWidthTH).SelectAll();
				formReporting.ShowValidationError(string.Format(Localizer2.GetLocalizedString("1923"), ((Control)txtProfileWidthTH).Text), PageIndex, txtProfileWidthTH);
				return false;
			}
			if (AppHelpers.ToIntOrZero(((Control)txtProfileHeightTH).Text) < 10)
			{
				((TextBoxBase)txtProfileHeightTH).SelectAll();
				formReporting.ShowValidationError(string.Format(Localizer2.GetLocalizedString("1922"), ((Control)txtProfileHeightTH).Text), PageIndex, txtProfileHeightTH);
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
	protected override void Dispose(bool disposing)
	{
		// Only the designer container is disposed here; base.Dispose releases the child controls.
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		this.txtProfileHeight = new CaptionTextBox();
		this.txtProfileWidth = new CaptionTextBox();
		this.lblHeight = new System.Windows.Forms.Label();
		this.lblWidth = new System.Windows.Forms.Label();
		this.lblSize = new System.Windows.Forms.Label();
		this.txtProfileHeightTH = new CaptionTextBox();
		this.txtProfileWidthTH = new CaptionTextBox();
		this.lblHeightTH = new System.Windows.Forms.Label();
		this.lblWidthTH = new System.Windows.Forms.Label();
		this.chkProfileThumbnail = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.picProfile = new System.Windows.Forms.PictureBox();
		this.lblProfile = new System.Windows.Forms.Label();
		this.chkAllProfile = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.lstProfile = new ThemedListBox();
		this.lblList = new System.Windows.Forms.Label();
		((System.ComponentModel.ISupportInitialize)(this.picProfile)).BeginInit();
		this.SuspendLayout();
		// txtProfileHeight
		this.txtProfileHeight.Caption = null;
		this.txtProfileHeight.SetPasteFilterEnabled(false);
		this.txtProfileHeight.Location = new System.Drawing.Point(226, 71);
		this.txtProfileHeight.Name = "txtProfileHeight";
		this.txtProfileHeight.Size = new System.Drawing.Size(70, 18);
		this.txtProfileHeight.TabIndex = 2;
		// txtProfileWidth
		this.txtProfileWidth.Caption = null;
		this.txtProfileWidth.SetPasteFilterEnabled(false);
		this.txtProfileWidth.Location = new System.Drawing.Point(58, 71);
		this.txtProfileWidth.Name = "txtProfileWidth";
		this.txtProfileWidth.Size = new System.Drawing.Size(70, 18);
		this.txtProfileWidth.TabIndex = 1;
		// lblHeight
		this.lblHeight.AutoSize = true;
		this.lblHeight.Location = new System.Drawing.Point(179, 73);
		this.lblHeight.Name = "lblHeight";
		this.lblHeight.Size = new System.Drawing.Size(41, 13);
		this.lblHeight.TabIndex = 45;
		this.lblHeight.Text = "Height:";
		// lblWidth
		this.lblWidth.AutoSize = true;
		this.lblWidth.Location = new System.Drawing.Point(14, 73);
		this.lblWidth.Name = "lblWidth";
		this.lblWidth.Size = new System.Drawing.Size(38, 13);
		this.lblWidth.TabIndex = 43;
		this.lblWidth.Text = "Width:";
		// lblSize
		this.lblSize.AutoSize = true;
		this.lblSize.Location = new System.Drawing.Point(14, 53);
		this.lblSize.Name = "lblSize";
		this.lblSize.Size = new System.Drawing.Size(27, 13);
		this.lblSize.TabIndex = 44;
		this.lblSize.Text = "Size";
		// txtProfileHeightTH
		this.txtProfileHeightTH.Caption = null;
		this.txtProfileHeightTH.SetPasteFilterEnabled(false);
		this.txtProfileHeightTH.Location = new System.Drawing.Point(226, 131);
		this.txtProfileHeightTH.Name = "txtProfileHeightTH";
		this.txtProfileHeightTH.Size = new System.Drawing.Size(70, 18);
		this.txtProfileHeightTH.TabIndex = 6;
		// txtProfileWidthTH
		this.txtProfileWidthTH.Caption = null;
		this.txtProfileWidthTH.SetPasteFilterEnabled(false);
		this.txtProfileWidthTH.Location = new System.Drawing.Point(58, 131);
		this.txtProfileWidthTH.Name = "txtProfileWidthTH";
		this.txtProfileWidthTH.Size = new System.Drawing.Size(70, 18);
		this.txtProfileWidthTH.TabIndex = 5;
		// lblHeightTH
		this.lblHeightTH.AutoSize = true;
		this.lblHeightTH.Location = new System.Drawing.Point(179, 133);
		this.lblHeightTH.Name = "lblHeightTH";
		this.lblHeightTH.Size = new System.Drawing.Size(41, 13);
		this.lblHeightTH.TabIndex = 51;
		this.lblHeightTH.Text = "Height:";
		// lblWidthTH
		this.lblWidthTH.AutoSize = true;
		this.lblWidthTH.Location = new System.Drawing.Point(14, 133);
		this.lblWidthTH.Name = "lblWidthTH";
		this.lblWidthTH.Size = new System.Drawing.Size(38, 13);
		this.lblWidthTH.TabIndex = 50;
		this.lblWidthTH.Text = "Width:";
		// chkProfileThumbnail
		this.chkProfileThumbnail.ButtonProperties.BorderOffset = 2;
		this.chkProfileThumbnail.Location = new System.Drawing.Point(18, 108);
		this.chkProfileThumbnail.Name = "chkProfileThumbnail";
		this.chkProfileThumbnail.Size = new System.Drawing.Size(203, 17);
		this.chkProfileThumbnail.TabIndex = 3;
		this.chkProfileThumbnail.Text = "Generate thumbnails";
		// picProfile
		this.picProfile.Location = new System.Drawing.Point(18, 12);
		this.picProfile.Name = "picProfile";
		this.picProfile.Size = new System.Drawing.Size(32, 32);
		this.picProfile.TabIndex = 53;
		this.picProfile.TabStop = false;
		// lblProfile
		this.lblProfile.AutoSize = true;
		this.lblProfile.BackColor = System.Drawing.Color.Transparent;
		this.lblProfile.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
		this.lblProfile.Location = new System.Drawing.Point(56, 20);
		this.lblProfile.Name = "lblProfile";
		this.lblProfile.Size = new System.Drawing.Size(175, 16);
		this.lblProfile.TabIndex = 52;
		this.lblProfile.Text = "Options for reporting profiles";
		// chkAllProfile
		this.chkAllProfile.ButtonProperties.BorderOffset = 2;
		this.chkAllProfile.Location = new System.Drawing.Point(16, 533);
		this.chkAllProfile.Name = "chkAllProfile";
		this.chkAllProfile.Size = new System.Drawing.Size(203, 17);
		this.chkAllProfile.TabIndex = 8;
		this.chkAllProfile.Text = "Select all";
		// lstProfile
		this.lstProfile.CheckBoxDataMember = "";
		this.lstProfile.CheckBoxes = true;
		this.lstProfile.IntegralHeight = false;
		this.lstProfile.Location = new System.Drawing.Point(18, 185);
		this.lstProfile.Name = "lstProfile";
		this.lstProfile.ShowFocusRect = true;
		this.lstProfile.Size = new System.Drawing.Size(593, 342);
		this.lstProfile.TabIndex = 7;
		// lblList
		this.lblList.AutoSize = true;
		this.lblList.Location = new System.Drawing.Point(14, 169);
		this.lblList.Name = "lblList";
		this.lblList.Size = new System.Drawing.Size(111, 13);
		this.lblList.TabIndex = 55;
		this.lblList.Text = "Choose saved profiles";
		// ReportProfileTab
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.Controls.Add(this.chkAllProfile);
		this.Controls.Add(this.lstProfile);
		this.Controls.Add(this.lblList);
		this.Controls.Add(this.picProfile);
		this.Controls.Add(this.lblProfile);
		this.Controls.Add(this.txtProfileHeightTH);
		this.Controls.Add(this.txtProfileWidthTH);
		this.Controls.Add(this.lblHeightTH);
		this.Controls.Add(this.lblWidthTH);
		this.Controls.Add(this.chkProfileThumbnail);
		this.Controls.Add(this.txtProfileHeight);
		this.Controls.Add(this.txtProfileWidth);
		this.Controls.Add(this.lblHeight);
		this.Controls.Add(this.lblWidth);
		this.Controls.Add(this.lblSize);
		this.Name = "ReportProfileTab";
		this.Size = new System.Drawing.Size(631, 558);
		((System.ComponentModel.ISupportInitialize)(this.picProfile)).EndInit();
		this.ResumeLayout(false);
		this.PerformLayout();

	}
}
