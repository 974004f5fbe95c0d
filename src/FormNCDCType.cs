using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Options of the NCDC rainfall export: the file kind (OutputFormat 0 hourly, 1 fifteen-minute)
/// and whether the rainfall series is cumulative and is to be turned into depths per step first.
/// </summary>
public class FormNCDCType : Form
{
	private readonly RadioButton optHourly;

	private readonly CheckBox chkCumulative;

	public FormNCDCType(FormMain formMain)
	{
		Text = "NCDC";
		Owner = formMain;
		StartPosition = FormStartPosition.CenterParent;
		FormBorderStyle = FormBorderStyle.FixedDialog;
		MinimizeBox = false;
		MaximizeBox = false;
		ShowInTaskbar = false;
		ClientSize = new Size(280, 140);
		optHourly = new RadioButton { Text = "TD-3240 (60 min)", Location = new Point(16, 12), AutoSize = true, Checked = true };
		RadioButton optFifteen = new RadioButton { Text = "TD-3260 (15 min)", Location = new Point(16, 36), AutoSize = true };
		chkCumulative = new CheckBox { Text = "Cumulative", Location = new Point(16, 68), AutoSize = true };
		Button btnOK = new Button { Text = Localizer2.GetLocalizedString("4"), DialogResult = DialogResult.OK, Location = new Point(112, 106), Width = 75 };
		Button btnCancel = new Button { Text = Localizer2.GetLocalizedString("3"), DialogResult = DialogResult.Cancel, Location = new Point(193, 106), Width = 75 };
		AcceptButton = btnOK;
		CancelButton = btnCancel;
		Controls.AddRange(new Control[] { optHourly, optFifteen, chkCumulative, btnOK, btnCancel });
	}

	/// <summary>0 for the hourly file, 1 for the fifteen-minute file.</summary>
	internal int OutputFormat => optHourly.Checked ? 0 : 1;

	/// <summary>Whether the series holds cumulative rainfall.</summary>
	internal bool IsCumulative => chkCumulative.Checked;
}
