/*
 * Shows the tables of a database file and adds each checked table as a layer to the main form's
 * viewer, using one of four storage dialects chosen by radio button. The constructor keeps the
 * path and main form, Load builds the radio buttons and the grid, and Shown reads the table names
 * through the OleDb schema, closing the dialog if that fails. OK loops over the checked rows and
 * calls LoadLayer, which builds each layer through CreateEngineLayer. Failures are gathered in one
 * StringBuilder and written once to the main form's log.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using Nevron.UI.WinForm.Docking;
using TatukGIS.NDK;

public class FormOpenSqlLayer : Form
{
    /// <summary>
    /// Passed as the "Storage" parameter; its order must match the EngineIndex constants below and
    /// the order of the radio buttons.
    /// </summary>
    private static readonly string[] dialectStrings = new string[] { "PersonalGDB", "GeoMedia", "OpenGisBlob", "Native" };
    internal const int EngineIndexPersonalGdb = 0;
    internal const int EngineIndexGeoMedia = 1;
    internal const int EngineIndexOpenGisBlob = 2;
    internal const int EngineIndexNative = 3;
    private NRadioButton[] radioButton;
    private FormMain formMain;
    /// <summary>
    /// Labels for the radio buttons, in the same order as dialectStrings; its length sets the size
    /// of the radioButton array.
    /// </summary>
    private readonly string[] dialects = new string[] { Localizer2.GetLocalizedString("967"), Localizer2.GetLocalizedString("968"), Localizer2.GetLocalizedString("969"), Localizer2.GetLocalizedString("970") };
    private string pathToOpen;
    private ScrollableDataGridView grdTables;
    /// <summary>
    /// When set, each layer that is added is also handed to this importer by name; when null,
    /// layers only go to the viewer.
    /// </summary>
    internal ImportToLayers layerImporter;
    private void FormOpenSqlLayer_Load(object sender, EventArgs e)
    {
        this.Text = Localizer2.GetLocalizedString("971");
        chkSelectAll.Text = Localizer2.GetLocalizedString("13");

        NUIManager.ApplyPalette(this);
        this.BackColor = NUIManager.Palette.Control;

        // The radio button's index is the dialect index that LoadLayer passes to
        // CreateEngineLayer, so nRadioButton1..4 must stay in dialectStrings order.
        radioButton = new NRadioButton[dialects.Length];
        radioButton[0] = nRadioButton1;
        radioButton[1] = nRadioButton2;
        radioButton[2] = nRadioButton3;
        radioButton[3] = nRadioButton4;
        // PersonalGDB is the default dialect.
        radioButton[0].Checked = true;
        for (int d = 0; d < radioButton.Length; d++)
            radioButton[d].Text = dialects[d];

        AppHelpers.ResizeCheckAndRadioButtons(this);

        // The grid is created by fill_grid below, before Shown fires, so Fill_Layers always has a
        // grid to fill.
        Shown += FormOpenSqlLayer_Shown;
        chkSelectAll.CheckedChanged += chkSelectAll_CheckedChanged;
        fill_grid();
    }

    private void chkSelectAll_CheckedChanged(object sender, EventArgs e)
    {
        // Writes the select-all state into the first cell of each row; before Fill_Layers has run
        // there are no rows and nothing changes.
        for (int x = 0; x < grdTables.Rows.Count; x++)
            grdTables.Rows[x].Cells[0].Value = chkSelectAll.Checked;
    }

    public FormOpenSqlLayer(FormMain mainForm, string path)
    {
        pathToOpen = path;
        formMain = mainForm;
        this.Owner = mainForm;
        // The label and button texts set below overwrite the designer texts, so they must come
        // after InitializeComponent.
        InitializeComponent();

        this.btnCancel.Text = Localizer2.GetLocalizedString("32");
        this.btnOK.Text = Localizer2.GetLocalizedString("66");
        lblType.Text = Localizer2.GetLocalizedString("1158") + AppConstants.ColonSeparator();
        lblLayers.Text = Localizer2.GetLocalizedString("7961") + AppConstants.ColonSeparator();

        this.btnOK.Click += btnOK_Click;
        this.btnCancel.Click += btnCancel_Click;

        FormMain.ApplyButtonTheme(this);

    }

    void fill_grid()
    {
        // The grid is built in code, so it is placed against the designer controls: 6 px below
        // lblLayers, out to Cancel's right edge, ending 12 px above Cancel. With the designer
        // values: top 140+17+6=163, width 488-25=463, height 522-12-163=347.
        grdTables = FormOpenFileGDBLayer.CreateResultsGrid();
        this.Controls.Add(grdTables);

        grdTables.Location = new Point(lblLayers.Location.X, lblLayers.Bounds.Bottom + 6);
        grdTables.Size = new Size(
            btnCancel.Bounds.Right - grdTables.Location.X,
            btnCancel.Location.Y - 12 - grdTables.Location.Y);

    }

    /// <summary>
    /// Called from the Shown event. Reads all tables from the database into the grid.
    /// This has to be done in the Shown event so the form can display the
    /// message box if there is an error. If there is an error the form will auto close.
    /// </summary>
    private void FormOpenSqlLayer_Shown(object sender, EventArgs e)
    {
        this.Refresh(); // must have to show the grid 
        // On false the dialog closes without showing its table list.
        if (!Fill_Layers())
        {
            Close(); // don't open the form if error
            return;
        }
    }

    /// <summary>
    /// Tests if we can connect, then reads all table names from the database into the grid.
    /// </summary>
    bool Fill_Layers()
    {
        List<string> allTableNames;
        try
        {
            // A null or empty path, or a missing file, skips straight to returning false with no
            // message.
            if (!String.IsNullOrEmpty(pathToOpen) && File.Exists(pathToOpen))
            {
                int i;
                OleDbConnection connection;
                allTableNames = new List<string>();
                connection = FormImport.OpenDatabase(pathToOpen);// connect method will return null if connection fails.
                if (connection == null)
                    return false;

                // The restriction array keeps only rows of type TABLE; column 2 of each schema row
                // is the table name.
                DataTable allTables = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
                for (i = 0; i < allTables.Rows.Count; i++)
                    allTableNames.Add(allTables.Rows[i].ItemArray.GetValue(2).ToString());
                connection.Close();

                // An empty table list shows a message with the path and returns false, so the
                // dialog closes.
                if (allTableNames.Count == 0)
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("946") + pathToOpen, MessageBoxIcon.Hand);
                    return false;
                }

                FormOpenFileGDBLayer.FillGrid(grdTables, allTableNames);
                return true;

            }
        }
        catch (Exception exception)
        {
            // Any error is shown and falls through to false.
            AppHelpers.ShowErrorDialog(exception, null);
        }
        return false;
    }

    void btnCancel_Click(object sender, EventArgs e)
    {
        Close();
    }

    void btnOK_Click(object sender, EventArgs e)
    {
        bool IsEmpty;
        StringBuilder failed;

        // Captured before loading, so FullExtent below runs only when the viewer had nothing in it
        // before this import.
        IsEmpty = formMain.tgis_ViewerWnd_0.IsEmpty;
        failed = new StringBuilder();
        try
        {
            AppHelpers.ShowWaitCursor(); // we want a wait cursor while we load.
            List<String> AllSelectedLayers = FormOpenFileGDBLayer.GetCheckedLayers(grdTables);
            // With nothing checked the dialog stays open; finally still resets the cursor.
            if (AllSelectedLayers.Count == 0)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("972"), MessageBoxIcon.Hand);
                return;
            }

            // The progress bar is used only for two or more layers; with three, Step is called
            // with 1, 2 and 3.
            if (AllSelectedLayers.Count > 1)
                formMain.SetProgressBar(Localizer2.GetLocalizedString("618"), AllSelectedLayers.Count);

            for (int i = 0; i < AllSelectedLayers.Count; i++)
            {
                // LoadLayer catches its own errors into failed, so one bad table does not stop the
                // rest.
                LoadLayer(AllSelectedLayers[i], failed);
                if (AllSelectedLayers.Count > 1)
                    formMain.Step(i + 1);
            }

            if (AllSelectedLayers.Count > 1)
                formMain.CloseBar();

            // Save, refresh and close run only after all layers are tried; an exception here skips
            // Close, leaving the dialog open.
            formMain.SaveAll();
            formMain.RefreshViewer();
            if (IsEmpty)
                formMain.tgis_ViewerWnd_0.FullExtent();
            formMain.layerCtrl.gclass283_0.RefreshGallery();
            formMain.RefreshCurrentView();
            Close();
        }
        catch (Exception exception)
        {
            failed.Append(AppHelpers.GetExceptionDetails(exception));
        }
        finally
        {
            AppHelpers.ResetCursor(); // done with wait cursor.
            // All collected failures are logged in one message.
            if (failed.Length > 0)
                formMain.WriteLogMessage(failed.ToString(), AppConstants.ApplicationTitle);
        }
    }

    void LoadLayer(String layerName, StringBuilder failed)
    {
        TatukGIS.NDK.TGIS_Layer gistype = null;
        try
        {
            if (String.IsNullOrEmpty(layerName))
                return;
            // A table whose name is already a layer in the viewer is skipped and reported through
            // the localized format with the name.
            if (formMain.tgis_ViewerWnd_0.Get(layerName) != null)
            {
                failed.AppendLine(String.Format(Localizer2.GetLocalizedString("233"), layerName));
                return;
            }

            // The first checked button picks the dialect; if none is checked gistype stays null
            // and nothing is added or reported.
            for (int i = 0; i < radioButton.Length; i++)
                if (radioButton[i].Checked == true)
                {
                    gistype = CreateEngineLayer(pathToOpen, layerName,i);
                    break;
                }

            if (gistype != null)
            {
                formMain.AddLayerWithRefresh(gistype, false);
                if (layerImporter != null)
                {
                    layerImporter.AddPendingFile(gistype.Name);
                }
            }
        }
        catch (Exception exception)
        {
            failed.AppendLine(exception.Message);
            // Removes the layer by name so a half-added layer does not stay in the viewer.
            if (gistype != null)
                formMain.DeleteLayerByName(gistype.Name);
        }
    }
    /// <param name="dialectIndex">0=PersonalGDB 1=GeoMedia 2=OpenGisBlob 3= Native</param>
    internal static TatukGIS.NDK.TGIS_Layer CreateEngineLayer(String path, String layer, int dialectIndex=0)
    {
        // An index outside 0..3 gives null; callers must check for it.
        if (dialectIndex < 0 || dialectIndex >= dialectStrings.Length)
            return null;
        string dialect = dialectStrings[dialectIndex];
        if (dialectIndex == EngineIndexPersonalGdb)
            return LayerFromPersonalDialect(path, layer, dialect);
        else if (dialectIndex == EngineIndexGeoMedia)
            return LayerFromGeoMediaDialect(path, layer, dialect);
        else if (dialectIndex == EngineIndexOpenGisBlob)
            return LayerFromOpenGisBlobDialect(path, layer, dialect);
        else if (dialectIndex == EngineIndexNative)
            return LayerFromNativeDialect(path, layer, dialect);
        return null;

    }

    /// <summary>
    /// Native dialect uses TGIS_LayerSqlAdo; the four builders below differ only in the layer class
    /// they create.
    /// </summary>
    private static TatukGIS.NDK.TGIS_Layer LayerFromNativeDialect(string path, string layer, string dialect)
    {
        
        TGIS_LayerSqlAdo gis = new TGIS_LayerSqlAdo();

        gis.set_SQLParameter("Storage", dialect);
        gis.set_SQLParameter("LAYER", layer);
        gis.set_SQLParameter("DIALECT", "MSJET");

        // When FilledOptionEnabled is set, the ACE 12.0 provider string goes under the "ADO64"
        // key; otherwise the Jet 4.0 string goes under "ADO".
        if (FormMain.FilledOptionEnabled)
        { 
            gis.set_SQLParameter("ADO64", String.Format("Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0}", path));
        }
        else
        {
            gis.set_SQLParameter("ADO", String.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}", path));
        }
        // The layer name is the table name, which is what LoadLayer checks for duplicates and
        // passes to the importer.
        gis.Name = layer;
        gis.Path = path;
        return gis;
    }

    private static TatukGIS.NDK.TGIS_Layer LayerFromOpenGisBlobDialect(string path, string layer, string dialect)
    {
        
        // OpenGisBlob dialect uses TGIS_LayerSqlOgisAdo with the same parameters as the native
        // builder.
        TGIS_LayerSqlOgisAdo gis = new TGIS_LayerSqlOgisAdo();

        gis.set_SQLParameter("Storage", dialect);
        gis.set_SQLParameter("LAYER", layer);
        gis.set_SQLParameter("DIALECT", "MSJET");

        if (FormMain.FilledOptionEnabled)
        {
            gis.set_SQLParameter("ADO64", String.Format("Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0}", path));
        }
        else
        {
            gis.set_SQLParameter("ADO", String.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}", path));
        }
        gis.Name = layer;
        gis.Path = path;
        return gis;
    }
    private static TatukGIS.NDK.TGIS_Layer LayerFromGeoMediaDialect(string path, string layer, string dialect)
    {
        
        // GeoMedia dialect uses TGIS_LayerSqlGmAdo with the same parameters.
        TGIS_LayerSqlGmAdo gis = new TGIS_LayerSqlGmAdo();

        gis.set_SQLParameter("Storage", dialect);
        gis.set_SQLParameter("LAYER", layer);
        gis.set_SQLParameter("DIALECT", "MSJET");

        if (FormMain.FilledOptionEnabled)
        {
            gis.set_SQLParameter("ADO64", String.Format("Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0}", path));
        }
        else
        {
            gis.set_SQLParameter("ADO", String.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}", path));
        }
        gis.Name = layer;
        gis.Path = path;
        return gis;
    }
    private static TatukGIS.NDK.TGIS_Layer LayerFromPersonalDialect(string path, string layer, string dialect)
    {
        
        // PersonalGDB dialect uses TGIS_LayerSqlPgdbAdo with the same parameters.
        TGIS_LayerSqlPgdbAdo gis = new TGIS_LayerSqlPgdbAdo();

        gis.set_SQLParameter("Storage", dialect);
        gis.set_SQLParameter("LAYER", layer);
        gis.set_SQLParameter("DIALECT", "MSJET");

        if (FormMain.FilledOptionEnabled)
        {
            gis.set_SQLParameter("ADO64", String.Format("Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0}", path));
        }
        else
        {
            gis.set_SQLParameter("ADO", String.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}", path));
        }
        gis.Name = layer;
        gis.Path = path;
        return gis;
    }

    

    /// <summary>
    /// Releases the designer container only when disposing from code, then the base form.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
            this.components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout; the "place holder" and label texts are replaced in Load and the
    /// constructor, and the Load handler that builds the grid is attached here.
    /// </summary>
    private void InitializeComponent()
    {
        this.btnCancel = new NButton();
        this.btnOK = new NButton();
        this.lblType = new Label();
        this.nRadioButton1 = new NRadioButton();
        this.nRadioButton2 = new NRadioButton();
        this.nRadioButton3 = new NRadioButton();
        this.nRadioButton4 = new NRadioButton();
        this.lblLayers = new Label();
        this.chkSelectAll = new NCheckBox();
        this.SuspendLayout();
        // 
        // btnCancel
        // 
        this.btnCancel.DialogResult = DialogResult.Cancel;
        this.btnCancel.Location = new Point(413, 522);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new Size(75, 23);
        this.btnCancel.TabIndex = 9;
        this.btnCancel.Text = "Cancel";
        // 
        // btnOK
        // 
        this.btnOK.Location = new Point(332, 522);
        this.btnOK.Name = "btnOK";
        this.btnOK.Size = new Size(75, 23);
        this.btnOK.TabIndex = 8;
        this.btnOK.Text = "OK";
        // 
        // lblType
        // 
        this.lblType.BackColor = Color.Transparent;
        this.lblType.Cursor = Cursors.Default;
        this.lblType.Font = new Font("Arial", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        this.lblType.ForeColor = SystemColors.ControlText;
        this.lblType.Location = new Point(25, 23);
        this.lblType.Name = "lblType";
        this.lblType.RightToLeft = RightToLeft.No;
        this.lblType.Size = new Size(56, 17);
        this.lblType.TabIndex = 67;
        this.lblType.Text = "Tables:";
        // 
        // nRadioButton1
        // 
        this.nRadioButton1.ButtonProperties.BorderOffset = 2;
        this.nRadioButton1.Location = new Point(75, 48);
        this.nRadioButton1.Name = "nRadioButton1";
        this.nRadioButton1.Size = new Size(100, 17);
        this.nRadioButton1.TabIndex = 2;
        this.nRadioButton1.Text = "place holder";
        // 
        // nRadioButton2
        // 
        this.nRadioButton2.ButtonProperties.BorderOffset = 2;
        this.nRadioButton2.Location = new Point(75, 71);
        this.nRadioButton2.Name = "nRadioButton2";
        this.nRadioButton2.Size = new Size(100, 17);
        this.nRadioButton2.TabIndex = 3;
        this.nRadioButton2.Text = "place holder";
        // 
        // nRadioButton3
        // 
        this.nRadioButton3.ButtonProperties.BorderOffset = 2;
        this.nRadioButton3.Location = new Point(75, 94);
        this.nRadioButton3.Name = "nRadioButton3";
        this.nRadioButton3.Size = new Size(100, 17);
        this.nRadioButton3.TabIndex = 4;
        this.nRadioButton3.Text = "place holder";
        // 
        // nRadioButton4
        // 
        this.nRadioButton4.ButtonProperties.BorderOffset = 2;
        this.nRadioButton4.Location = new Point(76, 117);
        this.nRadioButton4.Name = "nRadioButton4";
        this.nRadioButton4.Size = new Size(100, 17);
        this.nRadioButton4.TabIndex = 68;
        this.nRadioButton4.Text = "place holder";
        // 
        // lblLayers
        // 
        this.lblLayers.BackColor = Color.Transparent;
        this.lblLayers.Cursor = Cursors.Default;
        this.lblLayers.Font = new Font("Arial", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        this.lblLayers.ForeColor = SystemColors.ControlText;
        this.lblLayers.Location = new Point(25, 140);
        this.lblLayers.Name = "lblLayers";
        this.lblLayers.RightToLeft = RightToLeft.No;
        this.lblLayers.Size = new Size(56, 17);
        this.lblLayers.TabIndex = 69;
        this.lblLayers.Text = "Tables:";
        // 
        // chkSelectAll
        // 
        this.chkSelectAll.ButtonProperties.BorderOffset = 2;
        this.chkSelectAll.Location = new Point(25, 525);
        this.chkSelectAll.Name = "chkSelectAll";
        this.chkSelectAll.Size = new Size(210, 17);
        this.chkSelectAll.TabIndex = 70;
        this.chkSelectAll.Text = "select all";
        // 
        // FormOpenSqlLayer
        // 
        this.AcceptButton = this.btnOK;
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.CancelButton = this.btnCancel;
        this.ClientSize = new Size(500, 557);
        this.Controls.Add(this.chkSelectAll);
        this.Controls.Add(this.lblLayers);
        this.Controls.Add(this.nRadioButton4);
        this.Controls.Add(this.nRadioButton3);
        this.Controls.Add(this.nRadioButton2);
        this.Controls.Add(this.nRadioButton1);
        this.Controls.Add(this.btnCancel);
        this.Controls.Add(this.btnOK);
        this.Controls.Add(this.lblType);
        this.FormBorderStyle = FormBorderStyle.Fixed3D;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "FormOpenSqlLayer";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = FormStartPosition.CenterScreen;
        this.Load += FormOpenSqlLayer_Load;
        this.ResumeLayout(false);
    }

    /// <summary>
    /// Internal so other code in the assembly can reach the dialog's buttons.
    /// </summary>
    internal NButton btnCancel;
    internal NButton btnOK;
    private System.ComponentModel.IContainer components;
    private Label lblType;
    private NRadioButton nRadioButton1;
    private NRadioButton nRadioButton2;
    private NRadioButton nRadioButton3;
    private NRadioButton nRadioButton4;
    private Label lblLayers;
    private NCheckBox chkSelectAll;
}
