using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Shows a log (SetLogText) with a question below it (SetQuestionText); the accept button (its text set
/// by SetAcceptButtonText) closes with OK, Cancel with Cancel.
/// </summary>
public class FormLog : Form
{
	private readonly TextBox txtLog;

	private readonly Label lblQuestion;

	private readonly Button btnOK;

	public FormLog(FormMain formMain, string title)
	{
		Text = title;
		Owner = formMain;
		StartPosition = FormStartPosition.CenterParent;
		MinimizeBox = false;
		ShowInTaskbar = false;
		ClientSize = new Size(640, 420);
		txtLog = new TextBox
		{
			Multiline = true,
			ReadOnly = true,
			ScrollBars = ScrollBars.Both,
			WordWrap = false,
			Location = new Point(8, 8),
			Size = new Size(624, 330),
			Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
		};
		lblQuestion = new Label
		{
			Location = new Point(8, 344),
			Size = new Size(624, 36),
			Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
		};
		btnOK = new Button { DialogResult = DialogResult.OK, Location = new Point(476, 386), Width = 75, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
		Button btnCancel = new Button { Text = Localizer2.GetLocalizedString("3"), DialogResult = DialogResult.Cancel, Location = new Point(557, 386), Width = 75, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
		AcceptButton = btnOK;
		CancelButton = btnCancel;
		Controls.AddRange(new Control[] { txtLog, lblQuestion, btnOK, btnCancel });
	}

	/// <summary>The log text.</summary>
	internal void SetLogText(string text)
	{
		txtLog.Text = text;
	}

	/// <summary>The text of the accept button.</summary>
	internal void SetAcceptButtonText(string text)
	{
		btnOK.Text = text;
	}

	/// <summary>The question asked below the log.</summary>
	internal void SetQuestionText(string text)
	{
		lblQuestion.Text = text;
	}
}
