// Stand-in for the Microsoft.WindowsAPICodePack.Dialogs folder and file picker: hands on to the
// Windows Forms dialogs. The program names the namespace but calls none of its members; this is the
// picker alone, so that the namespace exists.
using System;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
	public enum CommonFileDialogResult
	{
		None,
		Ok,
		Cancel
	}

	public class CommonOpenFileDialog : IDisposable
	{
		public string Title { get; set; }

		public bool IsFolderPicker { get; set; }

		public string InitialDirectory { get; set; }

		public string FileName { get; private set; }

		/// <summary>Shows a FolderBrowserDialog for a folder picker, an OpenFileDialog otherwise.</summary>
		public CommonFileDialogResult ShowDialog()
		{
			if (IsFolderPicker)
			{
				using (FolderBrowserDialog dialog = new FolderBrowserDialog())
				{
					dialog.Description = Title;
					dialog.SelectedPath = InitialDirectory;
					if (dialog.ShowDialog() != DialogResult.OK)
					{
						return CommonFileDialogResult.Cancel;
					}
					FileName = dialog.SelectedPath;
					return CommonFileDialogResult.Ok;
				}
			}
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Title = Title;
				dialog.InitialDirectory = InitialDirectory;
				if (dialog.ShowDialog() != DialogResult.OK)
				{
					return CommonFileDialogResult.Cancel;
				}
				FileName = dialog.FileName;
				return CommonFileDialogResult.Ok;
			}
		}

		public void Dispose()
		{
		}
	}
}
