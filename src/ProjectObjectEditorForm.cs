using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PCSWMM;

// Base of the plain object editors written for the program's forms (rain gages, snow packs, LID
// controls, hydrographs, time series, transects, patterns): a list of the project's objects of one
// kind, and a grid of the selected object's values, written back as they are edited and put back
// as they were when the form closes without OK. Objects are added (with a new ID) and renamed at
// once, and deleted with OK; without OK the added objects are removed and the renames undone.
public class ProjectObjectEditorForm : HelpAwareForm
{
	protected readonly FormMain formMain;

	protected readonly int listIndex;

	protected readonly bool selectMode;

	protected ListBox lstItems;

	protected DataGridView grid;

	protected Button btnOK;

	protected Button btnCancel;

	private TextBox txtName;

	/// <summary>Renames made in the form (old name, new name), undone without OK.</summary>
	private readonly List<KeyValuePair<string, string>> renames = new List<KeyValuePair<string, string>>();

	/// <summary>IDs of the objects deleted in the form, removed from the project with OK.</summary>
	private readonly List<string> deleted = new List<string>();

	/// <summary>ID selected when the form opens, and the one picked when it closes with OK.</summary>
	internal string SelectedId;

	/// <summary>Copies of the objects as the form opened, by object.</summary>
	private readonly Dictionary<TObject, TObject> copies = new Dictionary<TObject, TObject>();

	/// <summary>Whether the project was changed before the form opened.</summary>
	private bool projectChanged;

	/// <summary>The edited cell's value before the edit, put back when a non-number is refused.</summary>
	private object valueBeforeEdit;

