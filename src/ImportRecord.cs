/// <summary>
/// Holds four string values, a numeric status, and a title and subtitle set through chainable With
/// methods, with ToString returning the title. The Has checks test whether the second or fourth
/// value is non-empty. NeedsReview is true when the third value is non-empty or the status is 11,
/// 12 or 13. Each check reads Length, so the values it tests must not be null.
/// </summary>
public class ImportRecord
{
	internal int GetStatus()
	{
		return this.status;
	}

	private void SetStatus(int value)
	{
		this.status = value;
	}

	public string GetTitle()
	{
		return this.title;
	}

	public string GetSubtitle()
	{
		return this.subtitle;
	}

	public ImportRecord(string first, string second, string third, string fourth)
	{
		this.values = new string[4];
		this.values[0] = first;
		this.values[1] = second;
		this.values[2] = third;
		this.values[3] = fourth;
		this.isActive = false;
	}

	internal void ApplyStatus(int value)
	{
		this.SetStatus(value);
	}

	public ImportRecord WithTitle(string value)
	{
		this.title = value;
		return this;
	}

	public ImportRecord WithSubtitle(string value)
	{
		this.subtitle = value;
		return this;
	}

	public override string ToString()
	{
		return this.title;
	}

	internal bool HasSecondValue()
	{
		return this.values[1].Length > 0;
	}

	internal bool NeedsReview()
	{
		if (this.values[2].Length > 0)
		{
			return true;
		}
		int currentStatus = this.GetStatus();
		return currentStatus == 11 || currentStatus == 12 || currentStatus == 13;
	}

	internal bool HasFourthValue()
	{
		return this.values[3].Length > 0;
	}

	private int status;

	public string[] values;

	private string title;

	private string subtitle;

	public bool isActive;
}
