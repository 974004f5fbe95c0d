/*
 * Implements a dialog for picking and editing a database connection string. Built-in OLE DB and
 * ODBC templates and user-saved entries are shown as a two-level tree. Selecting an entry loads
 * its template. The string can then be edited as key/value rows on one tab or as raw text on the
 * other, and switching tabs converts between the two. User-saved entries are read from an INI file
 * on load and written back on close if they changed. OK copies the text into ConnectionString and
 * closes with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using PCSWMM.Utility;

using Nevron.UI.WinForm.Controls;

public class FormDatabase : Form
{
	internal const int RootLevel = 0;
	internal const int ChildLevel = 1;
	private const char PairSeparator = ';';
	private const char KeyValueSeparator = '=';
	private const int DbfProviderIndex = 24;
	private const string DbfAceConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=c:\\folder;Extended Properties=dBASE IV;User ID=Admin;";
	/// <summary>
	/// Parallel to OleDbProviderNames: FormDatabase_Load pairs entry i of this array with display
	/// name i, so both arrays must keep the same length and order.
	/// </summary>
	private static readonly string[] OleDbConnectionStrings = new string[25]
	{
		"Provider=ADSDSOObject;User Id=myUsername;Password=myPassword",
		"Provider=Advantage OLE DB Provider;Data source=c:\\myDbfTableDir;ServerType=ADS_LOCAL_SERVER;TableType=ADS_CDX",
		"Provider=IBMDA400;Data source=myAS400;User Id=myUsername;Password=myPassword",
		"Provider=SNAOLEDB;Data source=myAS400;User Id=myUsername;Password=myPassword",
		"Provider=Commerce.DSO.1;Data Source=mscop://InProcConn/Server=mySrvName:Catalog=DWSchema:Database=myDBname:User=myUsername:Password=myPassword:FastLoad=True",
		"Provider=Commerce.DSO.1;Data Source=mscop://InProcConn/Server=mySrvName:Catalog=Profile Definitions:Database=myDBname:User=myUsername:Password=myPassword",
		"Provider=DB2OLEDB;Network Transport Library=TCPIP;Network Address=xxx.xxx.xxx.xxx;Initial Catalog=MyCatalog;Package Collection=MyPackageCollection;Default Schema=MySchema;User ID=MyUsername;Password=MyPassword",
		"Provider=DB2OLEDB;APPC Local LU Alias=MyLocalLUAlias;APPC Remote LU Alias=MyRemoteLUAlias;Initial Catalog=MyCatalog;Package Collection=MyPackageCollection;Default Schema=MySchema;User ID=MyUsername;Password=MyPassword",
		"Provider=DTSPackageDSO;Data Source=mydatasource",
		"Provider=MSIDXS;Data source=MyCatalog",
		"Provider=MSDAIPP.DSO;Data Source=http://mywebsite/myDir;User Id=myUsername;Password=myPassword",
		"Provider=Microsoft.Project.OLEDB.9.0;Project Name=c:\\somepath\\myProject.mpp",
		"Provider=MySQLProv;Data Source=mySQLDB;User Id=myUsername;Password=myPassword",
		"Provider=msdaora;Data Source=MyOracleDB;User Id=myUsername;Password=myPassword",
		"Provider=OraOLEDB.Oracle;Data Source=MyOracleDB;User Id=myUsername;Password=myPassword",
		"Provider=PervasiveOLEDB;Data Source=C:\\PervasiveEB",
		"Provider=SQLBaseOLEDB;Data source=mySybaseServer;Location=mySybaseDB;User Id=myUserName;Password=myUserPassword",
		"Provider=sqloledb;Data Source=myServerName;Initial Catalog=myDatabaseName;User Id=myUsername;Password=myPassword",
		"Provider=sqloledb;Data Source=myServerName;Initial Catalog=myDatabaseName;Integrated Security=SSPI",
		"Provider=sqloledb;Network Library=DBMSSOCN;Data Source=xxx.xxx.xxx.xxx,1433;Initial Catalog=myDatabaseName;User ID=myUsername;Password=myPassword",
		"Provider=ASAProv;Data source=myASA",
		"Provider=Sybase ASE OLE DB Provider;Data source=myASEServer",
		"Provider=Ardent.UniOLEDB;Data source=myServer;Location=myDatabase;User ID=myUsername;Password=myPassword",
		"Provider=vfpoledb;Data Source=C:\\vfp8\\Samples\\Data\\myVFPDB.dbc;Mode=ReadWrite|Share Deny None;Collating Sequence=MACHINE;Password=''",
		"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=c:\\folder;Extended Properties=dBASE IV;User ID=Admin;Password=;"
	};
	/// <summary>
	/// Display names for the OLE DB tree nodes; index i labels OleDbConnectionStrings[i], and index
	/// 24 (DbfProviderIndex) is the "DBF/FoxPro" entry.
	/// </summary>
	private static readonly string[] OleDbProviderNames = new string[25]
	{
		"Active Directory Service",
		"Advantage",
		"AS/400 (from IBM)",
		"AS/400 and VSAM (from Microsoft)",
		"Commerce Server(Data Warehouse)",
		"Commerce Server(Profiling System)",
		"DB2 (from Microsoft) (TCP/IP)",
		"DB2 (from Microsoft) (APPC)",
		"DTS Packages",
		"Index Server",
		"Internet Publishing",
		"Microsoft Project",
		"MySQL",
		"Oracle (from Microsoft)",
		"Oracle (from Oracle)",
		"Pervasive",
		"SQLBase",
		"SQL Server (Standard Security)",
		"SQL Server (Trusted Connection)",
		"SQL Server (via IP)",
		"Sybase Adaptive Server Anywhere (ASA)",
		"Sybase Adaptive Server Enterprise (ASE)",
		"UniData and UniVerse",
		"Visual FoxPro",
		"DBF/FoxPro"
	};
	/// <summary>
	/// Parallel to OdbcDriverNames, paired by index in FormDatabase_Load just like the OLE DB
	/// arrays.
	/// </summary>
	private static readonly string[] OdbcConnectionStrings = new string[17]
	{
		"DSN=mySystemDSN;Uid=myUsername;Pwd=myPassword",
		"FILEDSN=c:\\somepath\\mydb.dsn;Uid=myUsername;Pwd=myPassword",
		"Driver={Client Access ODBC Driver (32-bit)};System=myAS400;Uid=myUsername;Pwd=myPassword",
		"Driver={Microsoft dBASE Driver (*.dbf)};DriverID=277;Dbq=c:\\somepath",
		"Dsn='';Driver={INFORMIX 3.30 32 BIT};Host=myHostname;Server=myServerName;Service=myServiceName;Protocol=olsoctcp;Database=myDbName;UID=myUsername;PWD=myPassword",
		"Driver={Informix-CLI 2.5 (32 Bit)};Server=myServerName;Database=myDbName;Uid=myUsername;Pwd=myPassword",
		"Driver={Easysoft IB6 ODBC};Server=localhost;Database=localhost:C:\\Home\\Data\\Mydb.gdb;Uid=myUsername;Pwd=myPassword",
		"Driver={INTERSOLV InterBase ODBC Driver (*.gdb)};Server=localhost;Database=localhost:C:\\Home\\Data\\Mydb.gdb;Uid=myUsername;Pwd=myPassword",
		"Driver={Lotus NotesSQL 3.01 (32-bit) ODBC DRIVER (*.nsf)};Server=myServerName;Database=mydir\\myDbName.nsf;Uid=myUsername;Pwd=myPassword",
		"Driver={MIMER};Database=myDatabaseName;Uid=myUsername;Pwd=myPassword",
		"DRIVER={MySQL ODBC 3.51 Driver};SERVER=myServerName;DATABASE=myDatabaseName;USER=myUsername;PASSWORD=myPassword;",
		"Driver={Microsoft ODBC for Oracle};Server=OracleServer.world;Uid=myUsername;Pwd=myPassword",
		"Driver={Oracle ODBC Driver};Dbq=myDBName;Uid=myUsername;Pwd=myPassword",
		"Driver={Microsoft Paradox Driver (*.db )};DriverID=538;Fil=Paradox 5.X;DefaultDir=c:\\dbpath\\;Dbq=c:\\dbpath\\;CollatingSequence=ASCII",
		"Driver={SQL Server};Server=MyServerName;Database=myDatabaseName;Uid=myUsername;Pwd=myPassword",
		"Driver={SYBASE ASE ODBC Driver};Srvr=myServerName;Uid=myUsername;Pwd=myPassword",
		"Driver={Microsoft Visual FoxPro Driver};SourceType=DBC;SourceDB=c:\\somepath\\mySourceDb.dbc;Exclusive=No"
	};
	private static readonly string[] OdbcDriverNames = new string[17]
	{
		"DSN",
		"File DSN",
		"AS/400 (from IBM)",
		"dBASE",
		"Informix 3.30",
		"Informix-CLI 2.5",
		"Interbase - from Easysoft",
		"Interbase - from InterSolv",
		"Lotus Notes",
		"Mimer",
		"MySQL",
		"Oracle - from Microsoft",
		"Oracle - from Oracle",
		"Paradox",
		"SQL Server",
		"Sybase",
		"Visual FoxPro"
	};
	private const string ConnStringKey = "ConnString";
	private const string OleDbNodeText = "OLE DB";
	/// <summary>
	/// Used as the visible text of the ODBC category node, and so also as the parent part of a
	/// saved "Parent:Child" selection.
	/// </summary>
	private const string flagSettingKey = "ODBC";
	private readonly string keyColumnTitle = Localizer2.GetLocalizedString("108");
	private readonly string valueColumnTitle = Localizer2.GetLocalizedString("109");
	/// <summary>
	/// Text of the category node holding user-saved entries; the menu and rename/remove handlers
	/// recognise custom entries by comparing a node's parent text with this value.
	/// </summary>
	private readonly string profileSettingKey = Localizer2.GetLocalizedString("110");
	private readonly string flowUnits = Localizer2.GetLocalizedString("35");
	private readonly string volumeUnits = Localizer2.GetLocalizedString("111");
	/// <summary>
	/// Set only by btnOK_Click, from the text box, just before the dialog closes.
	/// </summary>
	internal string ConnectionString;
	private bool accepted;
	private FormMain formMain;
	/// <summary>
	/// Full path of the Custom.ini file that holds the user-saved connections, built in the
	/// constructor from the application data directory.
	/// </summary>
	private string unitsLabel;
	/// <summary>
	/// Category node whose children are the user-saved entries, each with its connection string in
	/// Tag.
	/// </summary>
	private TreeNode customNode;
	/// <summary>
	/// Set by every add, overwrite, rename or removal of a custom entry; FormDatabase_FormClosing
	/// writes the INI file only when it is true.
	/// </summary>
	private bool customChanged;
	private System.ComponentModel.IContainer components;
	private Nevron.UI.WinForm.Controls.NButton btnCancel;
	private Label lblType;
	private Nevron.UI.WinForm.Controls.NButton btnOK;
	private Control4 tabControl;
	private Nevron.UI.WinForm.Controls.NTabPage ntpFields;
	private Nevron.UI.WinForm.Controls.NTabPage ntpString;
	private Nevron.UI.WinForm.Controls.NButton btnSave;
	private CaptionTextBox txtString;
	private MultiSelectTreeView treeView;
	private Label lblServer;
	private ScrollableDataGridView grid;
	private Nevron.UI.WinForm.Controls.NButton btnSave1;
	private TimedContextMenu contextMenu;
	private NCommand optionsPopupCommand;
	private NCommand pageCommandOne;
	public FormDatabase(FormMain mainForm)
	{
		InitializeComponent();
		this.btnCancel.Text = Localizer2.GetLocalizedString("3");
		this.lblType.Text = Localizer2.GetLocalizedString("112");
		this.btnOK.Text = Localizer2.GetLocalizedString("4");
		this.ntpFields.Text = Localizer2.GetLocalizedString("113");
		this.btnSave1.Text = Localizer2.GetLocalizedString("114");
		this.ntpString.Text = Localizer2.GetLocalizedString("115");
		this.btnSave.Text = Localizer2.GetLocalizedString("114");
		this.lblServer.Text = Localizer2.GetLocalizedString("116");
		this.optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("35");
		this.Text = Localizer2.GetLocalizedString("117");
		formMain = mainForm;
		Owner = mainForm;
		accepted = false;
		FormMain.ApplyButtonTheme(this);
		// Load and save both depend on this path, so it must be set before the form loads.
		unitsLabel = AppHelpers.GetAppDataDirectory() + "Custom.ini";
		customChanged = false;
		grid.DataError += grid_DataError;
	}
	private void FormDatabase_Load(object sender, EventArgs e)
	{
		Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
		BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
		treeView.Nodes.Clear();
		TreeNode treeNode = new TreeNode(OleDbNodeText);
		treeView.Nodes.Add(treeNode);
		for (int i = 0; i < OleDbConnectionStrings.Length; i++)
		{
			TreeNode treeNode2 = new TreeNode(OleDbProviderNames[i]);
			if (i == DbfProviderIndex)
			{
				// The DBF entry's template depends on FormMain.FilledOptionEnabled: when it is
				// true, the node gets DbfAceConnectionString instead of the last array entry.
				treeNode2.Tag = FormMain.FilledOptionEnabled ? DbfAceConnectionString : OleDbConnectionStrings[i];
			}
			else
			{
				treeNode2.Tag = OleDbConnectionStrings[i];
			}
			treeNode.Nodes.Add(treeNode2);
		}
		treeNode = new TreeNode(flagSettingKey);
		treeView.Nodes.Add(treeNode);
		for (int j = 0; j < OdbcConnectionStrings.Length; j++)
		{
			TreeNode treeNode3 = new TreeNode(OdbcDriverNames[j]);
			treeNode3.Tag = OdbcConnectionStrings[j];
			treeNode.Nodes.Add(treeNode3);
		}
		// Created after the built-in categories so that LoadCustomConnections has a node to fill;
		// it returns without adding anything while customNode is null.
		customNode = new TreeNode(profileSettingKey);
		treeView.Nodes.Add(customNode);
		LoadCustomConnections();
		treeView.ExpandAll();
		tabControl.TabPages.Clear();
		tabControl.TabPages.Add(ntpFields);
		tabControl.TabPages.Add(ntpString);
		grid.Columns.Add(keyColumnTitle, keyColumnTitle);
		grid.Columns.Add(valueColumnTitle, valueColumnTitle);
		AppHelpers.ApplyGridStyle(grid, false, 23, true);
		int rowTemplateHeight = grid.RowTemplate.Height;
		// Trims the grid to a whole number of rows. For example, a height of 254, a header of 23
		// and rows of 23 give (254 - 23) / 23 = 10 rows, so the new height is 23 + 10 * 23 = 253.
		int height = (grid.Height - grid.ColumnHeadersHeight) / rowTemplateHeight;
		height = grid.ColumnHeadersHeight + (height * rowTemplateHeight);
		grid.Height = height;
		grid.ScrollBars = ScrollBars.Vertical;
		// Key column gets two fifths of the width and the value column the rest, for example 157
		// and 236 for a 393-pixel grid.
		grid.Columns[0].Width = grid.Width * 2 / 5;
		grid.Columns[1].Width = grid.Width - grid.Columns[0].Width;
		treeView.Focus();
		// Runs last, once all nodes exist, so the saved parent and child names can be found.
		RestoreLastSelection();
	}
	private void btnOK_Click(object sender, EventArgs e)
	{
		// Switching to the string tab lets tabControl_SelectedTabChanged rebuild txtString from
		// grid edits before the text is read below.
		if (tabControl.SelectedTab != ntpString)
		{
			tabControl.SelectedTab = ntpString;
		}
		ConnectionString = txtString.Text;
		accepted = true;
		Close();
	}
	private void btnCancel_Click(object sender, EventArgs e)
	{
		Close();
	}
	/// <summary>
	/// Only btnOK_Click sets accepted, so closing any other way leaves the DialogResult unchanged
	/// here.
	/// </summary>
	private void FormDatabase_FormClosing(object sender, FormClosingEventArgs e)
	{
		if (accepted)
		{
			DialogResult = DialogResult.OK;
		}
		Owner = null;
		AppHelpers.DisposeContextMenu(contextMenu);
		if (customChanged)
		{
			SaveCustomConnections();
		}
	}
	/// <summary>
	/// The string is split on ';' and then each piece at its first '='. Only pieces containing an
	/// '=' become rows, and a value may itself contain '=', such as the mscop Data Source templates.
	/// Empty pieces from a trailing ';' are dropped. Existing rows are always cleared first.
	/// </summary>
	private void ParseConnectionString(string velocityUnits)
	{
		char[] separator = new char[1]
		{
			'='
		};
		char[] separator2 = new char[1]
		{
			';'
		};
		string[] pairs = velocityUnits.Split(separator2);
		// Each call replaces the rows with the parsed pairs; grid edits survive only as far as
		// BuildConnectionString has copied them into the text.
		grid.Rows.Clear();
		for (int i = 0; i < pairs.Length; i++)
		{
			string[] pair = pairs[i].Split(separator, 2);
			if (pair.Length == 2)
			{
				grid.Rows.Add(pair);
			}
		}
		if (grid.Columns.Count > 0)
		{
			// Keys are locked and given the header style, so only values can be edited; this is
			// set again on every parse.
			grid.Columns[0].ReadOnly = true;
			grid.Columns[0].DefaultCellStyle = grid.ColumnHeadersDefaultCellStyle;
		}
	}
	private void treeView_AfterSelect(object sender, TreeViewEventArgs e)
	{
		TreeNode selectedNode = treeView.SelectedNode;
		// Level 0 nodes are the category headers; they carry no Tag, so selecting one clears both
		// views and disables OK.
		if (selectedNode != null && selectedNode.Level != 0)
		{
			btnOK.Enabled = true;
			lblServer.Text = selectedNode.Text;
			// Stored as "Parent:Child", the format RestoreLastSelection splits at its first colon.
			string selection = selectedNode.Parent.Text + ":" + selectedNode.Text;
			AppHelpers.WriteRegistryString(null, "General", "ConnString", selection);
			string tag = selectedNode.Tag.ToString();
			// Parse then build, so the grid and the text box both show the selected node's
			// template.
			ParseConnectionString(tag);
			BuildConnectionString();
		}
		else
		{
			grid.Rows.Clear();
			txtString.Text = "";
			btnOK.Enabled = false;
		}
	}
	/// <summary>
	/// Looks up the saved "Parent:Child" pair with trimmed, case-insensitive matches. Assigning
	/// SelectedNode lets treeView_AfterSelect load that entry; if the value is empty, has no colon
	/// or no longer matches a node, nothing is selected.
	/// </summary>
	private void RestoreLastSelection()
	{
		string selection = AppHelpers.ReadRegistryString(null, "General", "ConnString", "");
		if (!string.IsNullOrEmpty(selection))
		{
			int colonIndex = selection.IndexOf(':');
			if (colonIndex >= 0)
			{
				string parentText = selection.Substring(0, colonIndex);
				TreeNode parentNode = null;
				for (int i = 0; i < treeView.Nodes.Count; i++)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(treeView.Nodes[i].Text, parentText))
					{
						parentNode = treeView.Nodes[i];
						break;
					}
				}
				if (parentNode != null)
				{
					parentText = selection.Substring(colonIndex + 1);
					foreach (TreeNode node in parentNode.Nodes)
					{
						if (AppHelpers.EqualsIgnoreCaseTrimmed(node.Text, parentText))
						{
							treeView.SelectedNode = node;
							break;
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// Keeps the two tabs in step. Entering the string tab rebuilds the text from the rows, and
	/// leaving it re-parses the text into rows. Pieces without '=' are dropped by that parse.
	/// </summary>
	private void tabControl_SelectedTabChanged(object sender, EventArgs e)
	{
		if (tabControl.SelectedTab == ntpString)
		{
			BuildConnectionString();
		}
		else
		{
			ParseConnectionString(txtString.Text);
		}
	}
	/// <summary>
	/// Joins rows as "key=value" with ';' between rows and none at the end. A null value still
	/// writes its key, so rows (Provider, sqloledb) and (Password, null) give
	/// "Provider=sqloledb;Password=".
	/// </summary>
	private void BuildConnectionString()
	{
		string connectionString = "";
		for (int i = 0; i < grid.Rows.Count; i++)
		{
			if (grid.Rows[i].Cells[1].Value == null)
			{
				connectionString = connectionString + grid.Rows[i].Cells[0].Value.ToString() + "=";
			}
			else
			{
				connectionString = connectionString + grid.Rows[i].Cells[0].Value.ToString() + "=" + grid.Rows[i].Cells[1].Value.ToString();
			}
			if (i < grid.Rows.Count - 1)
			{
				connectionString += ";";
			}
		}
		txtString.Text = connectionString;
	}
	/// <summary>
	/// Shared by the Save buttons on both tabs. It builds the text from the grid first when the
	/// fields tab is showing, so the saved string matches what the user edited.
	/// </summary>
	private void btnSave_Click(object sender, EventArgs e)
	{
		if (customNode == null)
		{
			return;
		}
		if (tabControl.SelectedTab == ntpFields)
		{
			BuildConnectionString();
		}
		TreeNode selectedNode = treeView.SelectedNode;
		FormInput formInput = new FormInput(formMain, Localizer2.GetLocalizedString("118"), Localizer2.GetLocalizedString("119"));
		formInput.bool_1 = true;
		if (selectedNode != null)
		{
			// The name prompt starts from the selected node's text, so saving an edited copy of a
			// custom entry defaults to overwriting it.
			formInput.string_0 = selectedNode.Text;
		}
		DialogResult dialogResult = formInput.ShowDialog();
		formInput.Dispose();
		if (dialogResult != DialogResult.OK)
		{
			return;
		}
		string name = formInput.string_0;
		// Names are compared trimmed and without case. A match asks for confirmation and, if
		// confirmed, replaces that entry's string rather than adding a duplicate, and the method
		// returns either way.
		foreach (TreeNode node in customNode.Nodes)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(node.Text, name))
			{
				if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("120"), name), MessageButtons.YesNo, MessageBoxIcon.Hand) == DlgResult.Yes)
				{
					node.Tag = txtString.Text;
					customChanged = true;
					treeView.SelectedNode = node;
				}
				return;
			}
		}
		TreeNode treeNode = new TreeNode(name);
		treeNode.Tag = txtString.Text;
		customNode.Nodes.Add(treeNode);
		treeView.SelectedNode = treeNode;
		customChanged = true;
	}
	/// <summary>
	/// Reads sections Custom1, Custom2 and onwards in order, stopping at the first section whose
	/// name or connection string is empty after trimming. A gap in the numbering therefore ends the
	/// list, and later sections are ignored.
	/// </summary>
	private void LoadCustomConnections()
	{
		int index = 0;
		if (File.Exists(unitsLabel) && customNode != null)
		{
			IniFile iniFile = new IniFile(unitsLabel);
			while (true)
			{
				string sSection = $"Custom{index + 1}";
				string name = iniFile.ReadSetting(sSection, "Name", "");
				name = name.Trim();
				string connectionString = iniFile.ReadSetting(sSection, "ConnString", "");
				connectionString = connectionString.Trim();
				if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(connectionString))
				{
					break;
				}
				TreeNode treeNode = new TreeNode(name);
				treeNode.Tag = connectionString;
				customNode.Nodes.Add(treeNode);
				index++;
			}
		}
	}
	private void SaveCustomConnections()
	{
		if (customNode == null)
		{
			return;
		}
		// Empties the file before writing, so removed entries disappear. The sections are
		// renumbered Custom1 to CustomN without gaps, which is what LoadCustomConnections needs to
		// read them all back.
		File.Create(unitsLabel).Close();
		IniFile iniFile = new IniFile(unitsLabel);
		int number = 1;
		foreach (TreeNode node in customNode.Nodes)
		{
			string section = $"Custom{number}";
			iniFile.WriteSetting(section, "Name", node.Text);
			iniFile.WriteSetting(section, "ConnString", node.Tag.ToString());
			number++;
		}
	}
	/// <summary>
	/// On a right click, both menu items are reset to their base texts and enabled only for
	/// children of the custom category, whose name is appended to each text. Headers and built-in
	/// entries show the menu with both items disabled.
	/// </summary>
	private void treeView_MouseUp(object sender, MouseEventArgs e)
	{
		TreeNode selectedNode = treeView.SelectedNode;
		if (selectedNode != null && e.Button == MouseButtons.Right)
		{
			optionsPopupCommand.Properties.Text = flowUnits;
			pageCommandOne.Properties.Text = volumeUnits;
			if (selectedNode.Level == 0)
			{
				optionsPopupCommand.Enabled = false;
				pageCommandOne.Enabled = false;
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(selectedNode.Parent.Text, profileSettingKey))
			{
				NCommandProperties properties = optionsPopupCommand.Properties;
				properties.Text = properties.Text + " " + selectedNode.Text;
				NCommandProperties properties2 = pageCommandOne.Properties;
				properties2.Text = properties2.Text + " " + selectedNode.Text;
				optionsPopupCommand.Enabled = true;
				pageCommandOne.Enabled = true;
			}
			else
			{
				optionsPopupCommand.Enabled = false;
				pageCommandOne.Enabled = false;
			}
			contextMenu.Show(sender, Cursor.Position);
		}
	}
	private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
	{
		TreeNode selectedNode = treeView.SelectedNode;
		if (selectedNode != null && selectedNode.Level != 0)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(selectedNode.Parent.Text, profileSettingKey))
			{
				// Removes the custom entry from the tree only; the file is rewritten when the form
				// closes.
				customNode.Nodes.Remove(selectedNode);
				customChanged = true;
			}
		}
	}
	private void pageCommandOne_Click(object sender, CommandEventArgs e)
	{
		TreeNode selectedNode = treeView.SelectedNode;
		// Acts only on children of the custom category, so built-in templates cannot be renamed.
		if (selectedNode != null && selectedNode.Level != 0 && customNode != null && AppHelpers.EqualsIgnoreCaseTrimmed(selectedNode.Parent.Text, profileSettingKey))
		{
			FormInput formInput = new FormInput(formMain, Localizer2.GetLocalizedString("121") + selectedNode.Text, Localizer2.GetLocalizedString("65"));
			formInput.bool_1 = true;
			DialogResult dialogResult = formInput.ShowDialog();
			formInput.Dispose();
			if (dialogResult != DialogResult.OK)
			{
				return;
			}
			string strA = formInput.string_0;
			// The new name is checked against every custom entry, including the selected one, so a
			// name that differs only in case or surrounding spaces is refused.
			foreach (TreeNode node in customNode.Nodes)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(strA, node.Text))
				{
					FormMessage.ShowTextWithIcon(strA + Localizer2.GetLocalizedString("122"), MessageBoxIcon.Hand);
					return;
				}
			}
			selectedNode.Text = strA;
			customChanged = true;
		}
	}
	/// <summary>
	/// Cancels the failed cell change, puts the exception message on that cell's error text and
	/// stops the exception from being thrown, so a bad value never ends the dialog.
	/// </summary>
	private void grid_DataError(object sender, DataGridViewDataErrorEventArgs e)
	{
		e.Cancel = true;
		grid.Rows[e.RowIndex].Cells[e.ColumnIndex].ErrorText = e.Exception.Message;
		e.ThrowException = false;
	}
	/// <summary>
	/// Disposes the designer component container, if there is one, before the base Form cleanup.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}
	/// <summary>
	/// Builds and lays out the controls. Both Save buttons are wired to btnSave_Click, and the
	/// context menu holds optionsPopupCommand and pageCommandOne in that order. OK and Cancel are
	/// set as the form's accept and cancel buttons.
	/// </summary>
	private void InitializeComponent()
	{
		btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		lblType = new System.Windows.Forms.Label();
		btnOK = new Nevron.UI.WinForm.Controls.NButton();
		tabControl = new Control4();
		ntpFields = new Nevron.UI.WinForm.Controls.NTabPage();
		btnSave1 = new Nevron.UI.WinForm.Controls.NButton();
		grid = new ScrollableDataGridView();
		ntpString = new Nevron.UI.WinForm.Controls.NTabPage();
		btnSave = new Nevron.UI.WinForm.Controls.NButton();
		txtString = new CaptionTextBox();
		treeView = new MultiSelectTreeView();
		lblServer = new System.Windows.Forms.Label();
		contextMenu = new TimedContextMenu();
		optionsPopupCommand = new Nevron.UI.WinForm.Controls.NCommand();
		pageCommandOne = new Nevron.UI.WinForm.Controls.NCommand();
		tabControl.SuspendLayout();
		ntpFields.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)grid).BeginInit();
		ntpString.SuspendLayout();
		SuspendLayout();
		btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		btnCancel.Location = new System.Drawing.Point(636, 369);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new System.Drawing.Size(75, 23);
		btnCancel.TabIndex = 7;
		btnCancel.Text = "&Cancel";
		btnCancel.Click += new System.EventHandler(btnCancel_Click);
		lblType.AutoSize = true;
		lblType.Location = new System.Drawing.Point(12, 20);
		lblType.Name = "lblType";
		lblType.Size = new System.Drawing.Size(88, 13);
		lblType.TabIndex = 21;
		lblType.Text = "Database server:";
		btnOK.Location = new System.Drawing.Point(555, 369);
		btnOK.Name = "btnOK";
		btnOK.Size = new System.Drawing.Size(75, 23);
		btnOK.TabIndex = 6;
		btnOK.Text = "&OK";
		btnOK.Click += new System.EventHandler(btnOK_Click);
		tabControl.Controls.Add(ntpFields);
		tabControl.Controls.Add(ntpString);
		tabControl.Location = new System.Drawing.Point(310, 36);
		tabControl.Name = "ntc";
		tabControl.Padding = new System.Windows.Forms.Padding(4, 29, 4, 4);
		tabControl.Selectable = true;
		tabControl.SelectedIndex = 0;
		tabControl.Size = new System.Drawing.Size(401, 322);
		tabControl.TabIndex = 1;
		tabControl.SelectedTabChanged += new System.EventHandler(tabControl_SelectedTabChanged);
		ntpFields.Controls.Add(btnSave1);
		ntpFields.Controls.Add(grid);
		ntpFields.Location = new System.Drawing.Point(4, 29);
		ntpFields.Name = "ntpFields";
		ntpFields.Size = new System.Drawing.Size(393, 289);
		ntpFields.TabIndex = 1;
		ntpFields.Text = "Fields";
		btnSave1.Location = new System.Drawing.Point(315, 263);
		btnSave1.Name = "btnSave1";
		btnSave1.Size = new System.Drawing.Size(75, 23);
		btnSave1.TabIndex = 6;
		btnSave1.Text = "&Save...";
		btnSave1.UseVisualStyleBackColor = false;
		btnSave1.Click += new System.EventHandler(btnSave_Click);
		grid.AllowUserToAddRows = false;
		grid.AllowUserToDeleteRows = false;
		grid.AllowUserToResizeColumns = false;
		grid.AllowUserToResizeRows = false;
		grid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
		grid.Location = new System.Drawing.Point(0, 0);
		grid.Name = "grid";
		grid.RowHeadersVisible = false;
		grid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
		grid.Size = new System.Drawing.Size(393, 254);
		grid.TabIndex = 3;
		ntpString.Controls.Add(btnSave);
		ntpString.Controls.Add(txtString);
		ntpString.Location = new System.Drawing.Point(4, 29);
		ntpString.Name = "ntpString";
		ntpString.Size = new System.Drawing.Size(393, 289);
		ntpString.TabIndex = 2;
		ntpString.Text = "Connection String";
		btnSave.Location = new System.Drawing.Point(315, 263);
		btnSave.Name = "btnSave";
		btnSave.Size = new System.Drawing.Size(75, 23);
		btnSave.TabIndex = 5;
		btnSave.Text = "&Save...";
		btnSave.UseVisualStyleBackColor = false;
		btnSave.Click += new System.EventHandler(btnSave_Click);
		txtString.Location = new System.Drawing.Point(3, 3);
		txtString.Multiline = true;
		txtString.Name = "txtString";
		txtString.Size = new System.Drawing.Size(387, 254);
		txtString.TabIndex = 4;
		treeView.BorderStyle = System.Windows.Forms.BorderStyle.None;
		treeView.HideSelection = false;
		treeView.LineColor = System.Drawing.Color.FromArgb(127, 127, 127);
		treeView.Location = new System.Drawing.Point(12, 36);
		treeView.Name = "ntv";
		treeView.Size = new System.Drawing.Size(281, 322);
		treeView.TabIndex = 0;
		treeView.MouseUp += new System.Windows.Forms.MouseEventHandler(treeView_MouseUp);
		treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(treeView_AfterSelect);
		lblServer.AutoSize = true;
		lblServer.Location = new System.Drawing.Point(307, 20);
		lblServer.Name = "lblServer";
		lblServer.Size = new System.Drawing.Size(63, 13);
		lblServer.TabIndex = 31;
		lblServer.Text = "SQL server:";
		contextMenu.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[2]
		{
			optionsPopupCommand,
			pageCommandOne
		});
		optionsPopupCommand.Properties.Text = "Delete";
		optionsPopupCommand.Properties.TooltipText = "";
		optionsPopupCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(optionsPopupCommand_Click);
		pageCommandOne.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(pageCommandOne_Click);
		AcceptButton = btnOK;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		CancelButton = btnCancel;
		ClientSize = new System.Drawing.Size(726, 402);
		Controls.Add(lblServer);
		Controls.Add(treeView);
		Controls.Add(tabControl);
		Controls.Add(btnOK);
		Controls.Add(btnCancel);
		Controls.Add(lblType);
		FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
		MaximizeBox = false;
		MinimizeBox = false;
		base.Name = "FormDatabase";
		ShowIcon = false;
		ShowInTaskbar = false;
		StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		Text = "Connect to Database Server";
		Load += new System.EventHandler(FormDatabase_Load);
		FormClosing += new System.Windows.Forms.FormClosingEventHandler(FormDatabase_FormClosing);
		tabControl.ResumeLayout(false);
		ntpFields.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)grid).EndInit();
		ntpString.ResumeLayout(false);
		ResumeLayout(false);
		PerformLayout();
	}
}
