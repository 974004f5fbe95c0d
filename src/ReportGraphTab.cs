/*
 * A page of a reporting dialog that edits one ReportItem's graph size, optional thumbnail size and
 * the saved graphs to include. Show copies the item's values into the controls and fills the check
 * list from the main form's graph favorites. Hide writes the controls back into that same item,
 * and IsVisible checks the sizes and reports any failure through the owning FormReporting. Show
 * must therefore run before Hide or IsVisible, since they use the item and owner it stores.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

public class ReportGraphTab : System.Windows.Forms.UserControl, IReportHost
{
	/// <summary>
	/// Index passed to FormReporting.ShowValidationError together with the control that failed.
	/// </summary>
	private int pageIndex;

	private string title;

	private ReportItem reportItem;

	private FormMain formMain;

	private FormReporting formReporting;

	/// <summary>
	/// True only while Show sets the select-all box, so its handler does not overwrite the
	/// per-graph checks just loaded.
	/// </summary>
	private bool updatingSelectAll;

	/// <summary>
	/// Hidden label inside lstGraph, used to show a centered message when the list is empty.
	/// </summary>
	private System.Windows.Forms.Label timeLabel;

	private System.ComponentModel.IContainer components;

	private System.Windows.Forms.PictureBox picGraph;

	private System.Windows.Forms.Label lblGraph;

	private System.Windows.Forms.Label lblSize;

	private CaptionTextBox txtGraphHeight;

	private CaptionTextBox txtGraphWidth;

	private System.Windows.Forms.Label lblHeight;

	private System.Windows.Forms.Label lblWidth;

	private Nevron.UI.WinForm.Controls.NCheckBox chkGraphThumbnail;

	private CaptionTextBox txtGraphHeightTH;

	private CaptionTextBox txtGraphWidthTH;

	private System.Windows.Forms.Label lblHeightTH;

	private System.Windows.Forms.Label lblWidthTH;

	private System.Windows.Forms.Label lblList;

	private Nevron.UI.WinForm.Controls.NCheckBox chkAllGraph;

	private ThemedListBox lstGraph;

	public int GetPageIndex()
	{
		return pageIndex;
	}

	private void SetPageIndex(int value)
	{
		pageIndex = value;
	}

	public string GetTitle()
	{
		return title;
	}

	private void SetTitle(string value)
	{
		title = value;
	}

	public ReportGraphTab(int index, string caption)
	{
		SetTitle(caption);
		SetPageIndex(index);
		// Controls must exist before localizing, wiring events or styling them below.
		InitializeComponent();
		formMain = AppContext.MainForm;
		if (!base.DesignMode)
		{
			LocalizeText();
			AttachEvents();
			lstGraph.ShowFocusRect = false;
			picGraph.BackColor = System.Drawing.Color.Transparent;
			picGraph.BackgroundImage = PCSWMM.Properties.Resources._32_Graph;
			picGraph.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			AppHelpers.ResizeCheckAndRadioButtons(this);
		}
		// Called directly, outside the DesignMode check, so the thumbnail fields start enabled or
		// disabled to match the check box.
		chkGraphThumbnail_CheckedChanged(null, null);
		timeLabel = CreateHiddenLabel(lstGraph);
	}

	/// <summary>
	/// AutoSize lets the label's size follow its text, which ShowCenteredLabel relies on when
	/// centering.
	/// </summary>
	internal static System.Windows.Forms.Label CreateHiddenLabel(System.Windows.Forms.Control owner)
	{
		System.Windows.Forms.Label label = new System.Windows.Forms.Label();
		label.Text = string.Empty;
		label.Visible = false;
		label.AutoSize = true;
		label.BackColor = System.Drawing.Color.Transparent;
		owner.Controls.Add(label);
		return label;
	}

	/// <summary>
	/// Integer centering inside the owner: a 593x342 list and a 100x13 label give a location of
	/// (246, 164).
	/// </summary>
	internal static void ShowCenteredLabel(System.Windows.Forms.Control owner, System.Windows.Forms.Label label, string text)
	{
		label.Text = text;
		int left = (owner.Width - label.Width) / 2;
		int top = (owner.Height - label.Height) / 2;
		label.Location = new System.Drawing.Point(left, top);
		label.Visible = true;
		label.BringToFront();
	}

	private void LocalizeText()
	{
		lblList.Text = Localizer2.GetLocalizedString("10036") + AppConstants.ColonSeparator();
		((System.Windows.Forms.Control)chkAllGraph).Text = Localizer2.GetLocalizedString("13");
		lblSize.Text = Localizer2.GetLocalizedString("4866");
		lblHeight.Text = (lblHeightTH.Text = Localizer2.GetLocalizedString("3103") + AppConstants.ColonSeparator());
		lblWidth.Text = (lblWidthTH.Text = Localizer2.GetLocalizedString("1159") + AppConstants.ColonSeparator());
		((System.Windows.Forms.Control)chkGraphThumbnail).Text = Localizer2.GetLocalizedString("6123") + AppConstants.ColonSeparator();
		lblGraph.Text = Localizer2.GetLocalizedString("6132");
	}

	private void AttachEvents()
	{
		((System.Windows.Forms.Control)txtGraphHeight).KeyPress += AppHelpers.HandleIntegerKeyPress;
		((System.Windows.Forms.Control)txtGraphWidth).KeyPress += AppHelpers.HandleIntegerKeyPress;
		((System.Windows.Forms.Control)txtGraphHeightTH).KeyPress += AppHelpers.HandleIntegerKeyPress;
		((System.Windows.Forms.Control)txtGraphWidthTH).KeyPress += AppHelpers.HandleIntegerKeyPress;
		((System.Windows.Forms.CheckBox)chkGraphThumbnail).CheckedChanged += chkGraphThumbnail_CheckedChanged;
		((System.Windows.Forms.CheckBox)chkAllGraph).CheckedChanged += chkAllGraph_CheckedChanged;
	}

	/// <summary>
	/// Each thumbnail label and text box is enabled exactly when thumbnails are checked.
	/// </summary>
	private void chkGraphThumbnail_CheckedChanged(object sender, System.EventArgs e)
	{
		lblHeightTH.Enabled = ((System.Windows.Forms.Control)txtGraphHeightTH).Enabled = ((System.Windows.Forms.CheckBox)chkGraphThumbnail).Checked;
		lblWidthTH.Enabled = ((System.Windows.Forms.Control)txtGraphWidthTH).Enabled = ((System.Windows.Forms.CheckBox)chkGraphThumbnail).Checked;
	}

	private void chkAllGraph_CheckedChanged(object sender, System.EventArgs e)
	{
		if (!updatingSelectAll)
		{
			ListBoxExtensions.SetAllChecked(lstGraph, ((System.Windows.Forms.CheckBox)chkAllGraph).Checked);
		}
	}

	/// <summary>
	/// Stores the item and owner for later calls, then loads sizes, the thumbnail flag and the
	/// graph checks.
	/// </summary>
	public void Show(ReportItem item, FormReporting owner)
	{
		reportItem = item;
		formReporting = owner;
		((System.Windows.Forms.Control)txtGraphWidth).Text = item.GraphWidth.ToString();
		((System.Windows.Forms.Control)txtGraphHeight).Text = item.GraphHeight.ToString();
		((System.Windows.Forms.CheckBox)chkGraphThumbnail).Checked = item.GraphThumbnail;
		((System.Windows.Forms.Control)txtGraphWidthTH).Text = item.GraphThumbWidth.ToString();
		((System.Windows.Forms.Control)txtGraphHeightTH).Text = item.GraphThumbHeight.ToString();
		lstGraph.Items.Clear();
		int checkedCount = 0;
		// Each favorite name becomes one entry, checked if it appears in GraphNames. The break
		// counts a name once even if it is listed twice. Names missing from the favorites get no
		// entry, so Hide drops them.
		foreach (string key in formMain.GetGraphFavorites().Keys)
		{
			lstGraph.Items.Add(key);
			for (int i = 0; i < item.GraphNames.Count; i++)
			{
				if (key == item.GraphNames[i])
				{
					lstGraph.Items[lstGraph.Items.Count - 1].Checked = true;
					checkedCount++;
					break;
				}
			}
		}
		updatingSelectAll = true;
		((System.Windows.Forms.CheckBox)chkAllGraph).Checked = checkedCount > 0 && checkedCount == lstGraph.Items.Count;
		updatingSelectAll = false;
		if (lstGraph.Items.Count == 0)
		{
			ShowCenteredLabel(lstGraph, timeLabel, Localizer2.GetLocalizedString("10037"));
		}
	}

	/// <summary>
	/// Declared with new, so only calls made through this type reach it, and it does not hide the
	/// control. It writes the edited values back to the item stored by Show.
	/// </summary>
	public new void Hide()
	{
		reportItem.GraphWidth = AppHelpers.ToIntOrZero(((System.Windows.Forms.Control)txtGraphWidth).Text);
		reportItem.GraphHeight = AppHelpers.ToIntOrZero(((System.Windows.Forms.Control)txtGraphHeight).Text);
		reportItem.GraphThumbnail = ((System.Windows.Forms.CheckBox)chkGraphThumbnail).Checked;
		// When thumbnails are off, the item keeps its previous thumbnail sizes.
		if (reportItem.GraphThumbnail)
		{
			reportItem.GraphThumbWidth = AppHelpers.ToIntOrZero(((System.Windows.Forms.Control)txtGraphWidthTH).Text);
			reportItem.GraphThumbHeight = AppHelpers.ToIntOrZero(((System.Windows.Forms.Control)txtGraphHeightTH).Text);
		}
		// GraphNames is rebuilt from the checked entries in list order.
		reportItem.GraphNames.Clear();
		for (int i = 0; i < lstGraph.Items.Count; i++)
		{
			if (lstGraph.Items[i].Checked)
			{
				reportItem.GraphNames.Add(lstGraph.Items[i].Text);
			}
		}
	}

	/// <summary>
	/// The graph size is checked first, so at most one error is reported per call.
	/// </summary>
	public bool IsVisible()
	{
		if (!ValidateGraphSize())
		{
			return false;
		}
		if (!ValidateThumbnailSize())
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Width and then height must each lie in 200 to 2000 inclusive. A width of 150 fails on width;
	/// width 800 with height 2500 fails on height. The bad box's text is selected before reporting.
	/// </summary>
	private bool ValidateGraphSize()
	{
		string message = Localizer2.GetLocalizedString("6160");
		int size;
		if ((size = AppHelpers.ToIntOrZero(((System.Windows.Forms.Control)txtGraphWidth).Text)) >= 200 && size <= 2000)
		{
			if ((size = AppHelpers.ToIntOrZero(((System.Windows.Forms.Control)txtGraphHeight).Text)) >= 200 && size <= 2000)
			{
				return true;
			}
			((System.Windows.Forms.TextBoxBase)txtGraphHeight).SelectAll();
			formReporting.ShowValidationError(message, GetPageIndex(), txtGraphHeight);
			return false;
		}
		((System.Windows.Forms.TextBoxBase)txtGraphWidth).SelectAll();
		formReporting.ShowValidationError(message, GetPageIndex(), txtGraphWidth);
		return false;
	}

	/// <summary>
	/// Checked only with thumbnails on. Each side must be at least 10, with no upper limit, and the
	/// message includes the entered text.
	/// </summary>
	private bool ValidateThumbnailSize()
	{
		if (((System.Windows.Forms.CheckBox)chkGraphThumbnail).Checked)
		{
			if (AppHelpers.ToIntOrZero(((System.Windows.Forms.Control)txtGraphWidthTH).Text) < 10)
			{
				((System.Windows.Forms.TextBoxBase)txtGraphWidthTH).SelectAll();
				formReporting.ShowValidationError(string.Format(Localizer2.GetLocalizedString("1923"), ((System.Windows.Forms.Control)txtGraphWidthTH).Text), GetPageIndex(), txtGraphWidthTH);
				return false;
			}
			if (AppHelpers.ToIntOrZero(((System.Windows.Forms.Control)txtGraphHeightTH).Text) < 10)
			{
				((System.Windows.Forms.TextBoxBase)txtGraphHeightTH).SelectAll();
				formReporting.ShowValidationError(string.Format(Localizer2.GetLocalizedString("1922"), ((System.Windows.Forms.Control)txtGraphHeightTH).Text), GetPageIndex(), txtGraphHeightTH);
				return false;
			}
		}
		return true;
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
	/// Creates and places the child controls. Layout is suspended until all are added, and the
	/// picture box's init is bracketed by BeginInit and EndInit.
	/// </summary>
	private void InitializeComponent()
	{
		picGraph = new System.Windows.Forms.PictureBox();
		lblGraph = new System.Windows.Forms.Label();
		lblSize = new System.Windows.Forms.Label();
		txtGraphHeight = new CaptionTextBox();
		txtGraphWidth = new CaptionTextBox();
		lblHeight = new System.Windows.Forms.Label();
		lblWidth = new System.Windows.Forms.Label();
		chkGraphThumbnail = new Nevron.UI.WinForm.Controls.NCheckBox();
		txtGraphHeightTH = new CaptionTextBox();
		txtGraphWidthTH = new CaptionTextBox();
		lblHeightTH = new System.Windows.Forms.Label();
		lblWidthTH = new System.Windows.Forms.Label();
		lblList = new System.Windows.Forms.Label();
		chkAllGraph = new Nevron.UI.WinForm.Controls.NCheckBox();
		lstGraph = new ThemedListBox();
		((System.ComponentModel.ISupportInitialize)picGraph).BeginInit();
		SuspendLayout();
		picGraph.Location = new System.Drawing.Point(18, 12);
		picGraph.Name = "picGraph";
		picGraph.Size = new System.Drawing.Size(32, 32);
		picGraph.TabIndex = 42;
		picGraph.TabStop = false;
		lblGraph.AutoSize = true;
		lblGraph.BackColor = System.Drawing.Color.Transparent;
		lblGraph.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		lblGraph.Location = new System.Drawing.Point(56, 20);
		lblGraph.Name = "lblGraph";
		lblGraph.Size = new System.Drawing.Size(173, 16);
		lblGraph.TabIndex = 41;
		lblGraph.Text = "Options for reporting graphs";
		lblSize.AutoSize = true;
		lblSize.Location = new System.Drawing.Point(14, 53);
		lblSize.Name = "lblSize";
		lblSize.Size = new System.Drawing.Size(27, 13);
		lblSize.TabIndex = 45;
		lblSize.Text = "Size";
		txtGraphHeight.Caption = null;
		txtGraphHeight.SetPasteFilterEnabled(false);
		((System.Windows.Forms.Control)txtGraphHeight).Location = new System.Drawing.Point(226, 71);
		((System.Windows.Forms.Control)txtGraphHeight).Name = "txtGraphHeight";
		((System.Windows.Forms.Control)txtGraphHeight).Size = new System.Drawing.Size(70, 18);
		((System.Windows.Forms.Control)txtGraphHeight).TabIndex = 2;
		txtGraphWidth.Caption = null;
		txtGraphWidth.SetPasteFilterEnabled(false);
		((System.Windows.Forms.Control)txtGraphWidth).Location = new System.Drawing.Point(58, 71);
		((System.Windows.Forms.Control)txtGraphWidth).Name = "txtGraphWidth";
		((System.Windows.Forms.Control)txtGraphWidth).Size = new System.Drawing.Size(70, 18);
		((System.Windows.Forms.Control)txtGraphWidth).TabIndex = 1;
		lblHeight.AutoSize = true;
		lblHeight.Location = new System.Drawing.Point(179, 73);
		lblHeight.Name = "lblHeight";
		lblHeight.Size = new System.Drawing.Size(41, 13);
		lblHeight.TabIndex = 49;
		lblHeight.Text = "Height:";
		lblWidth.AutoSize = true;
		lblWidth.Location = new System.Drawing.Point(14, 73);
		lblWidth.Name = "lblWidth";
		lblWidth.Size = new System.Drawing.Size(38, 13);
		lblWidth.TabIndex = 48;
		lblWidth.Text = "Width:";
		chkGraphThumbnail.ButtonProperties.BorderOffset = 2;
		((System.Windows.Forms.Control)chkGraphThumbnail).Location = new System.Drawing.Point(18, 108);
		((System.Windows.Forms.Control)chkGraphThumbnail).Name = "chkGraphThumbnail";
		((System.Windows.Forms.Control)chkGraphThumbnail).Size = new System.Drawing.Size(203, 17);
		((System.Windows.Forms.Control)chkGraphThumbnail).TabIndex = 3;
		((System.Windows.Forms.Control)chkGraphThumbnail).Text = "Generate thumbnails";
		txtGraphHeightTH.Caption = null;
		txtGraphHeightTH.SetPasteFilterEnabled(false);
		((System.Windows.Forms.Control)txtGraphHeightTH).Location = new System.Drawing.Point(226, 131);
		((System.Windows.Forms.Control)txtGraphHeightTH).Name = "txtGraphHeightTH";
		((System.Windows.Forms.Control)txtGraphHeightTH).Size = new System.Drawing.Size(70, 18);
		((System.Windows.Forms.Control)txtGraphHeightTH).TabIndex = 6;
		txtGraphWidthTH.Caption = null;
		txtGraphWidthTH.SetPasteFilterEnabled(false);
		((System.Windows.Forms.Control)txtGraphWidthTH).Location = new System.Drawing.Point(58, 131);
		((System.Windows.Forms.Control)txtGraphWidthTH).Name = "txtGraphWidthTH";
		((System.Windows.Forms.Control)txtGraphWidthTH).Size = new System.Drawing.Size(70, 18);
		((System.Windows.Forms.Control)txtGraphWidthTH).TabIndex = 5;
		lblHeightTH.AutoSize = true;
		lblHeightTH.Location = new System.Drawing.Point(179, 133);
		lblHeightTH.Name = "lblHeightTH";
		lblHeightTH.Size = new System.Drawing.Size(41, 13);
		lblHeightTH.TabIndex = 57;
		lblHeightTH.Text = "Height:";
		lblWidthTH.AutoSize = true;
		lblWidthTH.Location = new System.Drawing.Point(14, 133);
		lblWidthTH.Name = "lblWidthTH";
		lblWidthTH.Size = new System.Drawing.Size(38, 13);
		lblWidthTH.TabIndex = 56;
		lblWidthTH.Text = "Width:";
		lblList.AutoSize = true;
		lblList.Location = new System.Drawing.Point(14, 169);
		lblList.Name = "lblList";
		lblList.Size = new System.Drawing.Size(110, 13);
		lblList.TabIndex = 58;
		lblList.Text = "Choose saved graphs";
		chkAllGraph.ButtonProperties.BorderOffset = 2;
		((System.Windows.Forms.Control)chkAllGraph).Location = new System.Drawing.Point(16, 533);
		((System.Windows.Forms.Control)chkAllGraph).Name = "chkAllGraph";
		((System.Windows.Forms.Control)chkAllGraph).Size = new System.Drawing.Size(203, 17);
		((System.Windows.Forms.Control)chkAllGraph).TabIndex = 8;
		((System.Windows.Forms.Control)chkAllGraph).Text = "Select all";
		lstGraph.CheckBoxDataMember = "";
		lstGraph.CheckBoxes = true;
		lstGraph.IntegralHeight = false;
		((System.Windows.Forms.Control)lstGraph).Location = new System.Drawing.Point(18, 185);
		((System.Windows.Forms.Control)lstGraph).Name = "lstGraph";
		lstGraph.ShowFocusRect = true;
		((System.Windows.Forms.Control)lstGraph).Size = new System.Drawing.Size(593, 342);
		((System.Windows.Forms.Control)lstGraph).TabIndex = 7;
		base.AutoScaleDimensions = new SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.Controls.Add(chkAllGraph);
		base.Controls.Add(lstGraph);
		base.Controls.Add(lblList);
		base.Controls.Add(txtGraphHeightTH);
		base.Controls.Add(txtGraphWidthTH);
		base.Controls.Add(lblHeightTH);
		base.Controls.Add(lblWidthTH);
		base.Controls.Add(chkGraphThumbnail);
		base.Controls.Add(txtGraphHeight);
		base.Controls.Add(txtGraphWidth);
		base.Controls.Add(lblHeight);
		base.Controls.Add(lblWidth);
		base.Controls.Add(lblSize);
		base.Controls.Add(picGraph);
		base.Controls.Add(lblGraph);
		base.Name = "ReportGraphTab";
		base.Size = new System.Drawing.Size(631, 558);
		((System.ComponentModel.ISupportInitialize)picGraph).EndInit();
		ResumeLayout(false);
		PerformLayout();
	}

	/// <summary>
	/// Explicit interface member returning the control's own Parent.
	/// </summary>
	System.Windows.Forms.Control IReportHost.Parent
	{
		get
		{
			return base.Parent;
		}
	}
}
