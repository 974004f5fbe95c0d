/*
 * Runs bundled Python tools by resolving each tool's script under a Tools folder beneath the
 * default Python root. When a script is missing, it installs the tool's package, then hands the
 * script to the scripts form. A single lazily created instance is shared through GetInstance.
 */
using System;
using System.IO;
using PCSWMM.Enums;

internal class ScriptToolLauncher
{
	internal static ScriptToolLauncher GetInstance()
	{
		if (ScriptToolLauncher.instance == null)
		{
			ScriptToolLauncher.instance = new ScriptToolLauncher();
		}
		return ScriptToolLauncher.instance;
	}

	/// <summary>
	/// The path is computed and the folder created on the first call; later calls return the cached
	/// string.
	/// </summary>
	internal static string GetToolsFolder()
	{
		if (ScriptToolLauncher.toolsFolder == null)
		{
			ScriptToolLauncher.toolsFolder = Path.Combine(DefaultPythonInterpreter.GetPythonRootFolder(), "Tools");
			if (!Directory.Exists(ScriptToolLauncher.toolsFolder))
			{
				Directory.CreateDirectory(ScriptToolLauncher.toolsFolder);
			}
		}
		return ScriptToolLauncher.toolsFolder;
	}

	private ScriptToolLauncher()
	{
	}

	/// <summary>
	/// Only the two named tools map to a script; any other value does nothing. Errors from
	/// installing or running are shown in an error dialog, and a script still absent after
	/// installing is reported with its path.
	/// </summary>
	internal void RunTool(ScriptTools tool)
	{
		string path = null;
		try
		{
			if (tool != ScriptTools.CurveAnalyzer)
			{
				if (tool == ScriptTools.FireFlow)
				{
					path = this.GetToolScriptPath(ScriptToolLauncher.FireFlowToolName);
				}
			}
			else
			{
				path = this.GetToolScriptPath(ScriptToolLauncher.CurveAnalyzerToolName);
			}
			if (path != null)
			{
				if (!File.Exists(path))
				{
					AppHelpers.ShowErrorWithPrefix(path);
				}
				else
				{
					AppContext.MainForm.ScriptsForm().RunScript(path, null);
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// For a tool named X the path is Tools\X\X.pyb. The path is returned whether or not the
	/// install produced the file.
	/// </summary>
	private string GetToolScriptPath(string toolName)
	{
		string path = Path.Combine(Path.Combine(ScriptToolLauncher.GetToolsFolder(), toolName), toolName + ".pyb");
		if (path != null && !File.Exists(path))
		{
			DefaultPythonInterpreter.GetInstance().InstallNamedPackage(toolName);
		}
		return path;
	}

	internal const string FireFlowToolName = "Fire Flow Analysis";

	internal const string CurveAnalyzerToolName = "System Curve Analyzer";

	private static ScriptToolLauncher instance;

	private static string toolsFolder;
}
