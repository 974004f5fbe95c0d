using System.IO;

/// <summary>Checks on a task whether a layer path exists, so a slow network location cannot hold up the caller.</summary>
internal class PathExistenceChecker
{
	/// <summary>The path checked.</summary>
	public string string_0;

	/// <summary>Whether the path names an existing file or folder.</summary>
	public bool method_0()
	{
		return File.Exists(this.string_0) || Directory.Exists(this.string_0);
	}
}
