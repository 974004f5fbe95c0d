using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Shows a text: a report or log to read (readOnly), or a description to edit and hand back with
/// OK (GetEditorText/GetText). With showActionButton a report also gets an action button (caption SetActionCaption),
/// whose OK result the caller acts on, for example by saving the report.
/// </summary>
public class FormTextEditor : Form
{
	/// <summary>Shows the action button beside Close on a read-only text.</summary>
	public bool showActionButton;

	private readonly bool readOnly;

	private readonly TextBox txtText;

	private readonly Label lblHeading;

	private readonly Button btnOK;

	private readonly Button btnCancel;

	private readonly CheckBox chkOption;

	public FormTextEditor(Form owner, bool readOnly, string title)
	{
		this.readOnly = readOnly;
		Owner = owner;
		Text = title;
		lblHeading = new Label { Dock = DockStyle.Top, AutoSize = false, Height = 20, Visible = false, Padding = new Padding(6, 4, 6, 0) };
		txtText = new TextBox
		{
			Multiline = true,
			ScrollBars = ScrollBars.Both,
			WordWrap = false,
			AcceptsReturn = true,
			AcceptsTab = true,
			ReadOnly = readOnly,
			Font = new Font(FontFamily.GenericMonospace, 9f),
			Dock = DockStyle.Fill
		};
		Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 40 };
		btnOK = new Button { Text = "OK", Width = 75, DialogResult = DialogResult.OK, Anchor = AnchorStyles.Top | AnchorStyles.Right };
		btnCancel = new Button { Text = readOnly ? "Close" : "Cancel", Width = 75, DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Top | AnchorStyles.Right };
		btnOK.Location = new Point(buttons.Width - 168, 8);
		btnCancel.Location = new Point(buttons.Width - 87, 8);
		chkOption = new CheckBox { AutoSize = true, Location = new Point(8, 12), Visible = false };
		buttons.Controls.Add(chkOption);
		buttons.Controls.Add(btnOK);
		buttons.Controls.Add(btnCancel);
		Controls.Add(txtText);
		Controls.Add(lblHeading);
		Controls.Add(buttons);
		CancelButton = btnCancel;
		ClientSize = new Size(640, 480);
		MinimizeBox = false;
		ShowInTaskbar = false;
		StartPosition = FormStartPosition.CenterParent;
	}

	public bool IsEditable
	{
		get { return !txtText.ReadOnly; }
		set { txtText.ReadOnly = !value; }
	}

	public bool AllowEdit
	{
		get { return IsEditable; }
		set { IsEditable = value; }
	}

	public bool m_bEditable
	{
		get { return IsEditable; }
		set { IsEditable = value; }
	}

	/// <summary>Same as showActionButton: the action button (such as saving the report) is offered.</summary>
	public bool AllowSave
	{
		get { return showActionButton; }
		set { showActionButton = value; }
	}

	/// <summary>Shows a check box with this text under the text.</summary>
	public void SetOptionText(string text)
	{
		chkOption.Text = text;
		chkOption.Visible = true;
	}

	public void SetOptionChecked(bool value)
	{
		chkOption.Checked = value;
	}

	public bool IsOptionChecked()
	{
		return chkOption.Checked;
	}

	protected override void OnLoad(EventArgs e)
	{
		base.OnLoad(e);
		// A read-only text has only Close, unless the caller asked for the action button.
		btnOK.Visible = !readOnly || showActionButton;
		txtText.Select(0, 0);
	}

	public string GetEditorText()
	{
		return txtText.Text;
	}

	public string GetText()
	{
		return GetEditorText();
	}

	public void SetEditorText(string text)
	{
		txtText.Text = text;
	}

	public void SetText(string text)
	{
		SetEditorText(text);
	}

	/// <summary>Caption of the action button.</summary>
	public void SetActionCaption(string caption)
	{
		btnOK.Text = caption;
	}

	/// <summary>Heading shown above the text.</summary>
	public void SetHeading(string heading)
	{
		lblHeading.Text = heading;
		lblHeading.Visible = !string.IsNullOrEmpty(heading);
	}
}