	public ProjectObjectEditorForm(FormMain mainForm, int listIndex, bool selectMode, string title, string defaultTitle, string okText)
	{
		this.formMain = mainForm ?? AppContext.MainForm;
		this.listIndex = listIndex;
		this.selectMode = selectMode;
		this.Text = string.IsNullOrEmpty(title) ? defaultTitle : title;
		this.ClientSize = new Size(560, 420);
		this.StartPosition = FormStartPosition.CenterParent;
		this.MinimizeBox = false;
		this.ShowInTaskbar = false;
		this.txtName = new TextBox { Location = new Point(8, 8), Size = new Size(160, 20) };
		this.lstItems = new ListBox { Location = new Point(8, 34), Size = new Size(160, 314), IntegralHeight = false, Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left };
		this.lstItems.SelectedIndexChanged += new EventHandler(this.lstItems_SelectedIndexChanged);
		this.lstItems.SelectedIndexChanged += (sender, e) => this.txtName.Text = this.lstItems.SelectedItem as string ?? string.Empty;
		Button btnAdd = new Button { Text = "Add", Location = new Point(8, 354), Width = 50, Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
		btnAdd.Click += new EventHandler(this.btnAdd_Click);
		Button btnRename = new Button { Text = "Rename", Location = new Point(62, 354), Width = 52, Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
		btnRename.Click += new EventHandler(this.btnRename_Click);
		Button btnDelete = new Button { Text = "Delete", Location = new Point(118, 354), Width = 50, Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
		btnDelete.Click += new EventHandler(this.btnDelete_Click);
		this.grid = new DataGridView { Location = new Point(176, 8), Size = new Size(376, 370), AllowUserToAddRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right };
		this.grid.CellBeginEdit += new DataGridViewCellCancelEventHandler(this.grid_CellBeginEdit);
		this.grid.CellEndEdit += new DataGridViewCellEventHandler(this.grid_CellEndEdit);
		this.btnOK = new Button { Text = "OK", Location = new Point(396, 388), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
		this.btnOK.Click += new EventHandler(this.btnOK_Click);
		this.btnCancel = new Button { Text = "Cancel", Location = new Point(478, 388), DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
		this.Controls.AddRange(new Control[] { this.txtName, this.lstItems, btnAdd, btnRename, btnDelete, this.grid, this.btnOK, this.btnCancel });
		this.CancelButton = this.btnCancel;
		if (selectMode)
		{
			FormPattern.FitOkButton(this.btnOK, okText, this.btnCancel.Left - 6, false);
		}
	}

	protected TBaseProject Project
	{
		get { return this.formMain.GetActiveProject(); }
	}

	protected TObject Current
	{
		get
		{
			TObject item = null;
			if (this.lstItems.SelectedItem != null)
			{
				this.Project.Lists[this.listIndex].TryGetValue((string)this.lstItems.SelectedItem, out item);
			}
			return item;
		}
	}

	protected override void OnLoad(EventArgs e)
	{
		base.OnLoad(e);
		foreach (string id in this.Project.Lists[this.listIndex].Keys)
		{
			this.lstItems.Items.Add(id);
		}
		foreach (TObject item in this.Project.Lists[this.listIndex].Values)
		{
			this.copies[item] = item.Copy();
		}
		this.projectChanged = this.Project.HasChanged;
		int index = string.IsNullOrEmpty(this.SelectedId) ? -1 : this.lstItems.FindStringExact(this.SelectedId);
		if (index < 0 && this.lstItems.Items.Count > 0)
		{
			index = 0;
		}
		this.lstItems.SelectedIndex = index;
	}

	/// <summary>
	/// Rows of the value grid: a caption for each index of the object's Data that is shown.
	/// </summary>
	protected virtual IList<KeyValuePair<int, string>> GetRows(TObject item)
	{
		List<KeyValuePair<int, string>> rows = new List<KeyValuePair<int, string>>();
		for (int i = 0; i < item.Data.Length; i++)
		{
			rows.Add(new KeyValuePair<int, string>(i, "Value " + (i + 1)));
		}
		return rows;
	}

	/// <summary>A new object of the form's kind with this ID.</summary>
	protected virtual TObject NewItem(string id)
	{
		return null;
	}

	/// <summary>
	/// With OK, the deleted objects leave the project (their references cleared). Without OK, the
	/// added objects are removed, the renames undone, and the objects get back their values, and
	/// the project its changed state, as the form opened.
	/// </summary>
	protected override void OnFormClosed(FormClosedEventArgs e)
	{
		base.OnFormClosed(e);
		if (this.DialogResult == DialogResult.OK)
		{
			this.Project.DeleteObjects(this.listIndex, this.deleted);
		}
		else
		{
			foreach (TObject item in new List<TObject>(this.Project.Lists[this.listIndex].Values))
			{
				if (!this.copies.ContainsKey(item))
				{
					this.Project.Lists[this.listIndex].Remove(item.ID);
				}
			}
			for (int i = this.renames.Count - 1; i >= 0; i--)
			{
				this.Project.RenameObject(this.listIndex, this.renames[i].Value, this.renames[i].Key);
			}
			foreach (KeyValuePair<TObject, TObject> copy in this.copies)
			{
				this.Restore(copy.Key, copy.Value);
			}
			this.Project.HasChanged = this.projectChanged;
		}
	}

	/// <summary>Puts back the edited values of an object from its copy.</summary>
	protected virtual void Restore(TObject item, TObject copy)
	{
		copy.Data.CopyTo(item.Data, 0);
	}

	/// <summary>True when the grid's cell holds a number: other text is refused there.</summary>
	protected virtual bool IsNumber(int rowIndex, int columnIndex)
	{
		return true;
	}

	/// <summary>Called after a value was edited.</summary>
	protected virtual void OnValueChanged(TObject item)
	{
	}

	protected virtual void lstItems_SelectedIndexChanged(object sender, EventArgs e)
	{
		this.grid.EndEdit();
		this.grid.Rows.Clear();
		this.grid.Columns.Clear();
		TObject item = this.Current;
		if (item == null || item.Data == null)
		{
			return;
		}
		this.grid.Columns.Add("Property", "Property");
		this.grid.Columns.Add("Value", "Value");
		this.grid.Columns[0].ReadOnly = true;
		foreach (KeyValuePair<int, string> row in this.GetRows(item))
		{
			int rowIndex = this.grid.Rows.Add(row.Value, item.Data[row.Key]);
			this.grid.Rows[rowIndex].Tag = row.Key;
		}
	}

	private void grid_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
	{
		this.valueBeforeEdit = this.grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
	}

	/// <summary>
	/// A non-number where a number belongs is refused with a message and the old value is put
	/// back, before the editors write the cell to their object.
	/// </summary>
	private void grid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
	{
		TObject item = this.Current;
		if (item == null || e.RowIndex < 0)
		{
			return;
		}
		object value = this.grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
		string text = value == null ? string.Empty : value.ToString().Trim();
		try
		{
			if (text.Length > 0 && this.IsNumber(e.RowIndex, e.ColumnIndex))
			{
				Convert.ToDouble(text);
			}
		}
		catch (Exception ex)
		{
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("99"), (object)text) + ex.Message, MessageBoxIcon.Hand);
			this.grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = this.valueBeforeEdit;
			return;
		}
		if (!(this.grid.Rows[e.RowIndex].Tag is int))
		{
			return;
		}
		item.Data[(int)this.grid.Rows[e.RowIndex].Tag] = text;
		this.Project.SetHasChanged(true);
		this.OnValueChanged(item);
	}

	/// <summary>Adds an object with a new ID to the project's list, and selects it.</summary>
	private void btnAdd_Click(object sender, EventArgs e)
	{
		string id = this.Project.CreateUntakenId(this.listIndex, this.Project.Lists[this.listIndex].ContainsKey);
		TObject item = this.NewItem(id);
		item.ID = id;
		this.Project.Lists[this.listIndex].Add(id, item);
		this.Project.SetHasChanged(true);
		this.lstItems.SelectedIndex = this.lstItems.Items.Add(id);
	}

	/// <summary>Renames the selected object to the typed name; a name in use is refused.</summary>
	private void btnRename_Click(object sender, EventArgs e)
	{
		string oldName = this.lstItems.SelectedItem as string;
		string newName = this.txtName.Text.Trim();
		string message;
		if (oldName == null || newName == oldName)
		{
			return;
		}
		if (!this.Project.TryRenameObject(this.listIndex, oldName, newName, out message))
		{
			FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
			return;
		}
		this.renames.Add(new KeyValuePair<string, string>(oldName, newName));
		this.lstItems.Items[this.lstItems.SelectedIndex] = newName;
	}

	/// <summary>Takes the selected object off the list; it leaves the project with OK.</summary>
	private void btnDelete_Click(object sender, EventArgs e)
	{
		int index = this.lstItems.SelectedIndex;
		if (index < 0)
		{
			return;
		}
		this.deleted.Add((string)this.lstItems.SelectedItem);
		this.lstItems.SelectedIndex = -1;
		this.lstItems.Items.RemoveAt(index);
		this.lstItems.SelectedIndex = Math.Min(index, this.lstItems.Items.Count - 1);
		this.Project.SetHasChanged(true);
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		this.grid.EndEdit();
		if (this.lstItems.SelectedItem != null)
		{
			this.SelectedId = (string)this.lstItems.SelectedItem;
		}
		else if (this.selectMode)
		{
			return;
		}
		this.DialogResult = DialogResult.OK;
	}
}
