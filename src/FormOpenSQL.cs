/*
 * Shows a dialog that collects SQL Server connection details and turns them into a saved
 * TimeseriesLink of one of three types. For the generic type the user also picks a table, a
 * function name and units, and the ID, time and value columns. When the dialog is shown, it fills
 * its fields from a caller-supplied currentLink, or else from static values kept from the last
 * dialog, and lists the tables. Picking a table loads its column names into the three column
 * pickers. OK validates the input, copies it into the link, checks the schema through
 * TimeseriesSqlLoader, asks for a file path if the link has none, saves the link and closes.
 * FormClosing always stores the connection fields for the next dialog and sets DialogResult from
 * the accepted flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PCSWMM.Enums;
using PCSWMM.Timeseries;

public class FormOpenSQL : HelpAwareForm
{
    /// <summary>
    /// These static fields outlive each dialog. FormClosing writes them on every close, whether OK
    /// or Cancel, and the constructor and Shown read them back when no link was supplied.
    /// </summary>
    private static string lastServer;
    private static string lastDatabase;
    private static string lastUserID;
    private static string lastPassword;
    private static int lastTypeIndex;
    private FormMain formMain;
    /// <summary>
    /// The link being edited. A caller may set it before the dialog is shown to prefill the form.
    /// CreateConnection and btnOK_Click create one when it is null, so after an accepted close it
    /// holds the saved link.
    /// </summary>
    internal TimeseriesLink currentLink;
    /// <summary>
    /// Set to true only after the link has been saved successfully in btnOK_Click. FormClosing
    /// turns it into DialogResult.
    /// </summary>
    private bool accepted;
    /// <summary>
    /// Index into formMain.locationPaths. It supplies the save dialog's starting folder and
    /// receives the folder of the chosen file.
    /// </summary>
    private int directoryIndex;
    private IContainer components;
    private ThemedListBox lstTables;
    private Label label5;
    private Nevron.UI.WinForm.Controls.NButton btnRefresh;
    private Label label4;
    private CaptionTextBox txtPassword;
    private Label label3;
    private CaptionTextBox txtUserID;
    private Label label2;
    private CaptionTextBox txtDatabase;
    private Label label1;
    private CaptionTextBox txtServer;
    private Label label23;
    private Nevron.UI.WinForm.Controls.NButton btnOK;
    private Nevron.UI.WinForm.Controls.NButton btnCancel;
    private Label lblFnName;
    private CaptionTextBox txtName;
    private Label lblFnUnits;
    private CaptionTextBox txtUnits;
    private Label lblID;
    private Label lblTime;
    private Label lblValue;
    private ItemGridControl cmbID;
    private ItemGridControl cmbTime;
    private ItemGridControl cmbValue;
    private Nevron.UI.WinForm.Controls.NGroupBox grpFunction;
    private Nevron.UI.WinForm.Controls.NGroupBox grpField;
    private Label lblType;
    private ItemGridControl cmbType;

    public FormOpenSQL(int index)
    {
        base.HelpTopic = 10;
        this.directoryIndex = index;
        this.InitializeComponent();
        this.btnOK.Text = Localizer2.GetLocalizedString("218");
        this.btnCancel.Text = Localizer2.GetLocalizedString("3");
        this.label23.Text = Localizer2.GetLocalizedString("6180");
        this.label1.Text = Localizer2.GetLocalizedString("116");
        this.label2.Text = Localizer2.GetLocalizedString("6181");
        this.label3.Text = Localizer2.GetLocalizedString("6182");
        this.label4.Text = Localizer2.GetLocalizedString("6183");
        this.btnRefresh.Text = Localizer2.GetLocalizedString("6184");
        // Chinese uses a different localized string for the table label than other languages.
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        {
            this.label5.Text = Localizer2.GetLocalizedString("4573") + AppConstants.ColonSeparator();
        }
        else
        {
            this.label5.Text = Localizer2.GetLocalizedString("472") + AppConstants.ColonSeparator();
        }
        this.Text = Localizer2.GetLocalizedString("5156");
        this.grpFunction.Text = Localizer2.GetLocalizedString("4043");
        this.lblFnName.Text = Localizer2.GetLocalizedString("22");
        this.lblFnUnits.Text = Localizer2.GetLocalizedString("3191") + AppConstants.ColonSeparator();
        this.grpField.Text = Localizer2.GetLocalizedString("6542") + AppConstants.ColonSeparator();
        this.lblID.Text = Localizer2.GetLocalizedString("4982") + AppConstants.ColonSeparator();
        this.lblTime.Text = Localizer2.GetLocalizedString("910") + AppConstants.ColonSeparator();
        this.lblValue.Text = Localizer2.GetLocalizedString("109") + AppConstants.ColonSeparator();
        this.lblType.Text = Localizer2.GetLocalizedString("1158") + AppConstants.ColonSeparator();
        this.grpFunction.Style = Nevron.UI.WinForm.Controls.GroupBoxStyle.Default;
        this.grpField.Style = Nevron.UI.WinForm.Controls.GroupBoxStyle.Default;
        this.grpFunction.FlatStyle = FlatStyle.Standard;
        this.grpField.FlatStyle = FlatStyle.Standard;
        this.lstTables.SelectionMode = SelectionMode.One;
        AppHelpers.ConfigureDialog(this, this.btnOK, this.btnCancel, new Action<Form>(FormMain.ApplyButtonTheme));
        this.formMain = AppContext.MainForm;
        base.Shown += new EventHandler(this.FormOpenSQL_Shown);
        this.btnRefresh.Click += new EventHandler(this.btnRefresh_Click);
        this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
        this.btnOK.Click += new EventHandler(this.btnOK_Click);
        base.FormClosing += new FormClosingEventHandler(this.FormOpenSQL_FormClosing);
        this.lstTables.SelectedIndexChanged += new EventHandler(this.lstTables_SelectedIndexChanged);
        // The order of these three items fixes the index mapping used throughout: 0 = CHI_SQL, 1 =
        // IXRARIX_SQL, 2 = generic SQL. Reordering them breaks the switch in Shown, btnOK_Click
        // and ValidateInput.
        this.cmbType.items.AddText("Vendor");
        this.cmbType.items.AddText("IXRARIX");
        this.cmbType.items.AddText(Localizer2.GetLocalizedString("998"));
        // The change handler is attached before the stored type index is applied below. For the
        // first dialog in a process, lastTypeIndex is 0.
        this.cmbType.SelectedIndexChanged(new EventHandler(this.cmbType_SelectedIndexChanged));
        this.cmbType.SelectedIndex(lastTypeIndex);
        Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
        this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
        // If any of the four connection labels ends to the right of the text boxes' left edge, the
        // four text boxes are shifted so they start at that edge. For example, a label ending at
        // 120 with boxes at 114 moves the boxes to 120.
        int rightEdge = AppHelpers.GetMaxRightEdge(new Control[] { this.label1, this.label2, this.label3, this.label4 });
        if (rightEdge > this.txtDatabase.Location.X)
        {
            int left = rightEdge;
            Control[] collection = new Control[] { this.txtServer, this.txtDatabase, this.txtUserID, this.txtPassword };
            AppHelpers.AlignControlsLeft(collection, left, true);
        }
    }

    /// <summary>
    /// The order here matters. Connection fields come first, because RefreshTables reads them.
    /// RefreshTables may reselect currentLink.TableName, whose selection handler clears and refills
    /// the column pickers. The function and column texts are therefore set last, so that handler
    /// cannot wipe them.
    /// </summary>
    private void FormOpenSQL_Shown(object sender, EventArgs e)
    {
        this.txtPassword.UseSystemPasswordChar = true;
        if (this.currentLink != null)
        {
            this.txtServer.Text = this.currentLink.Server;
            this.txtDatabase.Text = this.currentLink.Database;
            this.txtUserID.Text = this.currentLink.UserID;
            this.txtPassword.Text = this.currentLink.Password;
            switch (this.currentLink.Type)
            {
                case TSLType.CHI_SQL:
                    this.cmbType.SelectedIndex(0);
                    break;

                case TSLType.IXRARIX_SQL:
                    this.cmbType.SelectedIndex(1);
                    break;

                case TSLType.SQL:
                    this.cmbType.SelectedIndex(2);
                    break;

                // Any link type outside the three handled ones falls back to the first entry.
                default:
                    this.cmbType.SelectedIndex(0);
                    break;
            }
        }
        else
        {
            this.txtServer.Text = lastServer;
            this.txtDatabase.Text = lastDatabase;
            this.txtUserID.Text = lastUserID;
            this.txtPassword.Text = lastPassword;
        }
        // Tables are listed automatically only when both fields are filled. An empty field would
        // otherwise make RefreshTables show a validation message as soon as the dialog opens.
        if (!string.IsNullOrEmpty(this.txtServer.Text) && !string.IsNullOrEmpty(this.txtDatabase.Text))
        {
            this.RefreshTables();
        }
        if (this.currentLink != null)
        {
            this.txtName.Text = this.currentLink.FnName;
            this.txtUnits.Text = this.currentLink.FnUnits;
            this.cmbID.DisplayText(this.currentLink.Field_ID);
            this.cmbTime.DisplayText(this.currentLink.Field_Time);
            this.cmbValue.DisplayText(this.currentLink.Field_Value);
        }
    }

    /// <summary>
    /// Runs on every close path, including Cancel and the window's close button. It is the only
    /// place that sets DialogResult, mapping the accepted flag to OK or Cancel.
    /// </summary>
    private void FormOpenSQL_FormClosing(object sender, FormClosingEventArgs e)
    {
        lastServer = this.txtServer.Text;
        lastDatabase = this.txtDatabase.Text;
        lastUserID = this.txtUserID.Text;
        lastPassword = this.txtPassword.Text;
        lastTypeIndex = this.cmbType.SelectedIndex();
        if (this.accepted)
        {
            this.DialogResult = DialogResult.OK;
        }
        else
        {
            this.DialogResult = DialogResult.Cancel;
        }
    }

    private void FormOpenSQL_Load(object sender, EventArgs e)
    {
        Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
        this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
    }

    /// <summary>
    /// The table list, refresh button, function fields and column fields are enabled only for index
    /// 2, the generic SQL type. btnOK_Click ignores these fields for the other two types.
    /// </summary>
    private void cmbType_SelectedIndexChanged(object sender, EventArgs e)
    {
        this.grpField.Enabled = this.grpFunction.Enabled = this.cmbType.SelectedIndex() == 2;
        this.btnRefresh.Enabled = this.lstTables.Enabled = this.cmbType.SelectedIndex() == 2;
    }

    /// <summary>
    /// Each early return leaves the dialog open for correction. The steps run in this order:
    /// validate, copy fields into the link, check the schema on a connection, apply type-specific
    /// settings, check the source, get a file path, save, then close with accepted set.
    /// </summary>
    private void btnOK_Click(object sender, EventArgs e)
    {
        if (!this.ValidateInput(true))
        {
            return;
        }
        string text = null;
        if (this.cmbType.SelectedIndex() == 2)
        {
            // ValidateInput(true) has already required a selected table for index 2, so
            // SelectedIndex is not -1 here.
            text = this.lstTables.Items[this.lstTables.SelectedIndex].Text;
        }
        if (this.currentLink == null)
        {
            this.currentLink = new TimeseriesLink();
        }
        this.currentLink.Server = this.txtServer.Text;
        this.currentLink.Database = this.txtDatabase.Text;
        this.currentLink.UserID = this.txtUserID.Text;
        this.currentLink.Password = this.txtPassword.Text;
        // null for the fixed formats; IXRARIX sets its own table below, and CHI leaves it null.
        this.currentLink.TableName = text;
        // Maps the combo index back to the link type, mirroring the switch in FormOpenSQL_Shown.
        if (this.cmbType.SelectedIndex() == 1)
        {
            this.currentLink.Type = TSLType.IXRARIX_SQL;
        }
        else if (this.cmbType.SelectedIndex() == 0)
        {
            this.currentLink.Type = TSLType.CHI_SQL;
        }
        else
        {
            this.currentLink.Type = TSLType.SQL;
        }
        // Only generic links take names from the form. For the other types, an existing link keeps
        // its previous function and field values.
        if (this.currentLink.Type == TSLType.SQL)
        {
            this.currentLink.FnName = this.txtName.Text;
            this.currentLink.FnUnits = this.txtUnits.Text;
            this.currentLink.Field_ID = this.cmbID.Text;
            this.currentLink.Field_Time = this.cmbTime.Text;
            this.currentLink.Field_Value = this.cmbValue.Text;
        }
        SqlConnection connection = null;
        SaveFileDialog dialog = null;
        try
        {
            TimeseriesSqlLoader loader = new TimeseriesSqlLoader(this.formMain, true);
            // The connection comes back through the out parameter. The finally block closes it
            // whether validation passes, fails or throws.
            if (!loader.ValidateLinkSchema(this.currentLink, out connection))
            {
                return;
            }
            // The fixed types get preset values instead of the user's column choices. Neither uses
            // a date offset. IXRARIX uses the table XC_DATA1 with string IDs, and CHI uses
            // non-string IDs. ValidateSource then checks the link as configured.
            if (this.currentLink.Type != TSLType.SQL)
            {
                this.currentLink.IsDateOffset = false;
                if (this.currentLink.Type == TSLType.IXRARIX_SQL)
                {
                    this.currentLink.TableName = "XC_DATA1";
                    this.currentLink.IsStringID = true;
                }
                else if (this.currentLink.Type == TSLType.CHI_SQL)
                {
                    this.currentLink.IsStringID = false;
                }
                if (!this.currentLink.ValidateSource())
                {
                    return;
                }
            }
            // A link that already has a file path is saved over that path without a prompt. Only
            // links without a path open the save dialog.
            if (string.IsNullOrEmpty(this.currentLink.FilePath))
            {
                dialog = new SaveFileDialog();
                string filter = Localizer2.GetLocalizedString("256");
                dialog.Filter = filter;
                dialog.AddExtension = true;
                dialog.Title = Localizer2.GetLocalizedString("5358");
                dialog.FileName = this.currentLink.FilePath;
                dialog.InitialDirectory = this.formMain.locationPaths.GetPath(this.directoryIndex);
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    this.currentLink.FilePath = dialog.FileName;
                    this.formMain.locationPaths.SetPath(this.directoryIndex, Path.GetDirectoryName(dialog.FileName));
                }
                else
                {
                    return;
                }
            }
            if (!this.currentLink.SaveToFile(this.currentLink.FilePath))
            {
                return;
            }
            this.accepted = true;
            base.Close();
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
        finally
        {
            if (connection != null)
            {
                connection.Close();
            }
            if (dialog != null)
            {
                dialog.Dispose();
                dialog = null;
            }
        }
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        this.accepted = false;
        base.Close();
    }

    private void btnRefresh_Click(object sender, EventArgs e)
    {
        this.RefreshTables();
    }

    /// <summary>
    /// Copies the current connection text into currentLink, creating the link if needed, so
    /// OpenConnection uses what is on screen. Callers treat a null return as failure and stop.
    /// ShowMsg is set before the connection is opened.
    /// </summary>
    private SqlConnection CreateConnection()
    {
        if (this.currentLink == null)
        {
            this.currentLink = new TimeseriesLink();
        }
        this.currentLink.Server = this.txtServer.Text;
        this.currentLink.Database = this.txtDatabase.Text;
        this.currentLink.UserID = this.txtUserID.Text;
        this.currentLink.Password = this.txtPassword.Text;
        this.currentLink.ShowMsg = true;
        return this.currentLink.OpenConnection();
    }

    /// <summary>
    /// Fills the table list from the connection's "Tables" schema. It reselects the table whose
    /// name matches currentLink.TableName, ignoring case and surrounding spaces; if several match,
    /// the last one wins. Only server and database are validated here.
    /// </summary>
    private void RefreshTables()
    {
        if (!this.ValidateInput(false))
        {
            return;
        }
        SqlConnection connection = null;
        try
        {
            AppHelpers.ShowWaitCursor();
            // The list is cleared before connecting, so a failed connection or a null result
            // leaves it empty rather than stale.
            this.lstTables.Items.Clear();
            connection = this.CreateConnection();
            if (connection == null)
            {
                return;
            }
            DataTable schema = connection.GetSchema("Tables");
            int selectedIndex = -1;
            this.lstTables.Items.Clear();
            foreach (DataRow row in schema.Rows)
            {
                string item = row["TABLE_NAME"].ToString();
                this.lstTables.Items.Add(item);
                if ((this.currentLink != null) && AppHelpers.EqualsIgnoreCaseTrimmed(this.currentLink.TableName, item))
                {
                    selectedIndex = this.lstTables.Items.Count - 1;
                }
            }
            // Any selection is cleared first, and then the matching index is set. Setting
            // SelectedIndex runs lstTables_SelectedIndexChanged, which loads that table's columns.
            this.lstTables.ClearSelected();
            if (selectedIndex >= 0)
            {
                this.lstTables.SelectedIndex = selectedIndex;
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
        finally
        {
            if (connection != null)
            {
                connection.Dispose();
            }
            AppHelpers.ResetCursor();
        }
    }

    /// <summary>
    /// With full false, only server and database are checked, as RefreshTables needs. With full
    /// true, the type must be chosen, and for the generic type the table, name, units and three
    /// distinct columns must be set as well. The first failure focuses its control, shows a message
    /// and returns false.
    /// </summary>
    private bool ValidateInput(bool full)
    {
        if (string.IsNullOrEmpty(this.txtServer.Text))
        {
            this.txtServer.Focus();
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6188"), MessageBoxIcon.Hand);
            return false;
        }
        if (string.IsNullOrEmpty(this.txtDatabase.Text))
        {
            this.txtDatabase.Focus();
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6189"), MessageBoxIcon.Hand);
            return false;
        }
        if (full)
        {
            if (this.cmbType.SelectedIndex() < 0)
            {
                // With no type selected, the first type is selected and focused. False is returned
                // without a message, so the user must press OK again.
                this.cmbType.SelectedIndex(0);
                this.cmbType.Focus();
                return false;
            }
            // The fixed types need nothing beyond server and database.
            if (this.cmbType.SelectedIndex() != 2)
            {
                return true;
            }
            if (this.lstTables.Items.Count == 0)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6186"), MessageBoxIcon.Hand);
                return false;
            }
            if (this.lstTables.SelectedIndex < 0)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6187"), MessageBoxIcon.Hand);
                return false;
            }
            if (string.IsNullOrEmpty(this.txtName.Text))
            {
                this.txtName.Focus();
                // The label text is inserted into the message in lower case without its last
                // character, so "Name:" becomes "name". Math.Max keeps the Substring length at 0
                // when the label is empty.
                FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("4970"), this.lblFnName.Text.ToLower().Substring(0, Math.Max(this.lblFnName.Text.Length - 1, 0))), MessageBoxIcon.Hand);
                return false;
            }
            if (string.IsNullOrEmpty(this.txtUnits.Text))
            {
                this.txtUnits.Focus();
                FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("4970"), this.lblFnUnits.Text.ToLower().Substring(0, Math.Max(this.lblFnUnits.Text.Length - 1, 0))), MessageBoxIcon.Hand);
                return false;
            }
            string format = Localizer2.GetLocalizedString("1719");
            string sameFormat = Localizer2.GetLocalizedString("4831");
            if (this.cmbID.SelectedIndex() < 0)
            {
                this.cmbID.Focus();
                FormMessage.ShowTextWithIcon(string.Format(format, this.lblID.Text.ToLower().Substring(0, Math.Max(this.lblID.Text.Length - 1, 0))), MessageBoxIcon.Hand);
                return false;
            }
            if (this.cmbTime.SelectedIndex() < 0)
            {
                this.cmbTime.Focus();
                FormMessage.ShowTextWithIcon(string.Format(format, this.lblTime.Text.ToLower().Substring(0, Math.Max(this.lblTime.Text.Length - 1, 0))), MessageBoxIcon.Hand);
                return false;
            }
            // All three pickers hold the same column list, so an equal index means the same
            // column. The ID, time and value columns must be pairwise different.
            if (this.cmbTime.SelectedIndex() == this.cmbID.SelectedIndex())
            {
                this.cmbTime.Focus();
                FormMessage.ShowTextWithIcon(string.Format(sameFormat, this.lblTime.Text.Substring(0, Math.Max(this.lblTime.Text.Length - 1, 0)), this.lblID.Text.ToLower().Substring(0, Math.Max(this.lblID.Text.Length - 1, 0))), MessageBoxIcon.Hand);
                return false;
            }
            if (this.cmbValue.SelectedIndex() < 0)
            {
                this.cmbValue.Focus();
                FormMessage.ShowTextWithIcon(string.Format(format, this.lblValue.Text.ToLower().Substring(0, Math.Max(this.lblValue.Text.Length - 1, 0))), MessageBoxIcon.Hand);
                return false;
            }
            if (this.cmbValue.SelectedIndex() == this.cmbID.SelectedIndex())
            {
                this.cmbValue.Focus();
                FormMessage.ShowTextWithIcon(string.Format(sameFormat, this.lblValue.Text.Substring(0, Math.Max(this.lblValue.Text.Length - 1, 0)), this.lblID.Text.ToLower().Substring(0, Math.Max(this.lblID.Text.Length - 1, 0))), MessageBoxIcon.Hand);
                return false;
            }
            if (this.cmbValue.SelectedIndex() == this.cmbTime.SelectedIndex())
            {
                this.cmbValue.Focus();
                FormMessage.ShowTextWithIcon(string.Format(sameFormat, this.lblValue.Text.Substring(0, Math.Max(this.lblValue.Text.Length - 1, 0)), this.lblTime.Text.ToLower().Substring(0, Math.Max(this.lblTime.Text.Length - 1, 0))), MessageBoxIcon.Hand);
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// The pickers are cleared first so no columns from a previously selected table remain. A
    /// cleared selection leaves them empty.
    /// </summary>
    private void lstTables_SelectedIndexChanged(object sender, EventArgs e)
    {
        this.cmbID.items.Clear();
        this.cmbTime.items.Clear();
        this.cmbValue.items.Clear();
        if (this.lstTables.SelectedIndex < 0)
        {
            return;
        }
        using (SqlConnection connection = this.CreateConnection())
        {
            if (connection != null)
            {
                // The selected table is written into currentLink right away. btnOK_Click
                // overwrites it with the same list text for the generic type.
                this.currentLink.TableName = this.lstTables.Items[this.lstTables.SelectedIndex].Text;
                // The schema lookup is keyed by table name. A table shown in the list but missing
                // from it produces a message and leaves the pickers empty.
                Dictionary<string, string> dictionary = TimeseriesLink.GetTableSchemas(connection);
                if (!dictionary.ContainsKey(this.currentLink.TableName))
                {
                    FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("3596"), this.currentLink.TableName), MessageBoxIcon.Hand);
                }
                else
                {
                    dictionary.TryGetValue(this.currentLink.TableName, out string schemaName);
                    // The column names are the keys of GetColumnTypes. They are given to all three
                    // pickers in the same order, which is what lets ValidateInput compare them by
                    // index.
                    string[] items = (from x in TimeseriesLink.GetColumnTypes(connection, this.currentLink.Database, this.currentLink.TableName, schemaName).Keys
                                      select x).ToArray<string>();
                    this.cmbID.items.AddTexts(items);
                    this.cmbTime.items.AddTexts(items);
                    this.cmbValue.items.AddTexts(items);
                }
            }
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout. Most of the texts set here are replaced by localized strings in the
    /// constructor, and the group boxes' FlatStyle is changed there as well.
    /// </summary>
    private void InitializeComponent()
    {
        this.lstTables = new ThemedListBox();
        this.label5 = new Label();
        this.btnRefresh = new Nevron.UI.WinForm.Controls.NButton();
        this.label4 = new Label();
        this.txtPassword = new CaptionTextBox();
        this.label3 = new Label();
        this.txtUserID = new CaptionTextBox();
        this.label2 = new Label();
        this.txtDatabase = new CaptionTextBox();
        this.label1 = new Label();
        this.txtServer = new CaptionTextBox();
        this.label23 = new Label();
        this.btnOK = new Nevron.UI.WinForm.Controls.NButton();
        this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
        this.lblFnName = new Label();
        this.txtName = new CaptionTextBox();
        this.lblFnUnits = new Label();
        this.txtUnits = new CaptionTextBox();
        this.lblID = new Label();
        this.lblTime = new Label();
        this.lblValue = new Label();
        this.grpFunction = new Nevron.UI.WinForm.Controls.NGroupBox();
        this.grpField = new Nevron.UI.WinForm.Controls.NGroupBox();
        this.cmbValue = new ItemGridControl();
        this.cmbTime = new ItemGridControl();
        this.cmbID = new ItemGridControl();
        this.lblType = new Label();
        this.cmbType = new ItemGridControl();
        this.grpFunction.SuspendLayout();
        this.grpField.SuspendLayout();
        base.SuspendLayout();
        this.lstTables.CheckBoxDataMember = "";
        this.lstTables.Location = new Point(26, 200);
        this.lstTables.Name = "lstTables";
        this.lstTables.Size = new Size(277, 184);
        this.lstTables.TabIndex = 7;
        this.label5.AutoSize = true;
        this.label5.Location = new Point(23, 180);
        this.label5.Name = "label5";
        this.label5.Size = new Size(37, 13);
        this.label5.TabIndex = 143;
        this.label5.Text = "Table:";
        this.btnRefresh.Location = new Point(176, 170);
        this.btnRefresh.Name = "btnRefresh";
        this.btnRefresh.Size = new Size(127, 23);
        this.btnRefresh.TabIndex = 6;
        this.btnRefresh.Text = "Refresh tables";
        this.btnRefresh.UseVisualStyleBackColor = false;
        this.label4.AutoSize = true;
        this.label4.Location = new Point(23, 147);
        this.label4.Name = "label4";
        this.label4.Size = new Size(56, 13);
        this.label4.TabIndex = 142;
        this.label4.Text = "Password:";
        this.txtPassword.Location = new Point(114, 146);
        this.txtPassword.Name = "txtPassword";
        this.txtPassword.Size = new Size(189, 18);
        this.txtPassword.TabIndex = 5;
        this.label3.AutoSize = true;
        this.label3.Location = new Point(23, 123);
        this.label3.Name = "label3";
        this.label3.Size = new Size(46, 13);
        this.label3.TabIndex = 141;
        this.label3.Text = "User ID:";
        this.txtUserID.Location = new Point(114, 122);
        this.txtUserID.Name = "txtUserID";
        this.txtUserID.Size = new Size(189, 18);
        this.txtUserID.TabIndex = 3;
        this.label2.AutoSize = true;
        this.label2.Location = new Point(23, 99);
        this.label2.Name = "label2";
        this.label2.Size = new Size(56, 13);
        this.label2.TabIndex = 140;
        this.label2.Text = "Database:";
        this.txtDatabase.Location = new Point(114, 98);
        this.txtDatabase.Name = "txtDatabase";
        this.txtDatabase.Size = new Size(189, 18);
        this.txtDatabase.TabIndex = 2;
        this.label1.AutoSize = true;
        this.label1.Location = new Point(23, 75);
        this.label1.Name = "label1";
        this.label1.Size = new Size(63, 13);
        this.label1.TabIndex = 139;
        this.label1.Text = "SQL server:";
        this.txtServer.Location = new Point(114, 74);
        this.txtServer.Name = "txtServer";
        this.txtServer.Size = new Size(189, 18);
        this.txtServer.TabIndex = 1;
        this.label23.AutoSize = true;
        this.label23.Location = new Point(23, 45);
        this.label23.Name = "label23";
        this.label23.Size = new Size(139, 13);
        this.label23.TabIndex = 138;
        this.label23.Text = "Please set SQL connection:";
        this.btnOK.Location = new Point(474, 393);
        this.btnOK.Name = "btnOK";
        this.btnOK.Size = new Size(75, 23);
        this.btnOK.TabIndex = 18;
        this.btnOK.Text = "&OK";
        this.btnOK.UseVisualStyleBackColor = false;
        this.btnCancel.DialogResult = DialogResult.Cancel;
        this.btnCancel.Location = new Point(555, 393);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new Size(75, 23);
        this.btnCancel.TabIndex = 19;
        this.btnCancel.Text = "&Cancel";
        this.btnCancel.UseVisualStyleBackColor = false;
        this.lblFnName.Location = new Point(8, 22);
        this.lblFnName.Name = "lblFnName";
        this.lblFnName.Size = new Size(155, 13);
        this.lblFnName.TabIndex = 146;
        this.lblFnName.Text = "fn name";
        this.lblFnName.TextAlign = ContentAlignment.TopRight;
        this.txtName.Location = new Point(169, 21);
        this.txtName.Name = "txtName";
        this.txtName.Size = new Size(138, 18);
        this.txtName.TabIndex = 10;
        this.lblFnUnits.Location = new Point(8, 46);
        this.lblFnUnits.Name = "lblFnUnits";
        this.lblFnUnits.Size = new Size(155, 13);
        this.lblFnUnits.TabIndex = 148;
        this.lblFnUnits.Text = "fn units";
        this.lblFnUnits.TextAlign = ContentAlignment.TopRight;
        this.txtUnits.Location = new Point(169, 45);
        this.txtUnits.Name = "txtUnits";
        this.txtUnits.Size = new Size(138, 18);
        this.txtUnits.TabIndex = 11;
        this.lblID.Location = new Point(9, 23);
        this.lblID.Name = "lblID";
        this.lblID.Size = new Size(155, 13);
        this.lblID.TabIndex = 149;
        this.lblID.Text = "ID";
        this.lblID.TextAlign = ContentAlignment.TopRight;
        this.lblTime.Location = new Point(9, 47);
        this.lblTime.Name = "lblTime";
        this.lblTime.Size = new Size(155, 13);
        this.lblTime.TabIndex = 150;
        this.lblTime.Text = "time";
        this.lblTime.TextAlign = ContentAlignment.TopRight;
        this.lblValue.Location = new Point(9, 71);
        this.lblValue.Name = "lblValue";
        this.lblValue.Size = new Size(155, 13);
        this.lblValue.TabIndex = 151;
        this.lblValue.Text = "value";
        this.lblValue.TextAlign = ContentAlignment.TopRight;
        this.grpFunction.Controls.Add(this.txtName);
        this.grpFunction.Controls.Add(this.lblFnUnits);
        this.grpFunction.Controls.Add(this.lblFnName);
        this.grpFunction.Controls.Add(this.txtUnits);
        this.grpFunction.FlatStyle = FlatStyle.System;
        this.grpFunction.Location = new Point(316, 194);
        this.grpFunction.Name = "grpFunction";
        this.grpFunction.Size = new Size(314, 78);
        this.grpFunction.TabIndex = 9;
        this.grpFunction.TabStop = false;
        this.grpFunction.Text = "groupBox1";
        this.grpField.Controls.Add(this.cmbValue);
        this.grpField.Controls.Add(this.lblID);
        this.grpField.Controls.Add(this.lblTime);
        this.grpField.Controls.Add(this.cmbTime);
        this.grpField.Controls.Add(this.lblValue);
        this.grpField.Controls.Add(this.cmbID);
        this.grpField.FlatStyle = FlatStyle.System;
        this.grpField.Location = new Point(316, 279);
        this.grpField.Name = "grpField";
        this.grpField.Size = new Size(314, 105);
        this.grpField.TabIndex = 12;
        this.grpField.TabStop = false;
        this.grpField.Text = "groupBox1";
        this.cmbValue.Caption(null);
        this.cmbValue.PopupWidth(138);
        this.cmbValue.IsActive(true);
        this.cmbValue.Location = new Point(170, 71);
        this.cmbValue.Name = "cmbValue";
        this.cmbValue.Size = new Size(138, 18);
        this.cmbValue.TabIndex = 17;
        this.cmbTime.Caption(null);
        this.cmbTime.PopupWidth(138);
        this.cmbTime.IsActive(true);
        this.cmbTime.Location = new Point(170, 46);
        this.cmbTime.Name = "cmbTime";
        this.cmbTime.Size = new Size(138, 18);
        this.cmbTime.TabIndex = 16;
        this.cmbID.Caption(null);
        this.cmbID.PopupWidth(138);
        this.cmbID.IsActive(true);
        this.cmbID.Location = new Point(170, 21);
        this.cmbID.Name = "cmbID";
        this.cmbID.Size = new Size(138, 18);
        this.cmbID.TabIndex = 15;
        this.lblType.Location = new Point(23, 12);
        this.lblType.Name = "lblType";
        this.lblType.Size = new Size(155, 13);
        this.lblType.TabIndex = 151;
        this.lblType.Text = "ID";
        this.lblType.TextAlign = ContentAlignment.TopRight;
        this.cmbType.Caption(null);
        this.cmbType.PopupWidth(119);
        this.cmbType.IsActive(true);
        this.cmbType.Location = new Point(184, 10);
        this.cmbType.Name = "cmbType";
        this.cmbType.Size = new Size(119, 18);
        this.cmbType.TabIndex = 0;
        base.AutoScaleDimensions = new SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.ClientSize = new Size(642, 429);
        base.Controls.Add(this.lblType);
        base.Controls.Add(this.cmbType);
        base.Controls.Add(this.grpField);
        base.Controls.Add(this.grpFunction);
        base.Controls.Add(this.lstTables);
        base.Controls.Add(this.label5);
        base.Controls.Add(this.btnRefresh);
        base.Controls.Add(this.label4);
        base.Controls.Add(this.txtPassword);
        base.Controls.Add(this.label3);
        base.Controls.Add(this.txtUserID);
        base.Controls.Add(this.label2);
        base.Controls.Add(this.txtDatabase);
        base.Controls.Add(this.label1);
        base.Controls.Add(this.txtServer);
        base.Controls.Add(this.label23);
        base.Controls.Add(this.btnOK);
        base.Controls.Add(this.btnCancel);
        base.Name = "FormOpenSQL";
        this.Text = "FormOpenSQL";
        base.Load += new EventHandler(this.FormOpenSQL_Load);
        this.grpFunction.ResumeLayout(false);
        this.grpField.ResumeLayout(false);
        base.ResumeLayout(false);
        base.PerformLayout();
    }
}
