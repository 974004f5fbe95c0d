using System;

/// <summary>
/// Other names under which the report panel's operations are reached.
/// </summary>
public partial class StatusDetail
{
	/// <summary>The report file shown; LoadReport and ReloadViews read it.</summary>
	internal string ReportPath
	{
		get { return currentPath; }
		set { currentPath = value; }
	}

	internal string string_11
	{
		get { return currentPath; }
		set { currentPath = value; }
	}

	/// <summary>Run once after the next refresh of the reports.</summary>
	internal Action PendingAction
	{
		get { return pendingAction; }
		set { pendingAction = value; }
	}

	internal void LoadReport() => ReloadViews();

	internal void RefreshView() => ReloadViews();

	internal void RefreshDetails(bool value) => SetPendingRefresh(value);

	internal void UpdateDisplay(bool value) => SetPendingRefresh(value);

	internal bool NeedsRefresh() => IsPendingRefresh();

	internal void PrintReport() => PrintAsync();

	internal void Clear() => ClearAll();

	internal void LoadContent(string sSection, string sWindowStyle) => InitializeViews(sSection, sWindowStyle);

	internal void method_95() => ApplyPalette();
}
