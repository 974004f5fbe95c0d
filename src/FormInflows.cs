using System;
using System.Windows.Forms;

// Form of the program's own, written from its callers: the direct inflow type keywords, and the
// time series picker that the inflow boxes open.
public class FormInflows : Form
{
	/// <summary>Direct inflow types: the flow itself, then a pollutant given as a concentration or a mass.</summary>
	internal static readonly string[] InflowTypes = new string[] { "FLOW", "CONCEN", "MASS" };

	/// <summary>
	/// Opens the time series editor on the series named in the box; the series picked there is
	/// selected in the box, which lists the project's series again.
	/// </summary>
	internal static void EditTimeseries(ComboBoxWithDefaultText combo, string title)
	{
		FormMain mainForm = AppContext.MainForm;
		FormTSEditor form = new FormTSEditor(mainForm, true, title, null);
		form.InitialSeriesId = combo.Text;
		if (form.ShowDialog() == DialogResult.OK && !string.IsNullOrEmpty(form.InitialSeriesId))
		{
			string id = form.InitialSeriesId;
			combo.Items.Clear();
			foreach (string key in mainForm.GetProject().Lists[22].Keys)
			{
				combo.Items.Add(key);
			}
			combo.SelectMatchingItem(id);
		}
		form.Dispose();
	}
}
