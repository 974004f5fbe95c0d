/*
 * Starts the desktop application, choosing a start path from the command-line arguments: a browser
 * window for exactly six arguments that begin with -workbook, a library install for
 * -installPython310, and otherwise the full main window. The full path sets up visual styles,
 * exception handlers, scaling and message defaults, and hands culture and first-run work to a
 * background task. It then requires a single instance and a passing license check before running
 * FormMain. Errors raised on the UI thread or left unhandled in the domain all go to one handler,
 * which logs or shows them depending on the calling thread.
 */
using Microsoft.Win32;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

internal static class Startup2
{
	/// <summary>
	/// Caches the delegates hooked into FormMessage and Application.ThreadException, so each
	/// delegate is created once and the same instance is reused on later calls.
	/// </summary>
	private static class HandlerCache
	{
		public static Action<List<NButton>> ButtonListHandler;

		public static ThreadExceptionEventHandler ThreadExceptionHandler;
	}

	/// <summary>
	/// Carries the main thread's culture onto a worker thread so that InitializeSession runs with
	/// the same number formatting as the UI thread.
	/// </summary>
	private sealed class CultureInitializer
	{
		public CultureInfo culture;

		public CultureInitializer()
		{
		}

		internal void InitializeSession()
		{
			Thread.CurrentThread.CurrentCulture = culture;
			Thread.CurrentThread.CurrentUICulture = culture;
			FormMain.DetectProcessorCores();
			// Replaces the protocol set with TLS 1.2 alone for later ServicePointManager-based web
			// requests in this process.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
			Startup2.SetBrowserEmulation();
			string text = "FirstRun";
			// FirstRun defaults to true when absent and is written false before the runners start,
			// so the three runner calls happen once per user profile, even if one of them then
			// fails.
			if (AppHelpers.ReadRegistryBool(null, "General", text, true))
			{
				AppHelpers.WriteRegistryObject(null, "General", text, false);
				FormRunSWMM5.StartRunner("-convert", null);
				FormRunSWMM5.StartRunner("-lookup", null);
				FormRunSWMM5.StartRunner("-checkVC2015", null);
			}
		}
	}

	internal const string OpenFilePrefix = "Open file: ";

