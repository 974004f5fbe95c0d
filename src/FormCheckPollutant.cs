/*
 * Lists every name in a project list whose short field key clashes with another's, each prefilled
 * as its own new name. On OK, the edits are checked, applied to a working copy of the list's keys,
 * and the keys are checked again for clashes. The project's objects are renamed only if no clash
 * remains. HasNameClashes runs the same check so callers can decide whether to show the form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PCSWMM;

// Form of the program's own, written from its callers: when layers use short field names, the
// pollutants (list 26) or land uses (list 27) whose short field keys clash are listed here to be
// renamed before the project opens.
public class FormCheckPollutant : Form
{
	private readonly FormMain formMain;

	private readonly int listIndex;

	private DataGridView grid;

	public FormCheckPollutant(FormMain mainForm, int listIndex)
	{
		this.formMain = mainForm;
		this.listIndex = listIndex;
		// Any list index other than 26 gets the land-use title.
		this.Text = listIndex == 26 ? "Pollutant Names" : "Land Use Names";
		this.StartPosition = FormStartPosition.CenterParent;
		this.MinimizeBox = false;
		this.ShowInTaskbar = false;
		this.ClientSize = new Size(420, 300);
		Label label = new Label { Text = "These names give the same short field name. Rename them:", Location = new Point(8, 8), AutoSize = true };
		this.grid = new DataGridView { Location = new Point(8, 30), Size = new Size(404, 230), AllowUserToAddRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
		this.grid.Columns.Add("Name", "Name");
		this.grid.Columns.Add("NewName", "New name");
		this.grid.Columns[0].ReadOnly = true;
		foreach (string name in FormCheckPollutant.FindClashes(mainForm.GetProject(), listIndex))
		{
			// Because each new name starts equal to the old one, rows the user leaves alone
			// produce no rename.
			this.grid.Rows.Add(name, name);
		}
		Button btnOK = new Button { Text = "OK", Location = new Point(256, 268) };
		btnOK.Click += new EventHandler(this.btnOK_Click);
		Button btnCancel = new Button { Text = "Cancel", Location = new Point(338, 268), DialogResult = DialogResult.Cancel };
		this.Controls.AddRange(new Control[] { label, this.grid, btnOK, btnCancel });
		this.CancelButton = btnCancel;
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		// EndEdit commits the cell still being edited, so its text is read below.
		this.grid.EndEdit();
		TProject project = this.formMain.GetProject();
		Dictionary<string, string> renames = new Dictionary<string, string>();
		List<string> names = new List<string>(project.Lists[this.listIndex].Keys);
		foreach (DataGridViewRow row in this.grid.Rows)
		{
			string oldName = (string)row.Cells[0].Value;
			// A cleared cell reads as null and becomes an empty string, which the next check
			// rejects.
			string newName = row.Cells[1].Value == null ? string.Empty : row.Cells[1].Value.ToString().Trim();
			// Stops at the first bad row; nothing has been renamed at this point.
			if (newName.Length == 0 || newName.IndexOf(' ') >= 0)
			{
				FormMessage.ShowTextWithIcon("A name may not be empty or contain spaces: " + oldName, MessageBoxIcon.Hand);
				return;
			}
			if (newName != oldName)
			{
				renames.Add(oldName, newName);
				// The working copy is updated so the clash check sees the proposed names together
				// with the untouched ones.
				names[names.IndexOf(oldName)] = newName;
			}
		}
		if (FormCheckPollutant.FindClashes(names).Count > 0)
		{
			FormMessage.ShowTextWithIcon("Some names still give the same short field name.", MessageBoxIcon.Hand);
			return;
		}
		foreach (KeyValuePair<string, string> rename in renames)
		{
			// Renames reach the project only after every row and the clash check have passed.
			project.RenameObject(this.listIndex, rename.Key, rename.Value);
		}
		this.DialogResult = DialogResult.OK;
	}

	private static List<string> FindClashes(TProject project, int listIndex)
	{
		return FormCheckPollutant.FindClashes(new List<string>(project.Lists[listIndex].Keys));
	}

	/// <summary>The names whose short field key (ProjectLayerSync.BuildShortFieldKey) another name shares.</summary>
	private static List<string> FindClashes(List<string> names)
	{
		// Keys compare case-insensitively, so keys differing only in case count as a clash.
		Dictionary<string, List<string>> byKey = new Dictionary<string, List<string>>(StringComparer.InvariantCultureIgnoreCase);
		foreach (string name in names)
		{
			// Every name is keyed with the same InitialBuildupPrefix, so only the name part can
			// make two keys differ.
			string key = ProjectLayerSync.BuildShortFieldKey(ProjectLayerSync.InitialBuildupPrefix, name);
			if (!byKey.ContainsKey(key))
			{
				byKey.Add(key, new List<string>());
			}
			byKey[key].Add(name);
		}
		List<string> result = new List<string>();
		foreach (List<string> group in byKey.Values)
		{
			if (group.Count > 1)
			{
				// For names A, B and C where A and C give the same key, the result is A, C.
				result.AddRange(group);
			}
		}
		return result;
	}

	/// <summary>True when names of the list give the same short field name.</summary>
	internal static bool HasNameClashes(TProject project, int listIndex)
	{
		return FormCheckPollutant.FindClashes(project, listIndex).Count > 0;
	}
}
