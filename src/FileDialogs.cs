using System.IO;
using System.Windows.Forms;

/// <summary>
/// The open, save and folder dialogs of the program. A chosen path is written into the given text
/// box (when there is one) and kept: GetLastPath returns the last path, OpenFileDialogResults all
/// the files of the last multi-selection.
/// </summary>
internal static class FileDialogs
{
	private static string lastPath;

	private static string[] lastPaths = new string[0];

	/// <summary>The path chosen in the last dialog that was accepted.</summary>
	internal static string GetLastPath()
	{
		return lastPath;
	}

	/// <summary>The files chosen in the last accepted open dialog.</summary>
	internal static string[] OpenFileDialogResults()
	{
		return lastPaths;
	}

	/// <summary>Chooses a folder, starting at selectedPath (or the text box's folder).</summary>
	internal static bool BrowseForFolder(string selectedPath, Control textBox, IWin32Window owner, string description)
	{
		return BrowseFolder(description, textBox, selectedPath, owner);
	}

	/// <summary>Chooses a folder, with the description shown above the folder tree.</summary>
	internal static bool BrowseForFolderFrom(string description, Control textBox, string selectedPath, IWin32Window owner, string rootPath)
	{
		if (string.IsNullOrEmpty(selectedPath))
		{
			selectedPath = rootPath;
		}
		return BrowseFolder(description, textBox, selectedPath, owner);
	}

	/// <summary>Chooses a file to open (several when multiSelect).</summary>
	internal static bool ShowOpenFileDialog(string title, Control textBox, string filter, string initialDirectory, IWin32Window owner, out string fileName, bool multiSelect)
	{
		fileName = null;
		using (System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog())
		{
			dialog.Title = title;
			dialog.Multiselect = multiSelect;
			dialog.CheckFileExists = true;
			Prepare(dialog, textBox, filter, initialDirectory, null);
			if (dialog.ShowDialog(owner) != DialogResult.OK)
			{
				return false;
			}
			fileName = dialog.FileName;
			lastPaths = dialog.FileNames;
			Accept(textBox, fileName);
			return true;
		}
	}

	internal static bool OpenFileDialog(string title, Control textBox, string filter, string initialDirectory, IWin32Window owner, out string fileName, bool multiSelect)
	{
		return ShowOpenFileDialog(title, textBox, filter, initialDirectory, owner, out fileName, multiSelect);
	}

	/// <summary>Chooses a file to save to; the dialog asks before overwriting.</summary>
	internal static bool ShowSaveFileDialog(string title, Control textBox, string filter, string initialDirectory, string defaultFileName, IWin32Window owner, out string fileName)
	{
		fileName = null;
		using (System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog())
		{
			dialog.Title = title;
			dialog.OverwritePrompt = true;
			Prepare(dialog, textBox, filter, initialDirectory, defaultFileName);
			if (dialog.ShowDialog(owner) != DialogResult.OK)
			{
				return false;
			}
			fileName = dialog.FileName;
			lastPaths = new string[1] { fileName };
			Accept(textBox, fileName);
			return true;
		}
	}

	internal static bool GetSaveFileName(string title, Control textBox, string filter, string initialDirectory, string defaultFileName, IWin32Window owner, out string fileName)
	{
		return ShowSaveFileDialog(title, textBox, filter, initialDirectory, defaultFileName, owner, out fileName);
	}

	internal static bool SaveFileDialog(string title, Control textBox, string filter, string initialDirectory, string defaultFileName, IWin32Window owner, out string fileName)
	{
		return ShowSaveFileDialog(title, textBox, filter, initialDirectory, defaultFileName, owner, out fileName);
	}

	/// <summary>
	/// Filter and start folder; a path already in the text box gives the start folder and file
	/// name when no folder is given.
	/// </summary>
	private static void Prepare(FileDialog dialog, Control textBox, string filter, string initialDirectory, string defaultFileName)
	{
		if (!string.IsNullOrEmpty(filter))
		{
			dialog.Filter = filter;
		}
		string current = textBox?.Text;
		if (string.IsNullOrEmpty(initialDirectory) && !string.IsNullOrEmpty(current))
		{
			try
			{
				initialDirectory = Path.GetDirectoryName(current);
				if (string.IsNullOrEmpty(defaultFileName))
				{
					defaultFileName = Path.GetFileName(current);
				}
			}
			catch (System.ArgumentException)
			{
			}
		}
		if (!string.IsNullOrEmpty(initialDirectory) && Directory.Exists(initialDirectory))
		{
			dialog.InitialDirectory = initialDirectory;
		}
		if (!string.IsNullOrEmpty(defaultFileName))
		{
			dialog.FileName = defaultFileName;
		}
	}

	private static bool BrowseFolder(string description, Control textBox, string selectedPath, IWin32Window owner)
	{
		using (FolderBrowserDialog dialog = new FolderBrowserDialog())
		{
			if (!string.IsNullOrEmpty(description))
			{
				dialog.Description = description;
			}
			if (string.IsNullOrEmpty(selectedPath))
			{
				selectedPath = textBox?.Text;
			}
			if (!string.IsNullOrEmpty(selectedPath) && Directory.Exists(selectedPath))
			{
				dialog.SelectedPath = selectedPath;
			}
			if (dialog.ShowDialog(owner) != DialogResult.OK)
			{
				return false;
			}
			lastPaths = new string[1] { dialog.SelectedPath };
			Accept(textBox, dialog.SelectedPath);
			return true;
		}
	}

	private static void Accept(Control textBox, string path)
	{
		lastPath = path;
		if (textBox != null)
		{
			textBox.Text = path;
		}
	}
}
