/*
 * Manages the bundled Python environment used for scripting and notebooks. It locates the
 * interpreter under the app-data folder, checks that the interpreter and the packages in its
 * requirements.txt are present, and installs them from zip packages. Those zips come from the
 * tools folder or are extracted from a bundled "Scripting Packages.zip", then unpacked into the
 * interpreter, notebooks, tools or script folders, and pip installs the requirements. Readiness is
 * checked in sequence: pythonValid must hold before default packages are checked, and both must
 * hold before the ready state is set. Dates, folders, the instance and the importer table are
 * static caches filled on first use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;
using PCSWMM.Scripts;

internal class DefaultPythonInterpreter : PyInterpreter
{
	private const string ScriptingPackagesName = "Scripting Packages";

	private const string ImportersPackageName = "Importers";

	internal const string AppFolderName = "PCSWMM";

	internal const string NotebooksFolderName = "Notebooks";

	internal const string DashboardsFolderName = "Dashboards";

	internal const string NotebooksPackageName = "Notebooks for PCSWMM Distribution";

	internal const string PythonVersion = "3.10.10";

	internal const string PythonDllName = "python310.dll";

	internal const string RequirementsFileName = "requirements.txt";

	internal const string CheckImportersKey = "CheckImporters";

	/// <summary>
	/// Filled lazily; a Year below 2000, as in the default DateTime, means it has not been computed
	/// yet.
	/// </summary>
	private static DateTime buildDate;

	private static DateTime versionDate;

	/// <summary>
	/// Single shared instance created by GetInstance.
	/// </summary>
	private static DefaultPythonInterpreter instance;

	private static string pythonRootFolder;

	private static string notebooksRootFolder;

	internal static Action<string> StatusCallback;

	private string caption;

	private IProgressBar progressBar;

	/// <summary>
	/// Last value applied by SetReadyState, so its side effects run only when the state actually
	/// changes.
	/// </summary>
	private bool readyState;

	/// <summary>
	/// Callback stored by RunStartupAsync and invoked by OnRequirementsInstalled once the
	/// asynchronous pip run finishes.
	/// </summary>
	private Action onInstalled;

	/// <summary>
	/// Set only by ValidateDefaultPackages; once true, later validation calls return immediately.
	/// </summary>
	private bool defaultPackagesValid;

	/// <summary>
	/// Once true, IsReadyToRun does not call Validate again; EnsureDefaultPackagesAsync refreshes
	/// it.
	/// </summary>
	private bool pythonValid;

	/// <summary>
	/// Keyed by importer script file name, which is how TryGetImporter and FindModifiedImporters
	/// look entries up.
	/// </summary>
	private static Dictionary<string, ScriptInfo2> importers;

	/// <summary>
	/// Returns a fixed timestamp. Zip files written before it count as current for this build.
	/// </summary>
	internal static DateTime GetBuildDate()
	{
		if (buildDate.Year < 2000)
		{
			buildDate = new DateTime(2024, 12, 6, 8, 8, 8);
		}
		return buildDate;
	}

	/// <summary>
	/// True only when the file exists and was last written before the build date; a missing file or
	/// any IO error gives false.
	/// </summary>
	private static bool IsOlderThanBuild(string path)
	{
		try
		{
			if (File.Exists(path) && new FileInfo(path).LastWriteTime < GetBuildDate())
			{
				return true;
			}
		}
		catch
		{
		}
		return false;
	}

	internal static DateTime GetVersionDate()
	{
		if (versionDate.Year < 2000)
		{
			versionDate = ComputeVersionDate();
		}
		return versionDate;
	}

	/// <summary>
	/// Maps the version from the newest license XML to a release date. The latest key maps to the
	/// build date. An unknown version, a null result or any exception keeps the fallback date.
	/// </summary>
	private static DateTime ComputeVersionDate()
	{
		DateTime result = new DateTime(2008, 8, 8);
		Dictionary<string, DateTime> dictionary = new Dictionary<string, DateTime>();
		dictionary.Add("7.4", new DateTime(2021, 5, 26));
		dictionary.Add("7.5", new DateTime(2022, 7, 15));
		dictionary.Add("7.6", new DateTime(2023, 5, 18));
		dictionary.Add("7.7", GetBuildDate());
		try
		{
			string key = ReadLatestXmlVersion();
			if (key != null && dictionary.TryGetValue(key, out var value))
			{
				result = value;
			}
		}
		catch
		{
		}
		return result;
	}

	/// <summary>
	/// Created on first call with the main form as its progress bar, and validated immediately.
	/// </summary>
	internal static DefaultPythonInterpreter GetInstance()
	{
		if (instance == null)
		{
			instance = new DefaultPythonInterpreter(AppContext.MainForm, true);
		}
		return instance;
	}

	/// <summary>
	/// The folder is created on the first call only; later calls return the cached path without
	/// checking it again.
	/// </summary>
	internal static string GetPythonRootFolder()
	{
		if (pythonRootFolder == null)
		{
			pythonRootFolder = Path.Combine(AppHelpers.GetAppDataDirectory(), "PCSWMM7.7");
			if (!Directory.Exists(pythonRootFolder))
			{
				Directory.CreateDirectory(pythonRootFolder);
			}
		}
		return pythonRootFolder;
	}

	/// <summary>
	/// The Dashboards subfolder is created together with the root, and only on the first call.
	/// </summary>
	internal static string GetNotebooksRootFolder()
	{
		if (notebooksRootFolder == null)
		{
			notebooksRootFolder = Path.Combine(AppHelpers.GetAppDataDirectory(), "Notebooks");
			if (!Directory.Exists(notebooksRootFolder))
			{
				Directory.CreateDirectory(notebooksRootFolder);
			}
			string text = Path.Combine(notebooksRootFolder, "Dashboards");
			if (!Directory.Exists(text))
			{
				Directory.CreateDirectory(text);
			}
		}
		return notebooksRootFolder;
	}

	internal override string Caption => caption;

	internal override bool IsDefault => true;

	/// <summary>
	/// Depends on Folder, which the constructor sets.
	/// </summary>
	internal string GetJupyterLabExePath()
	{
		return Path.Combine(Folder, "Scripts", "jupyter-lab.exe");
	}

	/// <summary>
	/// Name must be set before Folder because Folder is built from it. Validation runs only when
	/// requested.
	/// </summary>
	internal DefaultPythonInterpreter(IProgressBar bar, bool validate = true)
		: base(null, null)
	{
		progressBar = bar;
		BuildCaption();
		Name = GetPythonPackageName();
		Folder = Path.Combine(GetPythonRootFolder(), Name);
		if (validate)
		{
			Validate();
		}
	}

	/// <summary>
	/// Bitness follows FormMain.FilledOptionEnabled; when true this yields "Python3.10.10-64bit".
	/// The same name selects the interpreter folder and the zip package that InstallFromArchive
	/// looks for.
	/// </summary>
	internal static string GetPythonPackageName()
	{
		string text = (FormMain.FilledOptionEnabled ? "64" : "32");
		return $"Python{"3.10.10"}-{text}bit";
	}

	internal void BuildCaption()
	{
		string text = (FormMain.FilledOptionEnabled ? "64" : "32");
		caption = $"Python {"3.10.10"} {text} bit ({Localizer2.GetLocalizedString("462")})";
	}

	internal async Task<bool> IsReadyAsync()
	{
		return await Task.Run(() => IsReadyToRun());
	}

	/// <summary>
	/// Runs Validate until it first succeeds, then checks the default packages only while they are
	/// not yet known valid. Readiness is set only when both hold. Otherwise a previously set ready
	/// state is cleared and false is returned.
	/// </summary>
	protected override bool IsReadyToRun()
	{
		if (!pythonValid)
		{
			pythonValid = Validate();
			if (!pythonValid)
			{
				return false;
			}
		}
		if (pythonValid && !defaultPackagesValid)
		{
			ValidateDefaultPackages();
		}
		if (pythonValid && defaultPackagesValid)
		{
			SetReadyState(ready: true);
			return true;
		}
		if (readyState)
		{
			SetReadyState(ready: false);
		}
		return false;
	}

	private bool GetReadyState()
	{
		return readyState;
	}

	/// <summary>
	/// Acts only on a real change. If startup is still in progress, it queues a navigation that
	/// shows the right dock when the backstage view is visible, then reloads the license.
	/// </summary>
	private void SetReadyState(bool ready)
	{
		if (readyState != ready)
		{
			readyState = ready;
			if (!AppContext.MainForm.IsStartupComplete2())
			{
				Help.pendingNavigation = delegate
				{
					Backstage backstage = AppContext.MainForm?.BackstageView;
					if (backstage != null && backstage.Visible)
					{
						AppContext.MainForm.ShowRightDock();
					}
				};
				Help.LoadLicense();
			}
		}
	}

	/// <summary>
	/// Declared async void, so callers cannot await it. When already ready it opens the help page
	/// instead of prompting.
	/// </summary>
	internal async void EnsurePythonReadyAsync()
	{
		if (!IsReady)
		{
			await PromptInstallPythonAsync(true);
		}
		else
		{
			AppHelpers.OpenFileInBackground(HelpAwareForm.GetHelpUrl(274));
		}
	}

	/// <summary>
	/// True only when the user picks command 1 (install) and the package setup then succeeds.
	/// </summary>
	internal override async Task<bool> PromptInstallPythonAsync(bool isInstall = false)
	{
		if (ShowInstallDialog(isInstall) == 1 && await EnsureDefaultPackagesAsync())
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns the id of the chosen command link: 1 installs, 2 cancels, and 1 is the default.
	/// Link, content and footer texts differ when isInstall is set.
	/// </summary>
	private int ShowInstallDialog(bool isInstall)
	{
		TaskDialog taskDialog = new TaskDialog(AppContext.MainForm);
		string header = Localizer2.GetLocalizedString("10971");
		string text = Localizer2.GetLocalizedString("10972");
		if (isInstall)
		{
			text = text + "<br/>" + Localizer2.GetLocalizedString("10973");
		}
		taskDialog.AddCommandLink(1, Resources.python48, header, text);
		header = Localizer2.GetLocalizedString("10974");
		text = ((!isInstall) ? Localizer2.GetLocalizedString("10060") : Localizer2.GetLocalizedString("10975"));
		taskDialog.AddCommandLink(2, Resources.cancel48, header, text);
		header = Localizer2.GetLocalizedString("10976");
		text = Localizer2.GetLocalizedString("10969");
		string footerText = ((!isInstall) ? Localizer2.GetLocalizedString("3970") : Localizer2.GetLocalizedString("10977"));
		taskDialog.SetContent(header, text, footerText, TaskDialogButtons.None, 1);
		header = HelpAwareForm.GetHelpUrl(274);
		text = Localizer2.GetLocalizedString("7335");
		taskDialog.SetFooterLink(header, text);
		return taskDialog.ShowChoice();
	}

	/// <summary>
	/// Fails early with a setup message when offline. The install steps then run in order. The
	/// finally block revalidates the interpreter whatever the outcome, so pythonValid reflects what
	/// is on disk even after an exception.
	/// </summary>
	internal async Task<bool> EnsureDefaultPackagesAsync()
	{
		try
		{
			if (!await Help.IsOnlineAsync())
			{
				ShowSetupError();
				return false;
			}
			AppContext.MainForm.ShowPythonInstaller();
			ResetPackages();
			InstallNotebooks();
			InstallDefaultTools();
			InstallImporters();
			return true;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
			return false;
		}
		finally
		{
			pythonValid = Validate();
			if (pythonValid)
			{
				IsReadyToRun();
			}
		}
	}

	/// <summary>
	/// Removes the old lab extension folder first so it does not survive the new extraction. Errors
	/// are shown to the user, not thrown.
	/// </summary>
	internal void InstallFromArchive(Action<string> onLog, Action onStart)
	{
		try
		{
			RemoveLegacyLabExtension();
			if (TryLocatePackageZip(Name, out var path))
			{
				ExtractPython(path);
				InstallRequirements(onLog, onStart);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Uses a cached "&lt;name&gt;.zip" in the tools folder if it predates the build. Otherwise the
	/// bundled "Scripting Packages.zip" must exist in the application folder. It is copied to the
	/// tools folder when the cached copy is missing or newer than the build, or older than the
	/// bundled file. The matching entry is then extracted beside it. Returns false with a message
	/// when the bundle or entry is absent.
	/// </summary>
	internal static bool TryLocatePackageZip(string packageName, out string packagePath)
	{
		packagePath = null;
		try
		{
			string text = Path.Combine(ScriptToolLauncher.GetToolsFolder(), packageName + ".zip");
			if (IsOlderThanBuild(text))
			{
				packagePath = text;
				return true;
			}
			string text2 = Path.Combine(FormMain.ApplicationFolder, "Scripting Packages.zip");
			if (!File.Exists(text2))
			{
				AppHelpers.ShowErrorWithPrefix(text2);
				return false;
			}
			text = Path.Combine(ScriptToolLauncher.GetToolsFolder(), "Scripting Packages.zip");
			// IsOlderThanBuild also returns false for a missing file, so a first run always copies
			// the bundle.
			if (!IsOlderThanBuild(text))
			{
				File.Copy(text2, text, overwrite: true);
			}
			else
			{
				FileInfo fileInfo = new FileInfo(text);
				FileInfo fileInfo2 = new FileInfo(text2);
				if (fileInfo.LastWriteTime < fileInfo2.LastWriteTime)
				{
					File.Copy(text2, text, overwrite: true);
				}
			}
			text2 = text;
			// From here packageName carries the ".zip" suffix, so entry matching and the error
			// message both use the file name.
			packageName += ".zip";
			text = Path.Combine(ScriptToolLauncher.GetToolsFolder(), packageName);
			using (ZipArchive zipArchive = ZipFile.OpenRead(text2))
			{
				foreach (ZipArchiveEntry entry in zipArchive.Entries)
				{
					// Matches on the entry's file name only, trimmed and case-insensitive, so the
					// entry's folder inside the bundle does not matter.
					if (AppHelpers.EqualsIgnoreCaseTrimmed(entry.Name, packageName))
					{
						packagePath = text;
						entry.ExtractToFile(packagePath, overwrite: true);
						return File.Exists(packagePath);
					}
				}
			}
			AppHelpers.ShowErrorWithPrefix(packageName);
			return false;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
			return false;
		}
	}

	/// <summary>
	/// Same test as IsOlderThanBuild, but against the license version date.
	/// </summary>
	private static bool IsOlderThanVersion(string path)
	{
		try
		{
			if (File.Exists(path) && new FileInfo(path).LastWriteTime < GetVersionDate())
			{
				return true;
			}
		}
		catch
		{
		}
		return false;
	}

	/// <summary>
	/// Any failure to delete is ignored, so installation continues regardless.
	/// </summary>
	private void RemoveLegacyLabExtension()
	{
		try
		{
			string path = Path.Combine(Folder, "share\\jupyter\\labextensions\\chi-pcswmm");
			if (Directory.Exists(path))
			{
				Directory.Delete(path, recursive: true);
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Writes the JupyterLab translation setting for the current culture, with hyphens turned into
	/// underscores. For example "fr-FR" becomes "fr_FR". An existing file keeps its other lines. A
	/// missing file, or a locale value that cannot be parsed, gets a minimal JSON object. An
	/// existing file without a locale key is written back unchanged. All errors are swallowed.
	/// </summary>
	internal static void WriteLocaleSettings()
	{
		List<string> list = new List<string>();
		string text = Localizer2.GetCultureName();
		string text2 = Path.Combine(GetPythonRootFolder(), "Jupyter\\user-settings\\@jupyterlab\\translation-extension");
		try
		{
			if (!Directory.Exists(text2))
			{
				Directory.CreateDirectory(text2);
			}
			text = text.Replace("-", "_");
			text2 = Path.Combine(text2, "plugin.jupyterlab-settings");
			ReadExistingLocaleSettings(ref list, ref text2, ref text);
			if (list.Count == 0)
			{
				list.Add("{");
				list.Add("    \"locale\": \"" + text + "\"");
				list.Add("}");
			}
			File.WriteAllLines(text2, list);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Restores example notebooks first, then makes sure Python is ready. If jupyter-lab.exe is
	/// already present, onReady runs at once. Otherwise, after confirmation, onReady is deferred
	/// until the asynchronous pip install completes.
	/// </summary>
	internal async Task<bool> RunStartupAsync(Action onReady, Action<string> onLog)
	{
		if (NotebooksMissing())
		{
			InstallNotebooks();
		}
		if (!IsReady)
		{
			await PromptInstallPythonAsync(false);
			if (!IsReady)
			{
				return false;
			}
		}
		if (File.Exists(GetJupyterLabExePath()))
		{
			onReady?.Invoke();
			return true;
		}
		if (ShowInstallDialog(false) == 1)
		{
			onInstalled = onReady;
			// onLog is passed through, so when it is non-null the install runs asynchronously and
			// onInstalled fires from its completion.
			InstallRequirements(onLog, null);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Falls back to the main form when no progress bar was supplied. Archive contents go into
	/// Folder.
	/// </summary>
	private void ExtractPython(string zipPath)
	{
		using (FileStream stream = new FileStream(zipPath, FileMode.Open))
		{
			using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Read))
			{
				string text = string.Format(Localizer2.GetLocalizedString("10618"), Name);
				if (progressBar == null)
				{
					progressBar = AppContext.MainForm;
				}
				ProgressCounter progressCounter = new ProgressCounter(progressBar, text, 88, true);
				ZipHelper.ExtractZipArchive(archive, Folder, true, progressCounter);
			}
		}
	}

	/// <summary>
	/// Extracts the "Lib" package relative to the workbook folder by temporarily switching the
	/// current directory, which finally restores. Zero-length entries, which include directory
	/// entries, are skipped. The zip is deleted after a successful extraction. Access denied shows
	/// advice and rethrows; other errors are only reported.
	/// </summary>
	internal static void InstallIronPythonLibraries()
	{
		string currentDirectory = Directory.GetCurrentDirectory();
		try
		{
			string directoryName = Path.GetDirectoryName(FormMain.WorkbookPath);
			Directory.SetCurrentDirectory(directoryName);
			if (TryLocatePackageZip("Lib", out var str))
			{
				using (ZipArchive zipArchive = ZipFile.OpenRead(str))
				{
					foreach (ZipArchiveEntry entry in zipArchive.Entries)
					{
						if (entry.Length == 0L)
						{
							continue;
						}
						if (File.Exists(entry.FullName))
						{
							entry.ExtractToFile(entry.FullName, overwrite: true);
							continue;
						}
						directoryName = Path.GetDirectoryName(entry.FullName);
						if (!Directory.Exists(directoryName))
						{
							Directory.CreateDirectory(directoryName);
						}
						entry.ExtractToFile(entry.FullName);
					}
				}
				File.Delete(str);
			}
		}
		catch (UnauthorizedAccessException ex)
		{
			FormMessage.ShowTextWithIcon("Error occurred while installing libraries for IronPython:\r\n" + ex.Message + "\r\n\r\nSince python libraries were not installed, you may get errors when running scripts.\r\nIf that is the case, please restart PCSWMM as an administrator and try again.", MessageBoxIcon.Error);
			throw;
		}
		catch (Exception ex2)
		{
			AppHelpers.ShowErrorDialog(ex2, "Error occurred while installing libraries for IronPython:\r\n");
		}
		finally
		{
			Directory.SetCurrentDirectory(currentDirectory);
		}
	}

	/// <summary>
	/// Needs a valid interpreter and a requirements.txt. The progress maximum is the number of
	/// parsed packages, or 150 when parsing gives nothing. With onLog, pip runs asynchronously and
	/// OnRequirementsInstalled is its completion callback; without it, packages install
	/// synchronously and the callback is called directly.
	/// </summary>
	private void InstallRequirements(Action<string> onLog = null, Action onStart = null)
	{
		if (!Validate() || !TryGetRequirementsFile(out var requirementsPath))
		{
			return;
		}
		if (onStart != null)
		{
			onStart();
		}
		string text = Localizer2.GetLocalizedString("10708");
		int num = 150;
		Dictionary<string, TPythonPackage> dictionary = pyiInstaller.LoadPackages(requirementsPath);
		if (dictionary != null && dictionary.Count > 0)
		{
			num = dictionary.Count;
		}
		progressBar.SetProgressBar(text, num);
		if (onLog != null)
		{
			RunPipInstall(requirementsPath, onLog, OnRequirementsInstalled);
			return;
		}
		InstallPackages(requirementsPath, onLog, true);
		OnRequirementsInstalled();
	}

	/// <summary>
	/// Clears the cached package list so it is reloaded after pip changes the environment.
	/// </summary>
	private void RunPipInstall(string requirementsPath, Action<string> onLog, Action onDone)
	{
		string args = $"-m pip install --no-warn-script-location --use-pep517 -r \"{requirementsPath}\"";
		if (onLog != null)
		{
			onLog(Localizer2.GetLocalizedString("10621") + "\r\n");
		}
		ResetPackages();
		string consoleOutput;
		AppHelpers.RunCommandAsync(ExePath, args, onDone, out consoleOutput, onLog, getEnvs());
	}

	/// <summary>
	/// Marks the defaults valid only when every name in requirements.txt appears in the installed
	/// package list, compared case-insensitively. For example, a requirement "pandas" with only
	/// "NumPy" installed finds pandas missing, and the flag stays false. A missing or empty
	/// requirements.txt leaves the flag false. Errors are shown, not thrown.
	/// </summary>
	internal override void ValidateDefaultPackages()
	{
		string error = null;
		bool flag = true;
		if (defaultPackagesValid)
		{
			return;
		}
		try
		{
			if (Packages == null || Packages.Count == 0)
			{
				flag = LoadPackages(out error);
			}
			string text = Path.Combine(Folder, "requirements.txt");
			if (File.Exists(text))
			{
				Dictionary<string, TPythonPackage> dictionary = pyiInstaller.LoadPackages(text);
				if (dictionary != null && dictionary.Count > 0)
				{
					// Installed packages indexed by name so each requirement is a single lookup.
					Dictionary<string, TPythonPackage> dictionary2 = new Dictionary<string, TPythonPackage>(StringComparer.OrdinalIgnoreCase);
					TPythonPackage[] array = Packages?.ToArray();
					if (array != null)
					{
						for (int i = 0; i < array.Length; i++)
						{
							dictionary2[array[i].Name] = array[i];
						}
					}
					flag = false;
					foreach (KeyValuePair<string, TPythonPackage> item in dictionary)
					{
						if (!dictionary2.ContainsKey(item.Key))
						{
							flag = true;
							break;
						}
						dictionary2.Remove(item.Key);
					}
					if (!flag)
					{
						defaultPackagesValid = true;
					}
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Settings are extracted before the bar closes and the stored callback runs; an installer form
	/// is then asked to close itself.
	/// </summary>
	private void OnRequirementsInstalled()
	{
		ExtractJupyterSettings();
		progressBar.CloseBar();
		onInstalled?.Invoke();
		if (progressBar is FormInstallDefaultPython formInstallDefaultPython)
		{
			formInstallDefaultPython.RequestClose();
		}
	}

	private bool TryGetRequirementsFile(out string requirementsPath)
	{
		requirementsPath = Path.Combine(Folder, "requirements.txt");
		if (!File.Exists(requirementsPath))
		{
			AppHelpers.ShowErrorWithPrefix(requirementsPath);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Unpacks jupyter.zip from the interpreter folder into the shared Jupyter settings folder. The
	/// zip is kept, so this can run again.
	/// </summary>
	private void ExtractJupyterSettings()
	{
		string path = Path.Combine(Folder, "jupyter.zip");
		string text = Path.Combine(GetPythonRootFolder(), "Jupyter");
		ExtractPackage(path, text, false);
	}

	/// <summary>
	/// A missing zip is skipped silently. When deleteZip is set, the zip is deleted even if
	/// extraction failed.
	/// </summary>
	private void ExtractPackage(string zipPath, string targetFolder, bool deleteZip = true)
	{
		try
		{
			if (File.Exists(zipPath))
			{
				using (FileStream stream = new FileStream(zipPath, FileMode.Open))
				{
					using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Read))
					{
						ZipHelper.ExtractZipArchive(archive, targetFolder, true, null);
					}
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			if (deleteZip)
			{
				DeleteFileQuietly(zipPath);
			}
		}
	}

	/// <summary>
	/// Counts example notebooks in all subfolders; fewer than three means they need reinstalling.
	/// </summary>
	private bool NotebooksMissing()
	{
		if (Directory.GetFiles(GetNotebooksRootFolder(), "Example *.ipynb", SearchOption.AllDirectories).Length < 3)
		{
			return true;
		}
		return false;
	}

	private void InstallNotebooks()
	{
		if (TryLocatePackageZip("Notebooks for PCSWMM Distribution", out var path))
		{
			ExtractPackage(path, GetNotebooksRootFolder());
		}
	}

	private void InstallDefaultTools()
	{
		InstallNamedPackage("Fire Flow Analysis");
		InstallNamedPackage("System Curve Analyzer");
	}

	/// <summary>
	/// Unpacks the named package into the tools folder and then deletes its zip.
	/// </summary>
	internal void InstallNamedPackage(string packageName)
	{
		if (TryLocatePackageZip(packageName, out var path))
		{
			ExtractPackage(path, ScriptToolLauncher.GetToolsFolder());
		}
	}

	/// <summary>
	/// The registry flag defaults to true when absent. When it is true and Python is not ready, a
	/// successful install returns early, since EnsureDefaultPackagesAsync already installed
	/// importers. When the flag is false, importers are reinstalled only if a registered importer
	/// file is missing. Installing clears the flag. All errors are swallowed.
	/// </summary>
	internal async void RunImporterCheckAsync()
	{
		try
		{
			string dbValue = Activation.GetRegistryPath();
			bool flag = AppHelpers.ReadRegistryBool(null, "CheckImporters", dbValue, true);
			if (!flag)
			{
				flag = ImportersMissing();
			}
			else if (!IsReady && await PromptInstallPythonAsync(isInstall: true))
			{
				return;
			}
			if (flag)
			{
				InstallImporters();
				AppHelpers.WriteRegistryObject(null, "CheckImporters", dbValue, false);
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// True as soon as any registered importer's file is missing; an exception returns the result
	/// found so far.
	/// </summary>
	private bool ImportersMissing()
	{
		bool result = false;
		Dictionary<string, ScriptInfo2> dictionary = GetImporterDefinitions();
		try
		{
			foreach (ScriptInfo2 value in dictionary.Values)
			{
				if (!File.Exists(value.GetFilePath()))
				{
					result = true;
					break;
				}
			}
			return result;
		}
		catch
		{
			return result;
		}
	}

	/// <summary>
	/// Edited importers are backed up only when the user chooses the backup option. Extraction
	/// always follows and overwrites the script folder.
	/// </summary>
	private void InstallImporters()
	{
		if (!TryLocatePackageZip("Importers", out var path))
		{
			return;
		}
		List<string> list = new List<string>();
		List<string> list2 = FindModifiedImporters(path, list);
		if (list.Count > 0 && ConfirmImporterReplace(list))
		{
			BackupImporters(list2);
		}
		ExtractPackage(path, ScriptBase.ScriptFolder);
	}

	/// <summary>
	/// Built once and rebuilt only after ResetImporterDefinitions. Titles are localized when built,
	/// so a reset picks up a changed language.
	/// </summary>
	internal static Dictionary<string, ScriptInfo2> GetImporterDefinitions()
	{
		if (importers == null)
		{
			importers = new Dictionary<string, ScriptInfo2>();
			RegisterImporter(new ScriptInfo2("infoswmm_importer.py", Localizer2.GetLocalizedString("20014"), "infoswmm_importer\\infoswmm_importer.py"));
			RegisterImporter(new ScriptInfo2("infowater_importer.py", Localizer2.GetLocalizedString("20018"), "infowater_importer\\infowater_importer.py"));
			RegisterImporter(new ScriptInfo2("hydra_importer.py", Localizer2.GetLocalizedString("20009"), null));
			RegisterImporter(new ScriptInfo2("mu_importer.py", Localizer2.GetLocalizedString("20006"), null));
			RegisterImporter(new ScriptInfo2("watercad_importer.py", Localizer2.GetLocalizedString("20021"), null));
			RegisterImporter(new ScriptInfo2("xp_importer.py", Localizer2.GetLocalizedString("20001"), null));
			RegisterImporter(new ScriptInfo2("hydrocad_importer.py", Localizer2.GetLocalizedString("20025"), null));
		}
		return importers;
	}

	internal static void ResetImporterDefinitions()
	{
		importers = null;
	}

	/// <summary>
	/// A ".py" entry counts as modified when its target already exists and is not older than the
	/// version date. Every such path is returned for backup, but titles are added only for
	/// registered importers. On error, the partial list is returned.
	/// </summary>
	private List<string> FindModifiedImporters(string zipPath, List<string> modifiedTitles)
	{
		List<string> list = new List<string>();
		Dictionary<string, ScriptInfo2> dictionary = GetImporterDefinitions();
		try
		{
			string scriptFolder = ScriptBase.ScriptFolder;
			using (FileStream stream = new FileStream(zipPath, FileMode.Open))
			{
				using (ZipArchive zipArchive = new ZipArchive(stream, ZipArchiveMode.Read))
				{
					if (zipArchive.Entries.Count > 0)
					{
						foreach (ZipArchiveEntry entry in zipArchive.Entries)
						{
							if (!entry.Name.EndsWith(".py"))
							{
								continue;
							}
							string text = Path.Combine(scriptFolder, entry.FullName);
							if (File.Exists(text) && !IsOlderThanVersion(text))
							{
								string fileName = Path.GetFileName(text);
								if (dictionary.TryGetValue(fileName, out var value))
								{
									modifiedTitles.Add($"{value.GetTitle()} ({fileName})");
								}
								list.Add(text);
							}
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		return list;
	}

	/// <summary>
	/// Both the file name and the full path must match the registered importer, so a copy elsewhere
	/// with the same name is not treated as the importer.
	/// </summary>
	internal static bool TryGetImporter(string path, out ScriptInfo2 importer)
	{
		if (GetImporterDefinitions().TryGetValue(Path.GetFileName(path), out importer) && AppHelpers.EqualsIgnoreCaseTrimmed(path, importer.GetFilePath()))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Picks the most recently written matching XML file in app data and returns the version parsed
	/// from it; returns null when none exists.
	/// </summary>
	internal static string ReadLatestXmlVersion()
	{
		string result = null;
		DirectoryInfo directoryInfo = new DirectoryInfo(AppHelpers.GetAppDataDirectory());
		FileInfo[] files = directoryInfo.GetFiles("pcswmm *.xml", SearchOption.TopDirectoryOnly);
		if (files != null && files.Length != 0)
		{
			FileInfo fileInfo = files[0];
			for (int i = 1; i < files.Length; i++)
			{
				if (files[i].LastWriteTime > fileInfo.LastWriteTime)
				{
					fileInfo = files[i];
				}
			}
			return LicenseXmlParser.ParseLicense(fileInfo.FullName).GetVersion();
		}
		return result;
	}

	internal static void ShowSetupError()
	{
		FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7828") + "\r\n" + Localizer2.GetLocalizedString("8253"), MessageBoxIcon.Hand);
	}

	/// <summary>
	/// Replaces the quoted value after the first "locale": key and copies every other line as is.
	/// For example, with locale "fr_FR", a line "locale": "en_US", becomes "locale": "fr_FR",. If
	/// either quote is missing, the list is cleared so the caller writes a fresh file. Only lines
	/// is changed through its ref.
	/// </summary>
	private static void ReadExistingLocaleSettings(ref List<string> lines, ref string localePath, ref string locale)
	{
		if (File.Exists(localePath))
		{
			string text = "\"locale\":";
			string[] array = File.ReadAllLines(localePath);
			bool flag = false;
			for (int i = 0; i < array.Length; i++)
			{
				string text2 = array[i];
				if (!flag)
				{
					int num = text2.IndexOf(text);
					if (num >= 0)
					{
						int num2 = text2.IndexOf('"', num + text.Length);
						int num3 = text2.IndexOf("\"", num2 + 1);
						// A missing opening quote gives -1, which is never above num, so malformed
						// lines land here.
						if (num2 <= num || num3 <= num2)
						{
							lines.Clear();
							return;
						}
						text2 = text2.Substring(0, num2 + 1) + locale + text2.Substring(num3);
						flag = true;
					}
				}
				lines.Add(text2);
			}
		}
	}

	/// <summary>
	/// Errors, including a file in use, are ignored.
	/// </summary>
	internal static void DeleteFileQuietly(string path)
	{
		try
		{
			File.Delete(path);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Returns true only when the backup link (id 1) is chosen; replace (id 0) is the default.
	/// </summary>
	internal static bool ConfirmImporterReplace(List<string> titles)
	{
		TaskDialog taskDialog = new TaskDialog(null);
		taskDialog.SetHelpTopic(275);
		string header = Localizer2.GetLocalizedString("6335");
		string text = Localizer2.GetLocalizedString("2");
		taskDialog.AddCommandLink(0, Resources.replace48, header, text);
		header = Localizer2.GetLocalizedString("3696");
		text = Localizer2.GetLocalizedString("3579");
		taskDialog.AddCommandLink(1, Resources.backup48, header, text);
		header = Localizer2.GetLocalizedString("3578");
		text = string.Join("<br/>", titles);
		taskDialog.SetContent(Localizer2.GetLocalizedString("4245"), header, text, TaskDialogButtons.None, 0);
		return taskDialog.ShowChoice() == 1;
	}

	/// <summary>
	/// Copies files into a Backup folder under the script folder, overwriting older backups. A file
	/// directly in the script folder goes straight into Backup. A file in a subfolder such as
	/// "infoswmm_importer" goes into Backup\infoswmm_importer.
	/// </summary>
	internal static void BackupImporters(List<string> files)
	{
		string directoryName = Path.Combine(ScriptBase.ScriptFolder, "Backup");
		if (!Directory.Exists(directoryName))
		{
			Directory.CreateDirectory(directoryName);
		}
		DirectoryInfo directoryInfo = new DirectoryInfo(ScriptBase.ScriptFolder);
		foreach (string item in files)
		{
			if (!File.Exists(item))
			{
				continue;
			}
			string directoryName2 = Path.GetDirectoryName(item);
			DirectoryInfo directoryInfo2 = new DirectoryInfo(directoryName2);
			string text;
			if (directoryInfo2.Parent.FullName != directoryInfo.Parent.FullName)
			{
				directoryName2 = Path.Combine(directoryName, Path.GetFileName(directoryName2));
				if (!Directory.Exists(directoryName2))
				{
					Directory.CreateDirectory(directoryName2);
				}
				text = Path.Combine(directoryName2, Path.GetFileName(item));
			}
			else
			{
				text = Path.Combine(directoryName, Path.GetFileName(item));
			}
			File.Copy(item, text, overwrite: true);
		}
	}

	/// <summary>
	/// Uses Add, so a duplicate name throws. The dictionary must already exist, as it does inside
	/// GetImporterDefinitions.
	/// </summary>
	internal static void RegisterImporter(ScriptInfo2 importer)
	{
		importers.Add(importer.GetName(), importer);
	}
}
