/// <summary>
/// Throttles progress reporting to an IProgressBar so the bar is updated only after more than a
/// hundredth of the total has accumulated. Both constructors pick a bar and call Initialize, which
/// enables reporting only when total exceeds 100 or force is set, and never when the bar is missing
/// or already running. Increment, Add and SetCurrent move the shared current count, and Finish
/// closes the bar.
/// </summary>
internal class ProgressCounter
{
	private int stepsSinceUpdate;

	private int updateInterval;

	private int current;

	private bool enabled;

	private IProgressBar progressBar;

	internal string Caption { get; private set; }

	public int Progress
	{
		get
		{
			return progressBar.GetProgress();
		}
		internal set
		{
			// Non-positive values are ignored; this setter does not check enabled.
			if (value > 0)
			{
				progressBar.SetProgress(value);
				updateInterval = value / 100;
				stepsSinceUpdate = 0;
				current = 0;
			}
		}
	}

	internal ProgressCounter(string caption, int total, bool force = false)
	{
		progressBar = AppContext.MainForm;
		Initialize(caption, total, force);
	}

	private void Initialize(string caption, int total, bool force)
	{
		Caption = caption;
		enabled = total > 100 | force;
		stepsSinceUpdate = 0;
		current = 0;
		if (progressBar == null || progressBar.IsRunning())
		{
			enabled = false;
		}
		if (enabled)
		{
			progressBar.SetProgressBar(caption, total);
			// With a total of 1000 the interval is 10, and since the check is strictly greater,
			// the bar moves every 11th step.
			updateInterval = total / 100;
		}
	}

	internal ProgressCounter(IProgressBar bar, string caption, int total, bool force = false)
	{
		progressBar = bar;
		Initialize(caption, total, force);
	}

	internal void Step()
	{
		// Passing 0 makes Increment take the Step branch, not SetRange.
		Increment(0);
	}

	internal void Add(int count)
	{
		if (enabled)
		{
			current += count;
			stepsSinceUpdate += count;
			if (stepsSinceUpdate > updateInterval)
			{
				progressBar.Step(current);
				stepsSinceUpdate = 0;
			}
		}
	}

	internal void Increment(int total = 0)
	{
		if (enabled)
		{
			current++;
			stepsSinceUpdate++;
			if (stepsSinceUpdate > updateInterval)
			{
				// A positive total reports through SetRange with that total instead of stepping.
				if (total > 0)
				{
					progressBar.SetRange(current, total);
				}
				else
				{
					progressBar.Step(current);
				}
				stepsSinceUpdate = 0;
			}
		}
	}

	internal void SetCurrent(int value)
	{
		if (enabled)
		{
			current = value;
			progressBar.SetRange(value, 1);
		}
	}

	internal void Finish()
	{
		if (enabled)
		{
			progressBar.CloseBar();
		}
	}

	internal void SetMessage(string message)
	{
		// This is gated by enabled so a disabled counter leaves the bar alone.
		if (enabled)
		{
			progressBar.SetCaption(message);
		}
	}

}
