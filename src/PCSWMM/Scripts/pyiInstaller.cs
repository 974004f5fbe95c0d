/*
 * Gets a CPython interpreter, and optionally a named virtual environment, ready for a script
 * project. It reuses whatever is already registered or already extracted before it asks the user
 * to download a zip archive. Because the download runs asynchronously, the work can finish in a
 * later callback. For that reason the postInstall action is kept in a field and fired when the
 * chain ends. The caller's interpreter list is shared: it is changed here and saved through
 * FormPythonInterpreters.SaveSettings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;

namespace PCSWMM.Scripts;

/// <summary>
/// When isPythonNet is true, reports CPython with the given version; otherwise reports IronPython
/// with a fixed version string.
/// </summary>
public class PyBaseInterpreter
{
    public string Name { get; private set; }
    public string Version { get; private set; }

    internal PyBaseInterpreter()
    {
    }

    internal PyBaseInterpreter(bool isPythonNet, string version)
    {
        Init(isPythonNet, version);
    }

    public override string ToString()
    {
        return Name;
    }

    internal void SetInterpreter(PyInterpreter pyInterpreter)
    {
        Init(pyInterpreter.IsPythonNet, pyInterpreter.Version);
    }

    private void Init(bool isPythonNet, string version)
    {
        if (isPythonNet)
        {
            Name = "CPython";
            Version = version;
        }
        else
        {
            Name = "IronPython";
            Version = "2.7.8";
        }
    }
}

internal class PythonInstallException : Exception
{
    internal PythonInstallException(string message)
        : base(message)
    {
    }
}

internal class PythonVersionException : Exception
{
    private const string ERROR =
        "Although PCSWMM supports multiple versions of Python, it does not support changing Python version during runtime. \r\nPlease restart PCSWMM and try again.";

    internal PythonVersionException()
        : base(ERROR)
    {
    }
}

internal class pyiInstaller
{
    /// <summary>
    /// Folder name filled with the full version and the bit width, e.g. "Python3.9.7-64bit".
    /// </summary>
    internal const string BasePython = "Python{0}-{1}bit";
    /// <summary>
    /// Filled with the major.minor version, the bit width and the environment name, e.g.
    /// "Python3.9-envs\64bit\myenv".
    /// </summary>
    private const string PythonVE = "Python{0}-envs\\{1}bit\\{2}";
    private string projectPath;
    private string requirements;
    private string veName;
    private string version;
    private string fullVersion;
    private string bits;
    private string installFolder;
    internal Action<string> ShowOutput;
    private List<PyInterpreter> pythonInterpreters;
    private Dictionary<string, TPythonPackage> packages;
    private PyInterpreter pyInterpreter;
    private IScriptHost formScripts;
    private Action postInstall;
    private Action installPackage;
    private string installerPath;
    private ProgressCounter progressBar;
    private int lastPercent;

    /// <summary>
    /// The interpreter callers should use afterwards: the base interpreter, a reused environment or
    /// a newly created one.
    /// </summary>
    internal PyInterpreter NewInterpreter { get; private set; }

    internal pyiInstaller(IScriptHost formScripts, string pyProjPath, string requirements, List<PyInterpreter> pythonInterpreters)
    {
        this.formScripts = formScripts;
        projectPath = pyProjPath;
        this.requirements = requirements;
        this.pythonInterpreters = pythonInterpreters;
    }

    /// <summary>
    /// Does nothing unless a project path is set and its version parses. The bit width is "64" when
    /// FormMain.FilledOptionEnabled is true and "32" otherwise.
    /// </summary>
    internal void Install(Action postInstall)
    {
        this.postInstall = postInstall;
        if (projectPath != null && getPythonVersion())
        {
            pyInterpreter = null;
            bits = (FormMain.FilledOptionEnabled ? "64" : "32");
            installFolder = Path.Combine(AppHelpers.GetAppDataDirectory(), string.Format(BasePython, fullVersion, bits));
            // With an interpreter already available, the environment step runs at once; otherwise
            // it runs later from the download completion handler.
            if (findExistingCPython())
            {
                installVEPackages();
            }
            else
            {
                downloadPythonInstaller();
            }
        }
    }

    internal void DownloadPythonInstaller(string fullVersion, Action postInstall)
    {
        this.postInstall = postInstall;
        pyInterpreter = null;
        bits = (FormMain.FilledOptionEnabled ? "64" : "32");
        installFolder = Path.Combine(AppHelpers.GetAppDataDirectory(), string.Format(BasePython, fullVersion, bits));
        this.fullVersion = fullVersion;
        if (!roamingExists())
        {
            downloadPythonInstaller();
        }
    }

    /// <summary>
    /// The version must equal fullVersion exactly, so 3.9.7 does not match 3.9.6. Failing that, a
    /// folder that was already extracted is accepted, and roamingExists registers it.
    /// </summary>
    private bool findExistingCPython()
    {
        for (int i = 0; i < pythonInterpreters.Count; i++)
        {
            if (!pythonInterpreters[i].IsVirtual && pythonInterpreters[i].Version == fullVersion)
            {
                pyInterpreter = pythonInterpreters[i];
                NewInterpreter = pyInterpreter;
                return true;
            }
        }
        if (roamingExists())
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Accepts installFolder only if it exists, validates and reports exactly fullVersion. It then
    /// registers that interpreter and fires the pending callbacks, clearing them so they run at
    /// most once per chain.
    /// </summary>
    private bool roamingExists()
    {
        if (Directory.Exists(installFolder))
        {
            PyInterpreter cpython = new PyInterpreter(Path.GetFileName(installFolder), installFolder);
            if (cpython.Validate() && cpython.Version == fullVersion)
            {
                save(cpython);
                installPackage?.Invoke();
                postInstall?.Invoke();
                installPackage = null;
                postInstall = null;
                return true;
            }
        }
        return false;
    }

    private void save(PyInterpreter pyInterpreter)
    {
        this.pyInterpreter = pyInterpreter;
        NewInterpreter = pyInterpreter;
        pythonInterpreters.Add(pyInterpreter);
        FormPythonInterpreters.SaveSettings(pythonInterpreters);
    }

    private void throwException(string message)
    {
        throw new PythonInstallException(message);
    }

    /// <summary>
    /// For example, "3.9.7" gives version "3.9", while "3" or "3.x" leaves version null and returns
    /// false. veName is read in either case.
    /// </summary>
    private bool getPythonVersion()
    {
        TPyProject project = new TPyProject(projectPath);
        project.Open();
        version = null;
        fullVersion = project.CPythonVersion;
        if (fullVersion != null)
        {
            string[] vs = fullVersion.Split('.');
            if (vs.Length >= 2 && AppHelpers.TryToInt(vs[0], out var _) && AppHelpers.TryToInt(vs[1], out var _))
            {
                version = vs[0] + "." + vs[1];
            }
        }
        veName = project.VEName;
        if (version == null)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Without a requirements file or an environment name, the base interpreter is the final
    /// result, so the callbacks fire immediately.
    /// </summary>
    private void installVEPackages()
    {
        if (requirements == null || veName == null)
        {
            installPackage?.Invoke();
            postInstall?.Invoke();
            installPackage = null;
            postInstall = null;
            return;
        }
        packages = LoadPackages(requirements);
        if (checkExistingVE())
        {
            NewInterpreter = pyInterpreter;
            postInstall?.Invoke();
            return;
        }
        string folder = Path.Combine(AppHelpers.GetAppDataDirectory(), string.Format(PythonVE, version, bits, veName));
        installPackagesAsync(folder);
    }

    /// <summary>
    /// CreateVE runs on a thread-pool task. The continuation is scheduled on the synchronization
    /// context captured at this call, so the progress-bar work and postInstall run there. If
    /// creation fails or the folder does not validate, postInstall never fires.
    /// </summary>
    private async void installPackagesAsync(string folder)
    {
        bool flag = false;
        await Task.Factory.StartNew(delegate
            {
                flag = pyInterpreter.CreateVE(folder, ShowOutput);
            }, TaskScheduler.Default).ContinueWith(delegate
            {
                if (flag)
                {
                    PyInterpreter pyInterpreter = new PyInterpreter(veName, folder);
                    if (pyInterpreter.Validate())
                    {
                        save(pyInterpreter);
                        string title = string.Format(Localizer2.GetLocalizedString("10618"), Path.GetFileName(requirements));
                        formScripts.SetProgressBar(title, 101);
                        pyInterpreter.InstallPackages(requirements, ShowOutput, false);
                        formScripts.CloseBar();
                        postInstall?.Invoke();
                    }
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    /// <summary>
    /// Only lines that split on '=' into exactly three parts are kept. For example, "numpy==1.21.0"
    /// gives name numpy and version 1.21.0, while "numpy&gt;=1.0" or a blank line is skipped. A
    /// repeated package name makes Dictionary.Add throw.
    /// </summary>
    internal static Dictionary<string, TPythonPackage> LoadPackages(string requirements)
    {
        string[] reqs = File.ReadAllLines(requirements);
        Dictionary<string, TPythonPackage> packages = new Dictionary<string, TPythonPackage>();
        foreach (string item in reqs)
        {
            string[] pckVersion = item?.Split('=');
            if (pckVersion != null && pckVersion.Length == 3)
            {
                TPythonPackage package = new TPythonPackage(pckVersion[0], pckVersion[2]);
                packages.Add(package.Name, package);
            }
        }
        return packages;
    }

    /// <summary>
    /// Only the first virtual interpreter whose name matches veName, ignoring case and surrounding
    /// spaces, is ever examined, because each path inside the loop returns or throws. If its
    /// package list fails to load, it is removed from the shared list before the error is thrown.
    /// </summary>
    private bool checkExistingVE()
    {
        for (int i = 0; i < pythonInterpreters.Count; i++)
        {
            if (!pythonInterpreters[i].IsVirtual || !AppHelpers.EqualsIgnoreCaseTrimmed(pythonInterpreters[i].Name, veName))
            {
                continue;
            }
            if (!pythonInterpreters[i].LoadPackages(out var exe))
            {
                pythonInterpreters.RemoveAt(i);
                throwException(exe);
            }
            if (pythonInterpreters[i].HavePackages(packages, out exe))
            {
                pyInterpreter = pythonInterpreters[i];
                // Every entry left in packages is passed to InstallPackage on the reused
                // environment.
                if (packages.Count > 0)
                {
                    foreach (TPythonPackage item in packages.Values)
                    {
                        pyInterpreter.InstallPackage(item, ShowOutput);
                    }
                }
                return true;
            }
            throwException(exe);
        }
        return false;
    }

    private void downloadPythonInstaller()
    {
        installerPath = null;
        string fileName = string.Format("https://downloads.hydro-tools.example/Files/Python{0}-{1}bit.zip", fullVersion, bits);
        string packageName = Path.GetFileName(fileName);
        try
        {
            // If the user declines, the install ends quietly and postInstall is not fired.
            if (!canDownload(packageName))
            {
                return;
            }
            installerPath = Path.Combine(Path.GetTempPath() + packageName);
            if (File.Exists(installerPath))
            {
                File.Delete(installerPath);
            }
            using (WebClient wc = new WebClient())
            {
                Uri uri = new Uri(fileName);
                wc.DownloadProgressChanged += webClientDownloadProgressChanged;
                wc.DownloadFileCompleted += webClientDownloadCompleted;
                // The progress bar goes on the script host when it implements IProgressBar,
                // otherwise on the main form.
                if (formScripts is IProgressBar progressHost)
                {
                    progressBar = new ProgressCounter(progressHost, string.Format(Localizer2.GetLocalizedString("3322"), packageName), 101, true);
                }
                else
                {
                    progressBar = new ProgressCounter((IProgressBar)AppContext.MainForm, string.Format(Localizer2.GetLocalizedString("3322"), packageName), 101, true);
                }
                wc.DownloadFileAsync(uri, installerPath);
            }
        }
        catch (Exception ex)
        {
            // Errors raised while starting the download, including those from the prompt, are
            // rethrown as PythonInstallException naming the package.
            throwException($"Failed downloading {packageName}: {ex.Message}");
        }
    }

    /// <summary>
    /// Returns true only when the user picks the first choice (index 0, download).
    /// </summary>
    private bool canDownload(string name)
    {
        Form parent = AppContext.MainForm;
        if (formScripts is Form parentForm)
        {
            parent = parentForm;
        }

        TaskDialog taskDialogExt = new TaskDialog(parent);
        string caption = Localizer2.GetLocalizedString("604");
        string text = string.Format(Localizer2.GetLocalizedString("10619"), name);
        taskDialogExt.IconDown(0, Resources.download48, caption, text);
        caption = Localizer2.GetLocalizedString("1201");
        text = Localizer2.GetLocalizedString("10060");
        taskDialogExt.IconDown(1, Resources.cancel48, caption, text);
        text = Localizer2.GetLocalizedString("10620") + AppConstants.ColonSeparator() + "<br/><br/>" + name;
        caption = Localizer2.GetLocalizedString("8352") + AppConstants.WordSpacing() + name;
        taskDialogExt.Init(caption, text, (TaskDialogButtons)2, 0);
        return taskDialogExt.Show() == 0;
    }

    private void webClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
    {
        // Only a percentage higher than the last one reaches the bar, so repeated events for the
        // same percentage are dropped.
        if (e.ProgressPercentage > lastPercent)
        {
            lastPercent = e.ProgressPercentage;
            progressBar.Increment(e.ProgressPercentage);
        }
    }

    /// <summary>
    /// If the download failed, shows the error and the archive name; otherwise extracts the archive
    /// and continues to the environment step. Exceptions go to an error dialog, and the bar is
    /// finished either way.
    /// </summary>
    private void webClientDownloadCompleted(object sender, AsyncCompletedEventArgs e)
    {
        try
        {
            if (e.Cancelled)
            {
                FormMessage.ShowTextWithIcon(e.Error.ToString(), MessageBoxIcon.Hand);
            }
            if (e.Error != null)
            {
                FormMessage.ShowTextWithIcon(e.Error.Message + "\r\n" + Path.GetFileName(installerPath), MessageBoxIcon.Hand);
            }
            else if (installCPython())
            {
                installVEPackages();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            progressBar.Finish();
        }
    }

    /// <summary>
    /// Extracts into the app data directory rather than installFolder. Success therefore needs the
    /// archive to produce installFolder holding a valid interpreter of fullVersion.
    /// ExtractToDirectory throws if a target file already exists.
    /// </summary>
    private bool installCPython()
    {
        bool ok = false;
        if (File.Exists(installerPath))
        {
            formScripts.SetProgressBar(string.Format(Localizer2.GetLocalizedString("10618"), Path.GetFileName(installerPath)), 101);
            using (FileStream fs = new FileStream(installerPath, FileMode.Open))
            {
                using (ZipArchive archive = new ZipArchive(fs, ZipArchiveMode.Read))
                {
                    archive.ExtractToDirectory(AppHelpers.GetAppDataDirectory());
                    ok = true;
                }
            }
        }
        if (ok && roamingExists())
        {
            return true;
        }
        return false;
    }
}
