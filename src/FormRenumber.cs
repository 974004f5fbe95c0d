using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PCSWMM;

// Form of the program's own, written from its callers: renumbering the objects of one kind
// (prefix, start and step), and the ID helpers other renaming dialogs share.
public class FormRenumber : Form
{
	private readonly FormMain formMain;

	private ComboBox cmbLayer;

	private TextBox txtPrefix;

	private NumericUpDown numStart;

	private NumericUpDown numStep;

	public FormRenumber(FormMain mainForm)
	{
		this.formMain = mainForm;
		this.Text = "Renumber";
		this.FormBorderStyle = FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.StartPosition = FormStartPosition.CenterParent;
		this.ClientSize = new Size(320, 170);
		this.cmbLayer = new ComboBox { Location = new Point(110, 12), Width = 200, DropDownStyle = ComboBoxStyle.DropDownList };
		this.cmbLayer.Items.AddRange(mainForm.IsEpanetEngine() ? ModelConstants.ObjectGroupNames : AppConstants.ObjectTypeNames);
		this.cmbLayer.SelectedIndex = 0;
		this.txtPrefix = new TextBox { Location = new Point(110, 42), Width = 100 };
		this.numStart = new NumericUpDown { Location = new Point(110, 72), Width = 100, Maximum = 100000000, Value = 1 };
		this.numStep = new NumericUpDown { Location = new Point(110, 102), Width = 100, Minimum = 1, Maximum = 1000000, Value = 1 };
		Button btnOK = new Button { Text = "OK", Location = new Point(154, 138) };
		btnOK.Click += new EventHandler(this.btnOK_Click);
		Button btnCancel = new Button { Text = "Cancel", Location = new Point(236, 138), DialogResult = DialogResult.Cancel };
		this.Controls.AddRange(new Control[]
		{
			new Label { Text = "Objects", Location = new Point(8, 15), AutoSize = true },
			new Label { Text = "Prefix", Location = new Point(8, 45), AutoSize = true },
			new Label { Text = "Start at", Location = new Point(8, 75), AutoSize = true },
			new Label { Text = "Step", Location = new Point(8, 105), AutoSize = true },
			this.cmbLayer, this.txtPrefix, this.numStart, this.numStep, btnOK, btnCancel
		});
		this.CancelButton = btnCancel;
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		string prefix = this.txtPrefix.Text.Trim();
		if (prefix.IndexOf(' ') >= 0)
		{
			FormMessage.ShowTextWithIcon("The prefix may not contain spaces.", MessageBoxIcon.Hand);
			return;
		}
		TBaseProject project = this.formMain.GetActiveProject();
		int listIndex = this.formMain.AdjustTypeIndex(this.cmbLayer.SelectedIndex);
		List<string> ids = new List<string>(project.Lists[listIndex].Keys);
		long number = (long)this.numStart.Value;
		long step = (long)this.numStep.Value;
		// Two passes (through temporary names) so that a new ID may be an old ID of the same list.
		for (int i = 0; i < ids.Count; i++)
		{
			project.RenameObject(listIndex, ids[i], "~renumber~" + i);
		}
		for (int i = 0; i < ids.Count; i++)
		{
			string newId = prefix + (number + step * i);
			TObject item;
			project.Lists[listIndex].TryGetValue("~renumber~" + i, out item);
			project.RenameObject(listIndex, "~renumber~" + i, newId);
			TatukGIS.NDK.TGIS_Shape shape = item == null ? null : item.GetShape();
			if (shape != null)
			{
				shape.MakeEditable().SetField("Name", newId);
			}
		}
		this.formMain.RefreshViewer();
		this.DialogResult = DialogResult.OK;
	}

	/// <summary>Gives a grid's rows the height of the form's combo boxes.</summary>
	internal static void SetGridRowHeight(DataGridView grid, int rowHeight)
	{
		grid.RowTemplate.Height = rowHeight;
		foreach (DataGridViewRow row in grid.Rows)
		{
			row.Height = rowHeight;
		}
	}

	/// <summary>
	/// A name made from another name: 0 keeps it, 1 drops its leading non-digits, 2 keeps only its
	/// digits, 3 drops its leading and trailing non-digits (J12A becomes 12A, 12, 12 and 12).
	/// </summary>
	internal static string DeriveName(string name, int mode)
	{
		if (string.IsNullOrEmpty(name) || mode <= 0)
		{
			return name;
		}
		if (mode == 2)
		{
			System.Text.StringBuilder digits = new System.Text.StringBuilder();
			foreach (char c in name)
			{
				if (char.IsDigit(c))
				{
					digits.Append(c);
				}
			}
			return digits.ToString();
		}
		int first = 0;
		while (first < name.Length && !char.IsDigit(name[first]))
		{
			first++;
		}
		int last = name.Length - 1;
		if (mode == 3)
		{
			while (last >= first && !char.IsDigit(name[last]))
			{
				last--;
			}
		}
		return last < first ? string.Empty : name.Substring(first, last - first + 1);
	}
}
