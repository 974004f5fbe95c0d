/// <summary>
/// A package of a Python interpreter, as pip lists it or a requirements file pins it: its name
/// and version, and the latest version pip reports when the installed one is outdated.
/// </summary>
public class TPythonPackage
{
	private string latestVersion;

	public TPythonPackage(string name, string version)
	{
		this.Name = name;
		this.Version = version;
	}

	public string Name { get; }

	public string Version { get; }

	/// <summary>A newer version than the installed one is available.</summary>
	public bool IsObsolete
	{
		get
		{
			return !string.IsNullOrEmpty(this.latestVersion) && this.latestVersion != this.Version;
		}
	}

	public void SetLatestVersion(string version)
	{
		this.latestVersion = version;
	}

	/// <summary>Same name (ignoring case) and version.</summary>
	public bool IsSame(TPythonPackage other)
	{
		return other != null && string.Equals(this.Name, other.Name, System.StringComparison.OrdinalIgnoreCase) && this.Version == other.Version;
	}
}
