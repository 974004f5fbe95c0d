/*
 * A dialog that loads the temperature source, temperature series, climate file and wind type from
 * project.Climatology in its constructor. On OK it writes them back and marks the project changed.
 * Cancel leaves the project untouched. The static arrays hold the display names and keywords used
 * elsewhere. ResetTexts rebuilds the temperature source names.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PCSWMM;

// Form of the program's own, written from its callers: the climatology editor (temperature
// source and wind speed source), with the names of those sources.
public class FormClimatology : Form
{
	/// <summary>Names of the temperature data sources, by TClimatology.TempDataSource.</summary>
	internal static string[] TemperatureSources = FormClimatology.TemperatureSourceNames();

	/// <summary>Temperature data source keywords accepted from scripts.</summary>
	internal static readonly string[] dataSourceList = new string[] { "TSERIES", "FILE", "WINDOW" };

	/// <summary>Wind speed sources: from the climate file (0) or monthly averages (1).</summary>
	internal static readonly string[] WindSourceOptions = new string[] { "FILE", "MONTHLY" };

	private readonly TProject project;

	private readonly FormMain formMain;

	private ComboBox cmbTempSource;

	private TextBox txtTempSeries;

	private TextBox txtTempFile;

	private ComboBox cmbWind;

	public FormClimatology(TProject project, FormMain mainForm)
	{
		this.project = project;
		this.formMain = mainForm;
		this.Text = "Climatology";
		this.FormBorderStyle = FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.StartPosition = FormStartPosition.CenterParent;
		this.ClientSize = new Size(380, 170);
		this.cmbTempSource = new ComboBox { Location = new Point(150, 12), Width = 220, DropDownStyle = ComboBoxStyle.DropDownList };
		this.cmbTempSource.Items.AddRange(FormClimatology.TemperatureSources);
		this.txtTempSeries = new TextBox { Location = new Point(150, 42), Width = 220 };
		this.txtTempFile = new TextBox { Location = new Point(150, 72), Width = 220 };
		this.cmbWind = new ComboBox { Location = new Point(150, 102), Width = 220, DropDownStyle = ComboBoxStyle.DropDownList };
		this.cmbWind.Items.AddRange(FormClimatology.WindSourceOptions);
		Button btnOK = new Button { Text = "OK", Location = new Point(214, 136) };
		btnOK.Click += new EventHandler(this.btnOK_Click);
		Button btnCancel = new Button { Text = "Cancel", Location = new Point(296, 136), DialogResult = DialogResult.Cancel };
		this.Controls.AddRange(new Control[]
		{
			new Label { Text = "Temperature source", Location = new Point(8, 15), AutoSize = true },
			new Label { Text = "Time series", Location = new Point(8, 45), AutoSize = true },
			new Label { Text = "Climate file", Location = new Point(8, 75), AutoSize = true },
			new Label { Text = "Wind speed", Location = new Point(8, 105), AutoSize = true },
			this.cmbTempSource, this.txtTempSeries, this.txtTempFile, this.cmbWind, btnOK, btnCancel
		});
		this.CancelButton = btnCancel;
		TClimatology climatology = project.Climatology;
		// Clamped into 0 to 2 so the index always matches one of the three items; a stored -1
		// shows as 0 and a stored 5 as 2.
		this.cmbTempSource.SelectedIndex = Math.Max(0, Math.Min(2, climatology.TempDataSource));
		this.txtTempSeries.Text = climatology.TempTseries;
		this.txtTempFile.Text = climatology.TempFile;
		// Any non-zero WindType shows as MONTHLY.
		this.cmbWind.SelectedIndex = climatology.WindType == 0 ? 0 : 1;
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		TClimatology climatology = this.project.Climatology;
		// The combo index is stored directly as TempDataSource; the constructor always sets a
		// selection, so this is 0, 1 or 2.
		climatology.TempDataSource = this.cmbTempSource.SelectedIndex;
		climatology.TempTseries = this.txtTempSeries.Text.Trim();
		climatology.TempFile = this.txtTempFile.Text.Trim();
		// WindType is written back as 0 or 1, so a previous non-zero value other than 1 becomes 1.
		climatology.WindType = this.cmbWind.SelectedIndex;
		// Marked changed on every OK, even when nothing was edited.
		this.project.SetHasChanged(true);
		this.DialogResult = DialogResult.OK;
	}

	private static string[] TemperatureSourceNames()
	{
		return new string[] { "No Data", "Time Series", "External Climate File" };
	}

	/// <summary>
	/// Builds the source names again (after a language change).
	/// </summary>
	internal static void ResetTexts()
	{
		// Only the static array is replaced; a form already open keeps the items it copied in its
		// constructor.
		FormClimatology.TemperatureSources = FormClimatology.TemperatureSourceNames();
	}
}
