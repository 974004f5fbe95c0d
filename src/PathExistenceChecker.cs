using System.IO;

/// <summary>Checks on a task whether a layer path exists, so a slow network location cannot hold up the caller.</summary>
internal class PathExistenceChecker
{
	/// <summary>The path checked.</summary>
	public string LayerPath;

	/// <summary>Whether the path names an existing file or folder.</summary>
	public bool PathExists()
	{
		return File.Exists(this.LayerPath) || Directory.Exists(this.LayerPath);
	}
}
