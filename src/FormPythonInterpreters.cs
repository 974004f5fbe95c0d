/*
 * Shows the Python interpreters that FormScripts.LoadPyInterpreters returns and lets the user add
 * or remove them. An added interpreter comes from a chosen folder and is kept only if it
 * validates. After every add or remove, the whole list goes back to the settings file through
 * SaveSettings, and the list box is rebuilt. The list box rows and the interpreters list share
 * indexes, and the remove handler depends on that.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PCSWMM.Scripts;

// Form of the program's own, written from its callers: the list of the Python interpreters that
// scripts can run with (add and remove), kept in the Python settings file.
public class FormPythonInterpreters : Form
{
	/// <summary>Python versions the script engine can load.</summary>
	internal static readonly string[] SupportedVersions = new string[] { "3.7", "3.8", "3.9", "3.10", "3.11", "3.12", "3.13" };

	/// <summary>
	/// SaveSettings clears this whole ini section before writing, so entries that were removed do
	/// not stay behind.
	/// </summary>
	private const string Section = "Python Environments";

	/// <summary>Opens a file in the script editor.</summary>
	internal Action<string> Open;

	/// <summary>
	/// Kept in the same order as the list box rows, so a row's SelectedIndex is also its index
	/// here.
	/// </summary>
	private readonly List<PyInterpreter> interpreters;

	private ListBox lstInterpreters;

	public FormPythonInterpreters(FormMain mainForm)
	{
		this.interpreters = FormScripts.LoadPyInterpreters();
		this.Text = "Python Interpreters";
		this.StartPosition = FormStartPosition.CenterParent;
		this.MinimizeBox = false;
		this.ShowInTaskbar = false;
		this.ClientSize = new Size(460, 260);
		this.lstInterpreters = new ListBox { Location = new Point(8, 8), Size = new Size(360, 244), IntegralHeight = false };
		Button btnAdd = new Button { Text = "Add...", Location = new Point(376, 8) };
		btnAdd.Click += new EventHandler(this.btnAdd_Click);
		Button btnRemove = new Button { Text = "Remove", Location = new Point(376, 38) };
		btnRemove.Click += new EventHandler(this.btnRemove_Click);
		Button btnClose = new Button { Text = "Close", Location = new Point(376, 228), DialogResult = DialogResult.Cancel };
		this.Controls.AddRange(new Control[] { this.lstInterpreters, btnAdd, btnRemove, btnClose });
		this.CancelButton = btnClose;
		this.FillList();
	}

	/// <summary>
	/// Rebuilds every row from interpreters after each change, so the two stay aligned index for
	/// index.
	/// </summary>
	private void FillList()
	{
		this.lstInterpreters.Items.Clear();
		foreach (PyInterpreter interpreter in this.interpreters)
		{
			this.lstInterpreters.Items.Add(interpreter.ToSaveString());
		}
	}

	private void btnAdd_Click(object sender, EventArgs e)
	{
		using (FolderBrowserDialog dialog = new FolderBrowserDialog())
		{
			dialog.Description = "Folder of a Python " + string.Join(", ", FormPythonInterpreters.SupportedVersions) + " installation";
			if (dialog.ShowDialog(this) != DialogResult.OK)
			{
				return;
			}
			// Trailing separators are trimmed first because Path.GetFileName returns an empty
			// string for a path that ends in one; "C:\Python312\" becomes the name "Python312".
			PyInterpreter interpreter = new PyInterpreter(Path.GetFileName(dialog.SelectedPath.TrimEnd('\\', '/')), dialog.SelectedPath);
			// Validate can fail without setting ErrMsg, so the null case falls back to a generic
			// message.
			if (!interpreter.Validate())
			{
				FormMessage.ShowTextWithIcon(interpreter.ErrMsg ?? "No supported Python installation was found in this folder.", MessageBoxIcon.Hand);
				return;
			}
			this.interpreters.Add(interpreter);
			FormPythonInterpreters.SaveSettings(this.interpreters);
			this.FillList();
		}
	}

	private void btnRemove_Click(object sender, EventArgs e)
	{
		int index = this.lstInterpreters.SelectedIndex;
		// SelectedIndex is -1 when no row is selected; the default interpreter is never removed,
		// and SaveSettings never writes it.
		if (index < 0 || this.interpreters[index].IsDefault)
		{
			return;
		}
		this.interpreters.RemoveAt(index);
		FormPythonInterpreters.SaveSettings(this.interpreters);
		this.FillList();
	}

	/// <summary>
	/// Writes the interpreters (all but the built-in default) to the Python settings file.
	/// </summary>
	internal static void SaveSettings(List<PyInterpreter> interpreters)
	{
		IniFile iniFile = new IniFile(FormScripts.GetPythonIniPath());
		// Dropping the section first means that writing a shorter list leaves no old PythonN keys
		// behind.
		iniFile.DeleteSection(Section);
		// Counts only the entries written, so the keys have no gaps; [default, A, B] is written as
		// Python0=A and Python1=B.
		int number = 0;
		foreach (PyInterpreter interpreter in interpreters)
		{
			if (!interpreter.IsDefault)
			{
				iniFile.WriteValue(Section, "Python" + number, interpreter.ToSaveString());
				number++;
			}
		}
	}
}
