/*
 * A dialog that edits a DEM raster using the selected polygon shapes. The user picks a source DEM
 * from the viewer's layers and an output path. The action button then validates the inputs and
 * reconciles coordinate systems. It interpolates each selected polygon into a grid built from the
 * DEM, then saves the grid. The last choices live in static fields, which Load restores and
 * FormClosing records. ValidateInputs must run before BuildEditedGrid, because it fills
 * polygonLayer and selectedShapeIds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using Nevron.UI.WinForm.Docking;
using TatukGIS.NDK;

public class FormEditDEM : HelpAwareForm
{
    /// <summary>
    /// Static, so the last source layer, output path and fill option carry over to the next
    /// instance of the dialog during the process.
    /// </summary>
    private static string lastSourceDem = null;

    private static string lastDemPath;

    private static bool lastFillEmpty = true;

    private FormMain formMain;

    /// <summary>
    /// Set only by ValidateInputs through TryGetSelection, together with selectedShapeIds; both
    /// stay null until validation succeeds.
    /// </summary>
    private TGIS_LayerVector polygonLayer;

    private List<long> selectedShapeIds;

    private IContainer components;

    private StyledToolbar barDEM;

    private NCommand optionsPopupCommand;

    private ComboBoxWithDefaultText cmbSrcDEM;

    private Label lblTitle;

    private Label lblNotes;

    private Label lblSrcDEM;

    private NButton btnClip;

    private NButton btnCancel;

    private CaptionTextBox txtDEMPath;

    private Label lblDEM;

    private NCheckBox chkFillinEmpty;

	public FormEditDEM()
	{
		HelpTopic = 71;
		InitializeComponent();
		AppHelpers.ConfigureDialog(this, btnClip, btnCancel, FormMain.ApplyChildFormStyle);
		LocalizeControls();
		// Picks the smaller gap so both labels can share one left edge and still end at least 6 px
		// before their fields. With designer sizes, 168-6-56=106 and 168-6-54=108, so 106 is used.
		int num = cmbSrcDEM.Location.X - 6 - lblSrcDEM.Width;
		int num2 = txtDEMPath.Location.X - 6 - lblDEM.Width;
		if (num > num2)
		{
			num = num2;
		}
		var children = new System.Windows.Forms.Control[]
		{
			this.lblSrcDEM,
			this.lblDEM
		};
		AppHelpers.AlignControlsLeft(children, num, false);
		base.Load += FormEditDEM_Load;
		base.FormClosing += FormEditDEM_FormClosing;
		btnClip.Click += btnClip_Click;
		optionsPopupCommand.Click += optionsPopupCommand_Click;
		btnCancel.Click += btnCancel_Click;
		LayoutHelpers.AlignRightOf(barDEM, txtDEMPath);
    }

    private void LocalizeControls()
	{
		// Also sets formMain, which Load and the click handlers need, so this call must come
		// before the form loads.
		base.Owner = (formMain = AppContext.MainForm);
		base.Text = (lblTitle.Text = Localizer2.GetLocalizedString("9146"));
		lblNotes.Text = Localizer2.GetLocalizedString("9147");
		lblSrcDEM.Text = Localizer2.GetLocalizedString("9148") + AppConstants.ColonSeparator();
		lblDEM.Text = Localizer2.GetLocalizedString("9129") + AppConstants.ColonSeparator();
		optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("218");
		optionsPopupCommand.Properties.TooltipText = Localizer2.GetLocalizedString("9130");
		btnClip.Text = Localizer2.GetLocalizedString("9149");
		chkFillinEmpty.Text = Localizer2.GetLocalizedString("9928");
		AppHelpers.ResizeCheckAndRadioButtons(this);
		// Widens the action button when the localized text plus 12 px padding doesn't fit, keeping
		// a 6 px gap left of Cancel. For example, text 80 px wide gives 92, so X becomes
		// 485-6-92=387.
		int num = AppHelpers.MeasureTextWidth(btnClip.Text, btnClip.Font) + 12;
		if (num > btnClip.Width)
		{
			btnClip.Width = num;
			btnClip.Location = new Point(btnCancel.Location.X - 6 - num, btnCancel.Location.Y);
		}
		btnCancel.Text = Localizer2.GetLocalizedString("199");
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			lblTitle.Font = new Font(Font.Name, Font.Size, FontStyle.Bold);
		}
	}

    private void FormEditDEM_Load(object sender, EventArgs e)
	{
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		ViewerExtensions.CopyFileLayerNames(cmbSrcDEM, formMain.GisViewer);
		LayerContext.Instance.FillLayerList(cmbSrcDEM, lastSourceDem);
		txtDEMPath.Text = lastDemPath;
		chkFillinEmpty.Checked = lastFillEmpty;
    }

    private void FormEditDEM_FormClosing(object sender, FormClosingEventArgs e)
	{
		lastSourceDem = cmbSrcDEM.Text;
		lastDemPath = txtDEMPath.Text;
		lastFillEmpty = chkFillinEmpty.Checked;
    }

    private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
	{
		LayerContext.Instance.ChooseDemOutput(txtDEMPath, AppHelpers.StripUnitSuffix(lblDEM.Text), cmbSrcDEM);
    }

    private void btnClip_Click(object sender, EventArgs e)
	{
		if (!ValidateInputs())
		{
			return;
		}
		// The CS and visible extent are captured first so that finally can restore them if
		// CheckLayerCoordinateSystems switched the viewer's system.
		TGIS_CSCoordinateSystem originalCS = formMain.GisViewer.CS;
		bool coordinateSystemChanged = false;
		TGIS_Layer demLayer = null;
		TGIS_Extent visibleExtent = formMain.GisViewer.VisibleExtent;
		List<TGIS_Layer> list = new List<TGIS_Layer>();
		list.Add(polygonLayer);
		List<TGIS_Layer> layersSeen = list;
		try
		{
			demLayer = VectorLayerExtensions.FindLayerByName(formMain.GisViewer, cmbSrcDEM.Text);
			// Returning here still runs finally, which undoes any coordinate-system change.
			if (!formMain.CheckLayerCoordinateSystems(demLayer, layersSeen, out coordinateSystemChanged))
			{
				return;
			}
			// The form is disabled while the grid is built; finally re-enables it even when an
			// exception is shown.
			base.Enabled = false;
			LayerContext.Instance.Initialize(txtDEMPath.Text, demLayer);
			FloatGrid item = BuildEditedGrid(demLayer);
			LayerContext.Instance.SaveAndRefresh(item);
			base.Enabled = true;
			Close();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			if (coordinateSystemChanged)
			{
				formMain.SetCoordinateSystem(originalCS);
				formMain.GisViewer.VisibleExtent = visibleExtent;
			}
			base.Enabled = true;
		}
    }

    /// <summary>
    /// The layer is cast to a pixel layer, so a non-raster layer throws here, and btnClip_Click's
    /// catch shows the error. The third argument is true when the fill-empty option is unchecked.
    /// </summary>
    private FloatGrid BuildEditedGrid(TGIS_Layer demLayer)
    {
        FloatGrid grid = new FloatGrid((TGIS_LayerPixel)demLayer);
        InverseDistanceSampler sampler = new InverseDistanceSampler();
        for (int i = 0; i < selectedShapeIds.Count; i++)
        {
            TGIS_Shape shape = polygonLayer.GetShape(selectedShapeIds[i]);
            shape = shape.MakeEditable();
            sampler.ApplyInterpolation(shape, grid, !chkFillinEmpty.Checked);
        }
        return grid;
	}

    /// <summary>
    /// The checks run in order (source layer, output path, polygon selection), and each failure
    /// shows its own message; success leaves the selection in the fields.
    /// </summary>
    private bool ValidateInputs()
	{
		if (VectorLayerExtensions.FindLayerByName(formMain.GisViewer, cmbSrcDEM.Text) == null)
		{
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1719"), AppHelpers.StripUnitSuffix(lblSrcDEM.Text)), MessageBoxIcon.Hand);
			cmbSrcDEM.Focus();
			return false;
		}
		if (!FormPoints2DEM.ValidateDemPath(txtDEMPath))
		{
			return false;
		}
		if (FormClipDEM.TryGetSelection(out polygonLayer, out selectedShapeIds))
		{
			return true;
		}
		FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("9150") + "\r\n\r\n" + Localizer2.GetLocalizedString("9151"), MessageBoxIcon.Hand);
		return false;
	}

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.barDEM = new StyledToolbar();
        this.optionsPopupCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.lblTitle = new System.Windows.Forms.Label();
        this.lblNotes = new System.Windows.Forms.Label();
        this.lblSrcDEM = new System.Windows.Forms.Label();
        this.btnClip = new Nevron.UI.WinForm.Controls.NButton();
        this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
        this.lblDEM = new System.Windows.Forms.Label();
        this.cmbSrcDEM = new ComboBoxWithDefaultText();
        this.txtDEMPath = new CaptionTextBox();
        this.chkFillinEmpty = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.SuspendLayout();
        // 
        // barDEM
        // 
        this.barDEM.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Transparent;
        this.barDEM.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
        this.optionsPopupCommand});
        this.barDEM.HasGripper = false;
        this.barDEM.Location = new System.Drawing.Point(482, 109);
        this.barDEM.Name = "barDEM";
        this.barDEM.Size = new System.Drawing.Size(26, 26);
        this.barDEM.Tag = "";
        // 
        // optionsPopupCommand
        // 
        this.optionsPopupCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
        // 
        // lblTitle
        // 
        this.lblTitle.AutoSize = true;
        this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.lblTitle.Location = new System.Drawing.Point(25, 19);
        this.lblTitle.Name = "lblTitle";
        this.lblTitle.Size = new System.Drawing.Size(41, 13);
        this.lblTitle.TabIndex = 65;
        this.lblTitle.Text = "Buffer";
        // 
        // lblNotes
        // 
        this.lblNotes.AutoSize = true;
        this.lblNotes.Location = new System.Drawing.Point(25, 40);
        this.lblNotes.Name = "lblNotes";
        this.lblNotes.Size = new System.Drawing.Size(0, 13);
        this.lblNotes.TabIndex = 64;
        // 
        // lblSrcDEM
        // 
        this.lblSrcDEM.AutoSize = true;
        this.lblSrcDEM.Location = new System.Drawing.Point(63, 82);
        this.lblSrcDEM.Name = "lblSrcDEM";
        this.lblSrcDEM.Size = new System.Drawing.Size(56, 13);
        this.lblSrcDEM.TabIndex = 63;
        this.lblSrcDEM.Text = "DEM layer";
        // 
        // btnClip
        // 
        this.btnClip.Location = new System.Drawing.Point(404, 165);
        this.btnClip.Name = "btnClip";
        this.btnClip.Size = new System.Drawing.Size(75, 23);
        this.btnClip.TabIndex = 8;
        this.btnClip.Text = "Analyze...";
        // 
        // btnCancel
        // 
        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(485, 165);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(75, 23);
        this.btnCancel.TabIndex = 9;
        this.btnCancel.Text = "&Cancel";
        // 
        // lblDEM
        // 
        this.lblDEM.AutoSize = true;
        this.lblDEM.Location = new System.Drawing.Point(25, 114);
        this.lblDEM.Name = "lblDEM";
        this.lblDEM.Size = new System.Drawing.Size(54, 13);
        this.lblDEM.TabIndex = 67;
        this.lblDEM.Text = "Output to:";
        // 
        // cmbSrcDEM
        // 
        this.cmbSrcDEM.DefaultText = null;
        this.cmbSrcDEM.Location = new System.Drawing.Point(168, 79);
        this.cmbSrcDEM.Name = "cmbSrcDEM";
        this.cmbSrcDEM.Size = new System.Drawing.Size(224, 21);
        this.cmbSrcDEM.TabIndex = 1;
        // 
        // txtDEMPath
        // 
        this.txtDEMPath.Caption = null;
        this.txtDEMPath.SetPasteFilterEnabled(false);
        this.txtDEMPath.Location = new System.Drawing.Point(168, 112);
        this.txtDEMPath.Name = "txtDEMPath";
        this.txtDEMPath.Size = new System.Drawing.Size(308, 19);
        this.txtDEMPath.TabIndex = 2;
        // 
        // chkFillinEmpty
        // 
        this.chkFillinEmpty.AutoSize = true;
        this.chkFillinEmpty.ButtonProperties.BorderOffset = 2;
        this.chkFillinEmpty.Location = new System.Drawing.Point(166, 141);
        this.chkFillinEmpty.Name = "chkFillinEmpty";
        this.chkFillinEmpty.Size = new System.Drawing.Size(75, 17);
        this.chkFillinEmpty.TabIndex = 7;
        this.chkFillinEmpty.Text = "DEM layer";
        // 
        // FormEditDEM
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(572, 200);
        this.Controls.Add(this.chkFillinEmpty);
        this.Controls.Add(this.barDEM);
        this.Controls.Add(this.cmbSrcDEM);
        this.Controls.Add(this.lblTitle);
        this.Controls.Add(this.lblNotes);
        this.Controls.Add(this.lblSrcDEM);
        this.Controls.Add(this.btnClip);
        this.Controls.Add(this.btnCancel);
        this.Controls.Add(this.txtDEMPath);
        this.Controls.Add(this.lblDEM);
        this.Name = "FormEditDEM";
        this.Text = "FormEditDEM";
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    /// <summary>
    /// Close still raises FormClosing, so the current entries are remembered even on cancel.
    /// </summary>
    private void btnCancel_Click(object sender, EventArgs e)
	{
		Close();
    }
}
