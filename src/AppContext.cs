using System.Drawing;
using PCSWMM;

/// <summary>
/// Application-wide values: the running main window, and the few shared values that dialogs and
/// property grids hand to each other (the drop-down choices and the property set of the grid being
/// edited, the default texts of the defaults dialog, a shared brush).
/// </summary>
internal static class AppContext
{
	/// <summary>
	/// The main window. FormMain sets it first thing in its constructor.
	/// </summary>
	internal static FormMain MainForm;

	/// <summary>
	/// True once the main window exists, so controls built by a designer do not create their
	/// viewer handles.
	/// </summary>
	internal static bool IsRunning => MainForm != null;

	/// <summary>
	/// Message boxes are shown modally unless the "-rn" start option turns them off.
	/// </summary>
	internal static bool ModalMessages = true;

	/// <summary>
	/// Set while a defaults dialog is open.
	/// </summary>
	internal static bool DefaultsDialogOpen;

	/// <summary>
	/// The application title, set when a print template is created.
	/// </summary>
	internal static string ApplicationTitle;

	/// <summary>
	/// Default texts of the defaults dialog (tab 2, rows 5 to 9).
	/// </summary>
	internal static string XsectGeom1Default;

	internal static string XsectGeom2Default;

	internal static string XsectGeom3Default;

	internal static string XsectGeom4Default;

	internal static string XsectShapeDefault;

	/// <summary>
	/// The drop-down choices of the grid row being edited; null when the row has none.
	/// </summary>
	internal static string[] DropDownItems;

	internal static string[] string_0
	{
		get => DropDownItems;
		set => DropDownItems = value;
	}

	/// <summary>
	/// The property set last built for the property grid.
	/// </summary>
	internal static CustomProperty CurrentProperty;

	internal static CustomProperty customProperty_0
	{
		get => CurrentProperty;
		set => CurrentProperty = value;
	}

	internal static CustomProperty SelectedProperty
	{
		get => CurrentProperty;
		set => CurrentProperty = value;
	}

	internal static CustomProperty CurrentProperties
	{
		get => CurrentProperty;
		set => CurrentProperty = value;
	}

	/// <summary>
	/// The aquifer whose properties the aquifer editor shows.
	/// </summary>
	internal static TAquifer CurrentAquifer;

	/// <summary>
	/// A shared brush; its colour is set by each caller before use.
	/// </summary>
	internal static SolidBrush SharedBrush = new SolidBrush(Color.Black);
}
