using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Asked at start-up when the project files are opened by another program: Yes makes this program
/// their default again, No leaves them. "Do not ask again" stops the question (the "Ask Again"
/// setting that the caller reads).
/// </summary>
public class FormCheckDefault : Form
{
	private readonly CheckBox chkDontAsk;

	public FormCheckDefault(bool noExtension)
	{
		Text = Startup2.GetAppTitle();
		StartPosition = FormStartPosition.CenterScreen;
		FormBorderStyle = FormBorderStyle.FixedDialog;
		MinimizeBox = false;
		MaximizeBox = false;
		ClientSize = new Size(380, 120);
		string question = noExtension ? "Open files without an extension with this program by default?" : "Open the project files with this program by default?";
		Label lblQuestion = new Label { Text = question, Location = new Point(12, 12), Size = new Size(356, 40) };
		chkDontAsk = new CheckBox { Text = "Do not ask again", Location = new Point(12, 56), AutoSize = true };
		Button btnYes = new Button { Text = Localizer2.GetLocalizedString("60"), DialogResult = DialogResult.Yes, Location = new Point(212, 86), Width = 75 };
		Button btnNo = new Button { Text = Localizer2.GetLocalizedString("61"), DialogResult = DialogResult.No, Location = new Point(293, 86), Width = 75 };
		AcceptButton = btnYes;
		CancelButton = btnNo;
		Controls.AddRange(new Control[] { lblQuestion, chkDontAsk, btnYes, btnNo });
		FormClosed += delegate
		{
			if (chkDontAsk.Checked)
			{
				AppHelpers.WriteRegistryObject(null, "General", FormMain.AskAgain, false);
			}
		};
	}
}
