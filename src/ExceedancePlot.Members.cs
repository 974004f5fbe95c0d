/// <summary>
/// The exceedance options of the plot (interval or number of points, and the value range) as an
/// object for the graph properties grid; each property reads and writes the plot's own fields,
/// whose change handlers redraw the plot.
/// </summary>
public partial class ExceedancePlot
{
	internal object GetSettings()
	{
		return new ExceedanceSettings(this);
	}

	public class ExceedanceSettings
	{
		private readonly ExceedancePlot plot;

		internal ExceedanceSettings(ExceedancePlot plot)
		{
			this.plot = plot;
		}

		public bool ByInterval
		{
			get { return plot.optByInterval.Checked; }
			set
			{
				if (value)
				{
					plot.optByInterval.Checked = true;
				}
				else
				{
					plot.optByNumber.Checked = true;
				}
			}
		}

		public string Interval
		{
			get { return plot.txtInterval.Text; }
			set { plot.txtInterval.Text = value; }
		}

		public string Number
		{
			get { return plot.txtNumber.Text; }
			set { plot.txtNumber.Text = value; }
		}

		public string Minimum
		{
			get { return plot.txtMin.Text; }
			set { plot.txtMin.Text = value; }
		}

		public string Maximum
		{
			get { return plot.txtMax.Text; }
			set { plot.txtMax.Text = value; }
		}
	}
}
