/*
 * Shows a modal picker of 57 culvert types, grouped by category in a tree list, and hands the
 * chosen code back through selectedType. The type table and the three column captions are built
 * lazily from localized strings into static caches, and ResetCache drops both so the next use
 * rebuilds them. On load the rows are bound to the grid, grouped by the category column, the group
 * headers trimmed and collapsed, and a type already named in selectedType is preselected. OK
 * stores the selected row's code and sets accepted, which the closing handler turns into
 * DialogResult.OK; any other close gives Cancel.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace PCSWMM
{
	public class FormCulvert : HelpAwareForm
	{
		/// <summary>
		/// Runs once before the class is first used and only nulls both caches, so the tables are
		/// still built on first demand.
		/// </summary>
		static FormCulvert()
		{
			FormCulvert.ResetCache();
		}

		/// <summary>
		/// Nulling both arrays makes the next GetCulvertTypes or GetColumnNames call fetch fresh
		/// strings from Localizer2 and build new arrays.
		/// </summary>
		public static void ResetCache()
		{
			FormCulvert.culvertTypes = null;
			FormCulvert.columnNames = null;
		}

		/// <summary>
		/// Builds the table on the first call and returns the same array afterwards. Each entry
		/// holds a code string from "1" to "57", a localized name and a localized category. Several
		/// codes share a category and some share a name, and codes 38 and 39 share both, so only
		/// the code tells rows apart.
		/// </summary>
		private static FormCulvert.CulvertType[] GetCulvertTypes()
		{
			if (FormCulvert.culvertTypes == null)
			{
				FormCulvert.culvertTypes = new FormCulvert.CulvertType[]
				{
					new FormCulvert.CulvertType("1", Localizer2.GetLocalizedString("3801"), Localizer2.GetLocalizedString("3802")),
					new FormCulvert.CulvertType("2", Localizer2.GetLocalizedString("3803"), Localizer2.GetLocalizedString("3802")),
					new FormCulvert.CulvertType("3", Localizer2.GetLocalizedString("3804"), Localizer2.GetLocalizedString("3802")),
					new FormCulvert.CulvertType("4", Localizer2.GetLocalizedString("3805"), Localizer2.GetLocalizedString("3806")),
					new FormCulvert.CulvertType("5", Localizer2.GetLocalizedString("3807"), Localizer2.GetLocalizedString("3806")),
					new FormCulvert.CulvertType("6", Localizer2.GetLocalizedString("3808"), Localizer2.GetLocalizedString("3806")),
					new FormCulvert.CulvertType("7", Localizer2.GetLocalizedString("3809"), Localizer2.GetLocalizedString("3810")),
					new FormCulvert.CulvertType("8", Localizer2.GetLocalizedString("3811"), Localizer2.GetLocalizedString("3810")),
					new FormCulvert.CulvertType("9", Localizer2.GetLocalizedString("3812"), Localizer2.GetLocalizedString("3813")),
					new FormCulvert.CulvertType("10", Localizer2.GetLocalizedString("3814"), Localizer2.GetLocalizedString("3813")),
					new FormCulvert.CulvertType("11", Localizer2.GetLocalizedString("3815"), Localizer2.GetLocalizedString("3813")),
					new FormCulvert.CulvertType("12", Localizer2.GetLocalizedString("3816"), Localizer2.GetLocalizedString("3817")),
					new FormCulvert.CulvertType("13", Localizer2.GetLocalizedString("3818"), Localizer2.GetLocalizedString("3817")),
					new FormCulvert.CulvertType("14", Localizer2.GetLocalizedString("3819"), Localizer2.GetLocalizedString("3820")),
					new FormCulvert.CulvertType("15", Localizer2.GetLocalizedString("3821"), Localizer2.GetLocalizedString("3820")),
					new FormCulvert.CulvertType("16", Localizer2.GetLocalizedString("3822"), Localizer2.GetLocalizedString("3820")),
					new FormCulvert.CulvertType("17", Localizer2.GetLocalizedString("3823"), Localizer2.GetLocalizedString("3824")),
					new FormCulvert.CulvertType("18", Localizer2.GetLocalizedString("3825"), Localizer2.GetLocalizedString("3824")),
					new FormCulvert.CulvertType("19", Localizer2.GetLocalizedString("3826"), Localizer2.GetLocalizedString("3824")),
					new FormCulvert.CulvertType("20", Localizer2.GetLocalizedString("3827"), Localizer2.GetLocalizedString("3824")),
					new FormCulvert.CulvertType("21", Localizer2.GetLocalizedString("3828"), Localizer2.GetLocalizedString("3829")),
					new FormCulvert.CulvertType("22", Localizer2.GetLocalizedString("3830"), Localizer2.GetLocalizedString("3829")),
					new FormCulvert.CulvertType("23", Localizer2.GetLocalizedString("3831"), Localizer2.GetLocalizedString("3829")),
					new FormCulvert.CulvertType("24", Localizer2.GetLocalizedString("3832"), Localizer2.GetLocalizedString("3833")),
					new FormCulvert.CulvertType("25", Localizer2.GetLocalizedString("3834"), Localizer2.GetLocalizedString("3833")),
					new FormCulvert.CulvertType("26", Localizer2.GetLocalizedString("3835"), Localizer2.GetLocalizedString("3833")),
					new FormCulvert.CulvertType("27", Localizer2.GetLocalizedString("3836"), Localizer2.GetLocalizedString("3837")),
					new FormCulvert.CulvertType("28", Localizer2.GetLocalizedString("3838"), Localizer2.GetLocalizedString("3837")),
					new FormCulvert.CulvertType("29", Localizer2.GetLocalizedString("3839"), Localizer2.GetLocalizedString("3837")),
					new FormCulvert.CulvertType("30", Localizer2.GetLocalizedString("3801"), Localizer2.GetLocalizedString("3840")),
					new FormCulvert.CulvertType("31", Localizer2.GetLocalizedString("3841"), Localizer2.GetLocalizedString("3840")),
					new FormCulvert.CulvertType("32", Localizer2.GetLocalizedString("3842"), Localizer2.GetLocalizedString("3840")),
					new FormCulvert.CulvertType("33", Localizer2.GetLocalizedString("3801"), Localizer2.GetLocalizedString("3843")),
					new FormCulvert.CulvertType("34", Localizer2.GetLocalizedString("3841"), Localizer2.GetLocalizedString("3843")),
					new FormCulvert.CulvertType("35", Localizer2.GetLocalizedString("3842"), Localizer2.GetLocalizedString("3843")),
					new FormCulvert.CulvertType("36", Localizer2.GetLocalizedString("3836"), Localizer2.GetLocalizedString("3844")),
					new FormCulvert.CulvertType("37", Localizer2.GetLocalizedString("3807"), Localizer2.GetLocalizedString("3844")),
					new FormCulvert.CulvertType("38", Localizer2.GetLocalizedString("3808"), Localizer2.GetLocalizedString("3844")),
					new FormCulvert.CulvertType("39", Localizer2.GetLocalizedString("3808"), Localizer2.GetLocalizedString("3844")),
					new FormCulvert.CulvertType("40", Localizer2.GetLocalizedString("3845"), Localizer2.GetLocalizedString("3844")),
					new FormCulvert.CulvertType("41", Localizer2.GetLocalizedString("3846"), Localizer2.GetLocalizedString("3844")),
					new FormCulvert.CulvertType("42", Localizer2.GetLocalizedString("3808"), Localizer2.GetLocalizedString("3847")),
					new FormCulvert.CulvertType("43", Localizer2.GetLocalizedString("3845"), Localizer2.GetLocalizedString("3847")),
					new FormCulvert.CulvertType("44", Localizer2.GetLocalizedString("3811"), Localizer2.GetLocalizedString("3847")),
					new FormCulvert.CulvertType("45", Localizer2.GetLocalizedString("3836"), Localizer2.GetLocalizedString("3848")),
					new FormCulvert.CulvertType("46", Localizer2.GetLocalizedString("3807"), Localizer2.GetLocalizedString("3848")),
					new FormCulvert.CulvertType("47", Localizer2.GetLocalizedString("3839"), Localizer2.GetLocalizedString("3848")),
					new FormCulvert.CulvertType("48", Localizer2.GetLocalizedString("3849"), Localizer2.GetLocalizedString("3850")),
					new FormCulvert.CulvertType("49", Localizer2.GetLocalizedString("3851"), Localizer2.GetLocalizedString("3850")),
					new FormCulvert.CulvertType("50", Localizer2.GetLocalizedString("3852"), Localizer2.GetLocalizedString("3853")),
					new FormCulvert.CulvertType("51", Localizer2.GetLocalizedString("3854"), Localizer2.GetLocalizedString("3853")),
					new FormCulvert.CulvertType("52", Localizer2.GetLocalizedString("3855"), Localizer2.GetLocalizedString("3853")),
					new FormCulvert.CulvertType("53", Localizer2.GetLocalizedString("3856"), Localizer2.GetLocalizedString("1864")),
					new FormCulvert.CulvertType("54", Localizer2.GetLocalizedString("3857"), Localizer2.GetLocalizedString("3858")),
					new FormCulvert.CulvertType("55", Localizer2.GetLocalizedString("3859"), Localizer2.GetLocalizedString("3858")),
					new FormCulvert.CulvertType("56", Localizer2.GetLocalizedString("3860"), Localizer2.GetLocalizedString("3858")),
					new FormCulvert.CulvertType("57", Localizer2.GetLocalizedString("3861"), Localizer2.GetLocalizedString("3858"))
				};
			}
			return FormCulvert.culvertTypes;
		}

		/// <summary>
		/// The caption order matters: FormCulvert_Load fills index 0 with the code, 1 with the name
		/// and 2 with the category, and groups by the column at index 2.
		/// </summary>
		private static string[] GetColumnNames()
		{
			if (FormCulvert.columnNames == null)
			{
				FormCulvert.columnNames = new string[]
				{
					Localizer2.GetLocalizedString("3862"),
					Localizer2.GetLocalizedString("119"),
					Localizer2.GetLocalizedString("3863")
				};
			}
			return FormCulvert.columnNames;
		}

		/// <summary>
		/// Both the stored FormMain and Owner are set before InitializeComponent. The designer's
		/// literal button and title texts are then replaced with localized ones, and
		/// ApplyFormLayout runs last, once the controls exist.
		/// </summary>
		public FormCulvert(FormMain owner)
		{
			this.formMain = owner;
			this.Owner = owner;
			this.HelpTopic = 155;
			this.InitializeComponent();
			this.btnCancel.Text = Localizer2.GetLocalizedString("32");
			this.btnOK.Text = Localizer2.GetLocalizedString("66");
			this.Text = Localizer2.GetLocalizedString("3864");
			FormMain.ApplyFormLayout(this);
		}

		/// <summary>
		/// Builds a DataTable from the cached columns and types, binds it to the grid, then groups,
		/// sizes, sorts and trims it. The closing and item-notify handlers are attached only at the
		/// end, so the expand and collapse calls made during this setup do not reach
		/// grid_ItemNotify.
		/// </summary>
		private void FormCulvert_Load(object sender, EventArgs e)
		{
			NUIManager.ApplyPalette(this);
			this.BackColor = NUIManager.Palette.Control;
			NTreeListTableData ntreeListTableData = new NTreeListTableData();
			DataTable dataTable = new DataTable();
			for (int i = 0; i < FormCulvert.GetColumnNames().Length; i++)
			{
				dataTable.Columns.Add(FormCulvert.GetColumnNames()[i]);
			}
			// One row buffer is reused for every type; Rows.Add copies its values into a new
			// DataRow, so overwriting the array on the next pass leaves earlier rows unchanged.
			object[] array = new object[FormCulvert.GetColumnNames().Length];
			for (int i = 0; i < FormCulvert.GetCulvertTypes().Length; i++)
			{
				array[0] = FormCulvert.GetCulvertTypes()[i].Code;
				array[1] = FormCulvert.GetCulvertTypes()[i].Name;
				array[2] = FormCulvert.GetCulvertTypes()[i].Category;
				dataTable.Rows.Add(array);
			}
			((NTreeListData)ntreeListTableData).Table = dataTable;
			((NTreeListData)ntreeListTableData).Bind(this.grid);
			// The grouping column is looked up by its caption, so the three captions must stay
			// distinct.
			NTreeListColumn ntreeListColumn = this.grid.Columns[FormCulvert.GetColumnNames()[2]];
			this.grid.GroupBy(ntreeListColumn);
			this.grid.BestFitAllColumns();
			this.grid.BestFitAllNodes();
			this.grid.ShowRowHeader = false;
			this.grid.EnableColumnReorder = false;
			((NTreeViewEx)this.grid).ExpandAll();
			this.grid.SortColumn(ntreeListColumn, TreeListSortMode.Ascending);
			// Top-level nodes are the category groups. Each header loses everything up to its
			// first colon plus the one character after it. For "Cat: Pipes" the colon is at index
			// 3, so Substring(5) leaves "Pipes". With no colon, or a colon at index 0, the text
			// stays as it is.
			for (int i = 0; i < ((NTreeViewEx)this.grid).Nodes.Count; i++)
			{
				NTreeNode ntreeNode = ((NTreeViewEx)this.grid).Nodes[i];
				ntreeNode.Collapse();
				string text = ((NLightUIItem)ntreeNode).Text;
				int num = text.IndexOf(':');
				if (num > 0)
				{
					text = text.Substring(num + 2);
					((NLightUIItem)ntreeNode).Text = text;
				}
			}
			// Preselects the row whose first cell (the code) matches selectedType, ignoring case
			// and surrounding spaces. The search stops at the first match; with no match, or a
			// null or empty selectedType, nothing is selected.
			bool flag = false;
			if (!string.IsNullOrEmpty(this.selectedType))
			{
				for (int i = 0; i < ((NTreeViewEx)this.grid).Nodes.Count; i++)
				{
					foreach (object obj in ((NTreeViewEx)this.grid).Nodes[i].Nodes)
					{
						NTreeListNode ntreeListNode = (NTreeListNode)obj;
						if (ntreeListNode.SubItems != null && ntreeListNode.SubItems.Count > 0)
						{
							NTreeListNodeSubItem ntreeListNodeSubItem = ntreeListNode.SubItems[0];
							if (ntreeListNodeSubItem.RawData != null && AppHelpers.EqualsIgnoreCaseTrimmed(ntreeListNodeSubItem.RawData.ToString(), this.selectedType))
							{
								flag = true;
								((NLightUIItem)ntreeListNode).Selected = true;
								break;
							}
						}
					}
					// The inner break only leaves the foreach, so the flag is needed to leave the
					// outer loop as well.
					if (flag)
						break;
				}
			}
			this.FormClosing += new FormClosingEventHandler(this.FormCulvert_FormClosing);
			((NItemsControl)this.grid).ItemNotify += new NLightUIItemNotifyEventHandler(this.grid_ItemNotify);
			this.formMain.AppendStateToTitle(this);
		}

		/// <summary>
		/// Reacts only to notify code 14 raised by a top-level (depth 0) node. That group is
		/// expanded and every other group is collapsed, so clicks through this handler leave at
		/// most one category open.
		/// </summary>
		private void grid_ItemNotify(object sender, NLightUIItemNotifyData notifyData)
		{
			if (notifyData.NotifyCode == 14 && notifyData.Sender is NTreeNode)
			{
				NTreeNode ntreeNode = (NTreeNode)notifyData.Sender;
				if (((NLightUIItem)ntreeNode).Depth == 0)
				{
					for (int i = 0; i < ((NTreeViewEx)this.grid).Nodes.Count; i++)
					{
						NTreeNode ntreeNode2 = ((NTreeViewEx)this.grid).Nodes[i];
						if (ntreeNode2 == ntreeNode)
						{
							ntreeNode2.Expand();
						}
						else
						{
							ntreeNode2.Collapse();
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs on every close. Closing by the title bar, Escape or the Cancel button yields Cancel
		/// unless btnOK_Click has already set accepted.
		/// </summary>
		private void FormCulvert_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (this.accepted)
			{
				this.DialogResult = DialogResult.OK;
				return;
			}
			this.DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// Accepts only when exactly one node is selected and that node has a first sub-item with
		/// non-null RawData. Otherwise a localized message is shown and the dialog stays open. On
		/// success the code goes into selectedType and accepted is set before Close, because the
		/// closing handler reads that flag.
		/// </summary>
		private void btnOK_Click(object sender, EventArgs e)
		{
			bool flag = true;
			NTreeListNodeSubItem ntreeListNodeSubItem = null;
			if (((NTreeViewEx)this.grid).SelectedNodes.Length != 1)
			{
				flag = false;
			}
			else
			{
				NTreeListNode ntreeListNode = (NTreeListNode)((NTreeViewEx)this.grid).SelectedNodes[0];
				if (ntreeListNode.SubItems != null && ntreeListNode.SubItems.Count != 0)
				{
					ntreeListNodeSubItem = ntreeListNode.SubItems[0];
					if (ntreeListNodeSubItem.RawData == null)
					{
						flag = false;
					}
				}
				else
				{
					flag = false;
				}
			}
			if (!flag)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("3865"), MessageBoxIcon.Hand);
				return;
			}
			// The first cell holds the code, so callers get back a code string such as "12", not
			// the displayed name.
			this.selectedType = ntreeListNodeSubItem.RawData.ToString();
			this.accepted = true;
			base.Close();
		}

		/// <summary>
		/// The designer container is disposed only on an explicit Dispose, not from the finalizer
		/// path; the base form then releases its own resources.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// btnCancel carries DialogResult.Cancel and is the CancelButton. btnOK has no DialogResult
		/// and is the AcceptButton, so OK can only close the form through btnOK_Click.
		/// </summary>
		private void InitializeComponent()
		{
			this.grid = new NTreeList();
			this.btnCancel = new NButton();
			this.btnOK = new NButton();
			this.SuspendLayout();
			this.grid.Location = new Point(12, 12);
			this.grid.Name = "grid";
			this.grid.Size = new Size(534, 441);
			this.grid.TabIndex = 0;
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(282, 464);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(75, 23);
			this.btnCancel.TabIndex = 71;
			this.btnCancel.Text = "Cancel";
			this.btnOK.Location = new Point(201, 464);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new Size(75, 23);
			this.btnOK.TabIndex = 70;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new EventHandler(this.btnOK_Click);
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new SizeF(6f, 13f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(558, 499);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.grid);
			this.FormBorderStyle = FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormCulvert";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Culvert Editor";
			this.Load += new EventHandler(this.FormCulvert_Load);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Static caches shared by every instance; they are null until first built and again after
		/// ResetCache.
		/// </summary>
		private static FormCulvert.CulvertType[] culvertTypes;

		private static string[] columnNames;

		private FormMain formMain;

		internal bool useDefaultSelection;

		/// <summary>
		/// Serves as both input and output: the code to preselect before the form is shown, and the
		/// chosen code after OK.
		/// </summary>
		internal string selectedType;

		/// <summary>
		/// Set only by btnOK_Click and read by the closing handler.
		/// </summary>
		private bool accepted;

		private IContainer components;

		private NTreeList grid;

		internal NButton btnCancel;

		internal NButton btnOK;

		/// <summary>
		/// Holds one grid row. Code fills the first column, Name the second and Category the third,
		/// which is also the grouping column.
		/// </summary>
		internal class CulvertType
		{
			internal CulvertType(string code, string name, string category)
			{
				this.Code = code;
				this.Category = category;
				this.Name = name;
			}

			internal string Code;

			internal string Category;

			internal string Name;
		}
	}
}
