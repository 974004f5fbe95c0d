using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Editor of the simple control statements of an EPANET project, one statement a line (as
/// TProject2.GetSimpleControlsText gives them and SetSimpleControlsText takes them back). OK
/// accepts the text; textChanged tells whether it differs from the text loaded by LoadControlsText.
/// </summary>
public class FormSimpleControl : Form
{
	private readonly TextBox txtControls;

	private string loadedText = string.Empty;

	/// <summary>Whether the accepted text differs from the loaded one.</summary>
	internal bool textChanged;

	public FormSimpleControl()
	{
		Text = "Simple Controls";
		StartPosition = FormStartPosition.CenterParent;
		MinimizeBox = false;
		ShowInTaskbar = false;
		ClientSize = new Size(520, 360);
		txtControls = new TextBox
		{
			Multiline = true,
			AcceptsReturn = true,
			ScrollBars = ScrollBars.Both,
			WordWrap = false,
			Font = new Font(FontFamily.GenericMonospace, 9f),
			Location = new Point(8, 8),
			Size = new Size(504, 308),
			Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
		};
		Button btnOK = new Button { Text = Localizer2.GetLocalizedString("4"), DialogResult = DialogResult.OK, Location = new Point(356, 326), Width = 75, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
		Button btnCancel = new Button { Text = Localizer2.GetLocalizedString("3"), DialogResult = DialogResult.Cancel, Location = new Point(437, 326), Width = 75, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
		btnOK.Click += delegate
		{
			textChanged = !string.Equals(GetControlsText(), loadedText, StringComparison.Ordinal);
			CloseModeless();
		};
		btnCancel.Click += delegate
		{
			CloseModeless();
		};
		AcceptButton = null;
		CancelButton = btnCancel;
		Controls.AddRange(new Control[] { txtControls, btnOK, btnCancel });
	}

	/// <summary>
	/// Shown modeless (from the project panel), the form is closed by OK and Cancel themselves:
	/// their DialogResult closes only a modal form.
	/// </summary>
	private void CloseModeless()
	{
		if (!Modal)
		{
			Close();
		}
	}

	/// <summary>The edited statements.</summary>
	internal string GetControlsText()
	{
		return txtControls.Text;
	}

	/// <summary>Loads the statements to edit.</summary>
	internal void LoadControlsText(string text)
	{
		loadedText = text ?? string.Empty;
		txtControls.Text = loadedText;
		textChanged = false;
	}

	/// <summary>Puts an object's name (the selected shape's) at the caret, for the statement being written.</summary>
	internal void InsertObjectName(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return;
		}
		txtControls.SelectedText = name;
	}
}
