/*
 * Deletes or creates .lnk shortcut files in a special or given folder, reporting failed deletes
 * and failed creates to the user with localized messages and the shortcut path.
 */
using IWshRuntimeLibrary;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

public class ShortcutHelper
{
	/// <summary>
	/// A missing shortcut is not an error; only a failed delete is shown, and errors resolving the
	/// folder are ignored.
	/// </summary>
	public static void DeleteShortcut(Environment.SpecialFolder folder, string name)
	{
		try
		{
			string fullName = new DirectoryInfo(Environment.GetFolderPath(folder)).FullName;
			string path = fullName + "\\" + name + ".lnk";
			FileInfo fileInfo = new FileInfo(path);
			if (!fileInfo.Exists)
			{
				return;
			}
			try
			{
				fileInfo.Delete();
			}
			catch
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("3650") + path, MessageBoxIcon.Hand);
			}
		}
		catch
		{
		}
	}

	public static void CreateShortcut(Environment.SpecialFolder folder, string name, string target, string arguments)
	{
		CreateShortcutInFolder(Environment.GetFolderPath(folder), name, target, arguments);
	}

	/// <summary>
	/// An existing shortcut is deleted first; if that fails the message is shown but creation still
	/// goes ahead.
	/// </summary>
	private static void CreateShortcutInFolder(string directory, string name, string target, string arguments)
	{
		string path = name + ".lnk";
		try
		{
			// A folder with no path (Recent under Mono) throws here and is reported below as a
			// shortcut that can't be made.
			string fullName = new DirectoryInfo(directory).FullName;
			path = fullName + "\\" + name + ".lnk";
			FileInfo fileInfo = new FileInfo(path);
			if (fileInfo.Exists)
			{
				try
				{
					fileInfo.Delete();
				}
				catch
				{
					FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("3650") + path, MessageBoxIcon.Hand);
				}
			}
			// Shortcut object made through COM from a fixed class ID; Save writes the file, with
			// the target's folder as working directory.
			dynamic shell = Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));
			IWshShortcut iWshShortcut = (IWshShortcut)shell.CreateShortcut(fileInfo.FullName);
			iWshShortcut.TargetPath = target;
			iWshShortcut.Arguments = arguments;
			iWshShortcut.WorkingDirectory = Path.GetDirectoryName(target);
			iWshShortcut.Save();
		}
		catch
		{
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("3651") + path, MessageBoxIcon.Hand);
		}
	}
}
