using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Enums;

// Form of the program's own, written from its callers: the import dialog (layers from GIS files,
// databases and spreadsheets, or objects merged from another input file) and the OLE DB helpers
// that the program opens its Access and Excel files with.
public class FormImport : Form
{
	private readonly FormMain formMain;

	private ImportSourceType sourceType;

	private ImportToLayers importToLayers;

	private NTreeViewEx treeItems;

	private Button btnOK;

	private Button btnCancel;

	public FormImport(FormMain mainForm)
	{
		this.formMain = mainForm;
		this.sourceType = ImportSourceType.GIS;
		this.Text = Localizer2.GetLocalizedString("258");
		this.StartPosition = FormStartPosition.CenterParent;
		this.ClientSize = new System.Drawing.Size(760, 560);
		this.MinimizeBox = false;
		this.ShowInTaskbar = false;
		this.btnOK = new Button();
		this.btnOK.Text = "OK";
		this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		this.btnOK.Location = new System.Drawing.Point(596, 528);
		this.btnOK.Click += new EventHandler(this.btnOK_Click);
		this.btnCancel = new Button();
		this.btnCancel.Text = "Cancel";
		this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		this.btnCancel.Location = new System.Drawing.Point(678, 528);
		this.btnCancel.DialogResult = DialogResult.Cancel;
		this.Controls.Add(this.btnOK);
		this.Controls.Add(this.btnCancel);
		this.AcceptButton = this.btnOK;
		this.CancelButton = this.btnCancel;
	}

	protected override void OnLoad(EventArgs e)
	{
		base.OnLoad(e);
		this.ShowPage();
	}

	internal void SetSourceType(ImportSourceType type)
	{
		this.sourceType = type;
	}

	/// <summary>
	/// Called by the import page when its state changed: OK is enabled once there is something to import.
	/// </summary>
	internal void EnableOk()
	{
		this.btnOK.Enabled = true;
	}

	private bool IsProjectSource()
	{
		return this.sourceType == ImportSourceType.SWMM5 || this.sourceType == ImportSourceType.SWMM4 || this.sourceType == ImportSourceType.HECRAS || this.sourceType == ImportSourceType.LandXML;
	}

