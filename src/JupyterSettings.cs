using System.IO;
using System.Threading.Tasks;

/// <summary>
/// The state of the JupyterLab set-up, kept in the user's application data folder so that an
/// installation broken off is known at the next start (InstallationStarted).
/// </summary>
internal class JupyterSettings
{
	private const string FileName = "jupyter.settings";

	private static JupyterSettings instance;

	internal bool InstallationStarted;

	internal static JupyterSettings Instance
	{
		get
		{
			if (instance == null)
			{
				instance = Load();
			}
			return instance;
		}
	}

	private static string FilePath()
	{
		return Path.Combine(AppHelpers.GetAppDataDirectory(), FileName);
	}

	private static JupyterSettings Load()
	{
		JupyterSettings settings = new JupyterSettings();
		string path = FilePath();
		if (File.Exists(path))
		{
			foreach (string line in File.ReadAllLines(path))
			{
				string[] parts = line.Split('=');
				if (parts.Length == 2 && parts[0].Trim() == nameof(InstallationStarted))
				{
					bool.TryParse(parts[1].Trim(), out settings.InstallationStarted);
				}
			}
		}
		return settings;
	}

	/// <summary>Writes the settings file in the background.</summary>
	internal Task SaveAsync()
	{
		string text = nameof(InstallationStarted) + "=" + InstallationStarted + "\r\n";
		string path = FilePath();
		return Task.Run(() => File.WriteAllText(path, text));
	}
}
