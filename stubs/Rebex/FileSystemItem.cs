// Stand-in for the Rebex.IO file system items (base of the FTP listing items). Only what the program calls.
namespace Rebex.IO
{
	public class FileSystemItem
	{
		public FileSystemItem(string path, bool isFile)
		{
			Path = path;
			IsFile = isFile;
		}

		public string Path { get; }

		public bool IsFile { get; }
	}
}
