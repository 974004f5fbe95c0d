/*
 * Describes one Python interpreter by its folder. It checks that the folder holds a supported
 * Python of the right bitness, or a virtual environment built on one, and it drives pip through
 * that interpreter. Validate fills ExePath, Version, DllFilename and, for a virtual environment,
 * BaseFolder, and every pip call then runs ExePath with PYTHONHOME taken from getEnvs. Each
 * package operation records a pending action and a name in callback and callName.
 * LoadPackagesAsync later reloads Packages and ends with DoCallback, which compares the reloaded
 * list against that record to decide whether to show a success dialog, then clears it. IronPython
 * is a shared instance that has a name but no folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using PCSWMM.Utility;

namespace PCSWMM.Scripts {
	public class PyInterpreter {
		private static PyInterpreter ironPython;

		/// <summary>
		/// Built once by SupportedVersions and reused afterwards, including inside Validate's error
		/// message.
		/// </summary>
		private static string supportedVersions;

		/// <summary>
		/// Shared by all instances and built on the first Validate call, after SupportedVersions is
		/// available.
		/// </summary>
		private static string msg_InvalidPython;

		private static readonly string msg_InvalidVE = Localizer2.GetLocalizedString("10574");

		internal string Name;

		internal string Folder;

		internal bool IsPythonNet;

		internal bool IsVirtual;

		/// <summary>
		/// Filled by LoadPackages from pip list; getPackage, HavePackages and packagesInstalled
		/// read snapshots of it taken with ToArray.
		/// </summary>
		internal List<TPythonPackage> Packages;

		internal List<string> Scripts;

		/// <summary>
		/// Pending pip action, set by the install, uninstall and upgrade methods and consumed by
		/// DoCallback, which resets it to None.
		/// </summary>
		private CallbackAction callback;

		private string callName;

		/// <summary>
		/// Package list saved by InstallPackages before the reload, so that packagesInstalled can
		/// tell whether anything changed.
		/// </summary>
		private List<TPythonPackage> oldPackages;

		internal static PyInterpreter IronPython {
			get {
				if (ironPython == null) {
					ironPython = new PyInterpreter("IronPython (Deprecated)", null);
				}
				return ironPython;
			}
		}

		/// <summary>
		/// Accepts the current IronPython name and also the name "IronPython (Python 2.7)", after
		/// trimming.
		/// </summary>
		internal static bool IsIronPython(string name) {
			name = name?.Trim();
			if (name == IronPython.Name) {
				return true;
			}
			return name == "IronPython (Python 2.7)";
		}

		internal static string SupportedVersions {
			get {
				if (supportedVersions == null) {
					// The suffix follows the same flag that isSupportedPython uses to demand a
					// 64-bit python.exe, so the message matches the check.
					supportedVersions = string.Join(", ", FormPythonInterpreters.SupportedVersions);
					if (FormMain.FilledOptionEnabled) {
						supportedVersions += " (64 bit)";
					} else {
						supportedVersions += " (32 bit)";
					}
				}
				return supportedVersions;
			}
		}

		internal string ErrMsg { get; private set; }

		internal string ExePath { get; private set; }

		internal string BaseFolder { get; private set; }

		internal string Version { get; private set; }

		internal string DllFilename { get; private set; }

		internal virtual string Caption {
			get {
				return Name;
			}
		}

		internal virtual bool IsDefault {
			get {
				return false;
			}
		}

		/// <summary>
		/// For a virtual environment this returns the base install folder read from pyvenv.cfg,
		/// because that is the folder whose DLL isSupportedPython accepted.
		/// </summary>
		internal string Python38Folder {
			get {
				if (IsVirtual) {
					return BaseFolder;
				}
				return Folder;
			}
		}

		internal string ZipFileName {
			get {
				try {
					// For Version 3.8.10 this gives python38.zip; a null Version, or one without a
					// dot, throws, and the fallback name is returned instead.
					string[] parts = Version.Split('.');
					return string.Format("python{0}{1}.zip", parts[0], parts[1]);
				} catch {
					return "python38.zip";
				}
			}
		}

		/// <summary>
		/// IronPython has no folder, so it is keyed by name; every other interpreter is keyed by
		/// its folder.
		/// </summary>
		internal string Key {
			get {
				if (Folder == null) {
					return Name;
				}
				return Folder;
			}
		}

		public bool IsReady {
			get {
				return IsReadyToRun();
			}
		}

		internal PyInterpreter(string name, string folder) {
			Name = name?.Trim();
			Folder = folder?.Trim();
			IsPythonNet = false;
			IsVirtual = false;
			this.Scripts = new List<string>();
		}

		internal bool CreateRequirementsFile(string filePath, Action<string> showOutput = null) {
			try {
				string output;
				// pip freeze prints one name==version requirement per line, and each line is
				// written to the file unchanged.
				List<string> lines = AppHelpers.RunCommandCapture(ExePath, "-m pip freeze", out output, null, true, getEnvs());
				showOutput?.Invoke(output);
				// Empty output writes no file and returns false; any exception is shown in an
				// error dialog and also returns false.
				if (lines != null && lines.Count > 0) {
					using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write)) {
						using (StreamWriter writer = new StreamWriter(stream, AppHelpers.DefaultEncoding())) {
							for (int i = 0; i < lines.Count; i++) {
								writer.WriteLine(lines[i]);
							}
						}
					}
					return true;
				}
			} catch (Exception ex) {
				AppHelpers.ShowErrorDialog(ex, null);
			}
			return false;
		}

		internal void InstallPackages(string requirements, Action<string> showOutput, bool wait = true) {
			string arguments = string.Format("-m pip install -r \"{0}\"", requirements);
			showOutput?.Invoke(Localizer2.GetLocalizedString("10621") + "\r\n");
			callback = CallbackAction.InstallPackages;
			callName = Path.GetFileName(requirements);
			// Packages is swapped for an empty list so that DoCallback, after LoadPackagesAsync
			// refills it, compares fresh results against the saved list.
			oldPackages = Packages;
			Packages = new List<TPythonPackage>();
			runPip(arguments, showOutput, wait);
		}

		internal void InstallPackage(TPythonPackage package, Action<string> showOutput) {
			InstallPackage(package.Name, package.Version, showOutput);
		}

		internal void InstallPackage(string name, string version, Action<string> showOutput) {
			callback = CallbackAction.InstallPackage;
			callName = name;
			string requirement = name;
			// Without a version pip installs the latest; with name numpy and version 1.24, the
			// argument becomes "numpy==1.24".
			if (!string.IsNullOrEmpty(version)) {
				requirement = requirement + "==" + version;
			}
			runPip("-m pip install " + quoteArgument(requirement), showOutput, true);
		}

		internal void UninstallPackage(string name, Action<string> ShowOutput) {
			callback = CallbackAction.UninstallPackage;
			callName = name;
			runPip("-m pip uninstall -y " + quoteArgument(name), ShowOutput, true);
		}

		internal void UpgradePackage(string name, Action<string> ShowOutput) {
			callback = CallbackAction.UpgragePackage;
			callName = name;
			runPip("-m pip install --upgrade " + quoteArgument(name), ShowOutput, true);
		}

		/// <summary>
		/// The base modules JupyterLab runs on, comma-separated as PCSWMMpy.InstallWheel takes them.
		/// </summary>
		internal static string JupyterBaseModules() {
			return "jupyterlab,ipykernel";
		}

		/// <summary>
		/// Installs a comma-separated list of requirements in one pip call, e.g.
		/// "ipywidgets,tornado==6.1". False when the interpreter is missing or pip reports an error.
		/// </summary>
		internal bool InstallModules(string modules, Action<string> showOutput) {
			string arguments = "-m pip install --no-warn-script-location";
			// A null list is treated as empty and blank entries are skipped, so "a,,b" adds two
			// arguments.
			foreach (string module in (modules ?? string.Empty).Split(',')) {
				if (module.Trim().Length > 0) {
					arguments = arguments + " " + quoteArgument(module.Trim());
				}
			}
			string errors;
			List<string> output = AppHelpers.RunCommandCapture(ExePath, arguments, out errors, showOutput, true, getEnvs());
			// pip also writes warnings to stderr, so only its ERROR lines count as a failure.
			return output != null && (errors == null || !errors.Contains("ERROR:"));
		}

		internal void DoCallback() {
			TPythonPackage package;
			// Each case judges the reloaded Packages: a single install succeeded if the name is
			// now present, an uninstall if it is gone, an upgrade if it is present and not
			// obsolete, and a requirements install if the list changed.
			switch (callback) {
			case CallbackAction.InstallPackage:
				package = getPackage(callName);
				if (package != null) {
					AppHelpers.ShowSuccessDialog(Localizer2.GetLocalizedString("10548"), Localizer2.GetLocalizedString("10623"), callName, null);
				}
				break;
			case CallbackAction.InstallPackages:
				if (packagesInstalled()) {
					AppHelpers.ShowSuccessDialog(Localizer2.GetLocalizedString("10548"), Localizer2.GetLocalizedString("10622"), callName, null);
				}
				break;
			case CallbackAction.UninstallPackage:
				package = getPackage(callName);
				if (package == null) {
					AppHelpers.ShowSuccessDialog(Localizer2.GetLocalizedString("244"), Localizer2.GetLocalizedString("10624"), callName, null);
				}
				break;
			case CallbackAction.UpgragePackage:
				package = getPackage(callName);
				if (package != null && !package.IsObsolete) {
					AppHelpers.ShowSuccessDialog(Localizer2.GetLocalizedString("10564"), Localizer2.GetLocalizedString("10625"), callName, null);
				}
				break;
			case CallbackAction.None:
				break;
			}
			// Reset so that a later reload with no new pip action shows no dialog.
			callback = CallbackAction.None;
			oldPackages = null;
		}

		private bool packagesInstalled() {
			try {
				TPythonPackage[] packages = Packages?.ToArray();
				// The lists are compared by position, so reordering alone counts as a change; for
				// example, old [a 1.0] against new [a 1.0, b 2.0] differs in count and returns
				// true.
				if (packages != null && oldPackages != null) {
					if (oldPackages.Count != packages.Length) {
						return true;
					}
					for (int i = 0; i < oldPackages.Count; i++) {
						if (!oldPackages[i].IsSame(packages[i])) {
							return true;
						}
					}
					return false;
				}
				return false;
			} catch {
				return false;
			}
		}

		/// <summary>
		/// Removes every installed match from the caller's dictionary, so afterwards it holds only
		/// the required packages that are not installed. Returns true when no version differs, even
		/// if some packages are missing, and false when either list is null. Versions are compared
		/// as exact strings.
		/// </summary>
		internal bool HavePackages(Dictionary<string, TPythonPackage> packages, out string errConflict) {
			errConflict = null;
			TPythonPackage[] installed = Packages?.ToArray();
			if (installed != null && packages != null) {
				for (int i = 0; i < installed.Length; i++) {
					if (packages.ContainsKey(installed[i].Name)) {
						TPythonPackage required;
						packages.TryGetValue(installed[i].Name, out required);
						packages.Remove(installed[i].Name);
						if (required.Version != installed[i].Version) {
							if (errConflict == null) {
								errConflict = string.Format("Conflict packages found in virtual environment '{0}':", Name);
							}
							errConflict = errConflict + string.Format("\r\n\t{0}: required version {1}, but found version {2}", required.Name, required.Version, installed[i].Version);
						}
					}
				}
				return errConflict == null;
			}
			return false;
		}

		private void runPip(string args, Action<string> showOutput, bool wait = true) {
			string output;
			// The out text is not used here.
			AppHelpers.RunCommandCapture(ExePath, args, out output, showOutput, wait, getEnvs());
		}

		private static string quoteArgument(string value) {
			// Embedded double quotes are removed rather than escaped, and null gives an empty
			// quoted argument.
			return "\"" + (value ?? string.Empty).Replace("\"", string.Empty) + "\"";
		}

		public override string ToString() {
			return Name;
		}

		internal bool Validate() {
			// Reset before the checks; isVirtualEnvironment sets IsVirtual back to true only when
			// it succeeds.
			IsPythonNet = true;
			IsVirtual = false;
			if (msg_InvalidPython == null) {
				msg_InvalidPython = Localizer2.GetLocalizedString("10575");
				msg_InvalidPython = string.Format(msg_InvalidPython, SupportedVersions);
			}
			if (string.IsNullOrEmpty(Folder)) {
				ErrMsg = Localizer2.GetLocalizedString("2812");
				return false;
			}
			if (!Directory.Exists(Folder)) {
				ErrMsg = Localizer2.GetLocalizedString("2812");
				return false;
			}
			// isVirtualEnvironment overwrites ExePath with the Scripts path, so after a failed
			// check ExePath points there.
			ExePath = Path.Combine(Folder, "python.exe");
			if (isSupportedPython(Folder)) {
				return true;
			}
			if (isVirtualEnvironment(Folder)) {
				return true;
			}
			// The general message comes first, followed by any specific reason the checks stored.
			if (ErrMsg == null) {
				ErrMsg = msg_InvalidPython;
			} else {
				ErrMsg = msg_InvalidPython + "\r\n" + ErrMsg;
			}
			return false;
		}

		/// <summary>
		/// Requires Scripts\python.exe, a pyvenv.cfg with a home line, and a base folder that
		/// passes isSupportedPython, so Version and DllFilename come from the base install.
		/// </summary>
		private bool isVirtualEnvironment(string folder) {
			ExePath = Path.Combine(folder, "scripts\\python.exe");
			if (File.Exists(ExePath)) {
				string cfgPath = Path.Combine(folder, "pyvenv.cfg");
				if (!File.Exists(cfgPath)) {
					ErrMsg = msg_InvalidVE;
					return false;
				}
				readVE(cfgPath);
				if (string.IsNullOrEmpty(BaseFolder)) {
					ErrMsg = msg_InvalidVE;
					return false;
				}
				if (!isSupportedPython(BaseFolder)) {
					if (ErrMsg == null) {
						ErrMsg = msg_InvalidVE;
					} else {
						ErrMsg = msg_InvalidVE + "\r\n" + ErrMsg;
					}
					return false;
				}
				IsVirtual = true;
				return true;
			}
			return false;
		}

		internal bool CreateVE(string folder, Action<string> showOutput) {
			string title = Localizer2.GetLocalizedString("10626");
			string message = Localizer2.GetLocalizedString("10627") + "\r\n\r\n" + folder;
			// True means the user has already been shown the log dialog, so no environment is
			// created.
			if (LogFileExists(ExePath, title, message)) {
				return false;
			}
			showOutput?.Invoke(string.Format("{0} {1}...\r\n", title, Path.GetFileName(folder)));
			// Runs the venv module with this interpreter, then checks the new folder with a
			// separate instance whose result is used only for the return value.
			runPip("-m venv \"" + folder + "\"", showOutput, true);
			PyInterpreter interpreter = new PyInterpreter(Path.GetFileName(folder), folder);
			if (interpreter.Validate()) {
				AppHelpers.ShowSuccessDialog(AppHelpers.TitleCaseWords(title), Localizer2.GetLocalizedString("10628"), folder, null);
				return true;
			}
			return false;
		}

		internal static bool LogFileExists(string pythonExePath, string title, string message) {
			// The text before the first space is treated as a file path; for example, C:\Program
			// Files\Python\python.exe checks C:\Program. Paths with no space, or with a space at
			// index 0, skip the check.
			int index = pythonExePath.IndexOf(' ');
			if (index > 0) {
				string logPath = pythonExePath.Substring(0, index);
				if (File.Exists(logPath)) {
					FormMessage dialog = new FormMessage(message + "\r\n\r\n" + string.Format(Localizer2.GetLocalizedString("10629"), Path.GetFileName(logPath)) + "\r\n\r\n" + logPath, AppHelpers.TitleCaseWords(title), MessageButtons.const_3, MessageBoxIcon.Exclamation);
					dialog.SetYesText(Localizer2.GetLocalizedString("8745"));
					dialog.SetNoText(Localizer2.GetLocalizedString("2483"));
					dialog.SetCancelText(Localizer2.GetLocalizedString("199"), true);
					// Yes opens help topic 256 and No opens the file in Explorer; every answer
					// still returns true, so callers stop.
					dialog.ShowDialog();
					DlgResult result = FormMessage.LastResult;
					if (result == DlgResult.Yes) {
						HelpAwareForm.OpenHelpTopic(256);
					} else if (result == DlgResult.No) {
						AppHelpers.OpenInExplorer(logPath);
					}
					return true;
				}
			}
			return false;
		}

		private bool isSupportedPython(string folder) {
			string exePath = Path.Combine(folder, "python.exe");
			if (!File.Exists(exePath)) {
				return false;
			}
			if (!findPythonDLL(folder)) {
				return false;
			}
			try {
				// A binary type other than 32 or 64 bit throws here, and the catch below reports
				// it through ErrMsg.
				bool is32Bit = is32bitPython(exePath);
				// When FilledOptionEnabled is set a 64-bit python.exe is required, otherwise a
				// 32-bit one, matching the suffix in SupportedVersions.
				if (FormMain.FilledOptionEnabled) {
					if (is32Bit) {
						ErrMsg = string.Format(Localizer2.GetLocalizedString("10576"), 64, 32) + "\r\n" + exePath;
						return false;
					}
				} else if (!is32Bit) {
					ErrMsg = string.Format(Localizer2.GetLocalizedString("10576"), 32, 64) + "\r\n" + exePath;
					return false;
				}
			} catch (Exception ex) {
				ErrMsg = ex.Message;
				return false;
			}
			return true;
		}

		private bool is32bitPython(string exePath) {
			// These are the Win32 GetBinaryType codes for a 32-bit and a 64-bit Windows
			// executable.
			const uint binary32Bit = 0u;
			const uint binary64Bit = 6u;
			// The start value matches neither constant, so if GetBinaryTypeW leaves it unchanged
			// the method throws.
			uint binaryType = 188u;
			NativeMethods.GetBinaryTypeW(exePath, ref binaryType);
			if (binaryType == binary32Bit) {
				return true;
			}
			if (binaryType != binary64Bit) {
				throw new Exception("Unknown python version: " + exePath);
			}
			return false;
		}

		private bool findPythonDLL(string APath) {
			for (int i = 0; i < FormPythonInterpreters.SupportedVersions.Length; i++) {
				// A version such as 3.8 maps to python38.dll, whose file version must also start
				// with 3.8; the first match in list order wins.
				string dllPath = Path.Combine(APath, string.Format("python{0}.dll", FormPythonInterpreters.SupportedVersions[i].Replace(".", "")));
				if (File.Exists(dllPath)) {
					FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(dllPath);
					Version = versionInfo.FileVersion;
					if (Version != null && Version.StartsWith(FormPythonInterpreters.SupportedVersions[i])) {
						DllFilename = Path.GetFileName(dllPath);
						return true;
					}
				}
			}
			return false;
		}

		private void readVE(string cfgPath) {
			string homeKey = "home = ";
			using (StreamReader reader = new StreamReader(cfgPath)) {
				while (!reader.EndOfStream) {
					string line = reader.ReadLine();
					// Only the first line that begins exactly with "home = " is used; without one,
					// BaseFolder keeps its previous value.
					if (!string.IsNullOrEmpty(line) && line.StartsWith(homeKey)) {
						BaseFolder = line.Substring(homeKey.Length);
						return;
					}
				}
			}
		}

		internal string ToSaveString() {
			// Folder-less interpreters such as IronPython are saved by name alone; others as "Name
			// | Folder".
			if (Folder == null) {
				return Name;
			}
			return Name + " | " + Folder;
		}

		protected virtual bool IsReadyToRun() {
			return true;
		}

		internal async Task<bool> CheckPythonAsync() {
			// Only a default interpreter that is not ready prompts, and IsReady is checked again
			// after the prompt.
			if (!IsReady && IsDefault) {
				await PromptInstallPythonAsync(false);
				return IsReady;
			}
			return true;
		}

		internal virtual async Task<bool> PromptInstallPythonAsync(bool isInstall = false) {
			return true;
		}

		/// <summary>
		/// One entry matches only the IronPython instance, by either accepted name; two entries
		/// must equal Name and Folder after trimming; any other count gives false.
		/// </summary>
		internal bool Equals(string[] strings) {
			if (strings != null && strings.Length != 0) {
				if (strings.Length == 1) {
					return IsIronPython(strings[0]) && this == IronPython;
				}
				if (strings.Length == 2) {
					if (strings[0]?.Trim() == Name) {
						return strings[1]?.Trim() == Folder;
					}
					return false;
				}
				return false;
			}
			return false;
		}

		internal string ToTagLine() {
			if (this == IronPython) {
				return PythonNETRunner.Key_PythonTag + IronPython.Name + "\r\n";
			}
			return PythonNETRunner.Key_PythonTag + ToSaveString() + "\r\n";
		}

		internal void ResetPackages() {
			if (Packages == null) {
				Packages = new List<TPythonPackage>();
				return;
			}
			Packages.Clear();
		}

		internal virtual void ValidateDefaultPackages() {
		}

		/// <summary>
		/// Runs pip list on a worker thread, then refreshes the grid, loads outdated versions
		/// off-thread except for DefaultPythonInterpreter, and updates the grid. It calls
		/// DoCallback last because DoCallback needs the reloaded Packages to judge the last pip
		/// action.
		/// </summary>
		internal async void LoadPackagesAsync(Action<PyInterpreter> refreshPackageGrid, Action updatePackageGrid) {
			bool loaded = true;
			string errorMessage = null;
			await Task.Run(delegate {
				loaded = LoadPackages(out errorMessage);
				if (loaded) {
					ValidateDefaultPackages();
				}
			});
			// A failure with no error text shows nothing, and the grid is refreshed either way.
			if (!loaded && errorMessage != null) {
				FormMessage.ShowTextWithIcon(errorMessage, MessageBoxIcon.Hand);
			}
			refreshPackageGrid?.Invoke(this);
			if (!(this is DefaultPythonInterpreter)) {
				await Task.Run(delegate {
					loadOutdatedPackages();
				});
			}
			updatePackageGrid?.Invoke();
			DoCallback();
		}

		internal virtual bool LoadPackages(out string errorText) {
			List<TPythonPackage> packages = new List<TPythonPackage>();
			if (IsVirtual) {
				string title = Localizer2.GetLocalizedString("10569");
				errorText = null;
				// The log check uses the base install folder combined with this interpreter's exe
				// file name.
				if (LogFileExists(Path.Combine(BaseFolder, Path.GetFileName(ExePath)), title, string.Format(Localizer2.GetLocalizedString("10630"), Name))) {
					return false;
				}
			}
			List<string> lines = AppHelpers.RunCommandCapture(ExePath, "-m pip list", out errorText, null, true, getEnvs());
			char[] separators = new char[] { ' ' };
			// Accepted when there are lines, or when there are no lines and no error text, as for
			// an empty environment.
			if (lines != null && (lines.Count != 0 || errorText == null)) {
				// The first two lines are pip list's header and dash rule, and rows that do not
				// split into exactly two fields are skipped. On failure, Packages keeps its
				// previous contents.
				for (int i = 2; i < lines.Count; i++) {
					string[] fields = lines[i].Split(separators, StringSplitOptions.RemoveEmptyEntries);
					if (fields.Length == 2) {
						packages.Add(new TPythonPackage(fields[0], fields[1]));
					}
				}
				Packages = packages;
				return true;
			}
			return false;
		}

		protected Dictionary<string, string> getEnvs() {
			Dictionary<string, string> envs = new Dictionary<string, string>();
			if (IsVirtual) {
				// A virtual environment's PYTHONHOME points at the base install; otherwise it
				// points at the folder of ExePath.
				envs.Add("PYTHONHOME", BaseFolder);
			} else {
				envs.Add("PYTHONHOME", Path.GetDirectoryName(ExePath));
			}
			return envs;
		}

		private void loadOutdatedPackages() {
			string output;
			List<string> lines = AppHelpers.RunCommandCapture(ExePath, "-m pip list --outdated", out output, null, true, getEnvs());
			if (lines != null && lines.Count != 0) {
				char[] separators = new char[] { ' ' };
				// pip list --outdated rows hold package, version, latest and type, so the latest
				// version is the third field.
				for (int i = 2; i < lines.Count; i++) {
					string[] fields = lines[i].Split(separators, StringSplitOptions.RemoveEmptyEntries);
					if (fields.Length == 4) {
						TPythonPackage package = getPackage(fields[0]);
						if (package != null) {
							package.SetLatestVersion(fields[2]);
						}
					}
				}
			}
		}

		private TPythonPackage getPackage(string name) {
			// Looks up the exact, case-sensitive name in a snapshot of Packages, and returns null
			// when nothing is loaded.
			TPythonPackage[] packages = Packages?.ToArray();
			if (packages == null) {
				return null;
			}
			for (int i = 0; i < packages.Length; i++) {
				if (packages[i] != null && packages[i].Name == name) {
					return packages[i];
				}
			}
			return null;
		}

		internal bool IsSame(PyInterpreter other) {
			if (other == this) {
				return true;
			}
			// Folder and Name are compared case-insensitively after trimming.
			return AppHelpers.EqualsIgnoreCaseTrimmed(other.Folder, Folder) && AppHelpers.EqualsIgnoreCaseTrimmed(other.Name, Name);
		}

		internal void AddScript(string name) {
			int index;
			// Uses an exact, case-sensitive match, so a name already present is not added twice.
			if (!findScript(name, out index)) {
				this.Scripts.Add(name);
			}
		}

		internal void RemoveScript(string name) {
			int index;
			if (findScript(name, out index)) {
				this.Scripts.RemoveAt(index);
			}
		}

		private bool findScript(string name, out int index) {
			index = -1;
			for (int i = 0; i < this.Scripts.Count; i++) {
				if (name == this.Scripts[i]) {
					index = i;
					return true;
				}
			}
			return false;
		}

		internal List<string> LoadPackageVersions(string name, out string errMsg) {
			// pip rejects an empty version after == and reports the versions it can find.
			return AppHelpers.RunCommandCapture(ExePath, "-m pip install " + quoteArgument(name + "=="), out errMsg, null, true, getEnvs());
		}

		private enum CallbackAction {
			None,
			InstallPackage,
			InstallPackages,
			UninstallPackage,
			UpgragePackage
		}
	}
}
