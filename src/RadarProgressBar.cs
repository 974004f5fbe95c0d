/// <summary>
/// The progress bar the main window shows while radar files are read.
/// </summary>
public partial class FormMain
{
	internal class RadarProgressBar
	{
		private readonly FormMain mainForm;

		internal RadarProgressBar(FormMain mainForm)
		{
			this.mainForm = mainForm;
		}

		internal void SetVisible(bool visible)
		{
			if (mainForm.radarProgressBar != null && !mainForm.radarProgressBar.IsDisposed)
			{
				mainForm.radarProgressBar.Visible = visible;
			}
		}
	}
}
