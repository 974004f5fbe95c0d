/*
 * Runs a dialog where the user picks the realtime data source: either an Access database file or a
 * SQL source described by a timeseries link. The constructor chooses one of two setups. When the
 * main form runs the SWMM engine, it reads the realtime run manager's flag, path and link.
 * Otherwise it reads the radar data manager's database kind and Access path. The radio buttons
 * enable one path box and its buttons at a time, and any option or text change sets a dirty flag.
 * OK validates and writes back only when that flag is set, and the closing handler turns the
 * accepted flag into the dialog result.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM.Enums;
using PCSWMM.Timeseries;
using System;
using System.Windows.Forms;
using PCSWMM;

public class FormConfigureSub : Form
{
	private FormMain formMain;

	/// <summary>
	/// Set true only by a completed OK. FormClosing maps it to DialogResult, so any other way of
	/// closing yields Cancel.
	/// </summary>
	private bool accepted;

	/// <summary>
	/// While still false at OK, nothing is written back and the dialog simply closes as accepted.
	/// </summary>
	private bool settingsChanged;

	/// <summary>
	/// Never null after construction. The SWMM setup dialog replaces it, and browsing for a SQL
	/// file loads into it.
	/// </summary>
	internal TimeseriesLink link;

	private System.ComponentModel.IContainer components;

	private NRadioButton optAccess;

	private Label lblNotes;

	private CaptionTextBox txtRealtimeDB;

	private NButton btnBrowse;

	private NButton btnOK;

	private NButton btnCancel;

	private NRadioButton optSQLfile;

	private CaptionTextBox txtSQL;

	private NButton btnBrowseSQL;

	private NButton btnOpenSQL;

	public FormConfigureSub(TimeseriesLink timeseriesLink)
	{
		link = timeseriesLink;
		// A null argument is allowed; an empty link takes its place so the handlers below can use
		// it without checks.
		if (link == null)
		{
			link = new TimeseriesLink();
		}
		formMain = AppContext.MainForm;
		base.Owner = formMain;
		accepted = false;
		settingsChanged = false;
		InitializeComponent();
		btnBrowse.Text = Localizer2.GetLocalizedString("178");
		btnOK.Text = Localizer2.GetLocalizedString("4");
		btnCancel.Text = Localizer2.GetLocalizedString("3");
		base.Text = Localizer2.GetLocalizedString("6094");
		optAccess.Text = Localizer2.GetLocalizedString("6100");
		optSQLfile.Text = Localizer2.GetLocalizedString("257");
		btnBrowseSQL.Text = btnBrowse.Text;
		btnOpenSQL.Text = Localizer2.GetLocalizedString("5156");
		FormMain.ApplyButtonTheme(this);
		AppHelpers.ResizeCheckAndRadioButtons(this);
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		btnBrowse.Click += btnBrowse_Click;
		btnOK.Click += btnOK_Click;
		btnCancel.Click += btnCancel_Click;
		base.FormClosing += FormConfigureSub_FormClosing;
		lblNotes.Text = Localizer2.GetLocalizedString("6102");
		// In SWMM mode the SQL browse button is hidden and the SQL box is widened to match the
		// Access box. The box then shows the link's text form rather than a file path.
		if (formMain.IsSwmmEngine())
		{
			btnBrowseSQL.Visible = false;
			txtSQL.Width = txtRealtimeDB.Width;
			btnOpenSQL.Text = Localizer2.GetLocalizedString("6094") + "...";
			optSQLfile.Text = Localizer2.GetLocalizedString("6091");
			if (formMain.GetRealtimeRunManager().bool_4)
			{
				optSQLfile.Checked = true;
				txtSQL.Enabled = true;
				btnOpenSQL.Enabled = true;
				btnBrowseSQL.Enabled = true;
				txtRealtimeDB.Enabled = false;
				btnBrowse.Enabled = false;
				txtSQL.Text = link.ToString();
			}
			else
			{
				optAccess.Checked = true;
				txtSQL.Enabled = false;
				btnOpenSQL.Enabled = false;
				btnBrowseSQL.Enabled = false;
				txtRealtimeDB.Text = formMain.GetRealtimeRunManager().string_30;
			}
		}
		else
		{
			// If DatabaseKind is neither SQL nor Access, neither case runs, and the designer
			// defaults stay: Access checked and every box enabled.
			switch (formMain.radarDataManager.DatabaseKind)
			{
			case RadarDataManager.DatabaseType.SQL:
				optSQLfile.Checked = true;
				txtSQL.Enabled = true;
				btnOpenSQL.Enabled = true;
				btnBrowseSQL.Enabled = true;
				txtRealtimeDB.Enabled = false;
				btnBrowse.Enabled = false;
				txtSQL.Text = link.FilePath;
				break;
			case RadarDataManager.DatabaseType.Access:
				optAccess.Checked = true;
				txtSQL.Enabled = false;
				btnOpenSQL.Enabled = false;
				btnBrowseSQL.Enabled = false;
				txtRealtimeDB.Text = formMain.radarDataManager.AccessDatabasePath;
				break;
			}
		}
		// Handlers are attached only after the initial state is set, so filling the boxes above
		// does not mark the settings as changed.
		optAccess.CheckedChanged += optSQLfile_CheckedChanged;
		optSQLfile.CheckedChanged += optSQLfile_CheckedChanged;
		btnBrowseSQL.Click += btnBrowseSQL_Click;
		btnOpenSQL.Click += btnOpenSQL_Click;
		txtRealtimeDB.TextChanged += txtRealtimeDB_TextChanged;
		txtSQL.TextChanged += txtRealtimeDB_TextChanged;
	}

	private void optSQLfile_CheckedChanged(object sender, EventArgs e)
	{
		// Switching options raises CheckedChanged on both radio buttons. Acting only for the one
		// that became checked runs the update once per switch.
		if (((NRadioButton)sender).Checked)
		{
			txtRealtimeDB.Enabled = optAccess.Checked;
			btnBrowse.Enabled = optAccess.Checked;
			txtSQL.Enabled = optSQLfile.Checked;
			btnOpenSQL.Enabled = optSQLfile.Checked;
			btnBrowseSQL.Enabled = optSQLfile.Checked;
			settingsChanged = true;
		}
	}

	private void FormConfigureSub_FormClosing(object sender, FormClosingEventArgs e)
	{
		if (accepted)
		{
			base.DialogResult = DialogResult.OK;
		}
		else
		{
			base.DialogResult = DialogResult.Cancel;
		}
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		accepted = false;
		Close();
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		try
		{
			new AccessTableExporter(formMain, showErrors: true);
			if (settingsChanged)
			{
				if (formMain.IsSwmmEngine())
				{
					// In SWMM mode the entries are stored as they are, without the empty and
					// file-exists checks used in the other branch.
					if (optAccess.Checked)
					{
						formMain.GetRealtimeRunManager().bool_4 = false;
						formMain.GetRealtimeRunManager().string_30 = txtRealtimeDB.Text;
					}
					else
					{
						formMain.GetRealtimeRunManager().bool_4 = true;
						formMain.GetRealtimeRunManager().timeseriesLink_0 = link;
					}
					formMain.GetRealtimeRunManager().bool_3 = true;
					formMain.gclass1_0.method_115();
				}
				else
				{
					if (optSQLfile.Checked)
					{
						// Checks run in order: empty box, missing file, link load, then
						// unsupported link types. Each failure returns without closing, so the
						// user can correct the entry.
						if (string.IsNullOrEmpty(txtSQL.Text))
						{
							txtSQL.Focus();
							FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("4970"), optSQLfile.Text), MessageBoxIcon.Hand);
							return;
						}
						if (!System.IO.File.Exists(txtSQL.Text))
						{
							txtSQL.Focus();
							FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("376"), txtSQL.Text), MessageBoxIcon.Hand);
							return;
						}
						// The file is loaded into the radar manager's primary link, which is
						// created on first use. The dialog's own link is not used here.
						if (formMain.radarDataManager.PrimaryTimeseriesLink == null)
						{
							formMain.radarDataManager.PrimaryTimeseriesLink = new TimeseriesLink();
						}
						// A failed load returns without a message from this method and leaves the
						// dialog open.
						if (!formMain.radarDataManager.PrimaryTimeseriesLink.LoadFromFile(txtSQL.Text))
						{
							return;
						}
						if (formMain.radarDataManager.PrimaryTimeseriesLink.Type == TSLType.PIServer)
						{
							FormMessage.ShowTextWithIcon("PI Server is not supported.", MessageBoxIcon.Hand);
							return;
						}
						if (formMain.radarDataManager.PrimaryTimeseriesLink.Type == TSLType.DBF)
						{
							FormMessage.ShowTextWithIcon("DBF is not supported.", MessageBoxIcon.Hand);
							return;
						}
						// DatabaseKind switches to SQL only after the file has passed every check
						// above.
						formMain.radarDataManager.DatabaseKind = RadarDataManager.DatabaseType.SQL;
					}
					else
					{
						if (string.IsNullOrEmpty(txtRealtimeDB.Text))
						{
							txtRealtimeDB.Focus();
							FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("4970"), optAccess.Text), MessageBoxIcon.Hand);
							return;
						}
						if (!System.IO.File.Exists(txtRealtimeDB.Text))
						{
							txtRealtimeDB.Focus();
							FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("376"), txtRealtimeDB.Text), MessageBoxIcon.Hand);
							return;
						}
						// The Access kind and path are stored together, so the path is in place
						// before the project refresh below.
						formMain.radarDataManager.DatabaseKind = RadarDataManager.DatabaseType.Access;
						formMain.radarDataManager.AccessDatabasePath = txtRealtimeDB.Text;
					}
					formMain.radarDataManager.RequestProjectRefresh();
				}
			}
			// This point is also reached when nothing changed, so OK without edits still reports
			// DialogResult.OK.
			accepted = true;
			Close();
		}
		catch (Exception ex)
		{
			// Because an exception skips setting accepted and Close, the dialog stays open after
			// the error is shown.
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void btnBrowse_Click(object sender, EventArgs e)
	{
		OpenFileDialog openFileDialog = new OpenFileDialog();
		try
		{
			openFileDialog.Filter = Localizer2.GetLocalizedString("6103");
			openFileDialog.InitialDirectory = formMain.locationPaths.GetPath(37);
			// A path that does not exist yet is allowed here, but OK still rejects it later. The
			// path is accepted only if AccessDatabase.CheckDatabase returns true.
			openFileDialog.CheckFileExists = false;
			if (openFileDialog.ShowDialog() != DialogResult.Cancel)
			{
				// The folder is remembered before the database check, so even a rejected file
				// updates location 37.
				formMain.locationPaths.SetPath(37, System.IO.Path.GetDirectoryName(openFileDialog.FileName));
				// The box and dirty flag are updated only when CheckDatabase returns true. Its out
				// value is discarded.
				if (AccessDatabase.CheckDatabase(openFileDialog.FileName, formMain, true, out var _))
				{
					txtRealtimeDB.Text = openFileDialog.FileName;
					settingsChanged = true;
				}
			}
		}
		catch (Exception ex)
		{
			FormMessage.ShowTextWithIcon(AppHelpers.GetExceptionDetails(ex), MessageBoxIcon.Hand);
		}
		finally
		{
			openFileDialog.Dispose();
			openFileDialog = null;
		}
	}

	private void txtRealtimeDB_TextChanged(object sender, EventArgs e)
	{
		settingsChanged = true;
	}

	private void btnOpenSQL_Click(object sender, EventArgs e)
	{
		try
		{
			// SWMM mode edits the link through FormSetSQLDB. After OK, the table name is always
			// forced to ForecastLog. Cancel leaves the link and the box unchanged.
			if (formMain.IsSwmmEngine())
			{
				FormSetSQLDB formSetSQLDB = new FormSetSQLDB(formMain, link);
				if (formSetSQLDB.ShowDialog() == DialogResult.OK)
				{
					link = formSetSQLDB.Link;
					link.TableName = "ForecastLog";
					txtSQL.Text = link.ToString();
				}
				formSetSQLDB.Dispose();
				formSetSQLDB = null;
				return;
			}
			// Outside SWMM mode, FormOpenSQL receives the current link. After OK, the link's file
			// path is shown and its timeseries loaded. Only a successful load replaces the context
			// file, redraws the graph and requests a project refresh.
			FormOpenSQL formOpenSQL = new FormOpenSQL(37);
			formOpenSQL.currentLink = link;
			DialogResult dialogResult = formOpenSQL.ShowDialog();
			formOpenSQL.Dispose();
			if (dialogResult == DialogResult.OK)
			{
				TimeseriesSqlLoader loader = new TimeseriesSqlLoader(formMain, true);
				// Setting the text also raises TextChanged, which sets settingsChanged as well.
				txtSQL.Text = link.FilePath;
				settingsChanged = true;
				FileType fileType = FileType.FromPath(null);
				if (loader.LoadTimeseries(link, fileType))
				{
					formMain.GetContext().ReplaceFile(fileType);
					formMain.Graph.RefreshView(true);
					formMain.radarDataManager.RequestProjectRefresh();
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void btnBrowseSQL_Click(object sender, EventArgs e)
	{
		OpenFileDialog openFileDialog = new OpenFileDialog();
		try
		{
			string text = Localizer2.GetLocalizedString("256");
			openFileDialog.Filter = text;
			openFileDialog.InitialDirectory = formMain.locationPaths.GetPath(37);
			// Unlike the Access browse, this dialog requires an existing file.
			openFileDialog.CheckFileExists = true;
			openFileDialog.Title = btnOpenSQL.Text;
			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				// The box and folder are updated before LoadFromFile, whose result is not checked
				// here.
				txtSQL.Text = openFileDialog.FileName;
				formMain.locationPaths.SetPath(37, System.IO.Path.GetDirectoryName(openFileDialog.FileName));
				if (link == null)
				{
					link = new TimeseriesLink();
				}
				link.LoadFromFile(openFileDialog.FileName);
				settingsChanged = true;
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			openFileDialog.Dispose();
			openFileDialog = null;
		}
	}

	protected override void Dispose(bool disposing)
	{
		// Disposes only designer components when called from Dispose, then always defers to the
		// base form.
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Designer layout. Captions set here are replaced by localized strings in the constructor, and
	/// Access starts checked.
	/// </summary>
	private void InitializeComponent()
	{
		this.optAccess = new Nevron.UI.WinForm.Controls.NRadioButton();
		this.lblNotes = new System.Windows.Forms.Label();
		this.txtRealtimeDB = new CaptionTextBox();
		this.btnBrowse = new Nevron.UI.WinForm.Controls.NButton();
		this.btnOK = new Nevron.UI.WinForm.Controls.NButton();
		this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		this.optSQLfile = new Nevron.UI.WinForm.Controls.NRadioButton();
		this.txtSQL = new CaptionTextBox();
		this.btnBrowseSQL = new Nevron.UI.WinForm.Controls.NButton();
		this.btnOpenSQL = new Nevron.UI.WinForm.Controls.NButton();
		base.SuspendLayout();
		this.optAccess.ButtonProperties.BorderOffset = 2;
		this.optAccess.Checked = true;
		this.optAccess.Location = new System.Drawing.Point(32, 59);
		this.optAccess.Name = "optAccess";
		this.optAccess.Size = new System.Drawing.Size(169, 18);
		this.optAccess.TabIndex = 1;
		this.optAccess.TabStop = true;
		this.optAccess.Text = "Access database";
		this.lblNotes.AutoSize = true;
		this.lblNotes.Location = new System.Drawing.Point(29, 29);
		this.lblNotes.Name = "lblNotes";
		this.lblNotes.Size = new System.Drawing.Size(65, 13);
		this.lblNotes.TabIndex = 116;
		this.lblNotes.Text = "place holder";
		this.txtRealtimeDB.Location = new System.Drawing.Point(32, 83);
		this.txtRealtimeDB.Name = "txtRealtimeDB";
		this.txtRealtimeDB.Size = new System.Drawing.Size(394, 18);
		this.txtRealtimeDB.TabIndex = 3;
		this.btnBrowse.Location = new System.Drawing.Point(432, 80);
		this.btnBrowse.Name = "btnBrowse";
		this.btnBrowse.Size = new System.Drawing.Size(75, 23);
		this.btnBrowse.TabIndex = 4;
		this.btnBrowse.Text = "Browse...";
		this.btnBrowse.UseVisualStyleBackColor = false;
		this.btnOK.Location = new System.Drawing.Point(182, 177);
		this.btnOK.Name = "btnOK";
		this.btnOK.Size = new System.Drawing.Size(75, 23);
		this.btnOK.TabIndex = 11;
		this.btnOK.Text = "&OK";
		this.btnOK.UseVisualStyleBackColor = false;
		this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btnCancel.Location = new System.Drawing.Point(263, 177);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new System.Drawing.Size(75, 23);
		this.btnCancel.TabIndex = 12;
		this.btnCancel.Text = "&Cancel";
		this.btnCancel.UseVisualStyleBackColor = false;
		this.optSQLfile.ButtonProperties.BorderOffset = 2;
		this.optSQLfile.Location = new System.Drawing.Point(32, 113);
		this.optSQLfile.Name = "optSQLfile";
		this.optSQLfile.Size = new System.Drawing.Size(102, 18);
		this.optSQLfile.TabIndex = 6;
		this.optSQLfile.Text = "SQL database";
		this.txtSQL.Location = new System.Drawing.Point(32, 137);
		this.txtSQL.Name = "txtSQL";
		this.txtSQL.Size = new System.Drawing.Size(313, 18);
		this.txtSQL.TabIndex = 7;
		this.btnBrowseSQL.Location = new System.Drawing.Point(351, 135);
		this.btnBrowseSQL.Name = "btnBrowseSQL";
		this.btnBrowseSQL.Size = new System.Drawing.Size(75, 23);
		this.btnBrowseSQL.TabIndex = 8;
		this.btnBrowseSQL.Text = "Browse...";
		this.btnBrowseSQL.UseVisualStyleBackColor = false;
		this.btnOpenSQL.Location = new System.Drawing.Point(432, 135);
		this.btnOpenSQL.Name = "btnOpenSQL";
		this.btnOpenSQL.Size = new System.Drawing.Size(75, 23);
		this.btnOpenSQL.TabIndex = 9;
		this.btnOpenSQL.Text = "Setup...";
		this.btnOpenSQL.UseVisualStyleBackColor = false;
		base.AcceptButton = btnOK;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.CancelButton = btnCancel;
		base.ClientSize = new System.Drawing.Size(521, 212);
		base.Controls.Add(btnOpenSQL);
		base.Controls.Add(btnBrowseSQL);
		base.Controls.Add(txtSQL);
		base.Controls.Add(optSQLfile);
		base.Controls.Add(btnOK);
		base.Controls.Add(btnCancel);
		base.Controls.Add(txtRealtimeDB);
		base.Controls.Add(btnBrowse);
		base.Controls.Add(lblNotes);
		base.Controls.Add(optAccess);
		base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = "FormConfigureSub";
		base.ShowIcon = false;
		base.ShowInTaskbar = false;
		base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		base.ResumeLayout(false);
		base.PerformLayout();
	}
}
