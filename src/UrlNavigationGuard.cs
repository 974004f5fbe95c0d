/*
 * Interprets the integer "pcswmmcode" query parameter of URLs seen by an embedded browser control
 * and runs the matching application command. TryHandleCommand covers the full command set, reports
 * whether it handled the URL and records the id in lastCommandId. HandleNavigation runs a smaller
 * set of commands, but when the id equals the recorded one it only resets the record to -1. So a
 * command just run by TryHandleCommand is not repeated by a following HandleNavigation call for
 * the same URL. Both catch every exception.
 */
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using PCSWMM;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Web;
using System.Windows.Forms;
using TatukGIS.NDK;

internal class UrlNavigationGuard
{
	/// <summary>
	/// Id seen by the latest TryHandleCommand call, or -1 once HandleNavigation has matched and
	/// cleared it.
	/// </summary>
	private static int lastCommandId = -1;

	/// <summary>
	/// Returns the parameter as an int, e.g. "?pcswmmcode=4" gives 4. A null URI, a missing
	/// parameter, or a non-integer or out-of-range value gives -1, and the conversion's exception
	/// is written to the console.
	/// </summary>
	internal static int ParseCommandId(Uri uri)
	{
		int commandId = -1;
		try
		{
			if (uri == null)
			{
				return -1;
			}
			string query = uri.GetComponents(UriComponents.Query, UriFormat.SafeUnescaped);
			string key = "pcswmmcode";
			NameValueCollection parameters = HttpUtility.ParseQueryString(query);
			if (parameters[key] != null)
			{
				commandId = Convert.ToInt32(parameters[key]);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex);
		}
		return commandId;
	}

	internal static void HandleNavigation(object sender, Uri uri)
	{
		try
		{
			Control control = (Control)sender;
			int commandId = UrlNavigationGuard.ParseCommandId(uri);
			if (UrlNavigationGuard.lastCommandId == commandId)
			{
				UrlNavigationGuard.lastCommandId = -1;
			}
			else if (commandId == 1)
			{
				UrlNavigationGuard.ReloadHelp(control);
			}
			else if (commandId == 6)
			{
				AppHelpers.WriteRegistryObject(null, "General", "Show Expiry", false);
			}
			else if (commandId == 8)
			{
				AppHelpers.WriteRegistryObject(null, "Hide Welcome", Activation.GetVersionKey(), true);
			}
			else if (commandId == 11)
			{
				AppHelpers.WriteRegistryObject(null, "Check new update", Activation.GetVersionKey(), false);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex);
		}
	}

	internal static bool TryHandleCommand(object sender, Uri uri)
	{
		bool result = false;
		try
		{
			Control control = (Control)sender;
			FormMain formMain = AppContext.MainForm;
			int commandId = UrlNavigationGuard.ParseCommandId(uri);
			UrlNavigationGuard.lastCommandId = commandId;
			// Only ids 1, 2, 3, 4, 7, 10, 11 and 12 set the result to true; ids 6 and 8 write
			// their registry setting but leave it false.
			if (commandId == 1)
			{
				UrlNavigationGuard.ReloadHelp(control);
				result = true;
			}
			else if (commandId == 2)
			{
				result = true;
				formMain.LaunchSwmmWorkbook(uri.AbsoluteUri);
			}
			else if (commandId == 3)
			{
				result = true;
				formMain.ShowActivationDialog();
			}
			else if (commandId == 4)
			{
				result = true;
				AppHelpers.WriteRegistryObject(null, "General", "Show Web Pages", false);
				UrlNavigationGuard.ReloadHelp(control);
			}
			else if (commandId == 6)
			{
				AppHelpers.WriteRegistryObject(null, "General", "Show Expiry", false);
			}
			else if (commandId == 7)
			{
				result = true;
				formMain.DockWindowToSide();
			}
			else if (commandId == 8)
			{
				AppHelpers.WriteRegistryObject(null, "Hide Welcome", Activation.GetVersionKey(), true);
			}
			else if (commandId == 10)
			{
				result = true;
				UrlNavigationGuard.OpenWorkbook(control);
			}
			else if (commandId == 11)
			{
				result = true;
				formMain.OpenUrlAsync(control, uri);
			}
			else if (commandId == 12)
			{
				result = true;
				DefaultPythonInterpreter.GetInstance().EnsurePythonReadyAsync();
			}
			// Whatever the id, the browser's navigation-cancelled page is replaced by reloading
			// the help page.
			if (uri.AbsoluteUri.StartsWith("res://ieframe.dll/navcancl.htm#"))
			{
				UrlNavigationGuard.ReloadHelp(control);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		return result;
	}

	/// <summary>
	/// Reloads the license, then navigates to help only when the control's direct parent is a Help
	/// control.
	/// </summary>
	private static void ReloadHelp(Control control)
	{
		Help.LoadLicense();
		Help help = control.Parent as Help;
		if (help != null)
		{
			help.NavigateToHelp();
		}
	}

	/// <summary>
	/// Opens the workbook page from the configured folder, adding a trailing backslash if needed. A
	/// missing page shows a message, while an unset or missing folder opens the preferences dialog
	/// instead.
	/// </summary>
	private static void OpenWorkbook(Control control)
	{
		string text = FormPrefers.GetWorkbookFolder();
		if (!string.IsNullOrEmpty(text) && Directory.Exists(text))
		{
			if (!text.EndsWith("\\"))
			{
				text += "\\";
			}
			text += "PCSWMM Workbook.htm";
			if (!File.Exists(text))
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("8798"), MessageBoxIcon.Hand);
				return;
			}
			Help.NavigateControl(control, "file:///" + text);
			return;
		}
		AppContext.MainForm.ShowPreferences(false, false, false);
	}
}
