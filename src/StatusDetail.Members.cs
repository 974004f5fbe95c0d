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

	internal void method_68() => ReloadViews();

	internal void RefreshView() => ReloadViews();

	internal void method_7(bool value) => SetPendingRefresh(value);

	internal void RefreshDetails(bool value) => SetPendingRefresh(value);

	internal void UpdateDisplay(bool value) => SetPendingRefresh(value);

	internal void method_36() => SetPendingRefresh(true);

	internal bool NeedsRefresh() => IsPendingRefresh();

	internal void method_55(bool bForce, bool bReloadScenario) => RefreshAsync(bForce, bReloadScenario);

	internal void PrintReport() => PrintAsync();

	internal void Clear() => ClearAll();

	internal void method_80() => ClearAll();

	internal void LoadContent(string sSection, string sWindowStyle) => InitializeViews(sSection, sWindowStyle);

	internal void method_95() => ApplyPalette();

	internal void method_97(string sFilePath) => OnScenarioChanged(sFilePath);

	internal void method_66(string sFilePath, bool bScrollToTop) => LoadProjectFile(sFilePath, bScrollToTop);

	internal void method_67(string sText, bool bScrollToTop) => SetProjectText(sText, bScrollToTop);

	internal void method_26(FormMain.ExportMode mode) => OnToolbarStateChanged(mode);

	internal void method_5(bool value) => SetLoading(value);
}