	[STAThread]
	internal static void Main(string[] args)
	{
		// Stored before any branch so every start path, including the browser path, has the
		// executable's path and folder.
		FormMain.WorkbookPath = Application.ExecutablePath;
		FormMain.string_60 = Path.GetDirectoryName(FormMain.WorkbookPath);
		// This path sets only the component license; it skips bitness detection, exception
		// handlers and the license check.
		if (args != null && args.Length == 6 && args[0] == "-workbook")
		{
			SetNevronLicense();
			Application.Run(new FormBrowser
			{
				StartupArguments = args
			});
			return;
		}
		FormMain.DetectProcessBitness();
		if (args != null && args.Length == 1 && args[0] == "-installPython310")
		{
			DefaultPythonInterpreter.InstallIronPythonLibraries();
			return;
		}
		FormWelcome welcome = null;
		ViewerExtensions.InitializeLicense();
		StartupArguments arguments = new StartupArguments(args);
		try
		{
			CultureInitializer initializer = new CultureInitializer();
			// A true result ends the process before any window or handler setup.
			if (arguments.TryHandleStartup())
			{
				return;
			}
			InitializeApplication();
			InitializeScaling();
			InitializeMessageDefaults();
			// Captured after InitializeMessageDefaults, so the background task sees the culture
			// with its decimal separator already forced to '.'.
			initializer.culture = Thread.CurrentThread.CurrentCulture;
			Task.Run(new Action(initializer.InitializeSession));
		}
		catch (Exception ex)
		{
			// Setup failures are only written to the console, and start-up continues to the
			// single-instance and license checks.
			Console.Write(ex.Message);
		}
		try
		{
			if (!arguments.IsSingleInstance())
			{
				return;
			}
			if (arguments.TryRunBatchSimulation())
			{
				return;
			}
			if (!CheckLicense(out welcome))
			{
				return;
			}
			if (welcome != null && !arguments.IsExitOnly())
			{
				FormMain.ShowWelcome(welcome);
			}
			// IsDailyCheckDue stores the current time on each call, so a later start within a day
			// returns false unless that write failed.
			if (IsDailyCheckDue())
			{
				// Not awaited, so the main form opens without waiting for the network, and
				// exceptions inside this task never reach Main.
				Task.Run((Func<Task>)async delegate
				{
					if (await Help.IsOnlineAsync())
					{
						SoftwareActivator activator = new SoftwareActivator();
						activator.ActivateOnline(false, false);
						if (activator.IsDeactivated)
						{
							activator.License.method_40();
						}
					}
				});
			}
			FormMain formMain = new FormMain(welcome);
			arguments.ApplyToMainForm(formMain);
			Application.Run(formMain);
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	/// <summary>
	/// Returns true when more than one day has passed since the time stored as an OLE Automation
	/// date. A missing or unreadable value counts as two days ago, so the first call is due.
	/// Example: a stored time 30 hours ago gives 1.25 days, which returns true; 20 hours ago gives
	/// about 0.83, which returns false.
	/// </summary>
	private static bool IsDailyCheckDue()
	{
		string text = "Software\\AppDataLow\\Software\\MelnoTor";
		string text2 = "LCD";
		object value = null;
		DateTime dateTime;
		try
		{
			RegistryKey registryKey = Microsoft.Win32.Registry.CurrentUser;
			// Opened writable, or created when absent, so the SetValue below has a key to open.
			registryKey = registryKey.OpenSubKey(text, writable: true);
			if (registryKey == null)
			{
				registryKey = Microsoft.Win32.Registry.CurrentUser;
				registryKey = registryKey.CreateSubKey(text);
			}
			value = registryKey.GetValue(text2);
		}
		catch
		{
		}
		try
		{
			dateTime = ((value != null) ? DateTime.FromOADate(Convert.ToDouble(value)) : DateTime.UtcNow.AddDays(-2.0));
		}
		catch
		{
			dateTime = DateTime.UtcNow.AddDays(-2.0);
		}
		try
		{
			// Written before the comparison, so the next call measures from now whether or not
			// this call returns true.
			Microsoft.Win32.Registry.CurrentUser.OpenSubKey(text, writable: true).SetValue(text2, DateTime.UtcNow.ToOADate());
		}
		catch
		{
		}
		TimeSpan utcNow = DateTime.UtcNow - dateTime;
		return utcNow.TotalDays > 1.0;
	}

	/// <summary>
	/// Sets the executable's emulation value to 11000, IE11 mode for the embedded browser control.
	/// It does nothing when the key is absent, and any error is ignored.
	/// </summary>
	private static void SetBrowserEmulation()
	{
		try
		{
			RegistryKey registryKey = Microsoft.Win32.Registry.CurrentUser;
			registryKey = registryKey.OpenSubKey("SOFTWARE\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION", writable: true);
			if (registryKey != null)
			{
				string name = "PCSWMM.exe";
				registryKey.SetValue(name, 11000);
				registryKey.Close();
			}
		}
		catch
		{
		}
	}

	internal static string GetAppTitle()
	{
		string text = FormWelcome.GetFileVersion();
		if (Environment.Is64BitProcess)
		{
			text += " - 64bit";
		}
		// Appends " - 64bit" to the file version in a 64-bit process and puts the result in
		// parentheses after the product title.
		return $"{"PCSWMM Professional 2D"} ({text})";
	}

	private static void InitializeMessageDefaults()
	{
		FormMessage.DefaultCaption = GetAppTitle();
		FormMessage.ButtonsCallback = HandlerCache.ButtonListHandler ?? (HandlerCache.ButtonListHandler = FormMain.ApplyButtonRenderers);
		CultureInfo currentCulture = Thread.CurrentThread.CurrentCulture;
		// Forces '.' as the decimal separator on the main thread's culture, so numbers format and
		// parse with a dot whatever the user's locale.
		if (currentCulture.NumberFormat.NumberDecimalSeparator != ".")
		{
			currentCulture.NumberFormat.NumberDecimalSeparator = ".";
		}
	}

	private static void InitializeApplication()
	{
		Application.EnableVisualStyles();
		Application.SetCompatibleTextRenderingDefault(defaultValue: false);
		Application.ThreadException += HandlerCache.ThreadExceptionHandler ?? (HandlerCache.ThreadExceptionHandler = OnThreadException);
		// This must run before any window is created. CatchException sends UI-thread exceptions to
		// ThreadException instead of ending the process.
		Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
		AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
		Localizer2.Initialize();
		SetNevronLicense();
	}

	private static void SetNevronLicense()
	{
		Nevron.NLicense license = new Nevron.NLicense("YOUR-NEVRON-LICENSE-KEY");
		Nevron.NLicenseManager.Instance.SetLicense(license);
		Nevron.NLicenseManager.Instance.LockLicense = true;
	}

	private static void OnThreadException(object sender, ThreadExceptionEventArgs e)
	{
		HandleException(e.Exception);
	}

	/// <summary>
	/// Returns true with a new welcome form when the license allows running. Otherwise it may ask
	/// the user to continue, then shows the activation dialog and returns true only if method_4 is
	/// true afterwards; on that path welcomeForm stays null.
	/// </summary>
	private static bool CheckLicense(out FormWelcome welcomeForm)
	{
		welcomeForm = null;
		LicenseManager licenseManager = LicenseManager.GetInstance();
		if (!licenseManager.CanRun(out var showMessage))
		{
			if (showMessage)
			{
				FormMessage formMessage = new FormMessage(licenseManager.GetLastError(), null, MessageButtons.YesNo, MessageBoxIcon.Hand);
				formMessage.SetYesText(Localizer2.GetLocalizedString("2446"));
				formMessage.SetCancelText(Localizer2.GetLocalizedString("199"), true);
				formMessage.ShowDialog();
				DlgResult dlgResult = FormMessage.LastResult;
				formMessage.Dispose();
				// Any answer but Yes, including closing the dialog, ends start-up.
				if (dlgResult != DlgResult.Yes)
				{
					return false;
				}
			}
			using (Activation activation = new Activation(false))
			{
				activation.ShowInTaskbar = true;
				activation.ShowDialog();
				if (!activation.method_4())
				{
					return false;
				}
			}
			NotesEditor.SaveAuthor(FormMain.userDisplayName);
		}
		else
		{
			welcomeForm = new FormWelcome();
		}
		return true;
	}

	/// <summary>
	/// Measures font and DPI scaling with a throwaway form, where 6x13 font units or 96 DPI mean
	/// 100%. Example: at 144 DPI baseScale becomes 1.5; at or below 96 DPI baseScale is left
	/// unchanged.
	/// </summary>
	private static void InitializeScaling()
	{
		Form form = new Form();
		form.AutoScaleMode = AutoScaleMode.Font;
		if (form.AutoScaleDimensions.Width > 6f)
		{
			AppHelpers.SetScaleFactors(form.AutoScaleDimensions.Width / 6f, form.AutoScaleDimensions.Height / 13f);
		}
		form.AutoScaleMode = AutoScaleMode.Dpi;
		if (form.AutoScaleDimensions.Width > 96f)
		{
			AppHelpers.baseScale = form.AutoScaleDimensions.Width / 96f;
		}
		form.Dispose();
	}

	private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
	{
		HandleException((Exception)e.ExceptionObject);
	}

	/// <summary>
	/// Does nothing while the main form is null or being disposed. Off the UI thread the exception
	/// is only logged; on the UI thread an error dialog titled with the exception's type name is
	/// shown.
	/// </summary>
	private static void HandleException(Exception exception)
	{
		FormMain mainForm = AppContext.MainForm;
		if (mainForm != null && !mainForm.Disposing && !mainForm.IsDisposed)
		{
			if (mainForm.InvokeRequired)
			{
				mainForm.WriteLogMessage(exception?.ToString(), FormMessage.DefaultCaption);
			}
			else
			{
				AppHelpers.ShowErrorDialog(exception, exception?.GetType().Name);
			}
		}
	}

	/// <summary>
	/// Brings forward another same-named process whose window handle is recorded under Processes
	/// with a path that matches filePath, ignoring case and surrounding spaces. It returns false
	/// for an empty or missing path, when nothing matches, or on any error.
	/// </summary>
	public static bool ActivateExistingInstance(string filePath)
	{
		try
		{
			if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
			{
				Process currentProcess = Process.GetCurrentProcess();
				Process[] processesByName = Process.GetProcessesByName(currentProcess.ProcessName);
				for (int i = 0; i < processesByName.Length; i++)
				{
					if (processesByName[i].MainWindowHandle != currentProcess.MainWindowHandle && AppHelpers.EqualsIgnoreCaseTrimmed(AppHelpers.ReadRegistryString(null, "Processes", processesByName[i].MainWindowHandle.ToString(), ""), filePath))
					{
						NativeMethods.SetForegroundWindow(processesByName[i].MainWindowHandle);
						return true;
					}
				}
			}
			return false;
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
			return false;
		}
	}
}
