/*
 * Dialog that picks a line (Arc) layer and a function from the selected file, then passes both to
 * ShapeSeriesBuilder to export a series onto that layer's shapes. The constructor localizes the
 * text and wires the events. Load fills the layer list from the map viewer and the function list
 * from the selected file, then restores the last choices. Those choices live in static fields, so
 * they outlast each form instance: FormClosing saves them and the next Load restores them. Create
 * validates the inputs, records the layer as the mesh builder's ConduitLayerName, and closes the
 * form only when the export reports success.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;
using PCSWMM;

public class FormLineTimeseries : HelpAwareForm
{
    #region Properties

    #endregion

    #region Variables

    /// <summary>
    /// Shared by all instances and null until the first close, which makes RestoreSettings fall
    /// back to the mesh builder's ConduitLayerName.
    /// </summary>
    private static string lastHydrographLayer;
    /// <summary>
    /// Defaults to 0, so the first time the dialog opens it asks for the first function in the
    /// list.
    /// </summary>
    private static int lastFunctionIndex;
    /// <summary>
    /// Starts true, so 2D-only is checked the first time the dialog opens; later opens reuse the
    /// state it had at the last close.
    /// </summary>
    private static bool last2DOnly = true;
    private static bool lastSelectedOnly;
    FormMain formMain;
    private System.ComponentModel.IContainer components;
    private ItemGridControl cmbFn;
    private System.Windows.Forms.Label lblFn;
    private StyledToolbar barHydrograph;
    private NCommand optionsPopupCommand;
    private NCommand pageCommandOne;
    private NCommand pageCommandTwo;
    private ItemGridControl cmbHydrograph;
    private System.Windows.Forms.Label lblLine;
    private NCheckBox chkSelectedOnly;
    private NButton btnCreate;
    private NButton btnClose;
    private Label lblTitle;
    private Label lblNote;
    private NCheckBox chk2DOnly;

    #endregion

    #region Event Handlers

    // ******************************************************************************************
    public FormLineTimeseries()
    {
        InitializeComponent();

        // Registers the Create and Close buttons with the dialog helper and passes a callback that
        // applies the main form's button theme to this form.
        AppHelpers.ConfigureDialog(this, btnCreate, btnClose, delegate(System.Windows.Forms.Form form)
        {
            FormMain.ApplyButtonTheme(form);
        });

        setText();
        formMain = AppContext.MainForm;
        this.Owner = formMain;

        // For Chinese, the title font is rebuilt from the form's own font name and size, keeping
        // only the bold style.
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        {
            this.lblTitle.Font = new System.Drawing.Font(this.Font.Name, this.Font.Size, System.Drawing.FontStyle.Bold);
        }
        attachEventHandlers();
    }

    #endregion

    // ******************************************************************************************
    // ******************************************************************************************
    // ******************************************************************************************
    #region Language

    // ******************************************************************************************
    protected override void setText()
    {
        // The window caption and the title label share one localized string.
        lblTitle.Text = Text = Localizer2.GetLocalizedString("788");
        lblNote.Text = Localizer2.GetLocalizedString("789");
        lblLine.Text = Localizer2.GetLocalizedString("1728");
        optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("218");
        optionsPopupCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1753");
        pageCommandOne.Properties.Text = Localizer2.GetLocalizedString("220");
        pageCommandOne.Properties.TooltipText = Localizer2.GetLocalizedString("1754");
        // ValidateInputs passes this same label text, colon included, to FormatTitle for its
        // missing-function message.
        lblFn.Text = Localizer2.GetLocalizedString("4043") + AppConstants.ColonSeparator();

        chkSelectedOnly.Text = Localizer2.GetLocalizedString("7221");
        chk2DOnly.Text = Localizer2.GetLocalizedString("10261");

        btnCreate.Text = Localizer2.GetLocalizedString("598");
        btnClose.Text = Localizer2.GetLocalizedString("199");
    }

    #endregion

    // ******************************************************************************************
    // ******************************************************************************************
    // ******************************************************************************************
    #region Methods

    // ******************************************************************************************
    protected override void attachEventHandlers()
    {
        this.Load += new System.EventHandler(this.FormLineTimeseries_Load);
        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormLineTimeseries_FormClosing);
        this.btnCreate.Click += new System.EventHandler(this.btnCreate_Click);
        optionsPopupCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.optionsPopupCommand_Click);
        pageCommandOne.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.pageCommandOne_Click);
    }

    // ******************************************************************************************
    private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
    {
        string s = Localizer2.GetLocalizedString("1780");
        string s2 = Localizer2.GetLocalizedString("1781");
        // Lets the user choose an existing line-layer file, with cmbHydrograph passed as the list
        // that receives the choice.
        Form2DSetup.ChooseLayerFile(TatukGIS.NDK.TGIS_ShapeType.Arc, s, s2, cmbHydrograph);
    }

    // ******************************************************************************************
    private void pageCommandOne_Click(object sender, CommandEventArgs e)
    {
        string s = "Hydrographs";
        TatukGIS.NDK.TGIS_LayerVector layer;
        // If the prompt is not confirmed, nothing is added to the layer list.
        if (MeshBuilder.PromptNewLayer(TatukGIS.NDK.TGIS_ShapeType.Arc, s, Localizer2.GetLocalizedString("1779"), out layer, true))
        {
            // The new layer is passed with MeshBuilder.FlowFields() to smethod_31 before its name
            // is offered in the layer list.
            MeshBuilder.smethod_31(layer, TatukGIS.NDK.TGIS_ShapeType.Arc, MeshBuilder.FlowFields());
            cmbHydrograph.AddItem(layer.Name);
        }
    }

    // ******************************************************************************************
    private void btnCreate_Click(object sender, EventArgs e)
    {
        try
        {
            string functionName;
            if (!ValidateInputs(out functionName))
            {
                return;
            }
            // Stored before exporting, so the layer choice is kept even if ExportSeries returns
            // false or throws. RestoreSettings falls back to this value when no earlier choice
            // exists.
            formMain.GetMeshBuilder().ConduitLayerName = cmbHydrograph.Text;

            ShapeSeriesBuilder builder = new ShapeSeriesBuilder(cmbHydrograph.Text);
            // The selected-only and 2D-only flags are passed straight through. When the export
            // returns false the dialog stays open, so the user can adjust the inputs and retry.
            if (builder.ExportSeries(functionName, chkSelectedOnly.Checked, chk2DOnly.Checked))
            {
                this.Close();
            }
        }
        catch (Exception ex)
        {
            // Any exception from the builder or the export is shown in an error dialog, and the
            // form stays open.
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    // ******************************************************************************************
    private bool ValidateInputs(out string functionName)
    {
        // Assigned even when validation fails, as an out parameter must be.
        functionName = cmbFn.Text;

        // No layer selected: show the layer label as the message, focus the list and stop.
        if (cmbHydrograph.SelectedIndex() < 0)
        {
            FormMessage.ShowTextWithIcon(AppHelpers.FormatTitle(lblLine.Text), MessageBoxIcon.Hand);
            cmbHydrograph.Focus();
            return false;
        }

        // Needs both a non-empty text and a selected index; otherwise it falls through to the
        // function error below.
        if (!string.IsNullOrEmpty(functionName) && cmbFn.SelectedIndex() >= 0)
        {
            // Keeps only the text before the first space, so "Depth (m)" gives "Depth". A space at
            // index 0, or no space at all, leaves the name whole.
            int num = functionName.IndexOf(' ');
            if (num > 0)
            {
                functionName = functionName.Substring(0, num).Trim();
            }
            return true;
        }

        FormMessage.ShowTextWithIcon(AppHelpers.FormatTitle(lblFn.Text), MessageBoxIcon.Hand);
        cmbFn.Focus();
        return false;
    }

    // ******************************************************************************************
    private void FormLineTimeseries_FormClosing(object sender, FormClosingEventArgs e)
    {
        // Runs on every close, including Cancel and the close after a successful export, so the
        // next instance restores these choices.
        SaveSettings();
    }

    // ******************************************************************************************
    private void FormLineTimeseries_Load(object sender, EventArgs e)
    {
        Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
        this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;

        LayoutHelpers.AlignRightOf(barHydrograph, cmbHydrograph);

        // Both lists are filled before RestoreSettings so the saved layer text and function index
        // have items to match.
        LoadLineLayers();
        LoadFunctions();
        RestoreSettings();
        AppHelpers.ResizeCheckAndRadioButtons(this);
    }

    // ******************************************************************************************
    private void LoadFunctions()
    {
        string text;
        FunctionType fns;
        // With no selected file the function list stays empty, and ValidateInputs will then refuse
        // Create.
        FileType fileType = formMain.GetContext().GetSelectedFile();
        if (fileType == null)
        {
            return;
        }
        Dictionary<string, int> excludedTypes = GetExcludedTypes();
        for (int i = 0; i < fileType.Fns.Count; i++)
        {
            fns = fileType.Fns[i];
            // Lists only functions in the AppConstants.PrintMenuTitle category whose Type is not
            // one of the excluded names.
            if (fns.CategoryIs(AppConstants.PrintMenuTitle) && !excludedTypes.ContainsKey(fns.Type))
            {
                text = fns.Name;
                // When the first "/L" is past index 0, every "/L" is replaced, so "Q (m3/L)"
                // becomes "Q (m3/s)". A name that starts with "/L" is left as is.
                if (text.IndexOf("/L") > 0)
                {
                    text = text.Replace("/L", "/s");
                }
                cmbFn.items.AddText(text);
            }
        }
    }

    // ******************************************************************************************
    private Dictionary<string, int> GetExcludedTypes()
    {
        string[] types = new string[] { AppConstants.ConnectionLabel, AppConstants.RemoveLabel, Localizer2.GetLocalizedName("1828"), Localizer2.GetLocalizedName("1452"), Localizer2.GetLocalizedName("2202") };
        // Keys are compared ignoring case, and Dictionary.Add throws ArgumentException if two of
        // these names are equal that way.
        Dictionary<string, int> strs = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < types.Length; i++)
        {
            strs.Add(types[i], 8);
        }
        return strs;
    }

    // ******************************************************************************************
    private void LoadLineLayers()
    {
        for (int i = 0; i < formMain.tgis_ViewerWnd_0.Items.Count; i++)
        {
            TGIS_LayerVector layer = formMain.tgis_ViewerWnd_0.Items[i] as TGIS_LayerVector;
            // Lists only vector layers that have a file path, are not cell layers and default to
            // Arc shapes; all other viewer items are skipped.
            if (layer != null && !string.IsNullOrEmpty(layer.Path) && !VectorLayerExtensions.IsCellLayerType(layer) && layer.DefaultShapeType == TGIS_ShapeType.Arc)
            {
                cmbHydrograph.items.AddText(layer.Name);
            }
        }
    }

    // ******************************************************************************************
    private void RestoreSettings()
    {
        // On the first open in the process, this takes the mesh builder's ConduitLayerName, which
        // btnCreate_Click updates.
        if (lastHydrographLayer == null)
        {
            lastHydrographLayer = formMain.GetMeshBuilder().ConduitLayerName;
        }
        cmbHydrograph.DisplayText(lastHydrographLayer);
        // Restores by position, so if the function list changes between opens the same index can
        // pick a different function.
        cmbFn.SelectedIndex(lastFunctionIndex);
        chk2DOnly.Checked = last2DOnly;
        chkSelectedOnly.Checked = lastSelectedOnly;
    }

    // ******************************************************************************************
    private void SaveSettings()
    {
        // The layer is kept by its text and the function by its index.
        lastHydrographLayer = cmbHydrograph.Text;
        lastFunctionIndex = cmbFn.SelectedIndex();
        last2DOnly = chk2DOnly.Checked;
        lastSelectedOnly = chkSelectedOnly.Checked;
    }

    #endregion

    // ******************************************************************************************
    // ******************************************************************************************
    // ******************************************************************************************
    #region Controls Code

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout. The placeholder texts set here are replaced by setText in the constructor.
    /// </summary>
    private void InitializeComponent()
    {
        this.cmbFn = new ItemGridControl();
        this.lblFn = new System.Windows.Forms.Label();
        this.barHydrograph = new StyledToolbar();
        this.optionsPopupCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.pageCommandOne = new Nevron.UI.WinForm.Controls.NCommand();
        this.pageCommandTwo = new Nevron.UI.WinForm.Controls.NCommand();
        this.cmbHydrograph = new ItemGridControl();
        this.lblLine = new System.Windows.Forms.Label();
        this.chkSelectedOnly = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.btnCreate = new Nevron.UI.WinForm.Controls.NButton();
        this.btnClose = new Nevron.UI.WinForm.Controls.NButton();
        this.lblTitle = new System.Windows.Forms.Label();
        this.lblNote = new System.Windows.Forms.Label();
        this.chk2DOnly = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.SuspendLayout();
        // 
        // cmbFn
        // 
        this.cmbFn.IsHighlighted(false);
        this.cmbFn.HighlightColor(System.Drawing.Color.White);
        this.cmbFn.Caption(null);
        this.cmbFn.PopupWidth(219);
        this.cmbFn.IsActive(true);
        this.cmbFn.Location = new System.Drawing.Point(153, 96);
        this.cmbFn.Name = "cmbFn";
        this.cmbFn.Size = new System.Drawing.Size(219, 21);
        this.cmbFn.TabIndex = 2;
        // 
        // lblFn
        // 
        this.lblFn.AutoSize = true;
        this.lblFn.Location = new System.Drawing.Point(25, 98);
        this.lblFn.Name = "lblFn";
        this.lblFn.Size = new System.Drawing.Size(60, 13);
        this.lblFn.TabIndex = 139;
        this.lblFn.Text = "WSE layer:";
        // 
        // barHydrograph
        // 
        this.barHydrograph.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Office2010_Backstage_Tabs;
        this.barHydrograph.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
        this.optionsPopupCommand,
        this.pageCommandOne,
        this.pageCommandTwo});
        this.barHydrograph.HasGripper = false;
        this.barHydrograph.Location = new System.Drawing.Point(379, 64);
        this.barHydrograph.Name = "barHydrograph";
        this.barHydrograph.Size = new System.Drawing.Size(70, 26);
        this.barHydrograph.Tag = "";
        // 
        // optionsPopupCommand
        // 
        this.optionsPopupCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
        // 
        // pageCommandOne
        // 
        this.pageCommandOne.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_newProject;
        // 
        // cmbHydrograph
        // 
        this.cmbHydrograph.IsHighlighted(false);
        this.cmbHydrograph.HighlightColor(System.Drawing.Color.White);
        this.cmbHydrograph.Caption(null);
        this.cmbHydrograph.PopupWidth(219);
        this.cmbHydrograph.IsActive(true);
        this.cmbHydrograph.Location = new System.Drawing.Point(153, 66);
        this.cmbHydrograph.Name = "cmbHydrograph";
        this.cmbHydrograph.Size = new System.Drawing.Size(219, 21);
        this.cmbHydrograph.TabIndex = 1;
        // 
        // lblLine
        // 
        this.lblLine.AutoSize = true;
        this.lblLine.Location = new System.Drawing.Point(25, 68);
        this.lblLine.Name = "lblLine";
        this.lblLine.Size = new System.Drawing.Size(90, 13);
        this.lblLine.TabIndex = 138;
        this.lblLine.Text = "Hydrograph layer:";
        // 
        // chkSelectedOnly
        // 
        this.chkSelectedOnly.ButtonProperties.BorderOffset = 2;
        this.chkSelectedOnly.Location = new System.Drawing.Point(151, 148);
        this.chkSelectedOnly.Name = "chkSelectedOnly";
        this.chkSelectedOnly.Size = new System.Drawing.Size(222, 17);
        this.chkSelectedOnly.TabIndex = 5;
        this.chkSelectedOnly.Text = "place holder";
        // 
        // btnCreate
        // 
        this.btnCreate.Location = new System.Drawing.Point(340, 174);
        this.btnCreate.Name = "btnCreate";
        this.btnCreate.Size = new System.Drawing.Size(75, 23);
        this.btnCreate.TabIndex = 7;
        this.btnCreate.Text = "OK";
        // 
        // btnClose
        // 
        this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnClose.Location = new System.Drawing.Point(421, 174);
        this.btnClose.Name = "btnClose";
        this.btnClose.Size = new System.Drawing.Size(75, 23);
        this.btnClose.TabIndex = 8;
        this.btnClose.Text = "&Cancel";
        // 
        // lblTitle
        // 
        this.lblTitle.AutoSize = true;
        this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.lblTitle.Location = new System.Drawing.Point(25, 19);
        this.lblTitle.Name = "lblTitle";
        this.lblTitle.Size = new System.Drawing.Size(88, 13);
        this.lblTitle.TabIndex = 144;
        this.lblTitle.Text = "Points to DEM";
        // 
        // lblNote
        // 
        this.lblNote.AutoSize = true;
        this.lblNote.Location = new System.Drawing.Point(25, 39);
        this.lblNote.Name = "lblNote";
        this.lblNote.Size = new System.Drawing.Size(0, 13);
        this.lblNote.TabIndex = 143;
        // 
        // chk2DOnly
        // 
        this.chk2DOnly.ButtonProperties.BorderOffset = 2;
        this.chk2DOnly.Location = new System.Drawing.Point(151, 125);
        this.chk2DOnly.Name = "chk2DOnly";
        this.chk2DOnly.Size = new System.Drawing.Size(222, 17);
        this.chk2DOnly.TabIndex = 3;
        this.chk2DOnly.Text = "2D flow only";
        // 
        // FormLineTimeseries
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(508, 209);
        this.Controls.Add(this.chk2DOnly);
        this.Controls.Add(this.lblTitle);
        this.Controls.Add(this.lblNote);
        this.Controls.Add(this.btnCreate);
        this.Controls.Add(this.btnClose);
        this.Controls.Add(this.cmbFn);
        this.Controls.Add(this.lblFn);
        this.Controls.Add(this.barHydrograph);
        this.Controls.Add(this.cmbHydrograph);
        this.Controls.Add(this.lblLine);
        this.Controls.Add(this.chkSelectedOnly);
        this.Name = "FormLineTimeseries";
        this.Text = "FormLineTimeseries";
        this.ResumeLayout(false);
        this.PerformLayout();

    }
    #endregion
}
