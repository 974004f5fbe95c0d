/*
 * Modal dialog that offers three map units as radio buttons and, on OK, writes the chosen one into
 * the active project's map dimension. The constructor builds every control in code. The OK handler
 * reads the buttons, updates the project, then sets DialogResult, so the dialog closes only after
 * the project has changed. Cancel closes it without touching the project.
 */
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Asks the units of the map coordinates of the active project when they are not set (the MAP
/// section's UNITS: FEET, METERS or DEGREES); OK stores the choice in the project.
/// </summary>
public class FormMapUnits : Form
{
	private readonly FormMain formMain;

	private readonly RadioButton optFeet;

	private readonly RadioButton optMeters;

	private readonly RadioButton optDegrees;

	public FormMapUnits(FormMain formMain)
	{
		this.formMain = formMain;
		Text = Startup2.GetAppTitle();
		StartPosition = FormStartPosition.CenterParent;
		FormBorderStyle = FormBorderStyle.FixedDialog;
		MinimizeBox = false;
		MaximizeBox = false;
		ShowInTaskbar = false;
		ClientSize = new Size(260, 130);
		// Feet starts checked, and the three buttons share the form as their container, so one of
		// them is always selected when OK is pressed.
		optFeet = new RadioButton { Text = "FEET", Location = new Point(16, 12), AutoSize = true, Checked = true };
		optMeters = new RadioButton { Text = "METERS", Location = new Point(16, 36), AutoSize = true };
		optDegrees = new RadioButton { Text = "DEGREES", Location = new Point(16, 60), AutoSize = true };
		Button btnOK = new Button { Text = Localizer2.GetLocalizedString("4"), Location = new Point(92, 96), Width = 75 };
		Button btnCancel = new Button { Text = Localizer2.GetLocalizedString("3"), DialogResult = DialogResult.Cancel, Location = new Point(173, 96), Width = 75 };
		btnOK.Click += btnOK_Click;
		AcceptButton = btnOK;
		CancelButton = btnCancel;
		Controls.AddRange(new Control[] { optFeet, optMeters, optDegrees, btnOK, btnCancel });
	}

	private void btnOK_Click(object sender, System.EventArgs e)
	{
		// Feet is the fallback when neither of the other two buttons is checked.
		FieldCatalog.MapUnitKind units = FieldCatalog.MapUnitKind.Feet;
		if (optMeters.Checked)
		{
			units = FieldCatalog.MapUnitKind.Meters;
		}
		else if (optDegrees.Checked)
		{
			units = FieldCatalog.MapUnitKind.Degrees;
		}
		formMain.GetActiveProject().MapDimension.SetUnits(units);
		DialogResult = DialogResult.OK;
	}
}
