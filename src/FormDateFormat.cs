/*
 * Shows a dialog for building a three-part date format from pattern codes and a delimiter, with a
 * preview of the current date in that format. The caller sets firstPattern, secondPattern,
 * thirdPattern and selectedDelimiter before showing it. Load selects the matching list items. Each
 * selection handler then writes its public field back immediately and rebuilds the preview, so the
 * fields keep edits even after a cancel. Only a validated OK sets accepted, which FormClosing
 * turns into DialogResult.OK; every other close yields Cancel.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.Windows.Forms;

public partial class FormDateFormat
{

	/// <summary>
	/// Set only by btnOK_Click after all checks pass, and read by FormDateFormat_FormClosing.
	/// </summary>
	private bool accepted;
	private string[] patternCodes;
	private string[] patternDescriptions;
	/// <summary>
	/// One tooltip shared by all three pattern boxes; its text is assigned on mouse enter.
	/// </summary>
	private ToolTip patternToolTip;

	public string firstPattern;

	public string secondPattern;

	public string thirdPattern;

	public string selectedDelimiter;
	public FormDateFormat()
	{
		InitializeComponent();
		((Control)btnCancel).Text = Localizer2.GetLocalizedString("32");
		((Control)btnOK).Text = Localizer2.GetLocalizedString("66");
		lblExample.Text = Localizer2.GetLocalizedString("6807") + AppConstants.ColonSeparator();
		_Label1_1.Text = Localizer2.GetLocalizedString("929");
		Text = Localizer2.GetLocalizedString("4834");
		AppHelpers.ConfigureDialog(this, btnOK, btnCancel, new Action<Form>(FormMain.ShowFormHelp));
		FormClosing += FormDateFormat_FormClosing;
		Load += FormDateFormat_Load;
		((Control)btnCancel).Click += btnCancel_Click;
		((Control)btnOK).Click += btnOK_Click;
		lstDelimiter.SelectedIndexChanged += lstDelimiter_SelectedIndexChanged;
		FirstPatternBox.SelectedIndexChanged += FirstPatternBox_SelectedIndexChanged;
		SecondPatternBox.SelectedIndexChanged += SecondPatternBox_SelectedIndexChanged;
		ThirdPatternBox.SelectedIndexChanged += ThirdPatternBox_SelectedIndexChanged;
		patternToolTip = new ToolTip();
		((Control)FirstPatternBox).MouseEnter += PatternBox_MouseEnter;
		((Control)SecondPatternBox).MouseEnter += PatternBox_MouseEnter;
		((Control)ThirdPatternBox).MouseEnter += PatternBox_MouseEnter;
		// Nine matches the number of pattern codes added on Load.
		FirstPatternBox.DropDownItems = 9;
		SecondPatternBox.DropDownItems = 9;
		ThirdPatternBox.DropDownItems = 9;
	}

	private void FormDateFormat_Load(object sender, EventArgs e)
	{
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		// patternCodes and patternDescriptions are parallel: the description at index i belongs to
		// the code at index i, which PatternBox_MouseEnter relies on.
		patternCodes = new[] { "d", "dd", "M", "MM", "MMM", "MMMM", "y", "yy", "yyyy" };
		patternDescriptions = new[] { Localizer2.GetLocalizedString("4835"), Localizer2.GetLocalizedString("4836"), Localizer2.GetLocalizedString("4837"), Localizer2.GetLocalizedString("4838"), Localizer2.GetLocalizedString("4839"), Localizer2.GetLocalizedString("4840"), Localizer2.GetLocalizedString("4841"), Localizer2.GetLocalizedString("4842"), Localizer2.GetLocalizedString("4843") };
		// Item order must match GetSelectedDelimiter: 0 empty, 1 "/", 2 space, 3 "-". Items 0 and
		// 2 are localized labels, so IndexOf cannot find "" or " " directly, hence the fallback
		// branches below.
		string[] x = new[] { Localizer2.GetLocalizedString("202"), "/", Localizer2.GetLocalizedString("931"), "-" };
		lstDelimiter.AddItems(x);
		FirstPatternBox.AddItems(patternCodes);
		SecondPatternBox.AddItems(patternCodes);
		ThirdPatternBox.AddItems(patternCodes);
		// A selection fires the box's SelectedIndexChanged handler, which writes the field back
		// and refreshes the preview. A pattern not in the list leaves the box unselected but keeps
		// the field.
		if (FirstPatternBox.Items.IndexOf(firstPattern) >= 0)
		{
			FirstPatternBox.SelectMatchingItem(firstPattern);
		}
		if (SecondPatternBox.Items.IndexOf(secondPattern) >= 0)
		{
			SecondPatternBox.SelectMatchingItem(secondPattern);
		}
		if (ThirdPatternBox.Items.IndexOf(thirdPattern) >= 0)
		{
			ThirdPatternBox.SelectMatchingItem(thirdPattern);
		}
		// "-" is found at index 3. " " falls to index 2, and null or "" to index 0. Any other
		// unknown string, such as ".", selects index 1, and the change handler then maps it to
		// "/".
		if (lstDelimiter.Items.IndexOf(selectedDelimiter) >= 0)
		{
			lstDelimiter.SelectMatchingItem(selectedDelimiter);
		}
		else if (selectedDelimiter == " ")
		{
			lstDelimiter.SelectedIndex = 2;
		}
		else if (string.IsNullOrEmpty(selectedDelimiter))
		{
			lstDelimiter.SelectedIndex = 0;
		}
		else
		{
			lstDelimiter.SelectedIndex = 1;
		}
		lbl1.Text = selectedDelimiter;
		lbl2.Text = selectedDelimiter;
		UpdateExample();
	}

	private void FormDateFormat_FormClosing(object sender, FormClosingEventArgs e)
	{
		if (accepted)
		{
			DialogResult = DialogResult.OK;
		}
		else
		{
			DialogResult = DialogResult.Cancel;
		}
	}

	private void lstDelimiter_SelectedIndexChanged(object sender, EventArgs e)
	{
		selectedDelimiter = GetSelectedDelimiter();
		lbl1.Text = lbl2.Text = selectedDelimiter;
		UpdateExample();
	}

	private void UpdateExample()
	{
		// For "dd", "/", "MM", "/", "yyyy" this builds "dd/MM/yyyy", a two-digit day and month and
		// a four-digit year separated by slashes.
		string text = firstPattern + selectedDelimiter + secondPattern + selectedDelimiter + thirdPattern;
		DateTime now = DateTime.Now;
		lblExample.Text = Localizer2.GetLocalizedString("6807") + AppConstants.ColonSeparator() + now.ToString(text);
	}

	/// <summary>
	/// Maps the list index to the literal delimiter; no selection (-1) or any other index falls
	/// back to "/".
	/// </summary>
	private string GetSelectedDelimiter()
	{
		string result;
		if (lstDelimiter.SelectedIndex == 0)
		{
			result = "";
		}
		else if (lstDelimiter.SelectedIndex == 1)
		{
			result = "/";
		}
		else if (lstDelimiter.SelectedIndex == 2)
		{
			result = " ";
		}
		else if (lstDelimiter.SelectedIndex == 3)
		{
			result = "-";
		}
		else
		{
			result = "/";
		}
		return result;
	}

	private void ThirdPatternBox_SelectedIndexChanged(object sender, EventArgs e)
	{
		thirdPattern = ((Control)ThirdPatternBox).Text;
		UpdateExample();
	}

	private void SecondPatternBox_SelectedIndexChanged(object sender, EventArgs e)
	{
		secondPattern = ((Control)SecondPatternBox).Text;
		UpdateExample();
	}

	private void FirstPatternBox_SelectedIndexChanged(object sender, EventArgs e)
	{
		firstPattern = ((Control)FirstPatternBox).Text;
		UpdateExample();
	}

	/// <summary>
	/// Linear search for the box's text among the codes. With no match the method returns early and
	/// the box keeps whatever tooltip it had.
	/// </summary>
	private void PatternBox_MouseEnter(object sender, EventArgs e)
	{
		ComboBoxWithDefaultText c = (ComboBoxWithDefaultText)sender;
		string text = ((Control)c).Text;
		int num = 0;
		while (true)
		{
			if (num < patternCodes.Length)
			{
				if (patternCodes[num] == text)
				{
					break;
				}
				num++;
				continue;
			}
			return;
		}
		patternToolTip.SetToolTip(c, patternDescriptions[num]);
	}

	/// <summary>
	/// Compares first letters so no date part appears twice: "dd" in the first box and "d" in the
	/// second both start with 'd', so focus moves to the second box and the dialog stays open. Next
	/// it compares the second box with the third. Last, each text must exactly equal a known code.
	/// </summary>
	private void btnOK_Click(object sender, EventArgs e)
	{
		string text = ((Control)FirstPatternBox).Text;
		text = text.Substring(0, 1);
		if (((Control)SecondPatternBox).Text.StartsWith(text))
		{
			((Control)SecondPatternBox).Focus();
		}
		else if (((Control)ThirdPatternBox).Text.StartsWith(text))
		{
			((Control)ThirdPatternBox).Focus();
		}
		else
		{
			text = ((Control)SecondPatternBox).Text;
			text = text.Substring(0, 1);
			if (((Control)ThirdPatternBox).Text.StartsWith(text))
			{
				((Control)ThirdPatternBox).Focus();
			}
			else if (Array.IndexOf(patternCodes, ((Control)FirstPatternBox).Text) < 0)
			{
				((Control)FirstPatternBox).Focus();
			}
			else if (Array.IndexOf(patternCodes, ((Control)SecondPatternBox).Text) < 0)
			{
				((Control)SecondPatternBox).Focus();
			}
			else if (Array.IndexOf(patternCodes, ((Control)ThirdPatternBox).Text) < 0)
			{
				((Control)ThirdPatternBox).Focus();
			}
			else
			{
				// Reread from the list so the returned delimiter matches the current selection.
				selectedDelimiter = GetSelectedDelimiter();
				accepted = true;
				Close();
			}
		}
	}

	/// <summary>
	/// accepted stays false here, so FormClosing reports Cancel.
	/// </summary>
	private void btnCancel_Click(object sender, EventArgs e)
	{
		Close();
	}
}
