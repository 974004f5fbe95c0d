/*
 * Manages an Access database file (.accdb or .mdb) of users and access levels from a dialog. The
 * user picks a file path and one of seven tables; each table is created if missing and its columns
 * are checked before its rows fill a read-only grid. Every database action opens its own OLE DB
 * connection through FormImport.OpenDatabaseFile and closes it in a finally block, so no
 * connection outlives a call. The User table keys people by Email with a numeric level and a
 * password, the Radar table keeps one level row edited through a second combo, and the other
 * tables pair an item Name with a level. Add, edit and delete commands write to the database first
 * and only then change the grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

/// <summary>
/// Dialog whose state is the database path in txtUser, the table chosen in cmbTable and the rows
/// shown in gridUser. Each handler reads these controls directly rather than caching them.
/// </summary>
public class FormUserDB : HelpAwareForm
{
	/// <summary>
	/// The position of a name here is the number stored in every Level column. For example, "Level
	/// 2" is stored as 2, and GetLevelIndex and GetLevelName convert between the two forms.
	/// </summary>
	internal static readonly string[] LevelNames = new string[4] { "Public", "Level 1", "Level 2", "Admin" };

	/// <summary>
	/// These are table names in the database, listed in the same order as the cmbTable items. Code
	/// compares cmbTable.SelectedIndex() against these positions: 0 is User, 1 is Radar, 2 is Map,
	/// 3 is KML, 4 is Graph, 5 is Profile and 6 is Table.
	/// </summary>
	internal static readonly string[] TableNames = new string[7] { "User", "Radar", "Map", "KML", "Graph", "Profile", "Table" };

	private const int DefaultLevelIndex = 0;

	private const int UserTableIndex = 0;

	private const int RadarTableIndex = 1;

	private const int MapTableIndex = 2;

	private const int KmlTableIndex = 3;

	private const int GraphTableIndex = 4;

	private const int ProfileTableIndex = 5;

	private const int DataTableIndex = 6;

	/// <summary>
	/// Static, so the last chosen table is remembered across instances of the dialog. It is saved
	/// in FormClosing and restored, clamped to range, in InitializeTableCombo.
	/// </summary>
	private static int selectedIndex = 0;

	private const string FirstNameColumn = "FirstName";

	private const string LastNameColumn = "LastName";

	private const string EmailColumn = "Email";

	private const string LevelColumn = "Level";

	private const string PasswordColumn = "Password";

	/// <summary>
	/// This matches the Email position in GetColumnNames for the User table. The delete and update
	/// code read the row key from cell 2.
	/// </summary>
	private const int EmailColumnIndex = 2;

	/// <summary>
	/// Set while LoadTable fills cmbRadarLevel from the database, so that
	/// cmbRadarLevel_SelectedIndexChanged does not write the value straight back.
	/// </summary>
	private bool isLoadingLevel;

	private ReportItem reportItem;

	private StyledToolbar toolbar;

	private NCommand optionsPopupCommand;

	private NCommand pageCommandOne;

	private NCommand pageCommandTwo;

	private NCommand pageCommandThree;

	private NCommand editShapeCommand;

	private IContainer components;

	private ItemGridControl cmbRadarLevel;

	private ItemGridControl cmbTable;

	private NButton btnBrowseUser;

	private Label lblTable;

	private ScrollableDataGridView gridUser;

	private CaptionTextBox txtUser;

	private Label lblFilePath;

	private NButton btnClose;

	/// <summary>
	/// The call order matters. CreateToolbar must run before InitializeTableCombo, because
	/// UpdateAddSubCommands uses optionsPopupCommand. setText must run before AlignTableCombos,
	/// because the auto-sized label width depends on its text. Handlers are attached only after the
	/// combos get their first selection, so that selection neither loads the table nor writes a
	/// record. Loading waits for the Shown event.
	/// </summary>
	public FormUserDB(ReportItem item)
	{
		HelpTopic = 228;
		reportItem = item;
		InitializeComponent();
		CreateToolbar();
		InitializeGrid();
		InitializeTableCombo();
		InitializeLevelCombo();
		setText();
		AlignTableCombos();
		attachEventHandlers();
		txtUser.Text = item.UserDatabase;
		AppHelpers.ConfigureDialog(this, null, btnClose, (Form form) => FormMain.ApplyButtonTheme(form));
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
	}

	protected override void setText()
	{
		btnBrowseUser.Text = Localizer2.GetLocalizedString("19");
		btnClose.Text = Localizer2.GetLocalizedString("199");
		lblTable.Text = Localizer2.GetLocalizedString("472") + AppConstants.ColonSeparator();
		lblFilePath.Text = Localizer2.GetLocalizedString("5799") + AppConstants.ColonSeparator();
		Text = Localizer2.GetLocalizedString("9930");
	}

	protected override void attachEventHandlers()
	{
		btnBrowseUser.Click += btnBrowseUser_Click;
		base.FormClosing += FormUserDB_FormClosing;
		cmbTable.SelectedIndexChanged(cmbTable_SelectedIndexChanged);
		cmbRadarLevel.SelectedIndexChanged(cmbRadarLevel_SelectedIndexChanged);
		gridUser.SelectionChanged += gridUser_SelectionChanged;
		base.Shown += FormUserDB_Shown;
	}

	/// <summary>
	/// The first load happens here rather than in the constructor, so any error or validation
	/// message appears over a visible dialog. With no stored path, nothing is loaded and no message
	/// is shown.
	/// </summary>
	private void FormUserDB_Shown(object sender, EventArgs e)
	{
		if (!string.IsNullOrEmpty(txtUser.Text))
		{
			LoadTable();
		}
		txtUser.Focus();
	}

	/// <summary>
	/// Saves the table choice in the static field so the next dialog opens on the same table.
	/// </summary>
	private void FormUserDB_FormClosing(object sender, FormClosingEventArgs e)
	{
		selectedIndex = cmbTable.SelectedIndex();
	}

	/// <summary>
	/// Moves the combos right only when the localized label would overlap them. For example, if the
	/// label's right edge is at 70, left becomes 76, which is past 69, so cmbTable moves to 76 and
	/// cmbRadarLevel moves to 76 + 142 + 6 = 224. The combos never move left.
	/// </summary>
	private void AlignTableCombos()
	{
		int left = lblTable.Bounds.Right + 6;
		if (left > cmbTable.Location.X)
		{
			cmbTable.Location = new Point(left, cmbTable.Location.Y);
			left += cmbTable.Width + 6;
			cmbRadarLevel.Location = new Point(left, cmbRadarLevel.Location.Y);
		}
	}

	/// <summary>
	/// The level combo is only relevant for the Radar table (index 1). LoadTable toggles its
	/// visibility afterwards on each reload.
	/// </summary>
	private void InitializeLevelCombo()
	{
		cmbRadarLevel.items.AddTexts(LevelNames);
		if (cmbTable.SelectedIndex() != 1)
		{
			cmbRadarLevel.Visible = false;
		}
	}

	/// <summary>
	/// Sets the starting table before any handler is attached. txtUser is made read-only, so a path
	/// can only come from the stored report item or from the Browse dialog.
	/// </summary>
	private void InitializeTableCombo()
	{
		cmbTable.items.AddTexts(TableNames);
		if (selectedIndex >= TableNames.Length)
		{
			selectedIndex = 0;
		}
		cmbTable.SelectedIndex(selectedIndex);
		txtUser.ReadOnly = true;
		UpdateAddSubCommands();
	}

	private void InitializeGrid()
	{
		gridUser.AllowUserToOrderColumns = false;
		gridUser.BorderStyle = BorderStyle.None;
		gridUser.EnableHeadersVisualStyles = false;
		gridUser.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
		// The fixed header height is the font height plus 12 pixels of padding. For example, a
		// 13-pixel font gives 25.
		gridUser.ColumnHeadersHeight = gridUser.Font.Height + 12;
		gridUser.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
		gridUser.RowHeadersVisible = false;
		AppHelpers.ApplyPaletteToGrid(gridUser);
		gridUser.BackgroundColor = NUIManager.Palette.Control;
	}

	/// <summary>
	/// Only the add, edit and delete commands are placed on the toolbar. pageCommandOne and
	/// pageCommandTwo stay detached until UpdateAddSubCommands attaches them under
	/// optionsPopupCommand for tables past Radar.
	/// </summary>
	private void CreateToolbar()
	{
		toolbar = new StyledToolbar();
		base.Controls.Add(toolbar);
		optionsPopupCommand = new NCommand();
		optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("37");
		optionsPopupCommand.Properties.TooltipHeading = false;
		optionsPopupCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_addShape;
		optionsPopupCommand.Properties.ShowArrowStyle = ShowArrowStyle.Small;
		optionsPopupCommand.Click += optionsPopupCommand_Click;
		toolbar.Commands.Add(optionsPopupCommand);
		pageCommandThree = new NCommand();
		pageCommandThree.Properties.Text = Localizer2.GetLocalizedString("599");
		pageCommandThree.Properties.TooltipHeading = false;
		pageCommandThree.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.edit16;
		pageCommandThree.Click += pageCommandThree_Click;
		toolbar.Commands.Add(pageCommandThree);
		editShapeCommand = new NCommand();
		editShapeCommand.Properties.Text = Localizer2.GetLocalizedString("244");
		editShapeCommand.Properties.TooltipHeading = false;
		editShapeCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_remove;
		editShapeCommand.Click += editShapeCommand_Click;
		toolbar.Commands.Add(editShapeCommand);
		// Places the toolbar just above the grid, 4 pixels clear of it. It is aligned with the
		// grid's left edge, less 2 pixels.
		toolbar.Location = new Point(gridUser.Location.X - 2, gridUser.Location.Y - 4 - toolbar.Height);
		pageCommandOne = new NCommand();
		pageCommandOne.Properties.Text = Localizer2.GetLocalizedString("9931") + "...";
		pageCommandOne.Click += pageCommandOne_Click;
		pageCommandTwo = new NCommand();
		pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("9932") + "...";
		pageCommandTwo.Click += pageCommandTwo_Click;
	}

	/// <summary>
	/// Each choice of the level combo is written straight to the Radar table as an upsert of the
	/// row whose Name is "Radar". For example, choosing "Admin" stores Level 3. The isLoadingLevel
	/// guard skips this while LoadTable sets the combo.
	/// </summary>
	private void cmbRadarLevel_SelectedIndexChanged(object sender, EventArgs e)
	{
		if (!isLoadingLevel)
		{
			object[] value = new object[2]
			{
				TableNames[1],
				cmbRadarLevel.Text
			};
			UpdateRecord(TableNames[1], value);
		}
	}

	/// <summary>
	/// CheckFileExists is false, so a new file name can be chosen. ValidateDatabasePath then
	/// accepts a missing .accdb or .mdb file and has it created. The path is stored on the report
	/// item before the table loads.
	/// </summary>
	private void btnBrowseUser_Click(object sender, EventArgs e)
	{
		OpenFileDialog openFileDialog = new OpenFileDialog();
		try
		{
			openFileDialog.Filter = Localizer2.GetLocalizedString("4773");
			openFileDialog.Multiselect = false;
			openFileDialog.CheckFileExists = false;
			if (openFileDialog.ShowDialog() != DialogResult.Cancel)
			{
				reportItem.UserDatabase = (txtUser.Text = openFileDialog.FileName);
				LoadTable();
			}
		}
		catch (Exception exp)
		{
			AppHelpers.ShowErrorDialog(exp, null);
		}
		finally
		{
			openFileDialog.Dispose();
			openFileDialog = null;
		}
	}

	/// <summary>
	/// The grid is cleared first, so any early return or failure leaves it empty.
	/// UpdateCommandStates runs after the try block, but only when the load finishes or throws; an
	/// early return skips it.
	/// </summary>
	private void LoadTable()
	{
		try
		{
			gridUser.Rows.Clear();
			gridUser.Columns.Clear();
			if (cmbTable.SelectedIndex() < 0)
			{
				return;
			}
			if (!ValidateDatabasePath())
			{
				return;
			}
			// Radar shows no grid. Its single stored level is shown through cmbRadarLevel, and the
			// toolbar is hidden with the grid.
			if (cmbTable.SelectedIndex() == 1)
			{
				if (!EnsureTable(cmbTable.Text, loadData: false, out var _))
				{
					return;
				}
				gridUser.Visible = false;
				toolbar.Visible = false;
				cmbRadarLevel.Visible = true;
				isLoadingLevel = true;
				// ReadRadarLevel returns a stored number, which is used directly as the combo
				// index. It is 0 when no Radar row exists yet.
				cmbRadarLevel.SelectedIndex(ReadRadarLevel());
				isLoadingLevel = false;
			}
			else
			{
				if (!EnsureTable(cmbTable.Text, loadData: true, out var table))
				{
					return;
				}
				gridUser.Visible = true;
				toolbar.Visible = true;
				cmbRadarLevel.Visible = false;
				// The grid column order matches the column order of the SELECT that EnsureTable
				// runs. That is why ItemArray[k] lines up with columnNames[k] below.
				string[] columnNames = GetColumnNames(cmbTable.Text);
				for (int i = 0; i < columnNames.Length; i++)
				{
					gridUser.Columns.Add(columnNames[i], columnNames[i]);
				}
				if (cmbTable.SelectedIndex() == 0)
				{
					// The password stays in the hidden cell 4. The edit and update code still read
					// and write it there.
					gridUser.Columns[PasswordColumn].Visible = false;
				}
				// One buffer is reused for every row. Rows.Add copies the values into the new
				// row's cells, so later changes to the buffer do not affect rows already added.
				object[] value = new object[columnNames.Length];
				for (int j = 0; j < table.Rows.Count; j++)
				{
					for (int k = 0; k < columnNames.Length; k++)
					{
						if (columnNames[k] == LevelColumn)
						{
							// The stored Level number is shown as its name. A value that is not a
							// valid index is shown as "Public".
							value[k] = GetLevelName(table.Rows[j].ItemArray[k]);
						}
						else
						{
							value[k] = table.Rows[j].ItemArray[k];
						}
					}
					gridUser.Rows.Add(value);
				}
				gridUser.AutoResizeColumns();
			}
		}
		catch (Exception exp)
		{
			AppHelpers.ShowErrorDialog(exp, null);
		}
		UpdateCommandStates();
	}

	/// <summary>
	/// Edit and delete are enabled only while the grid has a selection. gridUser_SelectionChanged
	/// and LoadTable both call this.
	/// </summary>
	private void UpdateCommandStates()
	{
		editShapeCommand.Enabled = (pageCommandThree.Enabled = gridUser.HasSelectedRows());
	}

	/// <summary>
	/// The first half repeats the table check in EnsureTable for the Radar table and creates it if
	/// it is absent. The method then reads the Level of the row whose Name is "Radar". Every
	/// failure path returns 0. These include a missing connection, a missing column and an
	/// exception, and the exception is also reported in an error dialog.
	/// </summary>
	private int ReadRadarLevel()
	{
		List<string> list = new List<string>();
		OleDbConnection oleDbConnection = null;
		string text = TableNames[1];
		try
		{
			oleDbConnection = FormImport.OpenDatabaseFile(txtUser.Text);
			if (oleDbConnection == null)
			{
				return 0;
			}
			DataTable oleDbSchemaTable = oleDbConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[4] { null, null, null, "TABLE" });
			for (int i = 0; i < oleDbSchemaTable.Rows.Count; i++)
			{
				// Column 2 of the OLE DB Tables schema rowset is TABLE_NAME.
				list.Add(oleDbSchemaTable.Rows[i].ItemArray.GetValue(2).ToString());
			}
			int num;
			// Finds the table by a trimmed comparison that ignores case. The loop ends with num
			// equal to list.Count when no table matches.
			for (num = 0; num < list.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(list[num], text); num++)
			{
			}
			if (num >= list.Count)
			{
				string cmdText = $"Create Table [{text}]([{"Name"}] TEXT(200), [{LevelColumn}] Number)";
				new OleDbCommand(cmdText, oleDbConnection).ExecuteNonQuery();
			}
			string cmdText2 = "Select * from [" + text + "]";
			Dictionary<string, int> existingColumns = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
			OleDbCommand oleDbCommand = new OleDbCommand(cmdText2, oleDbConnection);
			OleDbDataReader oleDbDataReader = oleDbCommand.ExecuteReader();
			for (num = 0; num < oleDbDataReader.FieldCount; num++)
			{
				existingColumns.Add(oleDbDataReader.GetName(num), num);
			}
			oleDbDataReader.Close();
			string[] columnNames = GetColumnNames(text);
			for (num = 0; num < columnNames.Length; num++)
			{
				if (!existingColumns.ContainsKey(columnNames[num]))
				{
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("2806"), columnNames[num], text), MessageBoxIcon.Hand);
					return 0;
				}
			}
			string cmdText3 = $"Select [{LevelColumn}] From [{text}] where [Name]='{text}'";
			oleDbCommand.CommandText = cmdText3;
			oleDbDataReader = oleDbCommand.ExecuteReader();
			num = 0;
			// Only the first matching row is read. If no row matches, num stays 0, which selects
			// "Public".
			if (oleDbDataReader.Read())
			{
				num = Convert.ToInt32(oleDbDataReader[LevelColumn]);
			}
			oleDbDataReader.Close();
			oleDbDataReader = null;
			return num;
		}
		catch (Exception exp)
		{
			AppHelpers.ShowErrorDialog(exp, null);
		}
		finally
		{
			if (oleDbConnection != null)
			{
				oleDbConnection.Close();
			}
		}
		return 0;
	}

	/// <summary>
	/// Makes sure tableName exists with the columns that GetColumnNames expects, creating the table
	/// if needed. The User table gets five columns and every other table gets Name and Level. With
	/// loadData set, dataTable is filled with those columns in that order. The method returns false
	/// without throwing when the connection fails, when a required column is missing (with a
	/// message naming it) or when an exception occurs, which is shown in an error dialog.
	/// </summary>
	private bool EnsureTable(string tableName, bool loadData, out DataTable dataTable)
	{
		dataTable = null;
		List<string> list = new List<string>();
		OleDbConnection oleDbConnection = null;
		bool isUserTable = tableName == TableNames[0];
		try
		{
			oleDbConnection = FormImport.OpenDatabaseFile(txtUser.Text);
			if (oleDbConnection == null)
			{
				return false;
			}
			DataTable oleDbSchemaTable = oleDbConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[4] { null, null, null, "TABLE" });
			for (int i = 0; i < oleDbSchemaTable.Rows.Count; i++)
			{
				list.Add(oleDbSchemaTable.Rows[i].ItemArray.GetValue(2).ToString());
			}
			int num;
			for (num = 0; num < list.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(list[num], tableName); num++)
			{
			}
			if (num >= list.Count)
			{
				string cmdText = (isUserTable ? $"Create Table [{tableName}]([{"FirstName"}] TEXT(55), [{"LastName"}] TEXT(55), [{"Email"}] TEXT(100), [{LevelColumn}] Number, [{"Password"}] TEXT(20))" : $"Create Table [{tableName}]([{"Name"}] TEXT(200), [{LevelColumn}] Number)");
				new OleDbCommand(cmdText, oleDbConnection).ExecuteNonQuery();
			}
			string cmdText2 = "Select * from [" + tableName + "]";
			// Compares column names without regard to case, so a column named "email" still
			// satisfies "Email".
			Dictionary<string, int> existingColumns = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
			OleDbCommand oleDbCommand = new OleDbCommand(cmdText2, oleDbConnection);
			OleDbDataReader oleDbDataReader = oleDbCommand.ExecuteReader();
			for (num = 0; num < oleDbDataReader.FieldCount; num++)
			{
				existingColumns.Add(oleDbDataReader.GetName(num), num);
			}
			oleDbDataReader.Close();
			string[] columnNames = GetColumnNames(tableName);
			for (num = 0; num < columnNames.Length; num++)
			{
				if (!existingColumns.ContainsKey(columnNames[num]))
				{
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("2806"), columnNames[num], tableName), MessageBoxIcon.Hand);
					return false;
				}
			}
			if (loadData)
			{
				// The columns are listed explicitly rather than with *, so extra columns in an
				// existing table are ignored. The fill order also matches GetColumnNames.
				string query = (isUserTable ? $"Select [{"FirstName"}], [{"LastName"}], [{"Email"}], [{LevelColumn}], [{"Password"}] from [{tableName}]" : $"Select [{"Name"}], [{LevelColumn}] from [{tableName}]");
				dataTable = new DataTable();
				oleDbCommand.CommandText = query;
				OleDbDataAdapter oleDbDataAdapter = new OleDbDataAdapter(oleDbCommand);
				oleDbDataAdapter.Fill(dataTable);
			}
			return true;
		}
		catch (Exception exp)
		{
			AppHelpers.ShowErrorDialog(exp, null);
		}
		finally
		{
			if (oleDbConnection != null)
			{
				oleDbConnection.Close();
			}
		}
		return false;
	}

	/// <summary>
	/// Every table except User uses the same two-column layout.
	/// </summary>
	private string[] GetColumnNames(string tableName)
	{
		if (tableName == TableNames[0])
		{
			return new string[5] { "FirstName", "LastName", "Email", LevelColumn, "Password" };
		}
		return new string[2] { "Name", LevelColumn };
	}

	/// <summary>
	/// Returns true only if a connection to the path can be opened. A path that does not exist is
	/// allowed only with an .accdb or .mdb extension, and in that case it goes to
	/// AppHelpers.EnsureDatabaseFile before the test open. On any failure, focus returns to
	/// txtUser, the path is selected and a message is shown.
	/// </summary>
	private bool ValidateDatabasePath()
	{
		if (string.IsNullOrEmpty(txtUser.Text))
		{
			txtUser.Focus();
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6166"), MessageBoxIcon.Hand);
			return false;
		}
		string arg = txtUser.Text;
		string extension = Path.GetExtension(arg);
		if (!File.Exists(arg))
		{
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".accdb") && !AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".mdb"))
			{
				txtUser.Focus();
				txtUser.SelectAll();
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6166"), MessageBoxIcon.Hand);
				return false;
			}
			AppHelpers.EnsureDatabaseFile(arg);
		}
		OleDbConnection val = FormImport.OpenDatabaseFile(arg);
		if (val == null)
		{
			txtUser.Focus();
			txtUser.SelectAll();
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("2789"), arg), MessageBoxIcon.Hand);
			return false;
		}
		val.Close();
		return true;
	}

	/// <summary>
	/// Deletes every selected row from the database and then reloads the grid from the file. User
	/// rows are matched by Email in cell 2 and all other rows by Name in cell 0. The connection is
	/// closed and set to null before LoadTable, which opens its own connections, so the finally
	/// block has nothing left to close.
	/// </summary>
	private void editShapeCommand_Click(object sender, CommandEventArgs e)
	{
		OleDbConnection oleDbConnection = null;
		try
		{
			if (gridUser.SelectedRows != null && gridUser.SelectedRows.Count != 0)
			{
				bool isUserTable = cmbTable.SelectedIndex() == 0;
				oleDbConnection = FormImport.OpenDatabaseFile(txtUser.Text);
				if (oleDbConnection == null)
				{
					return;
				}
				OleDbCommand oleDbCommand = new OleDbCommand();
				oleDbCommand.Connection = oleDbConnection;
				DataGridViewSelectedRowCollection selectedRows = gridUser.SelectedRows;
				if (isUserTable)
				{
					// OLE DB binds parameters by position, not by name. One parameter per
					// execution keeps @email bound to the current row's value.
					oleDbCommand.CommandText = $"DELETE FROM [{TableNames[0]}] WHERE [{"Email"}] = @email";
					for (int i = 0; i < selectedRows.Count; i++)
					{
						oleDbCommand.Parameters.Clear();
						OleDbParameter value = new OleDbParameter("@email", selectedRows[i].Cells[2].Value);
						oleDbCommand.Parameters.Add(value);
						oleDbCommand.ExecuteNonQuery();
					}
				}
				else
				{
					oleDbCommand.CommandText = $"DELETE FROM [{cmbTable.Text}] WHERE [{"Name"}] = @name";
					for (int j = 0; j < selectedRows.Count; j++)
					{
						oleDbCommand.Parameters.Clear();
						OleDbParameter nameParameter = new OleDbParameter("@name", selectedRows[j].Cells[0].Value);
						oleDbCommand.Parameters.Add(nameParameter);
						oleDbCommand.ExecuteNonQuery();
					}
				}
				oleDbConnection.Close();
				oleDbConnection = null;
				LoadTable();
			}
			else
			{
				// Reached when the command is clicked with no selection. It only disables the
				// command.
				editShapeCommand.Enabled = false;
			}
		}
		catch (Exception exp)
		{
			AppHelpers.ShowErrorDialog(exp, null);
		}
		finally
		{
			if (oleDbConnection != null)
			{
				oleDbConnection.Close();
			}
		}
	}

	/// <summary>
	/// User rows open the user editor and all other tables open the item editor. With no selection,
	/// the command disables itself.
	/// </summary>
	private void pageCommandThree_Click(object sender, CommandEventArgs e)
	{
		if (gridUser.SelectedRows != null && gridUser.SelectedRows.Count != 0)
		{
			if (cmbTable.SelectedIndex() == 0)
			{
				EditUsers();
			}
			else
			{
				EditOtherItems();
			}
		}
		else
		{
			pageCommandThree.Enabled = false;
		}
	}

	/// <summary>
	/// With several rows selected, the dialog runs in useDefaultName mode and only the chosen level
	/// is applied to each row under that row's own Name. With one row, the values array from the
	/// first row is passed as itemValues and then written with UpdateRecord. In both cases a grid
	/// cell changes only after its write succeeds.
	/// </summary>
	private void EditOtherItems()
	{
		int i = 0;
		FormOther formOther = null;
		try
		{
			object[] values = GetSelectedRowValues();
			formOther = new FormOther();
			formOther.Owner = this;
			formOther.isEdit = true;
			formOther.itemValues = values;
			DataGridViewSelectedRowCollection selectedRows = gridUser.SelectedRows;
			formOther.useDefaultName = selectedRows.Count > 1;
			formOther.Text = string.Format(Localizer2.GetLocalizedString("599") + " {0}", cmbTable.Text);
			if (formOther.ShowDialog() == DialogResult.OK)
			{
				if (formOther.useDefaultName)
				{
					// A level that is not one of LevelNames stops the edit, and nothing is
					// written.
					for (i = 0; i < LevelNames.Length && LevelNames[i] != formOther.selectedLevel; i++)
					{
					}
					if (i >= LevelNames.Length)
					{
						return;
					}
					values[1] = formOther.selectedLevel;
					for (i = 0; i < selectedRows.Count; i++)
					{
						values[0] = selectedRows[i].Cells[0].Value;
						if (UpdateRecord(cmbTable.Text, values))
						{
							selectedRows[i].Cells[1].Value = values[1];
						}
					}
				}
				else if (UpdateRecord(cmbTable.Text, values))
				{
					selectedRows[0].Cells[1].Value = values[1];
				}
			}
		}
		catch (Exception exp)
		{
			AppHelpers.ShowErrorDialog(exp, null);
		}
		finally
		{
			if (formOther != null)
			{
				formOther.Dispose();
				formOther = null;
			}
		}
	}

	/// <summary>
	/// Reads only the first selected row, with one value per grid column, including the hidden
	/// password.
	/// </summary>
	private object[] GetSelectedRowValues()
	{
		object[] values = new object[gridUser.Columns.Count];
		for (int i = 0; i < values.Length; i++)
		{
			values[i] = gridUser.SelectedRows[0].Cells[i].Value;
		}
		return values;
	}

	/// <summary>
	/// With several rows selected, the user dialog runs in IsPlaceholderMode. Each row keeps its
	/// own Email and password, and only the chosen level is written. With one row, the values from
	/// that row are written back. The level in cell 3 and the password in cell 4 are then
	/// refreshed, because those are the only fields UpdateRecord changes for users.
	/// </summary>
	private void EditUsers()
	{
		int i = 0;
		FormUser formUser = null;
		try
		{
			object[] values = GetSelectedRowValues();
			DataGridViewSelectedRowCollection selectedRows = gridUser.SelectedRows;
			formUser = new FormUser();
			formUser.Owner = this;
			formUser.IsExistingUser = true;
			formUser.IsPlaceholderMode = selectedRows.Count > 1;
			formUser.UserValues = values;
			if (formUser.ShowDialog() == DialogResult.OK)
			{
				if (formUser.IsPlaceholderMode)
				{
					for (i = 0; i < LevelNames.Length && LevelNames[i] != formUser.SelectedLevel; i++)
					{
					}
					if (i >= LevelNames.Length)
					{
						return;
					}
					for (int j = 0; j < selectedRows.Count; j++)
					{
						// Reloads the whole row, so that values[2] (Email, the update key) and
						// values[4] (the password) belong to this row and not to the first
						// selection.
						for (i = 0; i < values.Length; i++)
						{
							values[i] = selectedRows[j].Cells[i].Value;
						}
						values[3] = formUser.SelectedLevel;
						if (UpdateRecord(cmbTable.Text, values))
						{
							selectedRows[j].Cells[3].Value = formUser.SelectedLevel;
						}
					}
				}
				else if (UpdateRecord(cmbTable.Text, values))
				{
					selectedRows[0].Cells[3].Value = values[3];
					selectedRows[0].Cells[4].Value = values[4];
				}
			}
		}
		catch (Exception exp)
		{
			AppHelpers.ShowErrorDialog(exp, null);
		}
		finally
		{
			if (formUser != null)
			{
				formUser.Dispose();
				formUser = null;
			}
		}
	}

	/// <summary>
	/// For User, sets Level and Password on the row matched by Email, so names are never changed.
	/// For other tables, updates the Level of the row with this Name or inserts a new row. This is
	/// how the Radar level row is created on first use. Returns true only when the final command
	/// runs.
	/// </summary>
	private bool UpdateRecord(string tableName, object[] values)
	{
		OleDbConnection oleDbConnection = null;
		bool isUserTable = tableName == TableNames[0];
		try
		{
			oleDbConnection = FormImport.OpenDatabaseFile(txtUser.Text);
			if (oleDbConnection == null)
			{
				return false;
			}
			OleDbCommand oleDbCommand = new OleDbCommand();
			oleDbCommand.Connection = oleDbConnection;
			oleDbCommand.Parameters.Clear();
			if (isUserTable)
			{
				oleDbCommand.CommandText = $"Update [{tableName}] Set [{LevelColumn}]=@level, [{"Password"}]=@pass Where [{"Email"}]=@email";
				// The level text is stored as its index. An unknown name becomes 0.
				OleDbParameter value = new OleDbParameter("@level", GetLevelIndex(values[3].ToString()));
				oleDbCommand.Parameters.Add(value);
				value = new OleDbParameter("@pass", values[4]);
				oleDbCommand.Parameters.Add(value);
				value = new OleDbParameter("@email", values[2]);
				oleDbCommand.Parameters.Add(value);
			}
			else
			{
				// No level was chosen, so nothing is written.
				if (values[1] == null)
				{
					return false;
				}
				oleDbCommand.CommandText = $"Select * From [{tableName}] Where [{"Name"}] = @name";
				// A null Name is looked up as an empty string.
				oleDbCommand.Parameters.Add(new OleDbParameter("@name", values[0] ?? string.Empty));
				OleDbDataReader oleDbDataReader = oleDbCommand.ExecuteReader();
				bool exists = oleDbDataReader.Read();
				oleDbDataReader.Close();
				oleDbCommand.Parameters.Clear();
				if (exists)
				{
					oleDbCommand.CommandText = $"Update [{tableName}] Set [{LevelColumn}]=@level Where [{"Name"}]=@name";
					OleDbParameter value = new OleDbParameter("@level", GetLevelIndex(values[1].ToString()));
					oleDbCommand.Parameters.Add(value);
					value = new OleDbParameter("@name", values[0]);
					oleDbCommand.Parameters.Add(value);
				}
				else
				{
					oleDbCommand.CommandText = $"Insert Into [{tableName}] ([{"Name"}], [{LevelColumn}]) Values(@name, @level)";
					OleDbParameter value = new OleDbParameter("@name", values[0]);
					oleDbCommand.Parameters.Add(value);
					value = new OleDbParameter("@level", GetLevelIndex(values[1].ToString()));
					oleDbCommand.Parameters.Add(value);
				}
			}
			oleDbCommand.ExecuteNonQuery();
			return true;
		}
		catch (Exception exp)
		{
			AppHelpers.ShowErrorDialog(exp, null);
		}
		finally
		{
			if (oleDbConnection != null)
			{
				oleDbConnection.Close();
			}
		}
		return false;
	}

	/// <summary>
	/// Offers only the names not yet in the table.
	/// </summary>
	private void pageCommandOne_Click(object sender, CommandEventArgs e)
	{
		AddOtherItems(startEmpty: false);
	}

	/// <summary>
	/// Opens the add dialog with an empty candidate list.
	/// </summary>
	private void pageCommandTwo_Click(object sender, CommandEventArgs e)
	{
		AddOtherItems(startEmpty: true);
	}

	/// <summary>
	/// For tables past Radar, the popup shows the two sub-commands and this click does nothing by
	/// itself. For User and Radar, no sub-commands exist, so the click adds a user or an item
	/// directly.
	/// </summary>
	private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
	{
		if (optionsPopupCommand.Commands.Count == 0)
		{
			if (cmbTable.SelectedIndex() == 0)
			{
				AddUser();
			}
			else
			{
				AddOtherItems(startEmpty: false);
			}
		}
	}

	/// <summary>
	/// A null names list means GetAvailableNames has already shown why nothing can be added. The
	/// values.Length &gt; 1 check skips the add when the grid has no Name and Level columns, for
	/// example after a failed load. Each chosen item is inserted under the shared level, and a grid
	/// row is added only when its insert succeeds.
	/// </summary>
	private void AddOtherItems(bool startEmpty)
	{
		FormOther formOther = null;
		try
		{
			List<string> names = ((!startEmpty) ? GetAvailableNames() : new List<string>());
			if (names == null)
			{
				return;
			}
			object[] values = new object[gridUser.Columns.Count];
			formOther = new FormOther();
			formOther.Owner = this;
			formOther.isEdit = false;
			formOther.Text = string.Format(Localizer2.GetLocalizedString("6176"), cmbTable.Text);
			formOther.AddItems(names);
			if (formOther.ShowDialog() == DialogResult.OK && values.Length > 1)
			{
				values[1] = formOther.selectedLevel;
				for (int i = 0; i < formOther.selectedItems.Count; i++)
				{
					values[0] = formOther.selectedItems[i];
					if (InsertRecord(cmbTable.Text, values))
					{
						gridUser.Rows.Add(values);
					}
				}
				gridUser.AutoResizeColumns();
			}
		}
		catch (Exception exp)
		{
			AppHelpers.ShowErrorDialog(exp, null);
		}
		finally
		{
			if (formOther != null)
			{
				formOther.Dispose();
				formOther = null;
			}
		}
	}

	/// <summary>
	/// The user dialog fills the values array, one entry per User column. A row is added only when
	/// InsertRecord accepts the new Email.
	/// </summary>
	private void AddUser()
	{
		FormUser formUser = null;
		try
		{
			object[] values = new object[gridUser.Columns.Count];
			formUser = new FormUser();
			formUser.Owner = this;
			formUser.IsExistingUser = false;
			formUser.UserValues = values;
			if (formUser.ShowDialog() == DialogResult.OK && InsertRecord(cmbTable.Text, values))
			{
				gridUser.Rows.Add(values);
			}
		}
		catch (Exception exp)
		{
			AppHelpers.ShowErrorDialog(exp, null);
		}
		finally
		{
			if (formUser != null)
			{
				formUser.Dispose();
			}
		}
	}

	/// <summary>
	/// Collects candidate names for the current table from the main form and leaves out names
	/// already in column 0 of the grid. It returns null after a message when a source is empty,
	/// except for KML. For KML, and for the User and Radar tables, it may return an empty list.
	/// </summary>
	private List<string> GetAvailableNames()
	{
		int num = 0;
		Dictionary<string, int> existingNames = GetExistingNames();
		List<string> list = new List<string>();
		FormMain mainForm = AppContext.MainForm;
		if (cmbTable.SelectedIndex() == 3)
		{
			while (num < mainForm.tgis_ViewerWnd_0.Items.Count)
			{
				if (mainForm.tgis_ViewerWnd_0.Items.get_Items(num) is TatukGIS.NDK.TGIS_LayerVector tGIS_LayerVector && !string.IsNullOrEmpty(((TatukGIS.NDK.TGIS_Layer)tGIS_LayerVector).Path))
				{
					string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(((TatukGIS.NDK.TGIS_Layer)tGIS_LayerVector).Path);
					if (!existingNames.ContainsKey(fileNameWithoutExtension))
					{
						// Each name is inserted at the front, so the list is in reverse layer
						// order. For example, layers A, B and C give C, B, A.
						list.Insert(0, fileNameWithoutExtension);
					}
				}
				num++;
			}
		}
		else if (cmbTable.SelectedIndex() == 2)
		{
			List<ExtentThumbnail> thumbnails = ExtentThumbnailCache.GetThumbnailsForView(false);
			if (thumbnails != null && thumbnails.Count > 0)
			{
				foreach (ExtentThumbnail item in thumbnails)
				{
					if (!existingNames.ContainsKey(item.ThumbName))
					{
						list.Add(item.ThumbName);
						// Recording the name here also drops later thumbnails with the same name.
						// The stored value is not used.
						existingNames.Add(item.ThumbName, 8);
					}
				}
			}
			else
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6177"), MessageBoxIcon.Hand);
				return null;
			}
		}
		else if (cmbTable.SelectedIndex() == 4)
		{
			if (mainForm.GetGraphFavorites().Count == 0)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6157"), MessageBoxIcon.Hand);
				return null;
			}
			foreach (string key in mainForm.GetGraphFavorites().Keys)
			{
				if (!existingNames.ContainsKey(key))
				{
					list.Add(key);
				}
			}
		}
		else if (cmbTable.SelectedIndex() == 5)
		{
			if (mainForm.GetActiveProject().Profiles.Count == 0)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6158"), MessageBoxIcon.Hand);
				return null;
			}
			foreach (string profileName in mainForm.GetActiveProject().Profiles.Keys)
			{
				if (!existingNames.ContainsKey(profileName))
				{
					list.Add(profileName);
				}
			}
		}
		else if (cmbTable.SelectedIndex() == 6)
		{
			if (mainForm.GetDefaultSettings().Count == 0)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6178"), MessageBoxIcon.Hand);
				return null;
			}
			foreach (string settingName in mainForm.GetDefaultSettings().Keys)
			{
				if (!existingNames.ContainsKey(settingName))
				{
					list.Add(settingName);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Maps each distinct non-null first-column value to the index of its first row. The keys are
	/// compared with the default comparer, which is case-sensitive.
	/// </summary>
	private Dictionary<string, int> GetExistingNames()
	{
		Dictionary<string, int> names = new Dictionary<string, int>();
		for (int i = 0; i < gridUser.Rows.Count; i++)
		{
			if (gridUser.Rows[i].Cells[0].Value != null)
			{
				string name = gridUser.Rows[i].Cells[0].Value.ToString();
				if (!names.ContainsKey(name))
				{
					names.Add(name, i);
				}
			}
		}
		return names;
	}

	/// <summary>
	/// Refuses to add a duplicate. For User the duplicate check uses Email and for other tables it
	/// uses Name, and a duplicate shows a message and returns false. Otherwise it inserts one row,
	/// with the level text converted to its index.
	/// </summary>
	private bool InsertRecord(string tableName, object[] values)
	{
		OleDbConnection oleDbConnection = null;
		bool isUserTable = tableName == TableNames[0];
		try
		{
			oleDbConnection = FormImport.OpenDatabaseFile(txtUser.Text);
			if (oleDbConnection == null)
			{
				return false;
			}
			OleDbCommand oleDbCommand = new OleDbCommand();
			oleDbCommand.Connection = oleDbConnection;
			if (isUserTable)
			{
				oleDbCommand.CommandText = $"Select * From [{tableName}] Where [{"Email"}] = @email";
				oleDbCommand.Parameters.Add(new OleDbParameter("@email", values[2] ?? string.Empty));
			}
			else
			{
				oleDbCommand.CommandText = $"Select * From [{tableName}] Where [{"Name"}] = @name";
				oleDbCommand.Parameters.Add(new OleDbParameter("@name", values[0] ?? string.Empty));
			}
			OleDbDataReader oleDbDataReader = oleDbCommand.ExecuteReader();
			if (oleDbDataReader.Read())
			{
				oleDbDataReader.Close();
				// The connection is closed and set to null here, so the finally block does not
				// close it a second time.
				oleDbConnection.Close();
				oleDbConnection = null;
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6179"), MessageBoxIcon.Hand);
				return false;
			}
			oleDbDataReader.Close();
			oleDbDataReader = null;
			oleDbCommand.Parameters.Clear();
			if (isUserTable)
			{
				// The parameters are added in the same order as the Values list, because OLE DB
				// binds them by position.
				oleDbCommand.CommandText = $"Insert Into [{tableName}] ([{"FirstName"}], [{"LastName"}], [{"Email"}], [{LevelColumn}], [{"Password"}]) Values(@first, @last, @email, @level, @pass)";
				OleDbParameter value = new OleDbParameter("@first", values[0]);
				oleDbCommand.Parameters.Add(value);
				value = new OleDbParameter("@last", values[1]);
				oleDbCommand.Parameters.Add(value);
				value = new OleDbParameter("@email", values[2]);
				oleDbCommand.Parameters.Add(value);
				value = new OleDbParameter("@level", GetLevelIndex(values[3].ToString()));
				oleDbCommand.Parameters.Add(value);
				value = new OleDbParameter("@pass", values[4]);
				oleDbCommand.Parameters.Add(value);
			}
			else
			{
				oleDbCommand.CommandText = $"Insert Into [{tableName}] ([{"Name"}], [{LevelColumn}]) Values(@name, @level)";
				OleDbParameter value = new OleDbParameter("@name", values[0]);
				oleDbCommand.Parameters.Add(value);
				value = new OleDbParameter("@level", GetLevelIndex(values[1].ToString()));
				oleDbCommand.Parameters.Add(value);
			}
			oleDbCommand.ExecuteNonQuery();
			return true;
		}
		catch (Exception exp)
		{
			AppHelpers.ShowErrorDialog(exp, null);
		}
		finally
		{
			if (oleDbConnection != null)
			{
				oleDbConnection.Close();
			}
		}
		return false;
	}

	/// <summary>
	/// Any name that is not in LevelNames maps to 0 ("Public"). For example, "Admin" gives 3.
	/// </summary>
	private int GetLevelIndex(string levelName)
	{
		for (int levelIndex = 0; levelIndex < LevelNames.Length; levelIndex++)
		{
			if (levelName == LevelNames[levelIndex])
			{
				return levelIndex;
			}
		}
		return 0;
	}

	/// <summary>
	/// Values that cannot be converted to a valid index fall back to "Public". This covers DBNull,
	/// which fails conversion, and numbers such as 7, which are out of range. Null converts to 0,
	/// which is also "Public".
	/// </summary>
	private string GetLevelName(object level)
	{
		string result;
		try
		{
			int levelIndex = Convert.ToInt32(level);
			result = LevelNames[levelIndex];
		}
		catch
		{
			result = LevelNames[0];
		}
		return result;
	}

	/// <summary>
	/// The sub-commands are rebuilt before the reload, so the add menu matches the new table even
	/// if the load fails.
	/// </summary>
	private void cmbTable_SelectedIndexChanged(object sender, EventArgs e)
	{
		try
		{
			UpdateAddSubCommands();
			LoadTable();
		}
		catch (Exception exp)
		{
			AppHelpers.ShowErrorDialog(exp, null);
		}
	}

	/// <summary>
	/// Tables Map through Table (index above 1) get the two add variants as sub-commands. User and
	/// Radar get none, which optionsPopupCommand_Click depends on.
	/// </summary>
	private void UpdateAddSubCommands()
	{
		optionsPopupCommand.Commands.Clear();
		if (cmbTable.SelectedIndex() > 1)
		{
			optionsPopupCommand.Commands.Add(pageCommandOne);
			optionsPopupCommand.Commands.Add(pageCommandTwo);
		}
	}

	private void gridUser_SelectionChanged(object sender, EventArgs e)
	{
		UpdateCommandStates();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Builds the controls with fixed positions and placeholder text. setText later replaces the
	/// text, and AlignTableCombos may move the combos.
	/// </summary>
	private void InitializeComponent()
	{
		cmbRadarLevel = new ItemGridControl();
		cmbTable = new ItemGridControl();
		btnBrowseUser = new NButton();
		lblTable = new Label();
		gridUser = new ScrollableDataGridView();
		txtUser = new CaptionTextBox();
		lblFilePath = new Label();
		btnClose = new NButton();
		((ISupportInitialize)gridUser).BeginInit();
		SuspendLayout();
		cmbRadarLevel.IsHighlighted(false);
		cmbRadarLevel.HighlightColor(Color.White);
		cmbRadarLevel.Caption(null);
		cmbRadarLevel.PopupWidth(142);
		cmbRadarLevel.IsActive(true);
		cmbRadarLevel.Location = new Point(217, 75);
		cmbRadarLevel.Name = "cmbRadarLevel";
		cmbRadarLevel.Size = new Size(142, 22);
		cmbRadarLevel.TabIndex = 7;
		cmbTable.IsHighlighted(false);
		cmbTable.HighlightColor(Color.White);
		cmbTable.Caption(null);
		cmbTable.PopupWidth(142);
		cmbTable.IsActive(true);
		cmbTable.Location = new Point(69, 75);
		cmbTable.Name = "cmbTable";
		cmbTable.Size = new Size(142, 22);
		cmbTable.TabIndex = 6;
		btnBrowseUser.Location = new Point(520, 43);
		btnBrowseUser.Name = "btnBrowseUser";
		btnBrowseUser.Size = new Size(75, 23);
		btnBrowseUser.TabIndex = 3;
		btnBrowseUser.Text = "&Browse...";
		btnBrowseUser.UseVisualStyleBackColor = false;
		lblTable.AutoSize = true;
		lblTable.Location = new Point(26, 79);
		lblTable.Name = "lblTable";
		lblTable.Size = new Size(37, 13);
		lblTable.TabIndex = 5;
		lblTable.Text = "Table:";
		gridUser.AllowUserToAddRows = false;
		gridUser.AllowUserToDeleteRows = false;
		gridUser.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
		gridUser.Location = new Point(29, 131);
		gridUser.Name = "gridUser";
		gridUser.ReadOnly = true;
		gridUser.Size = new Size(566, 303);
		gridUser.TabIndex = 8;
		gridUser.TabStop = false;
		txtUser.Caption = null;
		txtUser.SetPasteFilterEnabled(false);
		txtUser.Location = new Point(29, 45);
		txtUser.Name = "txtUser";
		txtUser.Size = new Size(485, 18);
		txtUser.TabIndex = 2;
		lblFilePath.AutoSize = true;
		lblFilePath.Location = new Point(26, 29);
		lblFilePath.Name = "lblFilePath";
		lblFilePath.Size = new Size(32, 13);
		lblFilePath.TabIndex = 1;
		lblFilePath.Text = "Path:";
		btnClose.Location = new Point(536, 444);
		btnClose.Name = "btnClose";
		btnClose.Size = new Size(75, 23);
		btnClose.TabIndex = 9;
		btnClose.Text = "Close";
		btnClose.UseVisualStyleBackColor = false;
		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		base.ClientSize = new Size(623, 479);
		base.Controls.Add(btnClose);
		base.Controls.Add(lblFilePath);
		base.Controls.Add(cmbRadarLevel);
		base.Controls.Add(cmbTable);
		base.Controls.Add(btnBrowseUser);
		base.Controls.Add(lblTable);
		base.Controls.Add(gridUser);
		base.Controls.Add(txtUser);
		base.Name = "FormUserDB";
		base.Text = "FormUserDB";
		((ISupportInitialize)gridUser).EndInit();
		ResumeLayout(false);
		PerformLayout();
	}
}