	private void ShowPage()
	{
		Panel host = new Panel();
		host.Location = new System.Drawing.Point(0, 0);
		host.Size = new System.Drawing.Size(this.ClientSize.Width, this.btnOK.Top - 8);
		host.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		this.Controls.Add(host);
		if (this.IsProjectSource())
		{
			this.treeItems = new NTreeViewEx();
			this.treeItems.Dock = DockStyle.Fill;
			this.treeItems.ItemCheckStyle = Nevron.UI.WinForm.Controls.ItemCheckStyle.Tristate;
			host.Controls.Add(this.treeItems);
			ProjectMerger.PopulateTree(this.treeItems);
			return;
		}
		this.importToLayers = new ImportToLayers(this);
		this.importToLayers.Dock = DockStyle.Fill;
		host.Controls.Add(this.importToLayers);
		this.importToLayers.ApplyTheme();
		switch (this.sourceType)
		{
		case ImportSourceType.Database:
			this.importToLayers.ShowDatabaseSourceMode();
			// The connection is asked for as the page opens; without one there is nothing to import.
			if (!this.importToLayers.ShowDatabaseDialog())
			{
				this.DialogResult = DialogResult.Cancel;
			}
			break;
		case ImportSourceType.ExcelAccess:
		case ImportSourceType.MapXY:
			this.importToLayers.ShowDataFileSourceMode();
			break;
		default:
			this.importToLayers.ShowGisSourceMode();
			break;
		}
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		try
		{
			if (this.importToLayers != null)
			{
				if (!this.importToLayers.ValidateBeforeImport())
				{
					return;
				}
				this.importToLayers.ApplyImport();
				this.importToLayers.FinalizeImport();
			}
			else
			{
				OpenFileDialog openFileDialog = new OpenFileDialog();
				openFileDialog.Filter = this.sourceType == ImportSourceType.LandXML ? FormImport.LandXmlFilter() : this.sourceType == ImportSourceType.HECRAS ? HecRasMerger.GeometryFilter() : "Input files (*.inp)|*.inp|All files (*.*)|*.*";
				if (openFileDialog.ShowDialog(this) != DialogResult.OK)
				{
					return;
				}
				ProjectMerger merger = this.sourceType == ImportSourceType.LandXML ? new LandXmlImporter(this) : this.sourceType == ImportSourceType.HECRAS ? new HecRasMerger(this) : new ProjectMerger(this);
				merger.filePath = openFileDialog.FileName;
				merger.LoadSelectedItems(this.treeItems);
				merger.Execute();
			}
			this.DialogResult = DialogResult.OK;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	internal static string LandXmlFilter()
	{
		return "LandXML files (*.xml)|*.xml|All files (*.*)|*.*";
	}

	/// <summary>
	/// Connection string of an Access database or an Excel workbook, by the file's extension.
	/// A text that already is a connection string is returned as it is.
	/// </summary>
	private static string ConnectionStringFor(string pathOrConnection, bool readOnly)
	{
		if (pathOrConnection.IndexOf('=') >= 0)
		{
			return pathOrConnection;
		}
		string extension = Path.GetExtension(pathOrConnection).ToLowerInvariant();
		string properties = null;
		if (extension == ".xls")
		{
			properties = "Excel 8.0;HDR=YES";
		}
		else if (extension == ".xlsx" || extension == ".xlsm" || extension == ".xlsb")
		{
			properties = "Excel 12.0 Xml;HDR=YES";
		}
		OleDbConnectionStringBuilder builder = new OleDbConnectionStringBuilder();
		builder.Provider = "Microsoft.ACE.OLEDB.12.0";
		builder.DataSource = pathOrConnection;
		if (properties != null)
		{
			builder["Extended Properties"] = readOnly ? properties + ";IMEX=1" : properties;
		}
		else if (readOnly)
		{
			builder["Mode"] = "Read";
		}
		return builder.ConnectionString;
	}

	private static OleDbConnection Open(string pathOrConnection, bool readOnly)
	{
		if (string.IsNullOrEmpty(pathOrConnection))
		{
			return null;
		}
		OleDbConnection connection = null;
		try
		{
			connection = new OleDbConnection(FormImport.ConnectionStringFor(pathOrConnection, readOnly));
			connection.Open();
			return connection;
		}
		catch
		{
			connection?.Dispose();
			return null;
		}
	}

	/// <summary>
	/// Reads a text table (.csv or .txt) without OLE DB, as FormOpenDatabase reads text data: the
	/// delimiter is a tab if the text has one, else a comma, else spaces; the first line names the
	/// columns, as the text driver's header row does. Null for any other file.
	/// </summary>
	internal static System.Data.DataTable ReadTextTable(string path)
	{
		string extension = Path.GetExtension(path).ToLowerInvariant();
		if ((extension != ".csv" && extension != ".txt") || !File.Exists(path))
		{
			return null;
		}
		string text = File.ReadAllText(path);
		char delimiter = text.Contains("\t") ? '\t' : (text.Contains(",") ? ',' : ' ');
		string[] lines = text.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
		System.Data.DataTable table = new System.Data.DataTable(Path.GetFileName(path).Replace('.', '#'));
		for (int i = 0; i < lines.Length; i++)
		{
			string[] fields = lines[i].Split(new char[] { delimiter }, delimiter == ' ' ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);
			if (i == 0)
			{
				foreach (string name in fields)
				{
					table.Columns.Add(name.Trim().Trim('"'));
				}
				continue;
			}
			object[] values = new object[table.Columns.Count];
			for (int j = 0; j < fields.Length && j < values.Length; j++)
			{
				values[j] = fields[j].Trim().Trim('"');
			}
			table.Rows.Add(values);
		}
		return table;
	}

	/// <summary>
	/// Opens a database or workbook (a path or a connection string) for reading; null when it fails.
	/// </summary>
	internal static OleDbConnection OpenDatabase(string pathOrConnection)
	{
		return FormImport.Open(pathOrConnection, false);
	}

	/// <summary>
	/// Opens a database or workbook file for writing; null when it fails.
	/// </summary>
	internal static OleDbConnection OpenDatabaseFile(string path)
	{
		return FormImport.Open(path, false);
	}

	internal static OleDbConnection OpenConnection(string connectionString)
	{
		return FormImport.OpenDatabase(connectionString);
	}

	internal static OleDbConnection OpenWriteConnection(string connectionString)
	{
		return FormImport.OpenDatabaseFile(connectionString);
	}

	internal static OleDbConnection OpenAccessConnection(string connectionString)
	{
		return FormImport.OpenDatabase(connectionString);
	}

	/// <summary>
	/// Creates an Excel workbook holding one empty sheet of the given name.
	/// </summary>
	internal static void CreateWorkbook(string fileName, string sheetName)
	{
		using (OleDbConnection connection = new OleDbConnection(FormImport.ConnectionStringFor(fileName, false)))
		{
			connection.Open();
			using (OleDbCommand command = connection.CreateCommand())
			{
				command.CommandText = "CREATE TABLE [" + sheetName.Replace("]", "_") + "] ([ID] TEXT)";
				command.ExecuteNonQuery();
			}
		}
	}

	internal static void CreateEmptyWorkbook(string fileName, string sheetName)
	{
		try
		{
			FormImport.CreateWorkbook(fileName, sheetName);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	internal static void CreateExcelDatabase(string fileName, string sheetName)
	{
		FormImport.CreateEmptyWorkbook(fileName, sheetName);
	}

	/// <summary>
	/// The fields of a model layer that hold object IDs (the name and the editable object
	/// references), keyed by field name. Their values may not contain separators.
	/// </summary>
	internal static Dictionary<string, string> GetIdFields(TatukGIS.NDK.TGIS_LayerVector layer)
	{
		Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		FieldCatalog.FieldDefinition[] definitions = ProjectLayerSync.GetFieldDefinitions(AppContext.MainForm.GetLayerTypeIndex(layer));
		if (definitions == null)
		{
			return result;
		}
		for (int i = 0; i < definitions.Length; i++)
		{
			if (i == 0 || definitions[i].Style == FieldCatalog.TEditStyle.esComboEdit)
			{
				string name = definitions[i].GetLayerFieldName();
				if (!string.IsNullOrEmpty(name) && !result.ContainsKey(name))
				{
					result.Add(name, name);
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Texts of the checked nodes of the tree, top level and below.
	/// </summary>
	internal static List<string> GetCheckedNodeTexts(NTreeViewEx treeView)
	{
		List<string> result = new List<string>();
		if (treeView != null)
		{
			FormImport.AddCheckedNodes(treeView.Nodes, result);
		}
		return result;
	}

	private static void AddCheckedNodes(System.Collections.IEnumerable nodes, List<string> result)
	{
		foreach (NTreeNode node in nodes)
		{
			if (node.CheckState == ItemCheckState.Checked)
			{
				result.Add(node.Text);
			}
			FormImport.AddCheckedNodes(node.Nodes, result);
		}
	}

	/// <summary>
	/// Accepts a tag text that holds no separators; otherwise says so and returns false.
	/// </summary>
	internal static bool ValidateTagText(Control textBox, string caption)
	{
		string text = textBox.Text;
		if (string.IsNullOrEmpty(text) || !AppHelpers.ContainsSeparatorChars(text))
		{
			return true;
		}
		FormMessage.ShowTextWithIcon(caption ?? "The tag may not contain spaces or separators.", MessageBoxIcon.Hand);
		return false;
	}
}
