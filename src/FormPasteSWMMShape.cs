using System.Drawing;
using System.Windows.Forms;
using PCSWMM.Utility;
using TatukGIS.NDK;

/// <summary>
/// Asked when a pasted shape's name is already taken in the target layer: Yes renames it, No keeps
/// the name, "to all" repeats the answer for the rest of the paste (answer). The offsets in
/// pixels (txtOffsetX, txtOffsetY) move the pasted shapes; the paster reads them whatever the
/// answer.
/// </summary>
public class FormPasteSWMMShape : Form
{
	/// <summary>The answer: Yes, Yes2All, No, No2All, or Cancel when closed otherwise.</summary>
	internal DlgResult answer = DlgResult.Cancel;

	internal readonly TextBox txtOffsetX;

	internal readonly TextBox txtOffsetY;

	public FormPasteSWMMShape(TGIS_LayerVector layer, string shapeName)
	{
		Text = layer?.Name ?? string.Empty;
		StartPosition = FormStartPosition.CenterParent;
		FormBorderStyle = FormBorderStyle.FixedDialog;
		MinimizeBox = false;
		MaximizeBox = false;
		ShowInTaskbar = false;
		ClientSize = new Size(420, 130);
		Label lblName = new Label { Text = shapeName, Location = new Point(12, 12), Size = new Size(396, 20), Font = new Font(Font, FontStyle.Bold) };
		Label lblOffset = new Label { Text = "dx, dy (px)", Location = new Point(12, 45), AutoSize = true };
		txtOffsetX = new TextBox { Text = "0", Location = new Point(120, 42), Width = 60 };
		txtOffsetY = new TextBox { Text = "0", Location = new Point(186, 42), Width = 60 };
		Controls.AddRange(new Control[] { lblName, lblOffset, txtOffsetX, txtOffsetY });
		AddButton(Localizer2.GetLocalizedString("60"), DlgResult.Yes, 12);
		AddButton(Localizer2.GetLocalizedString("987"), DlgResult.Yes2All, 112);
		AddButton(Localizer2.GetLocalizedString("61"), DlgResult.No, 212);
		AddButton(Localizer2.GetLocalizedString("988"), DlgResult.No2All, 312);
	}

	private void AddButton(string text, DlgResult result, int x)
	{
		Button button = new Button { Text = text, Location = new Point(x, 90), Width = 96 };
		button.Click += delegate
		{
			answer = result;
			DialogResult = DialogResult.OK;
		};
		Controls.Add(button);
	}
}
