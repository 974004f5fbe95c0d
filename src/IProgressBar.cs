/// <summary>
/// Progress contract with value, range, step, caption and running state, plus CloseBar.
/// </summary>
internal interface IProgressBar
{
	int GetProgress();

	void SetProgress(int value);

	bool IsRunning();

	void SetProgressBar(string text, int maxValue);

	void SetCaption(string caption);

	void SetRange(int minimum, int maximum);

	void Step(int step);

	void CloseBar();
}
