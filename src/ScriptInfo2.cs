/*
 * Holds a script's name, title and file path, exposed through getters, with private setters used
 * only by the constructor.
 */
using System.IO;

internal class ScriptInfo2 {
	private string name;

	private string title;

	private string filePath;

	internal string GetName() {
		return name;
	}

	private void SetName(string value) {
		name = value;
	}

	internal string GetTitle() {
		return title;
	}

	private void SetTitle(string value) {
		title = value;
	}

	internal string GetFilePath() {
		return filePath;
	}

	private void SetFilePath(string value) {
		filePath = value;
	}

	/// <summary>
	/// The file path is ScriptFolder plus fileName, and fileName defaults to name when omitted.
	/// </summary>
	internal ScriptInfo2(string name, string title, string fileName = null) {
		SetName(name);
		if (fileName == null) {
			fileName = name;
		}
		SetTitle(title);
		SetFilePath(Path.Combine(PCSWMM.Scripts.ScriptBase.ScriptFolder, fileName));
	}
}
